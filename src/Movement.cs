/*
 * Moves a CharacterController from a floating left-half touch joystick plus run and jump flags
 * held by the ControlManager, and mirrors the motion into player and weapon animator bools. Update
 * reads touches first, then chooses speed and gravity, using parachute values until the Parachute
 * reports landed. It then builds moveDirection, keeps the position inside the ±limit box, applies
 * gravity and moves. The grounded flag comes from the collision flags of that Move, so every
 * grounded check in a frame uses the result of the previous frame's move.
 */
using UnityEngine;

public class Movement : MonoBehaviour {
	public float walkSpeed;
	public float runSpeed;
	public float jumpSpeed;
	public float gravity;
	public float parachuteSpeed;
	public float parachuteGravity;
	public Animator playerAnimator;
	public Animator weaponsAnimator;
	/// <summary>
	/// x bounds world x and y bounds world z, each symmetric about the origin.
	/// </summary>
	public Vector2 limit;

	private float currentSpeed;
	private float currentGravity;
	/// <summary>
	/// Kept between frames so vertical speed builds up under gravity while airborne.
	/// </summary>
	private Vector3 moveDirection = Vector3.zero;
	private bool grounded;
	private bool showJoystick;
	private CharacterController controller;
	private Parachute parachute;
	private RectTransform joystick;
	private Vector2 input;
	private Vector2 initialPosition;
	private Vector2 currentPosition;
	private int fingerID = -1;
	private ControlManager control;

	private void Start() {
		control = GameObject.FindGameObjectWithTag("Manager").GetComponent<ControlManager>();
		controller = GetComponent<CharacterController>();
		// The Parachute is optional; without one, parachute stays null and the ground speed and
		// gravity are always used.
		if(GetComponent<Parachute>()) {
			parachute = GetComponent<Parachute>();
		}
		currentSpeed = walkSpeed;
		currentGravity = gravity;
		joystick = control.joystick;
	}

	private void Update() {
		TouchControl();

		if(parachute != null && !parachute.landed) {
			currentSpeed = parachuteSpeed;
			currentGravity = parachuteGravity;
		}
		else {
			currentGravity = gravity;
			if(control.runPressed) {
				currentSpeed = runSpeed;
				playerAnimator.SetBool("Run", true);
			}
			else {
				currentSpeed = walkSpeed;
				// velocity and grounded here reflect the previous frame's Move.
				if(controller.velocity.magnitude > 0 && grounded) {
					playerAnimator.SetBool("Walk", true);
					playerAnimator.SetBool("Run", false);
				}
				else {
					playerAnimator.SetBool("Walk", false);
					playerAnimator.SetBool("Run", false);
				}
			}
		}

		if(grounded) {
			playerAnimator.SetBool("Grounded", true);
		}
		else {
			playerAnimator.SetBool("Grounded", false);
		}

		if(weaponsAnimator != null) {
			// Weapon running needs only run and grounded, but the walk pose also requires not
			// aiming.
			if(control.runPressed && grounded) {
				weaponsAnimator.SetBool("Run", true);
			}
			else if(controller.velocity.magnitude > 0 && grounded && !control.aiming) {
				weaponsAnimator.SetBool("Walk", true);
				weaponsAnimator.SetBool("Run", false);
			}
			else {
				weaponsAnimator.SetBool("Walk", false);
				weaponsAnimator.SetBool("Run", false);
			}
		}

		if(!control.paused) {
			if(grounded) {
				if(control.runPressed) {
					// Running ignores the joystick and heads straight forward; the -1 downward
					// part, scaled by speed, presses into the ground so Move keeps reporting
					// CollidedBelow.
					moveDirection = new Vector3(transform.forward.x, -1, transform.forward.z);
				}
				else {
					// Joystick input is in local space and is turned into world space by the
					// object's facing.
					moveDirection = new Vector3(input.x, -1, input.y);
					moveDirection = transform.TransformDirection(moveDirection);
				}
				// Scaling also scales the -1 down push; a jump then overrides the vertical part
				// with jumpSpeed.
				moveDirection *= currentSpeed;
				if(control.jumpPressed) {
					moveDirection.y = jumpSpeed;
				}
			}
			else {
				if(control.runPressed) {
					// In the air, the current vertical speed carries over and only the horizontal
					// direction is replaced.
					moveDirection = new Vector3(transform.forward.x, moveDirection.y, transform.forward.z);
				}
				else {
					moveDirection = new Vector3(input.x, moveDirection.y, input.y);
					moveDirection = transform.TransformDirection(moveDirection);
				}
				moveDirection.x *= currentSpeed;
				moveDirection.z *= currentSpeed;
			}
		}
		else {
			// Pausing clears the run and jump flags on the ControlManager and stops horizontal
			// motion, while falling continues.
			control.runPressed = false;
			control.jumpPressed = false;
			moveDirection = new Vector3(0, moveDirection.y, 0);
		}
		Vector3 position = transform.position;
		// The clamp runs before Move, so a position past the limit is pulled back on the next
		// frame: with limit (50, 50), an x of 52 becomes 50.
		position = new Vector3(Mathf.Clamp(position.x, -limit.x, limit.x), position.y, Mathf.Clamp(position.z, -limit.y, limit.y));
		transform.position = position;
		// Gravity acts as an acceleration: each frame it lowers the vertical speed by gravity ×
		// deltaTime.
		moveDirection.y -= currentGravity * Time.deltaTime;
		grounded = (controller.Move(moveDirection * Time.deltaTime) & CollisionFlags.CollidedBelow) != 0;
	}

