/*
 * Keeps a network-synchronized list of per-plane stats (alive flag, an attached flag and a cut
 * value for each of five parts, and a score) and applies entries to the matching planes. On the
 * server, Start seeds the list from the planes tagged NonLocalPlayer plus this object. Update then
 * adds a default entry for any tagged plane not yet listed. UpdatePlayerSettings replaces a
 * plane's entry by removing it and appending the new one, either directly on the server or through
 * a command from a client. Appends reach OnListChanged through the callback set in Start, so
 * replacements are applied the same way as new entries.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class ServerController : NetworkBehaviour
{
	public NetworkInstanceId thisNetID;
    public PlaneController planeController;

    private void Start()
    {
        // The callback is hooked before any entries are added, so the entries added below also
        // reach OnListChanged.
        _syncPlayerStats.Callback = OnListChanged;

        planeController = gameObject.GetComponent<PlaneController>();
        thisNetID = planeController.netId;

        List<GameObject> objects = new List<GameObject>(GameObject.FindGameObjectsWithTag("NonLocalPlayer"));
        // Appended so this object's own plane gets an entry alongside the tagged ones.
        objects.Add(gameObject);

        foreach (GameObject obj in objects.ToArray())
        {
            // Only the server writes to the list, so on clients this loop does nothing.
            if (isServer)
            {
                // Objects on layer 11 are skipped here and in Update.
                if (obj.layer != 11)
                {
                    PlaneController pC = obj.GetComponent<PlaneController>();

                    // Copies each part's current attached and cut state from its
                    // PlaneCollisionController. The parts go in the order eL, body, propellorTR,
                    // wing, rudder, which matches the pairs eA/eC through rA/rC.
                    AddPlayer(_syncPlayerStats, pC.netId, true,
                        pC.eL.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                        pC.eL.gameObject.GetComponent<PlaneCollisionController>().cut,
                        pC.body.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                        pC.body.gameObject.GetComponent<PlaneCollisionController>().cut,
                        pC.propellorTR.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                        pC.propellorTR.gameObject.GetComponent<PlaneCollisionController>().cut,
                        pC.wing.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                        pC.wing.gameObject.GetComponent<PlaneCollisionController>().cut,
                        pC.rudder.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                        pC.rudder.gameObject.GetComponent<PlaneCollisionController>().cut,
                        pC.scoreLocal);
                }
            }
        }


    }

    /// <summary>
    /// Polls every frame for tagged planes that appeared after Start.
    /// </summary>
    private void Update()
    {
        List<GameObject> objects = new List<GameObject>(GameObject.FindGameObjectsWithTag("NonLocalPlayer"));

        int i = 0;
        foreach (GameObject obj in objects.ToArray())
        {
            PlaneController pC = obj.GetComponent<PlaneController>();
            if (obj.layer != 11)
            {
                // This linear scan by playerID keeps Update from adding a second entry for a plane
                // that is already listed.
                if (!_syncPlayerStats.ToList().Any(x => x.playerID == pC.netId))
                {
                    if (isServer)
                    {
                        // A newly seen plane starts alive, with all five parts attached, each cut
                        // at 0, and its current local score.
                        AddPlayer(_syncPlayerStats, pC.netId, true, true, 0, true, 0, true, 0, true, 0, true, 0, pC.scoreLocal);
                    }
                }


            }
            i++;
        }

    }

    [Command]
    void CmdAddPlayer(SyncListPlayerStatList sL, NetworkInstanceId idIn, bool aliveIn, bool eAIN, float eCIN, bool bAIN, float bCIN, bool pAIN, float pCIN, bool wAIN, float wCIN, bool rAIN, float rCIN, int scoreIn)
    {
        AddPlayer(sL, idIn, aliveIn, eAIN, eCIN, bAIN, bCIN, pAIN, pCIN, wAIN, wCIN, rAIN, rCIN, scoreIn);
    }

    /// <summary>
    /// Builds one entry from the field pairs and appends it to sL. There is no duplicate check
    /// here; callers do that themselves.
    /// </summary>
    void AddPlayer(SyncListPlayerStatList sL, NetworkInstanceId idIn, bool aliveIn, bool eAIN, float eCIN, bool bAIN, float bCIN, bool pAIN, float pCIN, bool wAIN, float wCIN, bool rAIN, float rCIN, int scoreIn)
    {
        PlayerStatList playerStatList = new PlayerStatList
        {
            playerID = idIn,
            isAlive = aliveIn,
            eA = eAIN,
            eC = eCIN,

            bA = bAIN,
            bC = bCIN,

            pA = pAIN,
            pC = pCIN,

            wA = wAIN,
            wC = wCIN,

            rA = rAIN,
            rC = rCIN,

            score = scoreIn

        };
        // Appending to the sync list on the server replicates the entry and produces an OP_ADD
        // change.
        sL.Add(playerStatList);
    }

    [Command]
    void CmdUpdatePlayerSettings(PlayerStatList pSL)
    {
        PlayerSettingsUpdateFunc(pSL);
    }

    void PlayerSettingsUpdateFunc(PlayerStatList playerStatList ) 
    {
        // Find returns a default struct when no entry has this playerID. IndexOf then gives -1,
        // and the stats are simply appended.
        int i = _syncPlayerStats.IndexOf(_syncPlayerStats.ToList().Find(x => x.playerID == playerStatList.playerID));
        if (i > -1)
        {
            _syncPlayerStats.RemoveAt(i);
        }



        // Removing and re-adding, rather than assigning in place, moves the entry to the end. It
        // also makes the change arrive as OP_ADD, the only operation OnListChanged handles.
        _syncPlayerStats.Add(playerStatList);
    }

    /// <summary>
    /// Other scripts call this entry point. The server edits the list directly, while a client asks
    /// the server to make the change.
    /// </summary>
    public void UpdatePlayerSettings(PlayerStatList _pSL)
    {
        if (isServer)
        {
            PlayerSettingsUpdateFunc(_pSL);
        }
        else
        {
            CmdUpdatePlayerSettings(_pSL);
        }
    }

    //applies an added entry of the synced player stats to the plane it belongs to
    void OnListChanged(SyncListPlayerStatList.Operation op, int index)
    {
        if (op != SyncListPlayerStatList.Operation.OP_ADD)
        {
            return;
        }
        PlayerStatList stats = _syncPlayerStats[index];
        // Looks up the plane by network id in this client's scene; if it isn't spawned here, the
        // entry is ignored.
        GameObject player = ClientScene.FindLocalObject(stats.playerID);
        if (player == null)
        {
            return;
        }
        PlaneController pC = player.GetComponent<PlaneController>();
        pC.scoreLocal = stats.score;
        pC.isAlive = stats.isAlive;

        //the local plane's parts hold their own state
        if (!pC.isLocalPlayer)
        {
            // Each part receives its own attached/cut pair from the entry.
            ApplyPart(pC.eL, stats.eA, stats.eC);
            ApplyPart(pC.body, stats.bA, stats.bC);
            ApplyPart(pC.propellorTR, stats.pA, stats.pC);
            ApplyPart(pC.wing, stats.wA, stats.wC);
            ApplyPart(pC.rudder, stats.rA, stats.rC);
        }
    }

    /// <summary>
    /// Sets the part's collision state and also writes the cut into the material's _Cutoff
    /// property, so the synced value changes how the part renders.
    /// </summary>
    void ApplyPart(Component part, bool attached, float cut)
    {
        PlaneCollisionController partController = part.GetComponent<PlaneCollisionController>();
        partController.isAttached = attached;
        partController.cut = cut;
        part.GetComponent<Renderer>().material.SetFloat("_Cutoff", cut);
    }

    /// <summary>
    /// SerializeItem and DeserializeItem must write and read the same fields in the same order and
    /// types, or every later field is misread.
    /// </summary>
    public class SyncListPlayerStatList : SyncListStruct<PlayerStatList>
    {
        public override void SerializeItem(NetworkWriter writer, PlayerStatList item)
        {

            writer.Write(item.playerID);
            writer.Write(item.isAlive);

            writer.Write(item.eA);
            writer.Write(item.eC);

            writer.Write(item.bA);
            writer.Write(item.bC);

            writer.Write(item.pA);
            writer.Write(item.pC);

            writer.Write(item.wA);
            writer.Write(item.wC);

            writer.Write(item.rA);
            writer.Write(item.rC);

            // Score is sent as a packed unsigned value. Casting through uint keeps the bits, so a
            // negative score such as -1 goes over the wire as 4294967295.
            writer.WritePackedUInt32((uint)item.score);
        }

        public override PlayerStatList DeserializeItem(NetworkReader reader)
        {
            NetworkInstanceId playerIDIn = reader.ReadNetworkId();
            bool isAliveIn = reader.ReadBoolean();

            bool eAIn = reader.ReadBoolean();
            float eCIn = reader.ReadSingle();

            bool btAIn = reader.ReadBoolean();
            float btCIn = reader.ReadSingle();

            bool ppAIn = reader.ReadBoolean();
            float ppCIn = reader.ReadSingle();

            bool wAIn = reader.ReadBoolean();
            float wCIn = reader.ReadSingle();

            bool rAIn = reader.ReadBoolean();
            float rCIn = reader.ReadSingle();

            // The cast back restores the original int, so that 4294967295 becomes -1 again.
            int scoreIn = (int)reader.ReadPackedUInt32();

            PlayerStatList pL = new PlayerStatList
            {
                playerID = playerIDIn,
                isAlive = isAliveIn,

                eA = eAIn,
                eC = eCIn,

                bA = btAIn,
                bC = btCIn,

                pA = ppAIn,
                pC = ppCIn,

                wA = wAIn,
                wC = wCIn,

                rA = rAIn,
                rC = rCIn,

                score = scoreIn

            };

            return pL;

        }
    }

    public SyncListPlayerStatList _syncPlayerStats = new SyncListPlayerStatList();

    /// <summary>
    /// Per-plane entry: each part has an attached flag (the A field) and a cut value (the C field),
    /// plus the plane's alive flag and score.
    /// </summary>
    public struct PlayerStatList
    {
        public NetworkInstanceId playerID;
        public bool isAlive;

        public bool eA;
        public float eC;

        public bool bA;
        public float bC;

        public bool pA;
        public float pC;

        public bool wA;
        public float wC;

        public bool rA;
        public float rC;

        public int score;
    }

}
