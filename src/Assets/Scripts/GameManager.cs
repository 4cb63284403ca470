/*
 * Runs a match scene: it spawns the local player, shows or hides the standby camera, and each
 * frame refreshes the HUD from the local NetworkPlayer and its current Weapon. Win is detected
 * once every room member has spawned and only one tagged player remains, and that player is this
 * client's. On the master client it also spawns the shrinking gas area after a delay and scales it
 * each frame. Death and Win show the end panels, reset ControlManager and show an ad at most once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using System;
using System.Collections;

public class GameManager : MonoBehaviour {

    public GameObject player;
    public Transform[] spawnPoints;
    public GameObject standbyCamera;
    public GameObject localPlayer;
    public GameObject gas;
    public GameObject localGas;

    public AudioClip hitPlayerSound;
    public AudioClip hitPlayerHeadshotSound;
    public AudioClip painSound;

    // Interfaz de usuario
    public GameObject hud;
    public GameObject pause;
    public GameObject pickUp;
    public GameObject death;
    public GameObject win;
    public GameObject map;
    public Slider healthBar;
    public Image healthBarFill;
    public Text weaponNameText;
    public Text weaponAmmoText;
    public Image painImage;
    public Text deathText;
    public Text winText;
    public Text winPlayerInfoText;
    public Text playersAliveCount;
    public Text playersKilledCount;
    public Text killFeed;
    public Text medkitCountText;
    public GameObject crosshair;
    public GameObject hitMarker;
    public RectTransform damageIndicator;

    public int playersKilled = 0;

    public bool paused = false;
    /// <summary>
    /// Stays false until as many Player-tagged objects exist as the room has players, so a lone
    /// early spawn is not taken as a win.
    /// </summary>
    private bool gameStarted;
    /// <summary>
    /// Set before the gas coroutine's 60-second wait, so the frames in which no gas exists yet
    /// don't start further coroutines.
    /// </summary>
    private bool gasStarted;
    /// <summary>
    /// Makes the end-of-match ad show once, even if both Death and Win run.
    /// </summary>
    private bool gameEnded;

    void Start() {
        SpawnPlayer();
        
    }

    void Update() {
        GasManagement();

        // The standby camera and its audio listener cover the moments when no local player exists,
        // such as before spawning or after death.
        if (localPlayer == null) {
            standbyCamera.SetActive(true);
            standbyCamera.GetComponent<AudioListener>().enabled = true;
        } else {
            standbyCamera.SetActive(false);
            standbyCamera.GetComponent<AudioListener>().enabled = false;
        }

        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        if (gameStarted == true) {
            // A win needs exactly one tagged player left, owned by this client, with the local
            // player still alive.
            if (players.Length == 1) {
                if (players[0].GetComponent<PhotonView>().isMine && localPlayer != null) {
                    Win();
                }
            }
        } else if(players != null && players.Length == PhotonNetwork.room.PlayerCount) {
            gameStarted = true;
        }

        // Hacer visible la interfaz gráfica local cuando el jugador ha aparecido
        if(localPlayer != null) {
            healthBar.value = localPlayer.GetComponent<NetworkPlayer>().health;
            // The fill fades from red at 0 to white at 100; at 50 health it is halfway between.
            healthBarFill.color = Color.Lerp(Color.red, Color.white, healthBar.value / 100);
            medkitCountText.text = localPlayer.GetComponent<NetworkPlayer>().medkitCount.ToString();
            if (localPlayer.GetComponent<NetworkPlayer>().currentWeapon != null) {
                Weapon currWeapon = localPlayer.GetComponent<NetworkPlayer>().currentWeapon;

                weaponNameText.text = currWeapon.name;
                weaponAmmoText.text = currWeapon.currentMagazine.ToString() + "/" + currWeapon.totalBullets.ToString();
                // The crosshair is hidden while aiming; ControlManager also hides it then.
                if (!GetComponent<ControlManager>().aiming) {
                    ShowCrosshair();
                }
            } else {
                weaponNameText.text = "-";
                weaponAmmoText.text = "-/-";
                HideCrosshair();
            }
            // Each frame moves the pain overlay a share of the way toward transparent; at 60 fps
            // that is about 10 percent of the remaining alpha.
            painImage.color = Color.Lerp(painImage.color, new Color(0, 0, 0, 0), 6 * Time.deltaTime);
            damageIndicator.GetComponent<CanvasGroup>().alpha = Mathf.Lerp(damageIndicator.GetComponent<CanvasGroup>().alpha, 0, 6 * Time.deltaTime);
        }

        playersAliveCount.text = players.Length.ToString();
        playersKilledCount.text = playersKilled.ToString();

    }

    void GasManagement() {
        localGas = GameObject.FindGameObjectWithTag("Gas");

        // Si el juego sigue y no hay gas genera uno
        if (PhotonNetwork.isMasterClient && localGas == null && gasStarted == false) {
            gasStarted = true;
            StartCoroutine(SpawnGas());
        }

        // Si el gas existe se actualiza
        if (PhotonNetwork.isMasterClient && localGas != null) {
            gasStarted = true;
            Vector3 currSize = localGas.transform.localScale;
            // The scale moves toward 200 by 500 by 200 by a factor of 0.005 times deltaTime; at 60
            // fps each frame closes about 0.008 percent of the remaining gap.
            currSize = Vector3.Lerp(currSize, new Vector3(200, 500, 200), 0.005f * Time.deltaTime);
            localGas.transform.localScale = currSize;
        }
    }

    public void ResetHud() {
        hud.SetActive(true);
        pause.SetActive(false);
        death.SetActive(false);
        painImage.color = new Color(0, 0, 0, 0);
        paused = false;
    }

    public void SpawnPlayer() {
        // The integer Range excludes its upper bound, so x and z fall between -350 and 349, and
        // the player starts high above the map at a height of 500.
        Vector3 spawnPoint = new Vector3(UnityEngine.Random.Range(-350, 350), 500, UnityEngine.Random.Range(-350, 350));
        localPlayer = PhotonNetwork.Instantiate(player.name, spawnPoint, Quaternion.identity, 0);
        ResetHud();
    }

    public IEnumerator SpawnGas() {
        yield return new WaitForSeconds(60);

        Vector3 spawnPosition = new Vector3(UnityEngine.Random.Range(-200, 200), 0, UnityEngine.Random.Range(-200, 200));
        // A scene object is owned by the room rather than by this client.
        localGas = PhotonNetwork.InstantiateSceneObject(gas.name, spawnPosition, Quaternion.identity, 0, null);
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

    public void ShowMap() {
        hud.SetActive(false);
        map.SetActive(true);
        paused = true;
    }

    public void HideMap() {
        hud.SetActive(true);
        map.SetActive(false);
        paused = false;
    }

    public void Death(string username, int place) {
        hud.SetActive(false);
        pause.SetActive(false);
        death.SetActive(true);
        // The place number comes from the caller and is shown unchanged.
        deathText.text = "You has been killed by " + username + ", you placed " + place;
        GetComponent<ControlManager>().Reset();
        
        if(gameEnded == false) {
            // The NoAds key is written by IAPManager after a purchase; only whether it exists is
            // checked.
            if(PlayerPrefs.HasKey("NoAds") == false) {
                ShowRewardedAd();
            }
            gameEnded = true;
        }
    }

    public void Win() {

        hud.SetActive(false);
        pause.SetActive(false);
        win.SetActive(true);
        winText.text = "Congratulations, you are the lone survivor!";
        winPlayerInfoText.text = "You killed " + playersKilled + " Players";
        GetComponent<ControlManager>().Reset();

        if(gameEnded == false) {
            if (PlayerPrefs.HasKey("NoAds") == false) {
                ShowRewardedAd();
            }
            gameEnded = true;
        }
        
    }

    public void ShowKillFeed(string killed) {
        killFeed.gameObject.SetActive(true);
        killFeed.text = "You Killed " + killed;
        StartCoroutine(HideKillFeed());
    }

    IEnumerator HideKillFeed() {
        yield return new WaitForSeconds(5);
        killFeed.text = string.Empty;
        killFeed.gameObject.SetActive(false);
    }

    public void ShowPickupButton() {
        pickUp.SetActive(true);
    }

    public void HidePickupButton() {
        pickUp.SetActive(false);
    }

    public void ShowCrosshair() {
        crosshair.SetActive(true);
    }

    public void HideCrosshair() {
        crosshair.SetActive(false);
    }

    public IEnumerator ShowHitMarker() {
        // The marker appears 0.2 seconds after the call and then stays for 0.2 seconds through
        // HideHitMarker.
        yield return new WaitForSeconds(0.2f);
        hitMarker.SetActive(true);
        StartCoroutine(HideHitMarker());
    }

    public IEnumerator HideHitMarker() {
        yield return new WaitForSeconds(0.2f);
        hitMarker.SetActive(false);
    }

    public void ShowDamageIndicator(Vector3 direction) {
        damageIndicator.GetComponent<CanvasGroup>().alpha = 1;
        Quaternion rotation = Quaternion.LookRotation(direction);
        // The indicator's z rotation is 180 minus the yaw of the hit direction; a direction along
        // +z gives 180 degrees, and one along +x gives 90.
        Vector3 difRotation = new Vector3(0, 0, -rotation.eulerAngles.y + 180);
        damageIndicator.rotation = Quaternion.Euler(difRotation); 
    }

    public void HideHUD() {
        hud.SetActive(false);
    }

    public IEnumerator HitPlayerSound() {
        yield return new WaitForSeconds(0.2f);
        AudioSource source = GetComponent<AudioSource>();
        source.clip = hitPlayerSound;
        source.Play();
    }

    public IEnumerator HitPlayerHeadshotSound() {
        yield return new WaitForSeconds(0.2f);
        AudioSource source = GetComponent<AudioSource>();
        source.clip = hitPlayerHeadshotSound;
        source.Play();
    }

    public void PainSound() {
        AudioSource source = GetComponent<AudioSource>();
        source.clip = painSound;
        // A random pitch from 0.8 to 1 varies repeated pain sounds.
        source.pitch = UnityEngine.Random.Range(0.8f, 1);
        source.Play();
    }

    public void DamagePain() {
        painImage.color = new Color(1, 0, 0, 0.25f);
        PainSound();
    }

    /// <summary>
    /// Photon calls this after the LeaveRoom call in Disconnect completes, and the scene then
    /// returns to the menu.
    /// </summary>
    public void OnLeftRoom() {
        SceneManager.LoadScene("Menu");
    }

    public void ShowRewardedAd() {
        // If the placement isn't ready, the ad is only logged and not retried; Death and Win still
        // mark the game as ended.
        if (Advertisement.IsReady("rewardedVideo")) {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
        else {
            Debug.Log(String.Format("Ads not ready for placement '{0}'", "rewardedVideo"));
        }
    }

    private void HandleShowResult(ShowResult result) {
        switch (result) {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

}
