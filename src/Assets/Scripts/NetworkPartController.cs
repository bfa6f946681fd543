using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkPartController : NetworkBehaviour
{

    public NetworkInstanceId parentNetID;
    public float waitForCollisions;  //The wait time for the part to be able to interact with other parts
    public bool selfColliding;
    public PlaneController planeController;
    public GameNetworkController game;

    
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(CollisionWait());
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// The server destroys directly, and clients ask the server through the Command.
    /// </summary>
    void DestroyObjectGlobal(GameObject obj)
    {
        if (isServer)
        {
            DestroyObjectLocal(obj);
        }
        else
        {
            CmdDestroyObject(obj);
        }
    }
    void DestroyObjectLocal(GameObject obj)
    {
        NetworkServer.Destroy(obj);
    }
    [Command]
    void CmdDestroyObject(GameObject obj)
    {
        DestroyObjectLocal(obj);
    }

    /// <summary>
    /// After waitForCollisions seconds selfColliding is set, and 100 seconds later the part is
    /// removed network-wide. The total lifetime is waitForCollisions + 100.
    /// </summary>
    IEnumerator CollisionWait() //used to stop body parts from colliding with eachother, should let them collide with others once the time is up
    {
        yield return new WaitForSeconds(waitForCollisions);
        selfColliding = true;
        yield return new WaitForSeconds(100);
        DestroyObjectGlobal(this.gameObject); 
    }
}
