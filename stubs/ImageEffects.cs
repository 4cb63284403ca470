// Stand-in for Unity's Standard Assets image effects (no rendering here): behaviours to switch on and off.
namespace UnityStandardAssets.ImageEffects {
	public class BloomOptimized : UnityEngine.MonoBehaviour {
	}

	public class VignetteAndChromaticAberration : UnityEngine.MonoBehaviour {
	}
}
