using UnityEngine;

public class WeaponItem : MonoBehaviour
{
    public int currentMagazine;
    public int totalBullets;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