	private void TouchControl() {
		for(int i = 0; i < Input.touchCount; i++) {
			Touch t = Input.GetTouch(i);
			// While running, new left-half touches do not start the joystick.
			if(t.phase == TouchPhase.Began && !control.runPressed) {
				if(t.position.x < Screen.width / 2) {
					fingerID = t.fingerId;
					initialPosition = t.position;
					showJoystick = true;
				}
			}
			else if(t.phase == TouchPhase.Moved) {
				if(t.position.x < Screen.width / 2) {
					if(fingerID == t.fingerId) {
						currentPosition = t.position;
						// Normalizing keeps only the direction, so any drag gives full speed: a
						// drag of (30, 40) gives (0.6, 0.8).
						input = (currentPosition - initialPosition).normalized;
					}
				}
				else {
					// When the owning finger crosses to the right half, it releases the joystick
					// and zeroes the input.
					if(fingerID == t.fingerId) {
						fingerID = -1;
						input = Vector2.zero;
						initialPosition = Vector2.zero;
						currentPosition = Vector2.zero;
					}
				}
			}
			else if(t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
				if(t.fingerId == fingerID) {
					fingerID = -1;
					input = Vector2.zero;
					initialPosition = Vector2.zero;
					currentPosition = Vector2.zero;
					showJoystick = false;
				}
			}
		}

		if(showJoystick) {
			//Show joystick
			joystick.GetComponent<CanvasGroup>().alpha = Mathf.Lerp(joystick.GetComponent<CanvasGroup>().alpha, 1, 2 * Time.deltaTime);
			joystick.position = initialPosition;
			joystick.GetChild(0).position = currentPosition;
			Vector2 joystickTempPosition = joystick.GetChild(0).GetComponent<RectTransform>().localPosition;
			// Keeps the knob within half the base width of its centre, for example within 100
			// units for a 200-wide base.
			joystickTempPosition = Vector2.ClampMagnitude(joystickTempPosition, joystick.sizeDelta.x / 2);
			joystick.GetChild(0).GetComponent<RectTransform>().localPosition = joystickTempPosition;
		}
		else {
			//Hide joystick
			joystick.GetComponent<CanvasGroup>().alpha = Mathf.Lerp(joystick.GetComponent<CanvasGroup>().alpha, 0, 2 * Time.deltaTime);
			joystick.GetChild(0).GetComponent<RectTransform>().localPosition = Vector2.zero;
		}
	}
}
