/*
 * Marks a pickup of a given type; PickupInteract tells every client, through an RPC, to deactivate
 * the object.
 */
using UnityEngine;

public class Item : MonoBehaviour {

    public string itemName;

    public enum ItemType {
        Weapon,
        Ammo,
        Gear,
        Heal
    }

    public ItemType itemType;

    void Start() {
    }

    void Update() {
    }

    public void PickupInteract() {
        GetComponent<PhotonView>().RPC("Pickup", PhotonTargets.All);
    }

    [PunRPC]
    void Pickup() {
        gameObject.SetActive(false);
    }

}
