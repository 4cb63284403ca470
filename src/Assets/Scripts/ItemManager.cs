/*
 * Only the master client populates the level. Each object tagged as an item spawn point gets one
 * networked scene item, rare or common, rotated to a random heading.
 */
using UnityEngine;

public class ItemManager : MonoBehaviour {

    public Item[] items;
    public Item[] rareItems;

    void Start() {
        if(PhotonNetwork.isMasterClient) Generate();
    }

    void Update() {

    }

    public void Generate() {
        GameObject[] spawnPoints = GameObject.FindGameObjectsWithTag("Item Spawn Point");

        foreach(GameObject spawnPoint in spawnPoints) {
            // Random.value lies between 0 and 1, so rare items appear at roughly 40% of spawn
            // points.
            if(Random.value > 0.6f) {
                GameObject item = rareItems[Random.Range(0, rareItems.Length)].gameObject;
                // The object is instantiated by its prefab name, so each listed item's name must
                // match a prefab that Photon can load.
                GameObject newItem = PhotonNetwork.InstantiateSceneObject(item.name, spawnPoint.transform.position, spawnPoint.transform.rotation, 0, null);
                // The integer Random.Range excludes its upper bound, so the heading falls between
                // -180 and 179 degrees.
                newItem.transform.Rotate(0, Random.Range(-180, 180), 0);
            } else {
                GameObject item = items[Random.Range(0, items.Length)].gameObject;
                GameObject newItem = PhotonNetwork.InstantiateSceneObject(item.name, spawnPoint.transform.position, spawnPoint.transform.rotation, 0, null);
                newItem.transform.Rotate(0, Random.Range(-180, 180), 0);
            }
        }
    }
}
