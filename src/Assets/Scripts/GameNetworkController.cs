/*
 * Runs a loop on the server that spawns a target every 10 seconds, and routes destroy requests to
 * NetworkServer.Destroy, through a command when called on a client.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class GameNetworkController : NetworkBehaviour
{

    public GameObject targetObject;

    // Start is called before the first frame update
    void Start()
    {
        if (isServer)
        {
            StartCoroutine(SpawnObjects());
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void DestroyObjectFunc(GameObject obj)
    {
        if (isServer)
        {
            DestroyObject(obj);
        }
        else
        {
            CmdDestroyObject(obj);
        }
    }
   
    public void DestroyObject(GameObject obj)
    {
        NetworkServer.Destroy(obj);
    }

    [Command]
    void CmdDestroyObject(GameObject obj)
    {
        DestroyObject(obj);
    }

    IEnumerator SpawnObjects()
    {
        while (true)
        {
            // Integer Random.Range excludes its maximum, so x and z fall between 0 and 999, and
            // every target starts at height 1000.
            Vector3 position = new Vector3(Random.Range(0, 1000), 1000, Random.Range(0, 1000));

            GameObject newObject = Instantiate(targetObject);
            NetworkServer.Spawn(newObject);
            newObject.transform.position = position;
            newObject.transform.eulerAngles = new Vector3(0, Random.Range(0, 360), 0);
            // Each target uses this reference to destroy itself on the server.
            newObject.GetComponent<NetworkTargetController>().gameNetworkController = this;

            yield return new WaitForSeconds(10);
        }
    }
}
