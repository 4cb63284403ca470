/*
 * The owning client broadcasts OpenParachute to all clients at spawn. On each frame its
 * CharacterController is grounded, the owner broadcasts CloseParachute and every copy sets landed
 * locally.
 */
using UnityEngine;

public class Parachute : MonoBehaviour {
	public GameObject parachute;
	public bool landed;

	private PhotonView photonView;
	private CharacterController controller;

	private void Start() {
		controller = GetComponent<CharacterController>();
		photonView = transform.GetComponent<PhotonView>();

		landed = false;
		if(photonView.isMine) {
			photonView.RPC("OpenParachute", PhotonTargets.All);
		}
	}

	private void Update() {
		if(controller.isGrounded) {
			if(photonView.isMine) {
				// Sent on every grounded frame, not just the first one.
				photonView.RPC("CloseParachute", PhotonTargets.All);
			}
			landed = true;
		}
	}

	[PunRPC]
	private void OpenParachute() {
		parachute.SetActive(true);
	}

	[PunRPC]
	private void CloseParachute() {
		parachute.SetActive(false);
	}
}
