// Stand-in for Unity's built-in components and uGUI (the engine these machines lack): they keep what the scripts set.
using System.Collections.Generic;

namespace UnityEngine {
	public class Camera : Behaviour {
		public float fieldOfView = 60;
		public float farClipPlane = 1000;
	}

	public class AudioListener : Behaviour {
	}

	public class AudioClip : Object {
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float pitch = 1;
		public float minDistance = 1;
		public float maxDistance = 500;
		public AudioClip played;

		/// <summary>
		/// Only records the clip in played and produces no sound, unlike Unity's AudioSource, which
		/// starts playback.
		/// </summary>
		public void Play() { played = clip; }
	}

	public class AudioLowPassFilter : Behaviour {
		public float cutoffFrequency = 5000;
	}

	public class Animator : Behaviour {
		Dictionary<string, bool> bools = new Dictionary<string, bool>();
		Dictionary<int, float> weights = new Dictionary<int, float>();

		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
		public void SetLayerWeight(int layerIndex, float weight) { weights[layerIndex] = weight; }
		public float GetLayerWeight(int layerIndex) { float w; return weights.TryGetValue(layerIndex, out w) ? w : 0; }
	}

	public class MeshRenderer : Component {
		public bool enabled = true;
	}

	public class LineRenderer : Component {
		Vector3[] positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public Vector3 GetPosition(int index) { return positions[index]; }
	}

	public class CanvasGroup : Component {
		public float alpha = 1;
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text = "";
	}

	public class InputField : Behaviour {
		public string text = "";
	}

	public class Image : Behaviour {
		public Color color = Color.white;
	}

	public class Slider : Behaviour {
		float current;

		/// <summary>
		/// Changing minValue or maxValue leaves the stored value as it is until value is set again,
		/// unlike uGUI's Slider, which re-clamps at once.
		/// </summary>
		public float minValue = 0;
		public float maxValue = 1;
		public float value { get { return current; } set { current = Mathf.Clamp(value, minValue, maxValue); } }
	}
}
