/*
 * Holds the on-screen control state that the player scripts read: press and release handlers set
 * and clear flags, with running blocked while aiming or acting, and acting and aiming blocked
 * while running. Each frame it caches the local NetworkPlayer, copies the pause flag from the
 * scene's GameManager or LobbyManager, and shows or hides the crosshair from the aiming flag. The
 * remaining handlers pass reload, pickup, weapon switch and medkit requests on to the local
 * player's components.
 */
using UnityEngine;

public class ControlManager : MonoBehaviour {

    public bool actionPressed = false;
    public bool runPressed = false;
    public bool jumpPressed = false;
    public bool aiming = false;
    public bool paused = false;

    public RectTransform joystick;

    private GameManager manager;
    private LobbyManager lobby;
    private NetworkPlayer player;

    void Start() {
        // Each manager is looked up on this same object, and a missing one leaves its field null,
        // so Update uses whichever of the two the scene has.
        if (this.GetComponent<GameManager>() != null) manager = this.GetComponent<GameManager>();
        if (this.GetComponent<LobbyManager>() != null) lobby = this.GetComponent<LobbyManager>();
    }

    void Update() {
        // The player reference is cached once the GameManager has spawned it; in the lobby it
        // stays null.
        if (manager != null && player == null && manager.localPlayer != null) player = manager.localPlayer.GetComponent<NetworkPlayer>();
        if (manager != null) paused = manager.paused;
        else if (lobby != null) paused = lobby.paused;

        if (this.GetComponent<GameManager>() != null) {
            if (aiming == true) manager.HideCrosshair();
            else manager.ShowCrosshair();
        }

        // Quitar la puntería si el arma se está recargando
        if (player != null && player.currentWeapon != null && player.currentWeapon.GetComponent<Weapon>().reloading == true) {
            // This runs every frame, so aiming stays off for the whole reload even if Aim turns it
            // on again.
            aiming = false;
        }
    }

    /// <summary>
    /// GameManager calls this on death and on win, so no button stays held after the HUD is hidden.
    /// </summary>
    public void Reset() {
        actionPressed = false;
        runPressed = false;
        jumpPressed = false;
        aiming = false;
    }

    public void ActionPress() {
        // Acting needs the run button to be released first, so the two never start together.
        if(!runPressed) actionPressed = true; // Primero se debe soltar el botón de shift
    }

    public void ActionRelease() {
        actionPressed = false;
    }

    public void RunPress() {
        // Si no se está apuntando y no se están aplicando acciones, se puede correr
        if (!aiming && !actionPressed) runPressed = true;
    }

    public void RunRelease() {
        runPressed = false;
    }

    public void JumpPress() {
        jumpPressed = true;
    }

    public void JumpRelease() {
        jumpPressed = false;
    }

    // Alternar la visión de la mira del arma equipada del jugador
    public void Aim() {
        if (manager.localPlayer.GetComponent<NetworkPlayer>().currentWeapon != null) {
            if (aiming == true) aiming = false;
            else {
                // Aiming can start only while not running, but it can always be stopped.
                if(!runPressed) aiming = true;
            }
        }
    }

    public void Reload() {
        // A reload starts only when the magazine is below capacity, spare bullets remain, and the
        // weapon is neither reloading nor shooting; for example, a full 30/30 magazine does
        // nothing.
        if (player.currentWeapon != null && player.currentWeapon.GetComponent<Weapon>().currentMagazine < player.currentWeapon.GetComponent<Weapon>().magazineSize &&
                player.currentWeapon.GetComponent<Weapon>().totalBullets > 0 && player.currentWeapon.GetComponent<Weapon>().reloading == false &&
                player.currentWeapon.GetComponent<Weapon>().shooting == false) { // Si se puede recargar el arma...
            player.currentWeapon.GetComponent<Weapon>().StartCoroutine("Reload");
        }
    }

    public void Pickup() {
        player.playerCamera.GetComponent<Pickup>().PickupItem();
    }

    public void SwitchWeapons() {
        // Weapon switching and medkit use work only on the player object this client controls.
        if(player.GetComponent<PhotonView>().isMine)
            player.playerCamera.transform.GetChild(0).GetComponent<WeaponsManager>().SwitchWeapons();
    }

    public void Medkit() {
        if(player.GetComponent<PhotonView>().isMine && player.medkitCount > 0) {
            player.GetComponent<PhotonView>().RPC("Medkit", PhotonTargets.All, 20);
        }
    }

}
