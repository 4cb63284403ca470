/*
 * Connects to Photon at startup, may show an ad, loads saved settings, and each frame switches
 * between the connecting screen and the menu, sends the username to Photon, refreshes slider
 * labels and online counts, and writes settings back. Matchmaking runs through Photon callbacks:
 * FindGame tries a random room, a failed join creates or joins a named room, and a joined room
 * loads the Lobby scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class MenuManager : MonoBehaviour {
	public string version;
	public GameObject connection;
	public GameObject menu;
	public GameObject mainMenu;
	public GameObject settings;
	public GameObject shop;
	public InputField usernameField;
	public Slider graphicsQualitySlider;
	public Slider lookSensitivitySlider;
	public Slider renderingDistanceSlider;
	public Text graphicsQualityValue;
	public Text lookSensitivityValue;
	public Text renderingDistanceValue;
	public Text info;

	private bool connected;

	private void Start() {
		PhotonNetwork.ConnectToBestCloudServer(version);
		PhotonNetwork.autoJoinLobby = true;

		if(PlayerPrefs.HasKey("NoAds")) {
			Debug.Log("VIP");
		}
		else {
			Debug.Log("NO VIP");
		}

		// Sessions reads 0 when never saved and is incremented after this check, so the ad is
		// tried on sessions 0, 2, 4 and so on, unless the NoAds key exists.
		if((PlayerPrefs.GetInt("Sessions") % 2) == 0 && !PlayerPrefs.HasKey("NoAds")) {
			ShowAd();
		}
		PlayerPrefs.SetInt("Sessions", PlayerPrefs.GetInt("Sessions") + 1);

		LoadSettings();
	}

	private void Update() {
		connected = PhotonNetwork.connectedAndReady;
		if(connected) {
			connection.SetActive(false);
			menu.SetActive(true);
			// The name is copied only while connected, and again on every such frame, so edits in
			// the field reach Photon straight away.
			PhotonNetwork.playerName = usernameField.text;
		}
		else {
			connection.SetActive(true);
			menu.SetActive(false);
		}

		graphicsQualityValue.text = graphicsQualitySlider.value.ToString();
		lookSensitivityValue.text = lookSensitivitySlider.value.ToString("F1");
		renderingDistanceValue.text = renderingDistanceSlider.value.ToString();

		info.text = PhotonNetwork.countOfPlayers + " Players Online " + PhotonNetwork.countOfPlayersInRooms + " Playing";

		// Saving runs every frame, so slider changes persist and the quality level is reapplied
		// with no separate apply step.
		SaveSettings();
	}

	private void LoadSettings() {
		// Any stored value other than "no", including a missing key, counts as a first play and
		// gets the defaults; the flag is then set so later launches read the saved values.
		if(PlayerPrefs.GetString("First Play") != "no") {
			usernameField.text = "Player" + Random.Range(0, 999);
			graphicsQualitySlider.value = 3;
			lookSensitivitySlider.value = 0.2f;
			renderingDistanceSlider.value = 500;
			PlayerPrefs.SetString("First Play", "no");
		}
		else {
			usernameField.text = PlayerPrefs.GetString("Username");
			graphicsQualitySlider.value = PlayerPrefs.GetFloat("Graphics Quality");
			lookSensitivitySlider.value = PlayerPrefs.GetFloat("Look Sensitivity");
			renderingDistanceSlider.value = PlayerPrefs.GetFloat("Rendering Distance");
		}
	}

	private void SaveSettings() {
		PlayerPrefs.SetString("Username", usernameField.text);
		PlayerPrefs.SetFloat("Graphics Quality", graphicsQualitySlider.value);
		PlayerPrefs.SetFloat("Look Sensitivity", lookSensitivitySlider.value);
		PlayerPrefs.SetFloat("Rendering Distance", renderingDistanceSlider.value);
		// The float is truncated to an int, so a slider value of 3 selects quality level 3.
		QualitySettings.SetQualityLevel((int)PlayerPrefs.GetFloat("Graphics Quality"));
	}

	public void FindGame() {
		PhotonNetwork.JoinRandomRoom();
	}

	public void OnPhotonRandomJoinFailed() {
		// The integer Random.Range excludes its upper bound, giving names room0 to room9998;
		// JoinOrCreateRoom joins that room if it already exists instead of failing.
		string roomName = "room" + Random.Range(0, 9999);
		RoomOptions roomOptions = new RoomOptions(){IsVisible = true, MaxPlayers = 16};
		PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, TypedLobby.Default);
	}

	public void OnJoinedRoom() {
		PhotonNetwork.LoadLevel("Lobby");
	}

	public void OpenMainMenu() {
		mainMenu.SetActive(true);
		settings.SetActive(false);
		shop.SetActive(false);
	}

	public void OpenSettings() {
		mainMenu.SetActive(false);
		settings.SetActive(true);
	}

	public void OpenShop() {
		mainMenu.SetActive(false);
		shop.SetActive(true);
	}

	public void ShowAd() {
		if(!Advertisement.IsReady()) {
			Debug.Log("Ads not ready for default placement");
			return;
		}
		Advertisement.Show();
	}
}
