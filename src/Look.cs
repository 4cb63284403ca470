/*
 * Turns touch drags on the right half of the screen into first-person look, with pitch on the
 * camera, yaw on this object, and a sway tilt on the weapons. Start reads sensitivity, draw
 * distance and quality from PlayerPrefs, then finds the ControlManager that Update polls for its
 * paused and aiming flags. Each frame, touch handling runs only while not paused. Both angles are
 * then reapplied, so Recoil changes made from elsewhere pass through the same pitch clamp on the
 * next Update.
 */
using UnityEngine;

public class Look : MonoBehaviour {
	public Transform playerCamera;
	public Transform playerWeapons;
	public float swayAmount;
	public float swaySmooth;
	public float sensitivity;

	private float rotationX;
	private float rotationY;
	private Vector3 cameraRotation;
	private Vector3 playerRotation;
	private Quaternion weaponsTargetRotation;
	private ControlManager control;
	/// <summary>
	/// -1 means no finger owns the look area; only the finger whose touch began on the right half
	/// steers the view.
	/// </summary>
	private int fingerID = -1;
	private float currentSensitivity;
	private float aimingSensitivity;

	private void Start() {
		// Maps the stored setting to 1 + 9v, so 0.5 gives 5.5 and aiming halves that to 2.75; a
		// missing key reads as 0, which gives 1.
		sensitivity = 9 * PlayerPrefs.GetFloat("Look Sensitivity") + 1;
		currentSensitivity = sensitivity;
		aimingSensitivity = sensitivity / 2;
		playerCamera.GetComponent<Camera>().farClipPlane = PlayerPrefs.GetFloat("Rendering Distance");
		// Only a quality value of exactly 5 turns both image effects on; every other value turns
		// them off.
		if(PlayerPrefs.GetFloat("Graphics Quality") == 5) {
			playerCamera.GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>().enabled = true;
			playerCamera.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().enabled = true;
		}
		else {
			playerCamera.GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>().enabled = false;
			playerCamera.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>().enabled = false;
		}
		control = GameObject.FindGameObjectWithTag("Manager").GetComponent<ControlManager>();
	}

	private void Update() {
		if(!control.paused) {
			TouchControl();
		}
		else {
			// While paused, the sway target resets, so the Slerp below eases the weapons back to
			// rest.
			weaponsTargetRotation = Quaternion.identity;
		}
		if(control.aiming) {
			currentSensitivity = aimingSensitivity;
		}
		else {
			currentSensitivity = sensitivity;
		}

		// Pitch is held to ±90 degrees so the camera cannot roll over; yaw is left unbounded.
		rotationX = Mathf.Clamp(rotationX, -90, 90);
		playerCamera.transform.localRotation = Quaternion.Euler(rotationX, 0, 0);
		transform.localRotation = Quaternion.Euler(0, rotationY, 0);

		if(playerWeapons != null) {
			playerWeapons.localRotation = Quaternion.Slerp(playerWeapons.localRotation, weaponsTargetRotation, swaySmooth * Time.deltaTime);
		}
	}

	/// <summary>
	/// Axis 0 subtracts from pitch, the same direction as an upward drag; axis 1 adds to yaw; any
	/// other axis does nothing.
	/// </summary>
	public void Recoil(float factor, int axis) {
		if(axis == 0) {
			rotationX -= factor;
		}
		else if(axis == 1) {
			rotationY += factor;
		}
	}

	private void TouchControl() {
		for(int i = 0; i < Input.touchCount; i++) {
			Touch t = Input.GetTouch(i);
			if(t.phase == TouchPhase.Began) {
				// A new touch that begins on the right half takes ownership even if another finger
				// already had it.
				if(t.position.x > Screen.width / 2) {
					fingerID = t.fingerId;
					weaponsTargetRotation = Quaternion.identity;
				}
			}
			else if(t.phase == TouchPhase.Moved) {
				if(t.position.x > Screen.width / 2) {
					if(fingerID == t.fingerId) {
						// Scaled by smoothDeltaTime: a 10 px upward drag at sensitivity 5.5 with
						// smoothDeltaTime 0.02 changes pitch by 10 × 5.5 × 0.02 = 1.1 degrees.
						rotationX -= (t.deltaPosition.y) * currentSensitivity * Time.smoothDeltaTime;
						rotationY += (t.deltaPosition.x) * currentSensitivity * Time.smoothDeltaTime;
						// Sway is written only for a real movement while not aiming; otherwise the
						// target snaps back to identity.
						if(t.deltaPosition.magnitude > 0 && !control.aiming) {
							weaponsTargetRotation.x = -t.deltaPosition.y * swayAmount * Time.deltaTime;
							weaponsTargetRotation.y = t.deltaPosition.x * swayAmount * Time.deltaTime;
						}
						else {
							weaponsTargetRotation = Quaternion.identity;
						}
					}
				}
				else{
					// Dragging the owning finger into the left half releases it, so it stops
					// steering until a new touch begins on the right.
					if(fingerID == t.fingerId) {
						fingerID = -1;
						weaponsTargetRotation = Quaternion.identity;
					}
				}
			}
			else if(t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
				if(t.fingerId == fingerID) {
					fingerID = -1;
					weaponsTargetRotation = Quaternion.identity;
				}
			}
		}
	}
}
