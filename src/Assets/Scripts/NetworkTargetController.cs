/*
 * Moves a spawned target by pushing it along its local x axis every physics step with a slight
 * random spin, syncs its velocity, and removes it after 120 seconds unless it collides first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkTargetController : NetworkBehaviour
{
    public Vector3 movementForce = new Vector3(30, 0, 0);
    public Rigidbody rb;
    Vector3 rotForce;
    [SyncVar]
    public Vector3 velocities;
    public GameNetworkController gameNetworkController;
    Coroutine timeDestroyRoutine;

    // Start is called before the first frame update
    void Start()
    {
        // Spin torque around y is drawn once per target from the range -0.01 to 0.01.
        rotForce = new Vector3(0, Random.Range(-.01f, .01f), 0);
        rb = GetComponent<Rigidbody>();
        timeDestroyRoutine = StartCoroutine(TimeDestroy());
    }

    void FixedUpdate()
    {
        rb.AddTorque(rotForce);
        rb.AddRelativeForce(movementForce, ForceMode.Impulse);
    }

    // Update is called once per frame
    void Update()
    {
        velocities = rb.velocity;
    }

    void OnCollisionEnter(Collision other)
    {
        // Any collision cancels the timed removal for good.
        StopCoroutine(timeDestroyRoutine);
    }
    IEnumerator TimeDestroy()
    {
        yield return new WaitForSeconds(120f);
        gameNetworkController.DestroyObject(this.gameObject);
    }
}
