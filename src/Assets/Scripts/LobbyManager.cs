/*
 * Runs the pre-match lobby scene: it spawns the local player at a random spawn point, keeps the
 * standby camera on until the player exists, and shows the waiting status. While the room has two
 * or more players, the master client runs a 30-second countdown that is cancelled if the count
 * drops below two. When the countdown ends it shows the loading panel on all clients through an
 * RPC, hides the room and loads the match scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class LobbyManager : MonoBehaviour {

    public GameObject player;
    public Transform[] spawnPoints;
    public GameObject standbyCamera;
    public GameObject localPlayer;

    // User Interface
    public GameObject hud;
    public GameObject pause;
    public GameObject loading;

    public Text lobbyInfo;

    public bool paused = false;

    private Coroutine matchCountdown;

    void Start() {
        // With scene sync on, the master client's LoadLevel moves every client in the room to the
        // same scene.
        PhotonNetwork.automaticallySyncScene = true;
        SpawnPlayer();
    }

    void Update() {
        if (localPlayer == null) {
            standbyCamera.SetActive(true);
            standbyCamera.GetComponent<AudioListener>().enabled = true;
        } else {
            standbyCamera.SetActive(false);
            standbyCamera.GetComponent<AudioListener>().enabled = false;
        }

        // Only the master client starts or stops the countdown; other clients update the status
        // text only.
        if(PhotonNetwork.room.PlayerCount < 2) {
            lobbyInfo.text = "WAITING ANOTHER PLAYER TO JOIN";
            if(PhotonNetwork.isMasterClient && matchCountdown != null) {
                StopCoroutine(matchCountdown);
                matchCountdown = null;
            }
        } else if(PhotonNetwork.room.PlayerCount >= 2) {
            lobbyInfo.text = "THE MATCH WILL START IN 30 SECONDS, GET READY!";
            // Storing the coroutine handle stops a new countdown from starting each frame and lets
            // it be cancelled later.
            if (PhotonNetwork.isMasterClient && matchCountdown == null) matchCountdown = StartCoroutine(StartMatch());
        }

    }

    public void ResetHud() {
        hud.SetActive(true);
        pause.SetActive(false);
        paused = false;
    }

    public void SpawnPlayer() {
        // The integer Range excludes its upper bound, so the index is always within the spawn
        // point array.
        Transform spawnPoint = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)];
        localPlayer = PhotonNetwork.Instantiate(player.name, spawnPoint.position, spawnPoint.rotation, 0);
        ResetHud();
    }

    IEnumerator StartMatch() {
        yield return new WaitForSeconds(30);
        GetComponent<PhotonView>().RPC("Loading", PhotonTargets.All);
        // Hiding the room keeps it out of the room list, so new players don't find it once the
        // match begins.
        PhotonNetwork.room.IsVisible = false;
        PhotonNetwork.LoadLevel("World");
    }

    /// <summary>
    /// Runs on every client through the RPC sent from StartMatch.
    /// </summary>
    [PunRPC]
    public void Loading() {
        loading.SetActive(true);
    }

    public void Pause() {
        hud.SetActive(false);
        pause.SetActive(true);
        paused = true;
    }

    public void Resume() {
        hud.SetActive(true);
        pause.SetActive(false);
        paused = false;
    }

    public void Disconnect() {
        PhotonNetwork.LeaveRoom();
    }

    public void OnLeftRoom() {
        SceneManager.LoadScene("Menu");
    }
}
