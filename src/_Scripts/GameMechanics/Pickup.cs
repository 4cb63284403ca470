/*
 * Casts a ray forward from this object every frame to show the game manager's pickup button only
 * while it hits an object tagged "Item". PickupItem then acts on the stored hit: weapons go to the
 * WeaponsManager on the first child when that child's PhotonView is locally owned, while gear and
 * heals are sent as RPCs to all clients through the root's PhotonView.
 */
using UnityEngine;
 
 
    public class Pickup : MonoBehaviour
    {
        public float range;
        public LayerMask layer;
        /// <summary>
        /// Filled by Physics.Raycast in Update and read later by PickupItem.
        /// </summary>
        RaycastHit hit;
    
        private GameManager manager;
        private PhotonView photonView;
        private PhotonView weaponsView;

        void Start()
        {
            // Needs a scene object tagged "Manager" carrying a GameManager.
            manager = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameManager>();
            photonView = transform.root.GetComponent<PhotonView>();
            weaponsView = transform.GetChild(0).GetComponent<PhotonView>();
        }

        void Update()
        {

            
            if (Physics.Raycast(transform.position, transform.forward, out hit, range, layer))
            {
                if (hit.transform.tag == "Item")
                {
                    manager.ShowPickupButton();
                }
                else
                {
                    manager.HidePickupButton();
                }
            }
            else
            {
                manager.HidePickupButton();

            }

            
        }

        public void PickupItem()
        {
            Item item = hit.transform.GetComponent<Item>();
            // Runs before the ownership checks, so it happens for every item type and owner.
            item.PickupInteract();

            if (item.itemType == Item.ItemType.Weapon && weaponsView.isMine)
            {
                
                WeaponItem weaponItem = item.GetComponent<WeaponItem>();
                transform.GetChild(0).GetComponent<WeaponsManager>().AddWeapon(item.itemName, weaponItem.currentMagazine, weaponItem.totalBullets);
            }
            else if (item.itemType == Item.ItemType.Gear && photonView.isMine)
            {
                photonView.RPC("EquipGear", PhotonTargets.All, item.itemName);
            }
            else if (item.itemType == Item.ItemType.Heal && photonView.isMine)
            {
                photonView.RPC("AddHeal", PhotonTargets.All, item.itemName);
            }
        }
    }
