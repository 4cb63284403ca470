/*
 * Sets up and syncs a networked player through Photon PUN. Start splits the locally owned copy
 * from remote copies by enabling controls, cameras and audio only on the owner and assigning
 * different layers. The PunRPC methods apply damage, healing, gear, chat, spine pitch and the dead
 * body on each client that receives them, but only the owner triggers death. Each frame the owner
 * broadcasts spine pitch and schedules gas damage, remote copies orient and fade their name tags,
 * and every copy shows on the body model the weapon held by the WeaponsManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class NetworkPlayer : MonoBehaviour {
	public string username;
	public int health;
	public Weapon currentWeapon;
	public GameObject playerCamera;
	public Camera weaponCamera;
	public GameObject playerGraphics;
	public Animator playerAnimator;
	public Transform playerSpine;
	public GameObject weapons;
	public GameObject playerWeapons;
	public GameObject deadReplacement;
	public GameObject chestPlate;
	public GameObject heavyChestPlate;
	public GameObject helmet;
	public int medkitCount;
	public GameObject nameTag;
	
	/// <summary>
	/// The lastDamage fields keep the most recent Damage call so DeadReplacement and Death can use
	/// them afterwards.
	/// </summary>
	private PhotonView photonView;
	private GameManager manager;
	private WeaponsManager weaponsManager;
	private bool gas;
	private bool canGasDamage;
	private GameObject localPlayer;
	private string lastDamageUsername;
	private string lastDamageBone;
	private int lastDamageForce;
	private Vector3 lastDamageDirection;

	private void Start() {
		manager = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameManager>();
		photonView = GetComponent<PhotonView>();
		username = photonView.owner.NickName;

		canGasDamage = true;

		if(photonView.isMine) {
			// The owned copy and remote copies swap layers 10 and 11 between the body graphics and
			// the camera's first child, so each view gets the opposite assignment.
			gameObject.layer = 8;
			GetComponent<Look>().enabled = true;
			GetComponent<Movement>().enabled = true;
			if(weaponCamera != null) {
				weaponCamera.enabled = true;
			}
			if(GetComponent<Parachute>() != null) {
				GetComponent<Parachute>().enabled = true;
			}
			playerCamera.GetComponent<Camera>().enabled = true;
			if(playerCamera.GetComponent<Pickup>() != null) {
				playerCamera.GetComponent<Pickup>().enabled = true;
			}
			playerCamera.GetComponent<AudioListener>().enabled = true;
			SetLayer(playerGraphics, 11);
			if(playerCamera.transform.childCount > 0) {
				SetLayer(playerCamera.transform.GetChild(0).gameObject, 10);
			}
			if(playerWeapons != null) {
				SetLayer(playerWeapons, 14);
			}

			nameTag.SetActive(false);
		}
		else {
			gameObject.layer = 9;
			GetComponent<Look>().enabled = false;
			GetComponent<Movement>().enabled = false;
			if(weaponCamera != null) {
				weaponCamera.enabled = false;
			}
			if(GetComponent<Parachute>() != null) {
				GetComponent<Parachute>().enabled = false;
			}
			playerCamera.GetComponent<Camera>().enabled = false;
			if(playerCamera.GetComponent<Pickup>() != null) {
				playerCamera.GetComponent<Pickup>().enabled = false;
			}
			playerCamera.GetComponent<AudioListener>().enabled = false;
			SetLayer(playerGraphics, 10);
			if(playerCamera.transform.childCount > 0) {
				SetLayer(playerCamera.transform.GetChild(0).gameObject, 11);
			}

			nameTag.SetActive(true);
		}
	}

	/// <summary>
	/// Runs on every client that receives it, so health falls on every copy. Only the owner shows
	/// pain and the direction indicator, and once health reaches 0 or below it sends
	/// DeadReplacement to all and calls Death. For example, four hits of 30 take 100 down to -20,
	/// and death fires on the fourth hit.
	/// </summary>
	[PunRPC]
	public void Damage(int damage, string username, string bone, Vector3 direction, int force) {
		health -= damage;
		lastDamageUsername = username;
		lastDamageBone = bone;
		lastDamageDirection = direction;
		lastDamageForce = force;
		if(photonView.isMine) {
			manager.DamagePain();
			manager.ShowDamageIndicator(direction);
		}
		if(health <= 0 && photonView.isMine) {
			photonView.RPC("DeadReplacement", PhotonTargets.All);
			Death();
		}
	}

	/// <summary>
	/// The count always drops by one. Healing applies only below 100 and is then capped, so 90 + 25
	/// = 115 ends as 100.
	/// </summary>
	[PunRPC]
	public void Medkit(int amount) {
		medkitCount--;
		if(health < 100) {
			health += amount;
		}
		if(health > 100) {
			health = 100;
		}
	}

	/// <summary>
	/// Applies the owner's broadcast camera pitch to the spine, so other clients see where this
	/// player aims.
	/// </summary>
	[PunRPC]
	private void UpdateSpineRotation(float rotation) {
		var newRotation = new Vector3(rotation, 0, 0);
		playerSpine.localRotation = Quaternion.Euler(newRotation);
	}

	/// <summary>
	/// Spawns the dead body at the player's pose. Unless the killer name is "Gas", it finds the hit
	/// bone by name and pushes it with an impulse of direction × force, then removes the body after
	/// 10 seconds.
	/// </summary>
	[PunRPC]
	private void DeadReplacement() {
		GameObject g = Instantiate(deadReplacement, transform.position, transform.rotation);
		if(lastDamageUsername != "Gas") {
			Transform boneHit = SearchHierarchyForBone(g.transform, lastDamageBone);
			boneHit.GetComponent<Rigidbody>().AddForce(lastDamageDirection * lastDamageForce, ForceMode.Impulse);
		}
		Destroy(g, 10);
	}

	/// <summary>
	/// The two chestplates replace each other, the helmet is independent, and other names are
	/// ignored.
	/// </summary>
	[PunRPC]
	private void EquipGear(string itemName) {
		if(itemName == "Chestplate") {
			chestPlate.SetActive(true);
			heavyChestPlate.SetActive(false);
		}
		if(itemName == "Heavy Chestplate") {
			chestPlate.SetActive(false);
			heavyChestPlate.SetActive(true);
		}
		if(itemName == "Helmet") {
			helmet.SetActive(true);
		}
	}

	[PunRPC]
	private void AddHeal(string itemName) {
		if(itemName == "Medkit") {
			medkitCount++;
		}
	}

	[PunRPC]
	private void SendMessage(string username, string content) {
		GameObject.FindGameObjectWithTag("Manager").GetComponent<ChatManager>().AddMessage(username, content);
	}

	public void Death() {
		// Sends the killer name and the current count of Player-tagged objects, taken before this
		// object is destroyed across the network.
		manager.Death(lastDamageUsername, GameObject.FindGameObjectsWithTag("Player").Length);
		PhotonNetwork.Destroy(gameObject);
	}

	private void Update() {
		// The local player reference comes from the GameManager, or from the LobbyManager when
		// there is none, and is retried each frame until it is found.
		if(localPlayer == null) {
			if(manager != null) {
				localPlayer = manager.localPlayer;
			}
			else {
				localPlayer = GameObject.FindGameObjectWithTag("Manager").GetComponent<LobbyManager>().localPlayer;
			}
		}
		if(photonView.isMine) {
			// The camera's x angle is clamped with bounds -20 and 40, then sent to every client
			// each frame.
			float spineRotation = playerCamera.transform.localRotation.eulerAngles.x;
			spineRotation = ClampAngle.Clamp(spineRotation, -20, 40);
			photonView.RPC("UpdateSpineRotation", PhotonTargets.All, spineRotation);
			if(manager != null) {
				// canGasDamage allows only one pending coroutine, so gas deals 1 damage per 0.5 s,
				// which is 2 per second.
				if(manager.localGas != null && gas && canGasDamage) {
					StartCoroutine(GasDamage());
				}
			}
		}

		if(!photonView.isMine) {
			nameTag.transform.GetChild(0).GetComponent<Text>().text = photonView.owner.NickName;
			if(localPlayer != null) {
				nameTag.transform.LookAt(localPlayer.transform);
			}
			CanvasGroup nameTagGroup = nameTag.GetComponent<CanvasGroup>();
			if(localPlayer != null) {
				// Remote name tags fade out beyond 10 units from the local player and fade in
				// within that range.
				if(Vector3.Distance(localPlayer.transform.position, transform.position) > 10) {
					nameTagGroup.alpha = Mathf.Lerp(nameTagGroup.alpha, 0, 6 * Time.deltaTime);
				}
				else {
					nameTagGroup.alpha = Mathf.Lerp(nameTagGroup.alpha, 1, 6 * Time.deltaTime);
				}
			}
		}

		// The WeaponsManager is taken from the camera's first child once it exists and is then
		// cached.
		if(playerCamera.transform.childCount > 0 && weaponsManager == null) {
			weaponsManager = playerCamera.transform.GetChild(0).GetComponent<WeaponsManager>();
		}
		if(weaponsManager != null) {
			if(weaponsManager.currentWeapon != null) {
				// Animator layer 1 is weighted fully only while a weapon is held.
				playerAnimator.SetLayerWeight(1, 1);
				if(weaponsManager.currentWeapon.GetComponent<Weapon>().shooting) {
					playerAnimator.SetBool("Shot", true);
				}
				else {
					playerAnimator.SetBool("Shot", false);
				}

				// Shows the body weapon whose name matches the held weapon and hides all the
				// others.
				foreach(Transform weapon in weapons.transform) {
					if(weapon.name == weaponsManager.currentWeapon.name) {
						weapon.gameObject.SetActive(true);
					}
					else {
						weapon.gameObject.SetActive(false);
					}
				}
			}
			else {
				playerAnimator.SetLayerWeight(1, 0);
			}
		}
		else {
			playerAnimator.SetLayerWeight(1, 0);
		}
	}

	public void OnTriggerEnter(Collider collider) {
		// gas is cleared while inside a Gas-tagged trigger and set on leaving it, so gas damage
		// applies only outside that volume.
		if(collider.transform.tag == "Gas") {
			gas = false;
		}
	}

	public void OnTriggerStay(Collider collider) {
		if(collider.transform.tag == "Gas") {
			gas = false;
		}
	}

	public void OnTriggerExit(Collider collider) {
		if(collider.transform.tag == "Gas") {
			gas = true;
		}
	}

	/// <summary>
	/// Blocks any new gas tick, waits half a second, sends 1 damage under the name "Gas" to all,
	/// then allows the next tick.
	/// </summary>
	IEnumerator GasDamage() {
		canGasDamage = false;
		yield return new WaitForSeconds(0.5f);
		photonView.RPC("Damage", PhotonTargets.All, 1, "Gas", null, null, null);
		canGasDamage = true;
	}

	/// <summary>
	/// Applies the layer recursively to the object and all of its descendants.
	/// </summary>
	public void SetLayer(GameObject obj, int layer) {
		obj.layer = layer;
		foreach(Transform child in obj.transform) {
			SetLayer(child.gameObject, layer);
		}
	}

	/// <summary>
	/// Searches depth-first in child order and returns the first transform with that name, or null
	/// when none matches.
	/// </summary>
	public Transform SearchHierarchyForBone(Transform current, string name) {
		if(current.name == name) {
			return current;
		}

		for(int i = 0; i < current.childCount; i++) {
			Transform found = SearchHierarchyForBone(current.GetChild(i), name);
			if(found != null) {
				return found;
			}
		}
		return null;
	}
}
