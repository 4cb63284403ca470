/*
 * Manages a networked player's two weapon slots. The public methods run only on the owner, decide
 * what should happen and broadcast RPCs. The RPC handlers then, on every client, activate the
 * matching child in weapons, deactivate all the others, set the ammo counts and record the slot.
 * Weapons and pickups are matched by name, GameObject name against Item.itemName. A dropped weapon
 * becomes a spawned pickup copy that carries its ammo in WeaponItem.
 */
using UnityEngine;

public class WeaponsManager : MonoBehaviour
{
    public GameObject currentWeapon;
    public GameObject primaryWeapon;
    public GameObject secondaryWeapon;
    public GameObject[] weapons;
    public Item[] weaponPickups;
    ControlManager control;
    PhotonView weaponsPhotonView;

    // Start is called before the first frame update
    void Start()
    {
        control = GameObject.FindGameObjectWithTag("Manager").GetComponent<ControlManager>();
        weaponsPhotonView = GetComponent<PhotonView>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// The branches are checked in order. An empty primary slot takes the weapon. Otherwise, an
    /// empty secondary slot takes a different weapon, but only if the current weapon exists and is
    /// neither firing nor reloading; if not, the pickup does nothing, because the later branches
    /// are skipped. A duplicate name adds reserve ammo on the owner only. With both slots full, the
    /// current weapon is dropped and the new one takes its slot.
    /// </summary>
    public void AddWeapon(string weaponName, int currentMagazine, int totalBullets)
    {
        if (weaponsPhotonView.isMine)
        {
            if (primaryWeapon == null)
            {
                weaponsPhotonView.RPC("AddWeapon", PhotonTargets.All, weaponName, currentMagazine, totalBullets, 0);
            }
            else if (secondaryWeapon == null && weaponName != primaryWeapon.name)
            {
                if(currentWeapon != null)
                {
                    if(!currentWeapon.GetComponent<Weapon>().shooting && !currentWeapon.GetComponent<Weapon>().reloading)
                    {
                        weaponsPhotonView.RPC("AddWeapon", PhotonTargets.All, weaponName, currentMagazine, totalBullets, 1);
                    }
                }
                
            }
            else if(primaryWeapon != null && weaponName == primaryWeapon.name)
            {
                    primaryWeapon.GetComponent<Weapon>().totalBullets += totalBullets;
            }
            else if (secondaryWeapon != null && weaponName == secondaryWeapon.name)
            {
                secondaryWeapon.GetComponent<Weapon>().totalBullets += totalBullets;
            }
            else if (currentWeapon != null && primaryWeapon != null && secondaryWeapon != null && weaponName != primaryWeapon.name && weaponName != secondaryWeapon.name)
            {
                weaponsPhotonView.RPC("DropWeapon", PhotonTargets.All, currentWeapon.name, currentWeapon.GetComponent<Weapon>().currentMagazine, currentWeapon.GetComponent<Weapon>().totalBullets);
                if (currentWeapon == primaryWeapon)
                {
                    weaponsPhotonView.RPC("AddWeapon", PhotonTargets.All, weaponName, currentMagazine, totalBullets, 0);
                }
                else if (currentWeapon == secondaryWeapon)
                {
                    weaponsPhotonView.RPC("AddWeapon", PhotonTargets.All, weaponName, currentMagazine, totalBullets, 1);
                }

            }
        }
    }

    public void SwitchWeapons()
    {
        // Swapping is blocked while the current weapon is firing or reloading.
        if (weaponsPhotonView.isMine && currentWeapon != null && !currentWeapon.GetComponent<Weapon>().shooting && !currentWeapon.GetComponent<Weapon>().reloading)
        {
            if (currentWeapon == primaryWeapon && secondaryWeapon != null)
            {
                var weapon = secondaryWeapon.GetComponent<Weapon>();
                weaponsPhotonView.RPC("EquipWeapon", PhotonTargets.All, secondaryWeapon.name, weapon.currentMagazine, weapon.totalBullets);
            }
            else if (currentWeapon == secondaryWeapon)
            {
                var weapon = primaryWeapon.GetComponent<Weapon>();
                weaponsPhotonView.RPC("EquipWeapon", PhotonTargets.All, primaryWeapon.name, weapon.currentMagazine, weapon.totalBullets);
            }


        }


    }

    /// <summary>
    /// Whichever weapon matches is activated, which triggers its OnEnable deploy animation, and
    /// every other weapon is deactivated, so at most the matched one stays visible.
    /// </summary>
    [PunRPC]
    void AddWeapon(string weaponName, int currentMagazine, int totalBullets ,int slot)
    {
        foreach (GameObject weapon in weapons)
        {
            if(weapon.name == weaponName)
            {
                control.Reset();
                weapon.SetActive(true);
                weapon.GetComponent<Weapon>().currentMagazine = currentMagazine;
                weapon.GetComponent<Weapon>().totalBullets = totalBullets;
                // Slot 0 is primary and any other value is secondary; the new weapon also becomes
                // current.
                if (slot == 0)
                {
                    primaryWeapon = weapon;
                    currentWeapon = primaryWeapon;
                }
                else
                {
                    secondaryWeapon = weapon;
                    currentWeapon = secondaryWeapon;
                }
                // Keeps NetworkPlayer's reference pointing at the active Weapon.
                transform.root.GetComponent<NetworkPlayer>().currentWeapon = currentWeapon.GetComponent<Weapon>();
            }
            else
            {
                
                weapon.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Same activation sweep as AddWeapon, but it leaves both slot fields unchanged and only moves
    /// currentWeapon.
    /// </summary>
    [PunRPC]
    void EquipWeapon(string weaponName, int currentMagazine, int totalBullets)
    {
        foreach (GameObject weapon in weapons)
        {
            if (weapon.name == weaponName)
            {
                control.Reset();
                weapon.SetActive(true);
                weapon.GetComponent<Weapon>().currentMagazine = currentMagazine;
                weapon.GetComponent<Weapon>().totalBullets = totalBullets;

                currentWeapon = weapon;
                transform.root.GetComponent<NetworkPlayer>().currentWeapon = currentWeapon.GetComponent<Weapon>();

            }
            else
            {

                weapon.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Spawns a copy of every pickup whose itemName matches, placed 0.9 units below the root's
    /// height. It passes the magazine and reserve counts on to that copy's WeaponItem.
    /// </summary>
    [PunRPC]
    void DropWeapon(string weaponName, int currentMagazine, int totalBullets)
    {
        foreach(Item weaponPickup in weaponPickups)
        {
            if (weaponPickup.itemName == weaponName)
            {
                GameObject item = Instantiate(weaponPickup.gameObject, transform.position, Quaternion.identity);
                Vector3 position = new Vector3(transform.position.x, transform.root.position.y - 0.9f, transform.position.z);
                item.transform.position = position;
                item.GetComponent<WeaponItem>().currentMagazine = currentMagazine;
                item.GetComponent<WeaponItem>().totalBullets = totalBullets;
            }
        }
    }
}
