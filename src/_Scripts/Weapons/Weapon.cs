/*
 * Runs one networked gun. Each frame it eases the aim pose and field of view, fires while the
 * local owner holds the action button, and starts a reload once the magazine is empty. Firing
 * happens only on the owner: Shot raycasts, works out damage from the bone hit and the armour
 * worn, and sends effects and damage to every client by PhotonView RPCs. The shot sound plays
 * unfiltered locally and low-passed by distance on the other clients. canShoot is the fire-rate
 * gate, cleared by NextShoot, and WeaponsManager reads shooting and reloading to block swaps and
 * pickups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Weapon : MonoBehaviour
{
    /// <summary>
    /// A shotgun fires 8 rays per trigger pull but uses only one round.
    /// </summary>
    public enum weaponType { automatic, semiAutomatic, shotgun };
    public weaponType type;
    public float range;
    public float rateOfFire;
    public int damage;
    public int force;
    public AudioClip shotSound;
    public LayerMask layer;
    public GameObject bulletHole;
    public GameObject dirtBulletHole;
    public GameObject concreteBulletHole;
    public GameObject metalBulletHole;
    public GameObject blood;
    /// <summary>
    /// x is passed to Look.Recoil with axis 0, and y bounds a random value in ±y passed with axis
    /// 1.
    /// </summary>
    public Vector2 recoil;
    /// <summary>
    /// Added as an independent uniform offset to each component of the shot direction.
    /// </summary>
    public float spread;

    public int magazineSize;
    /// <summary>
    /// Set to magazineSize in Start; WeaponsManager and Reload also assign it.
    /// </summary>
    public int currentMagazine;
    public int totalBullets;
    public float reloadTime;
    public AudioClip reloadSound;
    /// <summary>
    /// How far the first child is pushed back along local z when a shot fires.
    /// </summary>
    public float recoilFactor;
    public MeshRenderer muzzleFlash;
    public Transform weapon;
    public Vector3 aimPosition;
    public float aimFovFactor;
    /// <summary>
    /// Lerp speed per second for the aim position and field of view.
    /// </summary>
    public float aimDamping;
    public Animator weaponAnimator;
    public GameObject bulletTracer;
    public GameObject scopeCamera;
    public bool shooting;
    public bool reloading;
    

    /// <summary>
    /// Cleared for rateOfFire seconds after each shot by NextShoot.
    /// </summary>
    bool canShoot;
    RaycastHit hit;
    PhotonView weaponPhotonView;
    Vector2 currentRecoil;
    /// <summary>
    /// Half of recoil, used while aiming.
    /// </summary>
    Vector2 aimRecoil;
    Camera weaponCamera;
    float defaultFov;
    GameManager manager;
    ControlManager control;

    // Start is called before the first frame update
    void Start()
    {
        canShoot = true;
        reloading = false;
        shooting = false;
        manager = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameManager>();
        control = GameObject.FindGameObjectWithTag("Manager").GetComponent<ControlManager>();
        weaponPhotonView = GetComponent<PhotonView>();

        // The scope camera is active only on the owner's client.
        if(scopeCamera != null)
        {
            if (weaponPhotonView.isMine)
            {
                scopeCamera.SetActive(true);
            }
            else
            {
                scopeCamera.SetActive(false);
            }
        }
        weaponCamera = transform.root.GetComponent<NetworkPlayer>().weaponCamera;
        // Captured once; the aiming blend moves relative to this value.
        defaultFov = weaponCamera.fieldOfView;
        currentMagazine = magazineSize;
        currentRecoil = recoil;
        // For example, recoil (2, 1) becomes (1, 0.5) while aiming.
        aimRecoil = recoil/2;

    }

    /// <summary>
    /// Deactivating the object stops its coroutines, which could leave canShoot false or reloading
    /// true, so both gates are reset on every enable.
    /// </summary>
    private void OnEnable()
    {
        canShoot = true;
        reloading = false;
        StartCoroutine(Deploy());
    }

    IEnumerator Deploy()
    {
        weaponAnimator.SetBool("Deploy", true);
        yield return new WaitForSeconds(0.5f);
        weaponAnimator.SetBool("Deploy", false);
    }
    // Update is called once per frame
    void Update()
    {
        if (control.aiming)
        {
            // A lerp driven by deltaTime approaches the target exponentially. With damping 10 at
            // 60 fps, each frame covers about 1/6 of the remaining gap.
            weapon.localPosition = Vector3.Lerp(weapon.localPosition, aimPosition, aimDamping * Time.deltaTime);

            weaponCamera.fieldOfView = Mathf.Lerp(weaponCamera.fieldOfView, defaultFov - aimFovFactor, aimDamping * Time.deltaTime);
            currentRecoil = aimRecoil;
        }
        else
        {
            weapon.localPosition = Vector3.Lerp(weapon.localPosition, Vector3.zero, aimDamping * Time.deltaTime);
            weaponCamera.fieldOfView = Mathf.Lerp(weaponCamera.fieldOfView, defaultFov, aimDamping * Time.deltaTime);
            currentRecoil = recoil;
        }


        // Semi-automatic takes the same path as automatic here, so both fire each time the
        // cooldown ends while the button is held.
        if (control.actionPressed && canShoot && weaponPhotonView.isMine && currentMagazine >= 1)
        {
            if (type == weaponType.automatic || type == weaponType.semiAutomatic)
            {
                Shot();
                StartCoroutine(NextShoot());


                transform.root.GetComponent<Look>().Recoil(currentRecoil.x, 0);
                transform.root.GetComponent<Look>().Recoil(Random.Range(-currentRecoil.y, currentRecoil.y), 1);

                currentMagazine--;
                // At 60 fps, 100 * deltaTime is about 1.67, and Lerp clamps that to 1, so the kick
                // snaps straight to -recoilFactor.
                transform.GetChild(0).localPosition = Vector3.Lerp(transform.GetChild(0).localPosition, new Vector3(0, 0, -recoilFactor), 100 * Time.deltaTime);
                muzzleFlash.enabled = true;
                muzzleFlash.transform.Rotate(0, 0, Random.Range(-180, 180));
            }

            if (type == weaponType.shotgun)
            {
                for (int i = 0; i < 8; i++)
                {
                    Shot();
                }
                StartCoroutine(NextShoot());
                transform.root.GetComponent<Look>().Recoil(currentRecoil.x, 0);
                transform.root.GetComponent<Look>().Recoil(Random.Range(-currentRecoil.y, currentRecoil.y), 1);

                currentMagazine--;
                transform.GetChild(0).localPosition = Vector3.Lerp(transform.GetChild(0).localPosition, new Vector3(0, 0, -recoilFactor), 100 * Time.deltaTime);
                muzzleFlash.enabled = true;
                muzzleFlash.transform.Rotate(0, 0, Random.Range(-180, 180));
            }
            // The shooter hears an unfiltered sound; other clients get the distance-filtered RPC
            // version.
            LocalShotSound();
            weaponPhotonView.RPC("ShotSound", PhotonTargets.Others);
            
            
        }
        else//weapon position and kickback
        {
            // Eases the model back to rest at 10 * deltaTime and hides the flash on every frame
            // that does not fire.
            transform.GetChild(0).localPosition = Vector3.Lerp(transform.GetChild(0).localPosition, Vector3.zero, 10 * Time.deltaTime);
            muzzleFlash.enabled = false;
        }

        // Stays true during the cooldown between shots while the button is held with ammo, so
        // WeaponsManager blocks swaps during bursts.
        if(control.actionPressed && weaponPhotonView.isMine && currentMagazine >= 1)
        {
            shooting = true;
        }
        else
        {
            shooting = false;
        }

        // Automatic reload only starts when the magazine is empty and reserve rounds remain.
        if(currentMagazine <= 0 && !reloading && totalBullets >= 1 && weaponPhotonView.isMine)
        {
            StartCoroutine(Reload());

        }
        
    }

    void Shot()
    {
        // The jittered vector is not renormalised, so its length differs slightly from 1 and
        // scales the impulse below.
        Vector3 shotDirection = transform.forward;
        shotDirection.x += Random.Range(-spread, spread);
        shotDirection.y += Random.Range(-spread, spread);
        shotDirection.z += Random.Range(-spread, spread);

        if (Physics.Raycast(transform.position, shotDirection, out hit, range, layer))
        {
            weaponPhotonView.RPC("ShotTracer", PhotonTargets.All, hit.point);
            if (hit.transform.GetComponent<Rigidbody>())
            {
                hit.transform.GetComponent<Rigidbody>().AddForce(shotDirection * force, ForceMode.Impulse);
            }

            // Players are detected by the tag on the root object, while the bone is the child
            // collider that was hit.
            if (hit.transform.root.tag == "Player")
            {
                NetworkPlayer player = hit.transform.root.GetComponent<NetworkPlayer>();
                weaponPhotonView.RPC("Blood", PhotonTargets.All, hit.point, Quaternion.FromToRotation(Vector3.up, hit.normal));
                manager.StartCoroutine(manager.ShowHitMarker());
                // Targets with no health left still show blood and a hit marker, but no damage is
                // sent.
                if (player.health > 0)
                {
                    int shotDamage = 0;
                    string bone = hit.transform.name;
                    // Worked example with damage 30: head with helmet 30, head without helmet 60;
                    // torso with heavy plate 15, with chest plate (int)(30/1.2) = 25, without
                    // armour 30; any other bone 15.
                    if (hit.transform.name == "Head")
                    {
                        if (player.helmet.activeInHierarchy)
                        {
                            shotDamage = damage;
                        }
                        else
                        {
                            shotDamage = damage * 2;
                        }
                        manager.StartCoroutine(manager.HitPlayerHeadshotSound());

                    }
                    else if (hit.transform.name == "Spine" || hit.transform.name == "Middle Spine")
                    {
                        if (player.heavyChestPlate.activeInHierarchy)
                        {
                            shotDamage = damage/2;
                        }
                        else if (player.chestPlate.activeInHierarchy)
                        {
                            shotDamage = (int)(damage / 1.2f);
                        }
                        else
                        {
                            shotDamage = damage;
                        }
                            
                        manager.StartCoroutine(manager.HitPlayerSound());

                    }
                    else
                    {
                        shotDamage = damage/2;
                        manager.StartCoroutine(manager.HitPlayerSound());
                    }

                    // The kill is counted on the shooter's side, predicted from the victim's
                    // health before the Damage RPC applies.
                    if(player.health <= shotDamage)
                    {
                        manager.ShowKillFeed(player.username);

                        manager.playersKilled++;
                    }


                    // Sends the damage, the shooter's nickname, the bone, the direction and the
                    // force to every copy of the victim.
                    hit.transform.root.GetComponent<PhotonView>().RPC("Damage", PhotonTargets.All, shotDamage, weaponPhotonView.owner.NickName, bone, shotDirection, force);

                }
            }
            else
            {
                // The hit object's own tag picks which decal RPC is sent.
                if (hit.transform.tag == "Terrain")
                {
                    weaponPhotonView.RPC("DirtBulletHole", PhotonTargets.All, hit.point, Quaternion.FromToRotation(Vector3.up, hit.normal));
                }
                else if (hit.transform.tag == "Concrete")
                {
                    weaponPhotonView.RPC("ConcreteBulletHole", PhotonTargets.All, hit.point, Quaternion.FromToRotation(Vector3.up, hit.normal));
                }
                else if (hit.transform.tag == "Metal")
                {
                    weaponPhotonView.RPC("MetalBulletHole", PhotonTargets.All, hit.point, Quaternion.FromToRotation(Vector3.up, hit.normal));
                }
                else
                {
                    weaponPhotonView.RPC("BulletHole", PhotonTargets.All, hit.point, Quaternion.FromToRotation(Vector3.up, hit.normal));
                }
                
            }
        }
        else
        {
            // On a miss, the tracer ends at range/5 along the weapon's local forward with fresh
            // spread. For example, range 100 gives a point about 20 units out, converted to world
            // space by TransformPoint.
            Vector3 destination = Vector3.forward;
            destination.x += Random.Range(-spread, spread);
            destination.y += Random.Range(-spread, spread);
            destination.z += Random.Range(-spread, spread);
            weaponPhotonView.RPC("ShotTracer", PhotonTargets.All, transform.TransformPoint(destination * (range / 5)));
        }
    }

    void LocalShotSound()
    {
        AudioSource source = GetComponent<AudioSource>();
        AudioLowPassFilter filter = GetComponent<AudioLowPassFilter>();

        filter.enabled = false;
        source.clip = shotSound;
        source.pitch = Random.Range(0.8f, 1f);
        source.minDistance = 1;
        source.maxDistance = 250;
        source.Play();
    }

    /// <summary>
    /// Runs on the other clients. Because Lerp clamps t, closer than 50 units the cutoff is 6000
    /// Hz, beyond 500 it is 600 Hz, and at 275 it is 3300 Hz.
    /// </summary>
    [PunRPC]
    void ShotSound()
    {
        
        AudioSource source = GetComponent<AudioSource>();
        AudioLowPassFilter filter = GetComponent<AudioLowPassFilter>();

        filter.enabled = true;
        source.clip = shotSound;
        source.pitch = Random.Range(0.8f,1f);
        source.minDistance = 50;
        source.maxDistance = 500;

        // Distance is measured from the receiving client's local player, taken from GameManager.
        float distance = Vector3.Distance(manager.localPlayer.transform.position, transform.position);
        float minLowPass = 6000;
        float maxLowPass = 600;

        filter.cutoffFrequency = Mathf.Clamp(filter.cutoffFrequency, minLowPass, maxLowPass);

        float linearDistance = (distance - source.minDistance) / (source.maxDistance - source.minDistance);

        filter.cutoffFrequency =  Mathf.Lerp(minLowPass, maxLowPass, linearDistance);
        Debug.Log(distance.ToString());
        source.Play();
        
        
    }

    /// <summary>
    /// The line starts at this client's muzzle and stays for 2 seconds.
    /// </summary>
    [PunRPC]
    void ShotTracer(Vector3 destination)//local tracer
    {
        GameObject dashLine = Instantiate(bulletTracer);
        LineRenderer line = dashLine.GetComponent<LineRenderer>();
        line.SetPosition(0, muzzleFlash.transform.position);

        line.SetPosition(1, destination);
        Destroy(dashLine, 2);

    }

    [PunRPC]
    void ReloadSound()
    {
        AudioSource source = GetComponent<AudioSource>();
        AudioLowPassFilter filter = GetComponent<AudioLowPassFilter>();

        filter.enabled = false;
        source.clip = reloadSound;
        source.minDistance = 1;
        // Audible only within about 10 units.
        source.maxDistance = 10;
        source.Play();
        
    }

    /// <summary>
    /// Each decal gets a random scale of 0.8 to 1.2 and a random spin about its local up axis,
    /// which points along the surface normal, and is removed after 5 seconds.
    /// </summary>
    [PunRPC]
    void BulletHole(Vector3 position, Quaternion rotation)
    {
        GameObject hole = Instantiate(bulletHole, position, rotation);
        hole.transform.localScale *= Random.Range(0.8f, 1.2f);
        hole.transform.Rotate(0, Random.Range(-180, 180), 0);
        Destroy(hole, 5);
    }

    [PunRPC]
    void DirtBulletHole(Vector3 position, Quaternion rotation)
    {
        // Dirt and concrete decals scale 1 to 2 times instead.
        GameObject hole = Instantiate(dirtBulletHole, position, rotation);
        hole.transform.localScale *= Random.Range(1f, 2f);
        hole.transform.Rotate(0, Random.Range(-180, 180), 0);
        Destroy(hole, 5);
    }

    [PunRPC]
    void ConcreteBulletHole(Vector3 position, Quaternion rotation)
    {
        GameObject hole = Instantiate(concreteBulletHole, position, rotation);
        hole.transform.localScale *= Random.Range(1f, 2f);
        hole.transform.Rotate(0, Random.Range(-180, 180), 0);
        Destroy(hole, 5);
    }

    [PunRPC]
    void MetalBulletHole(Vector3 position, Quaternion rotation)
    {
        GameObject hole = Instantiate(metalBulletHole, position, rotation);
        hole.transform.localScale *= Random.Range(0.8f, 1.2f);
        hole.transform.Rotate(0, Random.Range(-180, 180), 0);
        Destroy(hole, 5);
    }

    [PunRPC]
    void Blood(Vector3 position, Quaternion rotation)
    {
        GameObject bloodEffect = Instantiate(blood, position, rotation);

        Destroy(bloodEffect, 1);

    }
    /// <summary>
    /// rateOfFire is the delay between shots in seconds, so 0.1 gives 10 shots per second.
    /// </summary>
    IEnumerator NextShoot()
    {
        canShoot = false;
        yield return new WaitForSeconds(rateOfFire);
        canShoot = true;
    }

    /// <summary>
    /// The loaded rounds go back into the reserve first, so none are lost. For example, with a
    /// 30-round magazine, 5 loaded and 40 in reserve, the reserve becomes 45, then after reloadTime
    /// there are 30 loaded and 15 in reserve. The magazine stays at 0 while waiting, so Update
    /// cannot fire.
    /// </summary>
    public IEnumerator Reload()
    {
        reloading = true;
        weaponAnimator.SetBool("Reload", true);
        weaponPhotonView.RPC("ReloadSound", PhotonTargets.All);

        totalBullets += currentMagazine;
        currentMagazine = 0;

        yield return new WaitForSeconds(reloadTime);

        reloading = false;
        canShoot = true;
        weaponAnimator.SetBool("Reload", false);
        // With less than a full magazine left in reserve, everything is loaded and the reserve
        // drops to 0.
        if(totalBullets < magazineSize)
        {
            currentMagazine = totalBullets;
            totalBullets = 0;
        }
        else
        {
            currentMagazine = magazineSize;
            totalBullets -= magazineSize;
        }
    }
}
