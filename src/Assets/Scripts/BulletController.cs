/*
 * Fires a projectile that attaches itself to the plane whose netId matches the synced senderID,
 * starts at the synced local position and rotation, and inherits that plane's velocity plus an
 * impulse. Only the instance with authority scores hits, counts bounces and asks the owning
 * PlaneController to destroy objects. A 10-second timer removes any bullet that has not run out of
 * bounces by then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class BulletController : NetworkBehaviour
{
    public int bouncesAllowed;
    public PlaneController planeController;
    private Rigidbody rigidbody;

    [SyncVar]
    public Vector3 position;
    [SyncVar]
    public Vector3 rotation;
    [SyncVar]
    public NetworkInstanceId senderID;

    public GameNetworkController gameNetworkController;

    bool isLocalObject;

    void Start()
    {
        rigidbody = gameObject.GetComponent<Rigidbody>();
        GameObject localplayer = GameObject.FindGameObjectWithTag("LocalPlayer");
        // A sender that matches the local player marks the bullet as local; otherwise the search
        // over non-local planes skips those on layer 11.
        if (localplayer != null && localplayer.GetComponent<PlaneController>().netId == senderID)
        {
            this.transform.parent = localplayer.transform;
            isLocalObject = true;
        }
        else
        {
            GameObject[] nonlocalPlayers = GameObject.FindGameObjectsWithTag("NonLocalPlayer");
            foreach (GameObject obj in nonlocalPlayers)
            {
                if (obj.gameObject.layer != 11 && obj.gameObject.GetComponent<PlaneController>().netId == senderID)
                {
                    this.transform.parent = obj.transform;
                }
            }
        }

        // Expects one branch above to have set a parent; the synced position and rotation are then
        // applied relative to that plane.
        planeController = this.transform.parent.gameObject.GetComponent<PlaneController>();
        this.transform.localPosition = position;
        this.transform.localEulerAngles = rotation;
        senderID = planeController.netId;
        // Starting from the plane's velocity keeps the bullet from falling behind a fast plane;
        // the impulse is bulletForce turned from local into world axes.
        rigidbody.velocity = planeController.rb.velocity;
        rigidbody.AddForce(this.transform.TransformDirection(planeController.bulletForce), ForceMode.Impulse);

        if (hasAuthority)
        {
            StartCoroutine(TimeKill());
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnCollisionEnter(Collision other)
    {
        if (hasAuthority)
        {
            if (other.gameObject.tag == "NonLocalPlayer")
            {
                planeController.AddScore(10, senderID);
                planeController.DestroyObjectFunc(other.gameObject);
                planeController.SpawnParticlesFunc(other.transform.position);
            }
            else if (other.gameObject.layer == 8)
            {
                if (other.gameObject.GetComponent<PlaneCollisionController>().pC.netId != senderID)
                {
                    planeController.AddScore(5, senderID);
                    planeController.SpawnParticlesFunc(transform.position);
                }
            }
            // Every authoritative collision spends one bounce, so with bouncesAllowed 2 the bullet
            // is destroyed on its third collision.
            if (bouncesAllowed > 0)
            {
                bouncesAllowed -= 1;
            }
            else
            {
                planeController.DestroyObjectFunc(this.gameObject);
            }
        }
    }
    IEnumerator TimeKill()
    {
        yield return new WaitForSeconds(10f);
        planeController.DestroyObjectFunc(this.gameObject);
    }
}
