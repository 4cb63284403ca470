// Landing, moving, looking, footsteps, terrain, FPS counter; and their rules.
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class WorldTests : Play {
	// The footsteps' surfaces over the next seconds, frame by frame.
	static string Steps(NetworkPlayer me, float seconds) {
		AudioSource source = me.GetComponent<AudioSource>();
		string steps = "";
		// Frames are counted by their delta time, so 2 s at 60 fps is 120 frames.
		for(float t = 0; t < seconds; t += Time.deltaTime) {
			// Clearing played each frame means only a clip started in that frame is recorded;
			// frames with no clip append nothing, because a null char? adds an empty string.
			source.played = null;
			Engine.Frame();
			steps += source.played?.name[0];
		}
		return steps;
	}

	// The camera's pitch and the body's yaw, from -180 to 180 degrees.
	static Vector2 View(NetworkPlayer me) {
		float x = me.playerCamera.transform.localRotation.eulerAngles.x, y = me.transform.eulerAngles.y;
		// Euler angles in 0 to 360 are moved to -180 to 180: 350 gives 530 % 360 - 180 = -10, and
		// 90 stays 90.
		return new Vector2((x + 180) % 360 - 180, (y + 180) % 360 - 180);
	}

	static void Near(Vector3 want, Vector3 got) {
		Assert.True((want - got).magnitude < 0.01f);
	}

	[Fact]
	public void LandsByParachute() {
		ToWorld();
		NetworkPlayer me = Me();
		Movement move = me.GetComponent<Movement>();
		var body = me.GetComponent<CharacterController>();
		GameObject chute = me.GetComponent<Parachute>().parachute, standby = Find<GameManager>().standbyCamera;
		Vector3 p = me.transform.position;
		// The spawn is within 350 of the centre, above 499 m, with the parachute open and the
		// standby camera off.
		Assert.True(Mathf.Abs(p.x) <= 350 && Mathf.Abs(p.z) <= 350 && p.y > 499 && chute.activeSelf && !standby.activeSelf);
		Do("touch 1 began 400 500", "touch 1 moved 400 700");
		float fall = body.velocity.y;
		Do("wait 1");
		// One second under the chute takes parachuteGravity off the vertical speed, while a
		// forward push moves the player at parachuteSpeed along z.
		Near(new Vector3(0, fall - move.parachuteGravity, move.parachuteSpeed), body.velocity);
		// Forty seconds later the chute has closed and the same push walks at walkSpeed.
		Do("wait 40");
		Assert.False(chute.activeSelf);
		Near(new Vector3(0, 0, move.walkSpeed), body.velocity);
		Do($"rpc {Name()} Damage 100 Bob Spine 0 0 1 10", "wait 0.1");
		Assert.True(Me() == null && standby.activeSelf);
	}

	[Fact]
	public void WalksRunsAndJumps() {
		ToWorld();
		NetworkPlayer me = Land();
		var body = me.GetComponent<CharacterController>();
		Animator animator = me.playerAnimator;
		CanvasGroup stick = Find<ControlManager>().joystick.GetComponent<CanvasGroup>();
		// facing east, the stick pushed right walks south
		Do("Look.Recoil 90 1", "touch 1 began 400 500", "touch 1 moved 600 500", "wait 0.5");
		// Walking speed here is 5.
		Near(new Vector3(0, 0, -5), body.velocity);
		Assert.True(animator.GetBool("Walk") && animator.GetBool("Grounded") && stick.alpha > 0.5f);
		// With the stick released, running still carries the player forward (east, +x) at 9, and
		// the stick fades.
		Do("touch 1 ended 600 500", "ControlManager.RunPress", "wait 0.5");
		Near(new Vector3(9, 0, 0), body.velocity);
		Assert.True(animator.GetBool("Run") && stick.alpha < 0.5f);
		Do("ControlManager.RunRelease", "ControlManager.JumpPress", "wait 0.1");
		Assert.True(body.velocity.y > 0 && !animator.GetBool("Grounded"));
	}

	[Fact]
	public void DragTurnsSwaysAndRecoils() {
		// The settings are typed before entering the world; quality 5 turns on both image effects,
		// which are off at the default 3, and the distance becomes the camera's far clip.
		Do("text Graphics Quality 5", "text Rendering Distance 800");
		ToWorld();
		NetworkPlayer me = Land();
		Transform weapons = me.GetComponent<Look>().playerWeapons;
		Assert.Equal(800, me.playerCamera.GetComponent<Camera>().farClipPlane);
		Assert.True(Find<BloomOptimized>().enabled && Find<VignetteAndChromaticAberration>().enabled);
		// sensitivity 9 * 0.2 + 1 = 2.8, a frame 1/60 s
		Do("touch 2 began 1400 500", "touch 2 moved 1460 530", "wait 0.5");
		// At 2.8 a frame's worth, a 60 px drag gives 60 × 2.8 / 60 = 2.8 degrees of yaw, and 30 px
		// upward gives 1.4 degrees, a negative pitch.
		Near(new Vector2(-1.4f, 2.8f), View(me));
		Vector3 sway = weapons.localRotation.eulerAngles;
		// The weapons lag behind the turn: yaw sways past 3 degrees and pitch wraps just under
		// 360.
		Assert.True(sway.y > 3 && sway.x > 350);
		Do("touch 2 ended 1460 530", "Look.Recoil 5 0", "wait 1");
		// The recoil adds 5 degrees upward, so -1.4 becomes -6.4 with yaw unchanged, and a second
		// later the sway has settled.
		Near(new Vector2(-6.4f, 2.8f), View(me));
		Assert.True(weapons.localRotation.eulerAngles.y < 0.2f);
	}

	[Fact]
	public void FootstepsAtWalkAndRunRate() {
		ToWorld();
		NetworkPlayer me = Land();
		Do("touch 1 began 400 500", "touch 1 moved 400 700");
		// Grass; every 0.5 s walking, 0.3 s running (and a frame)
		Assert.Equal("GGGG", Steps(me, 2));
		Do("ControlManager.RunPress");
		// Running steps every 0.3 s give 6 or 7 in 2 s, depending on where the first step falls.
		Assert.Matches("^G{6,7}$", Steps(me, 2));
		Do("ControlManager.RunRelease");
		// Concrete, on the Concrete Slab
		me.transform.position = new Vector3(-50, 15.5f, 46);
		Assert.Equal("CC", Steps(me, 1));
		// Releasing the stick stops walking, and with it the steps.
		Do("touch 1 ended 400 700", "wait 0.1");
		Assert.Empty(Steps(me, 1));
	}

	[Fact]
	public void TerrainPaintedAtStart() {
		ToWorld();
		TerrainData data = Terrain.activeTerrain.terrainData;
		TerrainGeneration g = Find<TerrainGeneration>();
		float[,,] splat = data.GetAlphamaps(0, 0, 64, 64);
		// the default detail grid, 1024 cells wide: 16 a splat cell
		int[,] grass = data.GetDetailLayer(0, 0, 1024, 1024, 0);
		for(int r = 0; r < 64; r++) {
			for(int c = 0; c < 64; c++) {
				// Splat cell c maps to heightmap sample round(c × 65 / 64), so c = 63 reads sample
				// 64, the far edge.
				float h = data.GetHeight(Mathf.RoundToInt(c * 65 / 64f), Mathf.RoundToInt(r * 65 / 64f));
				// sand below the beach band, grass above, a blend in it
				float k = Mathf.Clamp01((h - g.beachHeight + g.beachSize) / (2 * g.beachSize));
				bool cliff = data.GetSteepness(c / 64f, r / 64f) > g.cliffSteepness;
				Assert.Equal(cliff ? 0 : 1 - k, splat[r, c, 0], 4);
				Assert.Equal(cliff ? 0 : k, splat[r, c, 1], 4);
				// On a cliff, layers 2 and 3 together carry the whole weight; elsewhere, neither
				// carries any.
				Assert.Equal(cliff ? 1 : 0, splat[r, c, 2] + splat[r, c, 3]);
				// The grass is read at the last detail cell inside each splat cell and is present
				// only off cliffs where k > 0.5, that is, above beachHeight.
				Assert.Equal(!cliff && k > 0.5f ? g.detailGrassDensity : 0, grass[r * 16 + 15, c * 16 + 15]);
			}
		}
	}

	[Fact]
	public void FpsCounterShowsFrameRate() {
		ToWorld();
		Assert.Equal(60, Application.targetFrameRate);
		// The FPS label's number follows "label: " in the shown text and must sit within one of
		// the 60 target.
		Assert.InRange(int.Parse(Do("show").Split("label: ")[1]), 59, 61);
	}

	[Fact]
	public void PitchAndPositionClampedAimHalves() {
		ToWorld();
		NetworkPlayer me = Land();
		Assert.False(Find<BloomOptimized>().enabled || Find<VignetteAndChromaticAberration>().enabled);
		// An extreme drag clamps the pitch at -90 looking up, then at +90 looking down, and yaw is
		// untouched because x did not move.
		Do("touch 2 began 1400 500", "touch 2 moved 1400 5000");
		Near(new Vector2(-90, 0), View(me));
		Do("touch 2 moved 1400 -20000");
		Near(new Vector2(90, 0), View(me));
		Find<ControlManager>().aiming = true;
		Do("wait 0.1", "touch 2 moved 1460 -20000");
		// Aiming halves the turn, so 60 px gives 1.4 degrees instead of 2.8.
		Near(new Vector2(90, 1.4f), View(me));
		Vector2 limit = me.GetComponent<Movement>().limit;
		me.transform.position = new Vector3(-600, 20, 600);
		Do("wait 0.1");
		// A position outside the island is clamped to its limit on both axes, keeping the sign.
		Assert.Equal(new Vector2(-limit.x, limit.y), new Vector2(me.transform.position.x, me.transform.position.z));
	}

	[Fact]
	public void FootstepSurfaceByTexture() {
		ToWorld();
		NetworkPlayer me = Land();
		// alphamap cell (32, 32), off the item at (0, 0)
		me.transform.position = new Vector3(10, 15, 10);
		// Each of the four layers is painted alone in turn; layers 0 and 1 sound as grass, 2 and 3
		// as concrete.
		for(int i = 0; i < 4; i++) {
			float[,,] mix = new float[1, 1, 4];
			mix[0, 0, i] = 1;
			Terrain.activeTerrain.terrainData.SetAlphamaps(32, 32, mix);
			Do($"rpc {Name()} Footstep");
			Assert.StartsWith(i < 2 ? "Grass" : "Concrete", me.GetComponent<AudioSource>().played.name);
		}
	}

	[Fact]
	public void SplatRulesAndTreePruning() {
		ToWorld();
		TerrainData data = Terrain.activeTerrain.terrainData;
		float[,,] splat = data.GetAlphamaps(0, 0, 64, 64);
		int[,] grass = data.GetDetailLayer(0, 0, 1024, 1024, 0);
		// a cliff (54 degrees), the beach band (4.8125 m), grass (14 m)
		foreach(var (r, c, sand, green, density) in new[] { (19, 37, 0f, 0f, 0), (5, 32, 0.796875f, 0.203125f, 0), (32, 32, 0, 1, 8) }) {
			// Here the grass is read at the first detail cell of the splat cell; the weights of
			// layers 0 and 1 plus that of layer 2 make 1, as in (5, 32): 0.796875 + 0.203125.
			Assert.Equal((sand, green, 1 - sand - green, density), (splat[r, c, 0], splat[r, c, 1], splat[r, c, 2], grass[r * 16, c * 16]));
		}
		// of nine trees, those on the beach and on the cliffs are gone
		Assert.Equal(new[] { new Vector2(0.5f, 0.6f), new Vector2(0.3f, 0.65f), new Vector2(0.4f, 0.25f) }, data.treeInstances.Select(t => new Vector2(t.position.x, t.position.z)));
	}

	[Fact]
	public void ClampAngleWrapsThenClamps() {
		// An angle is first wrapped into -180 to 180, then clamped: 350 becomes -10, in range; 100
		// is clamped to 40; 190 wraps to -170 and is clamped to -20.
		Assert.Equal(-10, ClampAngle.Clamp(350, -20, 40));
		Assert.Equal(40, ClampAngle.Clamp(100, -20, 40));
		Assert.Equal(-20, ClampAngle.Clamp(190, -20, 40));
	}
}
