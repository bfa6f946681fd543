/*
 * Tracks damage for one plane part and reacts to its collisions, but only on the local player's
 * copy while the part is still attached. Each part keeps its own health; a counted hit lowers it,
 * fades the part's material through "_Cutoff", scales the matching flight multiplier on the
 * PlaneController, and sends every sibling part's attached state and cut value through the
 * ServerController. Start must run before any collision, because it fills the sibling and
 * indicator dictionaries that later lookups use. Destroying the Body also destroys every attached
 * sibling part, and PlaneRespawned restores a part to full health.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using UnityEngine.UI;

public class PlaneCollisionController : MonoBehaviour {

	public PlaneController pC;
	public ServerController sC;
	/// <summary>
	/// Full health is 10; the cut value and every multiplier divide by 10, so they run from 0 to 1.
	/// </summary>
	float health = 10.0f;
	public float cut;
	public Vector3 rot;
	public CameraController cam;
	public GameObject networkReplace;
	public bool isAttached = true;
	Renderer renderer;
	public Text propInd;
	public Text bodyInd;
	public Text wingInd;
	public Text rudInd;
	public Text elInd;
	public bool acceptCollisions = true;
	/// <summary>
	/// Keyed by GameObject name, so sibling parts must be named "Elevator", "Rudder", "Body",
	/// "Wing" and "Propellor" for the stat messages below; Add throws on two siblings with the same
	/// name.
	/// </summary>
	public Dictionary<string, PlaneCollisionController> partControllersDict = new Dictionary<string, PlaneCollisionController>();
	public Dictionary<string, Text> healthIndicatorsDict = new Dictionary<string, Text>();

	// Use this for initialization
	void Start () {
		rot = transform.localEulerAngles;
		pC = GetComponentInParent<PlaneController> ();
		sC = GetComponentInParent<ServerController>();
		renderer = GetComponent<Renderer>();
		// GetComponentsInChildren includes this part itself, so each part's dictionary also holds
		// its own entry.
		foreach (PlaneCollisionController p in transform.parent.gameObject.GetComponentsInChildren<PlaneCollisionController>())
		{
			partControllersDict.Add (p.transform.name, p);
		}
		healthIndicatorsDict.Add ("Wing", wingInd);
		healthIndicatorsDict.Add ("Rudder", rudInd);
		healthIndicatorsDict.Add ("Elevator", elInd);
		healthIndicatorsDict.Add ("Body", bodyInd);
		healthIndicatorsDict.Add ("Propellor", propInd);
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnCollisionEnter(Collision other)
	{
		if (pC.isLocalPlayer && isAttached) {
 
			pC.SpawnParticlesFunc (transform.position);

			//Ignore colission if it's triggered by this player
			bool selfHit = true;
			//Check if person getting hit was shot or not.
			bool shotCollision = false;
			// Layer 10 objects carry a NetworkPartController. A detached part from another plane
			// counts as a hit, and this plane's own part counts only while its selfColliding flag
			// is set.
			if (other.gameObject.layer == 10) {
				NetworkPartController otherPartController = other.gameObject.GetComponent<NetworkPartController> ();
				if (otherPartController.parentNetID != pC.netId) {
					selfHit = true;
				} else {
					if (otherPartController.selfColliding) {
						selfHit = true;
					} else {
						selfHit = false;
						Debug.Log ("Hit own object");
					}
				}
			} else {
				// Layer 9 objects carry a BulletController, and this player's own bullets are
				// ignored. Any other layer counts as a hit but is not a shot.
				if (other.gameObject.layer == 9) {
					shotCollision = true;
					NetworkInstanceId playerID = pC.netId;
					if (other.gameObject.GetComponent<BulletController> ().senderID == playerID) {
						selfHit = false;
					} else {
						selfHit = true;
					}
				} else {
					selfHit = true;
				}
			}

			if (selfHit) {

				// The integer overload of Random.Range excludes its maximum, so each hit removes 1
				// or 2 health.
				health -= UnityEngine.Random.Range (1, 3);
				// A collision that is not a shot destroys the part at once, whatever its health.
				if (health <= 0 || !shotCollision) {

					health = 0.0f;
					healthIndicatorsDict [transform.name].text = transform.name + ": " + health.ToString ();

					// At health 0 the cut is 1, which fully cuts the part away in the material.
					cut = 1 - health / 10;
					renderer.material.SetFloat ("_Cutoff", cut);

					if (transform.name != "Body") {
						DestroyedNotBody ();
						isAttached = false;
						sC.UpdatePlayerSettings (new ServerController.PlayerStatList () {playerID = sC.netId, isAlive = true, 
							eA = partControllersDict ["Elevator"].isAttached, eC = partControllersDict ["Elevator"].cut, rA = partControllersDict ["Rudder"].isAttached, rC = partControllersDict ["Rudder"].cut,
							bA = partControllersDict ["Body"].isAttached, bC = partControllersDict ["Body"].cut, wA = partControllersDict ["Wing"].isAttached,  wC = partControllersDict ["Wing"].cut,
							pA = partControllersDict ["Propellor"].isAttached, pC = partControllersDict ["Propellor"].cut, score = pC.scoreLocal } );
					} else {
						DestroyedBody ();
						isAttached = false;
						sC.UpdatePlayerSettings (new ServerController.PlayerStatList () {playerID = sC.netId, isAlive = false, eA = false, rA = false, bA = false, wA = false, 
							pA = false, score = pC.scoreLocal } );
					}

				} else {
					// For example, a shot taking 10 down to 8 gives a cut of 0.2 and scales the
					// part's control to 0.8 of its initial value.
					cut = 1 - health / 10;
					healthIndicatorsDict [transform.name].text = transform.name + ": " + health.ToString ();
					renderer.material.SetFloat ("_Cutoff", cut);
					if (transform.name == "Elevator") {
						pC.pitchMult = pC.initPitch * (health / 10);
					} else if (transform.name == "Propellor") {
						pC.throttleMultiplier = pC.initThrottle * (health / 10);
					} else if (transform.name == "Wing") {
						pC.wingGone = true;
						pC.liftMultiplier = pC.initLift * (health / 10);
						pC.rollMult = pC.initRoll * (health / 10);
						// The roll offset range widens as health drops: at health 8 it is ±10, and
						// at health 2 it is ±40.
						pC.rollOffset = UnityEngine.Random.Range (-(50-health*5), (50-health*5));
					} else if (transform.name == "Rudder") {
						pC.yawMult = pC.initYaw * (health / 10);
					}

					sC.UpdatePlayerSettings (new ServerController.PlayerStatList () {playerID = sC.netId, isAlive = true, 
						eA = partControllersDict ["Elevator"].isAttached, eC = partControllersDict ["Elevator"].cut, rA = partControllersDict ["Rudder"].isAttached, rC = partControllersDict ["Rudder"].cut,
						bA = partControllersDict ["Body"].isAttached, bC = partControllersDict ["Body"].cut, wA = partControllersDict ["Wing"].isAttached,  wC = partControllersDict ["Wing"].cut,
						pA = partControllersDict ["Propellor"].isAttached, pC = partControllersDict ["Propellor"].cut, score = pC.scoreLocal } );
				}
			}	
		}

	}

	void DestroyedBody()
	{
		pC.throttleMultiplier = 0.0f;
		pC.liftMultiplier = 0.0f;
		pC.pitchMult = 0.0f;
		pC.rollMult = 0.0f;
		pC.yawMult = 0.0f;
		pC.rb.isKinematic = true;
		cam.isCrashed = true;

		//Find other non-body components and set the variables accordingly
		foreach (Transform child in transform.parent.transform)
		{
			// These names are skipped, and children without a PlaneCollisionController are passed
			// over.
			if (child.name != "Body" && child.name != "Main Camera" && child.name != "Canvas") {
				PlaneCollisionController tmpCont = child.GetComponent<PlaneCollisionController>();
				if (tmpCont != null && tmpCont.isAttached) {
					tmpCont.health = 0;
					// Writes this Body's health, already 0 at this point, into the child's
					// indicator.
					healthIndicatorsDict [child.transform.name].text = child.transform.name + ": " + health.ToString ();
					tmpCont.isAttached = false;
					tmpCont.DestroyedNotBody ();
				} 
			}
		}
		// The true flag marks the body's spawn request, and the detached parts pass false.
		pC.CmdSpawnObjects (name, transform.position, transform.rotation, true, pC.gameObject, cut);
	}

	void DestroyedNotBody()
	{
		if (transform.name == "Elevator") {
			pC.elGone = true;
			// Elevator and Wing divide the current lift, so if both are lost their effects
			// compound.
			pC.liftMultiplier = pC.liftMultiplier / 2;
			pC.pitchMult = 0.0f;
		} else if (transform.name == "Propellor") {
			pC.throttleMultiplier = 0.0f;
		} else if (transform.name == "Wing") {
			pC.wingGone = true;
			pC.liftMultiplier = pC.liftMultiplier / 1000.0f;
			pC.rollOffset = UnityEngine.Random.Range (-100f, 100f);
			pC.rollMult = 0.0f;
		} else if (transform.name == "Rudder") {
			pC.rudderGone = true;
		}
		pC.CmdSpawnObjects (name, transform.position, transform.rotation, false, pC.gameObject, cut);
	}

	public void PlaneRespawned()
	{
		// Resets only this part's state; the PlaneController multipliers changed above are not
		// restored here.
		health = 10.0f;
		cut = 0.0f;
		healthIndicatorsDict [transform.name].text = transform.name + ": " + health.ToString ();
		renderer.material.SetFloat ("_Cutoff", 0.0f);
		isAttached = true;
	}


}
