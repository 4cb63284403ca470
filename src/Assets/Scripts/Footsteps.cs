/*
 * Plays networked footstep sounds. While the character controller is grounded and moving, Update
 * sends a Footstep RPC to all clients, and NextStep then blocks further steps for the walk or run
 * interval. Each client that receives it raycasts downward and plays a random concrete or grass
 * clip, chosen from the surface tag and the terrain texture.
 */
using UnityEngine;
using System.Collections;

public class Footsteps : MonoBehaviour {

    public AudioClip[] grassSteps;
    public AudioClip[] concreteSteps;

    public float walkRate;
    public float runRate;

    private float currentRate;

    private bool step;

    private CharacterController controller;
    private ControlManager control;

    void Start() {
        // Se establece el pasos como caminar y la variable actividad como verdadera
        currentRate = walkRate;
        step = true;
        controller = GetComponent<CharacterController>();
        control = GameObject.FindGameObjectWithTag("Manager").GetComponent<ControlManager>();
    }

    void Update() {
        if (control.runPressed) currentRate = runRate;
        else currentRate = walkRate;
        // The step flag allows one RPC per interval; without it an RPC would be sent every frame
        // while moving.
        if (controller.velocity.magnitude > 0 && controller.isGrounded == true && step == true) {
            GetComponent<PhotonView>().RPC("Footstep", PhotonTargets.All);
            StartCoroutine(NextStep());
        }
    }

    IEnumerator NextStep() {
        step = false;

        // currentRate is read only when the wait begins, so switching between walking and running
        // takes effect from the next step.
        yield return new WaitForSeconds(currentRate);

        step = true;
    }

    [PunRPC]
    void Footstep() {
        AudioSource source = GetComponent<AudioSource>();
        RaycastHit hit;

        // If the ray hits nothing, the clip is left unchanged and the previous step's clip plays
        // again.
        if(Physics.Raycast(transform.position, -Vector3.up, out hit)) {
            if(hit.transform.tag == "Terrain") {
                if (TerrainSurface.GetMainTexture(transform.position) == 2 || TerrainSurface.GetMainTexture(transform.position) == 3)
                    source.clip = concreteSteps[Random.Range(0, concreteSteps.Length)];
                else source.clip = grassSteps[Random.Range(0, grassSteps.Length)];
            } else {
                source.clip = concreteSteps[Random.Range(0, concreteSteps.Length)];
            }
        }

        source.minDistance = 1f;
        source.maxDistance = 10f;
        source.Play();
    }

}
