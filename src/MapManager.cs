/*
 * Each frame, once GameManager on the same object has a local player and gas, caches their
 * transforms and places the player and safe-area markers on the map from world x and z, unscaled.
 * The safe-area image shows only while a gas transform is known.
 */
using UnityEngine;

public class MapManager : MonoBehaviour {
	public RectTransform map;
	public RectTransform playerMarker;
	public RectTransform safeAreaMarker;
	
	private GameManager manager;
	private Transform localPlayer;
	private Transform localGas;

	private void Start() {
		manager = GetComponent<GameManager>();
	}

	private void Update() {
		// Checked every frame because GameManager may assign these after Start; once cached, they
		// are not fetched again.
		if(localPlayer == null) {
			if(manager.localPlayer != null) {
				localPlayer = manager.localPlayer.transform;
			}
		}
		if(localGas == null) {
			if(manager.localGas != null) {
				localGas = manager.localGas.transform;
			}
		}

		if(localGas == null) {
			safeAreaMarker.GetComponent<UnityEngine.UI.Image>().enabled = false;
		}
		else {
			safeAreaMarker.GetComponent<UnityEngine.UI.Image>().enabled = true;
		}

		if(localPlayer != null) {
			Vector3 playerPosition = localPlayer.position;
			// World z becomes map y, so a player at (120, 5, -40) gets anchored position (120,
			// -40).
			Vector2 playerPos = new Vector2(playerPosition.x, playerPosition.z);
			playerMarker.anchoredPosition = playerPos;
		}

		if(localGas != null) {
			Vector3 safePosition = localGas.position;
			Vector2 safePos = new Vector2(safePosition.x, safePosition.z);
			safeAreaMarker.anchoredPosition = safePos;
		}
	}
}
