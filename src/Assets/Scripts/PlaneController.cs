using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

//plane controller controls the player movement, ascent, forces, surfaces, respawning etc
public class PlaneController : NetworkBehaviour
{
    //Defines the main variables that will be used to control the movement
    public Rigidbody rb;
    public Vector3 bulletForce = new Vector3(0f,0f,0f);
    [Range(0,100)]
    public int throttle = 50;
    [Range(0.01f,0.1f)]
    public float throttleMultiplier = 0.075f;
    [Range(1f,10f)]
    public float rollMult = 3f;
    [Range(1f,10f)]
    public float pitchMult = 2f;
    [Range(20f,100f)]
    public float yawMult = 50f;
    [Range(0.01f,0.5f)]
    public float liftMultiplier = 0.1f;
    public float pitchOffset;
    public float rollOffset;
    [Range(0.0005f,0.002f)]
    public float xDrag = 0.001f;
    public float yDrag = 1f;
    public float zDrag = 1f;
    [Range(0f,20.0f)]
    public float stallSpeed = 5f;
    [Range(0f,2f)]
    public float losses = 0.1f;
    public bool rudderGone = false;
    private float yawOffset;
    public bool wingGone = false;
    public bool elGone = false;
    public Text speedText;
    public Text throttleText;
    public Text altitudeText;
    public bool isAlive = true;
    public Transform propellorTR;
    public float frameFireBrake = 5f;
    private float fireBrake = 5f;
    public CameraController cameraController;
    public ServerController sC;
    public Mesh elUp;
    public Mesh elDown;
    public Mesh elNeutral;
    public MeshFilter eL;
    public Mesh wLeft;
    public Mesh wRight;
    public Mesh wNeutral;
    public MeshFilter wing;
    public Mesh rLeft;
    public Mesh rRight;
    public Mesh rNeutral;
    public MeshFilter rudder;
    public MeshFilter body;
    private float pitchForce;
    private float yawForce;
    private float rollForce;

    private float[] speeds;

    [SyncVar]
    public Vector3 velocities;
    private Vector3 locVel;

    private float x;

    public float initYaw;
    public float initPitch;
    public float initRoll;
    public float initThrottle;
    public float initLift;

    //Defines the prefab objects used for plane spawning
    public Dictionary<string, GameObject> spawnablePrefabs;  
    public GameObject netWing;
    public GameObject netBody;
    public GameObject netRudder;
    public GameObject netProp;
    public GameObject netEl;
    public GameObject netBullet;

    //Defines the radar markers and radar UI vars, and player lists
    Dictionary<GameObject,GameObject> playerMarkers;
    Dictionary<GameObject,GameObject> shooterMarkers;
    Dictionary<GameObject,GameObject> nameTags;
    public Sprite markerImg;
    public Sprite shootMarkerImg;
    public Sprite targetMarkerImg;
    public Sprite targetShootMarkerImg;
    public GameObject parentPanel;
    float canvasScale;
    float canvasWidth;
    float canvasHeight;
    public List<GameObject> planeObjects;

    //UI vars
    public RectTransform cursor;
    public bool isFiring =  false;
    public int scoreLocal = 0;
    public Text scoreText;
    public GameObject particleObject;
    public GameObject nameTagPrefab;
    [SyncVar]
    public string username;
    public Slider sensSlider;
    public Slider linSlider;
    private float linearity;
    public float sensitivity;
    public bool showingSettings;
    public GameObject settingsPanel;
    private bool isRespawnable;
    public Button respawnButton;
    private Coroutine respawnCooldownRoutine;

    // Called when the plane is activated
    private void Awake()
    {
        
    }

    // Adds the game objects for spawning during game, assigns the server controller, and localises variables for the camera
    void Start()
    {
        // These keys are what CmdSpawnObjects and CmdSpawnBullets look up on the server; any other
        // name throws KeyNotFoundException.
        spawnablePrefabs = new Dictionary<string, GameObject>();
        spawnablePrefabs.Add("Body", netBody);
        spawnablePrefabs.Add("Elevator", netEl);
        spawnablePrefabs.Add("Propellor", netProp);
        spawnablePrefabs.Add("Rudder", netRudder);
        spawnablePrefabs.Add("Wing", netWing);
        spawnablePrefabs.Add("Bullet", netBullet);

        playerMarkers = new Dictionary<GameObject, GameObject>();
        shooterMarkers = new Dictionary<GameObject,GameObject>();
        nameTags = new Dictionary<GameObject,GameObject>();

        // Every part listed needs a PlaneCollisionController, which Respawn calls on each.
        planeObjects = new List<GameObject>();
        planeObjects.Add(body.gameObject);
        planeObjects.Add(rudder.gameObject);
        planeObjects.Add(wing.gameObject);
        planeObjects.Add(propellorTR.gameObject);
        planeObjects.Add(eL.gameObject);

        sC = gameObject.GetComponent<ServerController>();

        // Only the owning client sets up physics, UI and the speeds array; Update and FixedUpdate
        // touch them only under isLocalPlayer.
        if (isLocalPlayer)
        {
            //Localises main vars, camera controller, and UI
            respawnCooldownRoutine = StartCoroutine(RespawnCooldown());

            // Defaults apply when nothing was saved; linearity 1 gives full control force on the
            // first frame a key is held.
            linearity =  PlayerPrefs.GetFloat("lin",1f);
            sensitivity =  PlayerPrefs.GetFloat("sens",0.5f);

            linSlider.value =  linearity;
            sensSlider.value = sensitivity;

            NetworkRoomController nRC = GameObject.Find("Network").GetComponent<NetworkRoomController>();
            string usernameLocal = nRC.username;
            // A host writes the SyncVar directly; a client must send it through a command because
            // SyncVars flow only from server to clients.
            if (isServer){
                nRC.thisServer = true;
                username = usernameLocal;
            }else{
                CmdSetUsername(usernameLocal);
            }

            RectTransform parentRT = parentPanel.GetComponent<RectTransform>();
            canvasScale = parentRT.localScale.x;
            canvasHeight = parentRT.rect.height*canvasScale;
            canvasWidth = parentRT.rect.width*canvasScale;

            // Respawn restores the multipliers from these copies.
            initYaw = yawMult;
            initPitch = pitchMult;
            initRoll = rollMult;
            initThrottle = throttleMultiplier;
            initLift = liftMultiplier;
            
            // rb must be assigned before StartPosRot, which sets its velocity.
            rb = GetComponent<Rigidbody>();

            StartPosRot();

            // Read after StartPosRot so speeds starts at the forward 30 set there, not zero.
            locVel = transform.InverseTransformDirection(rb.velocity);
            speeds = new float[]{locVel.x, locVel.y, locVel.z};
            x = speeds[0];

            throttleText.text = throttle.ToString();  
            // MarkPlayers finds other planes by the NonLocalPlayer tag.
            gameObject.tag = "LocalPlayer";
            sC.UpdatePlayerSettings(new ServerController.PlayerStatList{playerID = sC.netId, isAlive =  true, eA = true,  rA = true,  bA = true,  wA = true,  pA = true, score = 0});
        }
        else
        {
            // Only the local plane keeps a camera and audio listener, so the scene has one of
            // each.
            cameraController.gameObject.GetComponent<Camera>().enabled = false;
            cameraController.gameObject.GetComponent<AudioListener>().enabled = false;
            gameObject.tag = "NonLocalPlayer";
        }

        
    }

    void Update()
    {
        if (isLocalPlayer){
            // x is the forward speed from the last FixedUpdate and drives both the speed colours
            // and the torque scale.
            x = speeds[0];

            if (Input.GetKeyDown(KeyCode.R)){
                Respawn();
            }

            if (Input.GetKeyDown(KeyCode.X)){
                StopGame();
            }
            
            if (!cameraController.isCrashed){
                //if the propellor is not attached to this plane's transform, attach it and rotate relative to the throttle facing the plane's forward direction
                if (propellorTR.parent = transform){
                    propellorTR.Rotate(Vector3.forward*(throttle*1.13f+20),Space.Self);
                }

                //clear old surface and main force factors
                pitchForce = 0;
                // With this reset, each force ends up as plus or minus linearity, clamped to 1,
                // for the key held this frame; nothing accumulates across frames. FixedUpdate uses
                // whatever the last Update left.
                rollForce = 0;
                yawForce = 0;

                //Increasing or decreasing the thrust factor up to a max of 100
                if (Input.GetKeyDown(KeyCode.UpArrow) && throttle < 100){
                    // Steps of 10 from the default 50 keep throttle on multiples of 10 within
                    // 0..100.
                    throttle+=10;
                    throttleText.text=throttle.ToString();
                } else if (Input.GetKeyDown(KeyCode.DownArrow) && throttle > 0){
                    throttle-=10;
                    throttleText.text=throttle.ToString();
                }

                //Pitch surface update factors, setting the elevator's mesh model to the appropriate direction
                if (Input.GetKey(KeyCode.W)){
                    if (pitchForce > -1){ pitchForce -= linearity;
                    }
                    if (pitchForce <= -1) { pitchForce = -1;
                    }
                    eL.mesh = elDown;
                } else if (Input.GetKey(KeyCode.S)){
                    if (pitchForce < 1) { pitchForce += linearity;
                    }
                    if (pitchForce >= 1) { pitchForce = 1;
                    }
                    eL.mesh = elUp;
                } else {
                    eL.mesh = elNeutral;
                }

                //Roll surface update factors, setting the wing's mesh model to the appropriate direction
                if (Input.GetKey(KeyCode.A)){
                    if (rollForce < 1){ rollForce += linearity;
                    }
                    if (rollForce >= 1) { rollForce = 1;
                    }
                    wing.mesh = wLeft;
                } else if (Input.GetKey(KeyCode.D)){
                    if (rollForce > -1) { rollForce -= linearity;
                    }
                    if (rollForce <= -1) { rollForce = -1;
                    }
                    wing.mesh = wRight;
                } else {
                    wing.mesh = wNeutral;
                }

                //Yaw surface update factors, setting the rudder's mesh model to the appropriate direction
                if (Input.GetKey(KeyCode.Q)){
                    if (yawForce > -1){ yawForce -= linearity;
                    }
                    if (yawForce <= -1) { yawForce = -1;
                    }
                    // Yaw also rolls the plane by a tenth of the yaw force, 0.1 at full rudder.
                    rollForce += yawForce/10;
                    rudder.mesh = rLeft;
                } else if (Input.GetKey(KeyCode.E)){
                    if (yawForce < 1){ yawForce += linearity;
                    }
                    if (yawForce >= 1) { yawForce = 1;
                    }
                    rollForce += yawForce/10;
                    rudder.mesh = rRight;
                } else {
                    rudder.mesh = rNeutral;
                }

                //Checks for the input of fire command and updates the firing flag
                if ((Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space)) && !EventSystem.current.IsPointerOverGameObject()){
                    // Clicks over UI elements don't start firing, but releasing anywhere stops it.
                    SetFiring(true);
                } else if (Input.GetMouseButtonUp(0) || Input.GetKeyUp(KeyCode.Space)){
                    SetFiring(false);
                }

                //if the firing key is being pressed and the fire brake timer exceeds the limit
                //spawn bullets and reset firebrake
                if (isFiring && (fireBrake >= frameFireBrake)){
                    // fireBrake counts physics steps, so with frameFireBrake 5 one volley of four
                    // bullets goes out at most every 5 steps, 10 volleys a second at Unity's
                    // default 0.02 s step.
                    CmdSpawnBullets(gameObject, speeds[0], rb.angularVelocity, Time.time, netId);
                    fireBrake = 0;
                }
            }

            speedText.text = (Mathf.RoundToInt(speeds[0])).ToString();
            scoreText.text = scoreLocal.ToString();
            float height = this.transform.position.y;
            altitudeText.text = (Mathf.RoundToInt(height)).ToString();
            
            if (height >= 1150){
                altitudeText.color = Color.red;
            } else if (height >= 1000){
                altitudeText.color = Color.yellow;
            } else {
                altitudeText.color = Color.white;
            }

            //Checks for the approaching of stall speed, low speed and high speed
            if (x <= 15) {
                // Red below 15 sits just past the torque midpoint of 12; red above 110 comes
                // before the fall-off around 120.
                speedText.color = Color.red;
            } else if (x <= 20) {
                speedText.color = Color.yellow;
            } else if (x >= 110) {
                speedText.color = Color.red;
            } else if (x >= 80) {
                speedText.color = Color.yellow;
            } else {
                speedText.color = Color.white;
            }

        }

    }

    void FixedUpdate()
    {   
        //On the fixed update, the fireBrake will increase up until it reaches the frameFireBrake
        //This is to cap the fire rate at one shot every 'frameFireBrake' fixed updates
        if (fireBrake < frameFireBrake){
            // Runs on every instance, not only the local one.
            fireBrake++;
        }

        if (isLocalPlayer){
            velocities = rb.velocity;
            // A host's value is already on the server; a client sends it each physics step so the
            // SyncVar reaches other players for lead prediction.
            if (!isServer){
                CmdUpdateVelocities(velocities);
            }

            locVel = transform.InverseTransformDirection(velocities);
            speeds = new float[]{locVel.x, locVel.y, locVel.z};

            if (!cameraController.isCrashed){
                //marks all other players in the server relative to position on screen
                MarkPlayers();

                //Storage for local velocities updates in the x, y, and z planes relative to the plane
                float[] velocities = new float[]{throttle * throttleMultiplier * ElevationLosses(transform.position.y, 10.3f), 0f, 0f};

                //Adds the drag factors vector
                float[] drags = new float[]{xDrag, yDrag, zDrag};

                //Applies a drag proportional to the square of the speed on each axis
                //the lateral drag is partly added to the forward force as losses
                for (int i = 0; i <= 2; i++) { 
                    // Drag is speed squared times the axis coefficient, and Mathf.Sign keeps it
                    // opposing the motion. Thrust at sea level with throttle 50 is 50*0.075 =
                    // 3.75, which forward drag alone matches near speed 61.
                    float total = speeds[i] * speeds[i] * drags[i];
                    if (i != 0){ 
                        // Here velocities is the local float array of forces, which hides the
                        // synced Vector3 field of the same name until this block ends.
                        velocities[i] += -1 * total * Mathf.Sign(speeds[i]);
                        // Each lateral drag term also feeds the forward force, scaled by losses,
                        // so side-slip and vertical motion add forward push as well as being
                        // slowed.
                        velocities[0] += total * losses;
                    }else{
                        //applies the longitudinal drag and adds a lift force from the forward drag
                        //minus 'stallSpeed', reduced with elevation
                        velocities[0] += -1 * total * Mathf.Sign(speeds[0]);
                        // Lift is the forward drag minus stallSpeed, so it only points up once
                        // speed squared times xDrag exceeds stallSpeed. With defaults (xDrag
                        // 0.001, stallSpeed 5, liftMultiplier 0.1) that is above about 71: at 50
                        // lift is (2.5-5)*0.1 = -0.25, at 100 it is (10-5)*0.1 = 0.5.
                        velocities[1] += (Mathf.Sign(speeds[0]) * total - stallSpeed) * liftMultiplier * ElevationLosses(transform.position.y, 10.3f);
                    }
                }

                //Applies a yaw offset of random magnitude until the plane is destroyed
                if (rudderGone){
                    // The offset builds up as a random walk and is cleared only by Respawn.
                    yawOffset += Random.Range(-2f,2f);
                }
                
                //applies a downward force to the nose while the wing is missing
                if (wingGone){
                    // The force is applied 10 units ahead along the nose, so it also pitches the
                    // plane.
                    rb.AddForceAtPosition(new Vector3(0,-1f*0.1f,0), transform.position+transform.TransformDirection(new Vector3(10f,0,0)));
                }

                //if the velocity is less than the stall speed, apply a downward force
                //resulting in a nosedive
                if (speeds[0] < stallSpeed){
                    rb.AddForceAtPosition(new Vector3(0,-1f*0.01f,0), transform.position+transform.TransformDirection(new Vector3(10f,0,0)));
                }

                //Applies an upward force to the plane
                if (elGone){
                    rb.AddForceAtPosition(new Vector3(0,1f*0.05f,0), transform.position+transform.TransformDirection(new Vector3(10f,0,0)));
                }

                //Updates the rotation of the plane
                Vector3 torque = new Vector3(rollForce*rollMult + rollOffset, yawForce*yawMult + yawOffset, pitchForce*pitchMult + pitchOffset) * Time.fixedDeltaTime * SpeedMultiplier(x);
                // Torque components are (roll, yaw, pitch) on local (x, y, z) because the nose is
                // local +x; speeds[0] and the spawn velocity along transform.right follow the same
                // convention. x is the forward speed last copied in Update.
                rb.AddRelativeTorque(torque);

                rb.AddRelativeForce(new Vector3(velocities[0],velocities[1],velocities[2]));
            }
        }
    }

    /// <summary>
    /// Logistic falloff with its midpoint at height = num*num*10. For num 10.3 that is about 1061,
    /// where the factor is 0.5. It is about 1.0 near sea level, about 0.64 at 1000 and about 0.30
    /// at 1150, which the altitude colours in Update bracket.
    /// </summary>
    public float ElevationLosses(float height, float num){
        //inverse sigmoid function translated to show where the inflection point of 
        //the derivative will start rapidly dropping off in losses
        return 1/(1+Mathf.Exp(height/(num*10)-num));
    }

    public IEnumerator RespawnCooldown(){
        respawnButton.interactable = false;
        isRespawnable = false;
        yield return new WaitForSeconds(60);
        respawnButton.interactable = true;
        isRespawnable = true;
    }

    //Respawns the plane, resets local state, plane pitch, and enables collisions
    public void Respawn()
    {
        // Allowed after a crash, or once the 60 second cooldown has run.
        if (cameraController.isCrashed || isRespawnable){
            // The running cooldown is stopped before restarting so an older one can't re-enable
            // respawn early.
            if (respawnCooldownRoutine != null){
                StopCoroutine(respawnCooldownRoutine);
            }
            respawnCooldownRoutine = StartCoroutine(RespawnCooldown());

            Debug.Log("new pos");
            if (isLocalPlayer){
                StartPosRot();
                cameraController.plane = gameObject;
                cameraController.ResetClicked();

                throttleMultiplier = initThrottle;
                liftMultiplier = initLift;
                pitchMult = initPitch;
                rollMult = initRoll;
                yawMult = initYaw;

                SetFiring(false);
                rudderGone = false;
                wingGone = false;
                elGone = false;

                pitchOffset = 0f;
                rollOffset = 0f;
                yawOffset = 0f;

                rb.mass = 1.5f;
                rb.drag = 0f;
                rb.angularDrag = 1f;
                rb.useGravity = true;
                rb.isKinematic = false;
            }
            
            // Runs on every instance, putting all parts back on layer 8.
            foreach (GameObject obj in planeObjects){
                obj.gameObject.layer = 8;
                obj.GetComponent<PlaneCollisionController>().PlaneRespawned();
            }

            // Reports the local score minus 15 as the cost of respawning.
            sC.UpdatePlayerSettings(new ServerController.PlayerStatList{playerID = sC.netId, isAlive =  true, eA = true,  rA = true,  bA = true,  wA = true,  pA = true, score = scoreLocal-15});
        }
    }

    Vector3[] NewPos(){
        //This is a really inefficent method for getting a random position, but
        //since it rarely gets called it doesnt really matter

        //Defines random position range and gets the terrain height at that point
        Vector3 newPos = new Vector3(Random.Range(-3000, 1000), 0, Random.Range(-2000, 2000));
        // The x and z above come from Random.Range's int overload, so they are whole numbers with
        // the upper bound excluded; the terrain under that point sets the base height.
        float newHeight = cameraController.GetClosestCurrentTerrain(newPos).SampleHeight(newPos);

        //Defines a new height, 75 - 150 meters above the terrain height, i.e. ASL
        newPos.y = Random.Range(newHeight+75, newHeight+150);

        Vector3 newRot = new Vector3(0,0,0);
        //Gets the y rotation depending on what side of the x plane the position is, for terrain collisons
        float yRot = Mathf.Atan((-1*newPos.z)/newPos.x)*Mathf.Rad2Deg;
        // The atan heading points the nose horizontally toward the world origin when x is
        // negative; adding 180 does the same when x is positive.
        if (newPos.x > 0){
            yRot += 180;
        }
        newRot.y = yRot;

        return new Vector3[]{newPos, newRot};

    }

    //This function sets the position to some random position with terrain checks
    void StartPosRot(){
        if (isLocalPlayer){
            Vector3[] newCoords = NewPos();

            //creates a vector with the normal to y rotation, and performs 200m and 100m checks for terrain collisions on
            //both sides of the y plane on the x axis
            Vector3 testRot = Quaternion.Euler(newCoords[1]) * Vector3.right;
            bool hit = Physics.Raycast(newCoords[0], testRot, 200);
            bool hitR = Physics.Raycast(newCoords[0], -1*testRot, 100);
            // Rerolls until 200 ahead and 100 behind along the nose are clear of colliders and the
            // height is at most 950, which keeps spawns below the yellow altitude band and the
            // falloff midpoint near 1061. It repeats for as long as every candidate fails.
            while (hit || hitR || (newCoords[0].y > 950)){
                Debug.Log("New Spawn Location");
                newCoords = NewPos();
                testRot = Quaternion.Euler(newCoords[1]) * Vector3.right;
                hit = Physics.Raycast(newCoords[0], testRot, 200);
                hitR = Physics.Raycast(newCoords[0], -1*testRot, 100);
            }
            transform.position = newCoords[0];
            transform.eulerAngles = newCoords[1];

            rb.velocity = transform.right*30;
            rb.angularVelocity = new Vector3(0,0,0);
        }
    }
      
    //Whenever something needs to be spawned as a child of a plane, the server controller executes the 
    //command to spawn it.
    [Command]
    public void CmdSpawnObjects(string oSpawn, Vector3 pos, Quaternion rot, bool isBody, GameObject planePlayer, float cutVal){
        // oSpawn must be one of the keys added in Start.
        GameObject newObj = Instantiate(spawnablePrefabs[oSpawn], pos, rot);
        NetworkPartController partController = newObj.GetComponent<NetworkPartController>();
        partController.parentNetID = base.netId;
        partController.planeController = this;
        newObj.GetComponent<Renderer>().material.SetFloat("_Cutoff", cutVal);

        NetworkServer.SpawnWithClientAuthority(newObj, planePlayer);

        //updates the velocity of the objects to match the plane, so that when they are ejected their motions line up with it
        Rigidbody objRB = newObj.GetComponent<Rigidbody>();
        // Velocities are copied from this plane's Rigidbody so detached parts continue its motion.
        objRB.velocity = rb.velocity;
        objRB.angularVelocity = rb.angularVelocity;
        // When the body breaks off, the camera follows the new body object.
        if (isBody){
            cameraController.plane = newObj;
        }
    }
    [Command]
    public void CmdSpawnBullets(GameObject plane, float speed, Vector3 rVel, float calledTime, NetworkInstanceId senderID){
        //Defines the magnitude and direction of the bullets with relation to the plane, and spawns them
        float velRatio = 0;
        // velRatio is 0, so all four muzzles sit 10 ahead of the nose whatever the speed, 2 to
        // either side and 1 above and below.
        Vector3[] bulletPoss = new Vector3[]{   new Vector3(10f+speed*velRatio,0,2), new Vector3(10f+speed*velRatio,0,-2),
                                                new Vector3(10f+speed*velRatio,1,0), new Vector3(10f+speed*velRatio,-1,0)};
        Vector3[] bulletRots = new Vector3[]{   new Vector3(0,-2,0), new Vector3(0,2,0),
                                                new Vector3(0,0,1), new Vector3(0,0,-1)};

        for (int i = 0; i < 4; i++){
            GameObject bullet = Instantiate(spawnablePrefabs["Bullet"]);
            BulletController bC = bullet.GetComponent<BulletController>();
            PlaneController pC = plane.GetComponent<PlaneController>();
            bC.planeController = pC;
            bC.senderID = senderID;

            bC.position = bulletPoss[i];
            // Divided by 5, giving 0.4 of sideways spread and 0.2 up and down.
            bC.rotation = bulletRots[i]/5;
            bullet.transform.parent = plane.transform;
            NetworkServer.SpawnWithClientAuthority(bullet, plane);
        }
    }

    public void SetFiring(bool firing){
        isFiring = firing;
    }

    public void MarkPlayers(){
        GameObject[] targets = GameObject.FindGameObjectsWithTag("NonLocalPlayer");
        Vector3 plainVect = cameraController.transform.InverseTransformPoint(transform.position+transform.TransformDirection(200,0,0));
        plainVect = plainVect * 5.55f / 200;
        // Dividing by canvasScale turns these units back into the panel's local units; canvasWidth
        // and canvasHeight were multiplied by the same scale in Start.
        Vector2 cursorPos = new Vector2(plainVect.x, plainVect.y)/canvasScale;
        cursor.localPosition = cursorPos;

        //Deletes all markers of players that have left the game
        List<GameObject> delMarkers = new List<GameObject>();
        // Stale keys are collected first and removed afterwards, since a Dictionary can't be
        // changed while it is enumerated. The three dictionaries are cleaned the same way.
        foreach(KeyValuePair<GameObject, GameObject> entry in playerMarkers)
        {
            if (!targets.Contains(entry.Key)){
                delMarkers.Add(entry.Key);
            }
        }
        foreach (GameObject marker in delMarkers){
            Destroy(playerMarkers[marker]);
            playerMarkers.Remove(marker);
        }

        List<GameObject> delShootMarkers = new List<GameObject>();
        foreach(KeyValuePair<GameObject, GameObject> entry in shooterMarkers)
        {
            if (!targets.Contains(entry.Key)){
                delShootMarkers.Add(entry.Key);
            }
        }
        foreach (GameObject marker in delShootMarkers){
            Destroy(shooterMarkers[marker]);
            shooterMarkers.Remove(marker);
        }

        List<GameObject> delNameTags = new List<GameObject>();
        foreach(KeyValuePair<GameObject, GameObject> entry in nameTags)
        {
            if (!targets.Contains(entry.Key)){
                delNameTags.Add(entry.Key);
            }
        }
         
        foreach (GameObject marker in delNameTags){
            Destroy(nameTags[marker]);
            nameTags.Remove(marker);
        }

        //Checks each plane in the target list and creates a new marker or if that marker already exists
        //it updates it's position within the target list
        foreach (GameObject target in targets){
            Vector3 trgVelocities = new Vector3();
            PlaneController pC = null;
            // GetComponent returns null for objects without a PlaneController, so reading
            // velocities throws and the catch falls back to NetworkTargetController. pC stays null
            // for those.
            try{
                pC = target.GetComponent<PlaneController>();
                trgVelocities = pC.velocities;
            }catch{
                trgVelocities = target.GetComponent<NetworkTargetController>().velocities;
            }
            

            // Lead time is the distance divided by 1000 plus own forward speed; 2000 away at speed
            // 60 gives 2000/1060, about 1.9 s of the target's velocity added to its position.
            float timeToTgt = Mathf.Abs(Vector3.Magnitude(transform.position - target.transform.position))/(1000+ speeds[0]);
            Vector3 targetVec = cameraController.transform.InverseTransformPoint(target.transform.position);
            Vector3 tgtGonnaBeVect = cameraController.transform.InverseTransformPoint(target.transform.position + trgVelocities*timeToTgt);

            // Dividing by depth projects onto a plane 5.55 in front of the camera; the cursor uses
            // the same 5.55/200 scale for a point 200 ahead of the nose.
            targetVec = targetVec * 5.55f / Mathf.Abs(targetVec.z);
            tgtGonnaBeVect = tgtGonnaBeVect * 5.55f / Mathf.Abs(tgtGonnaBeVect.z);

            // Markers show only for targets in front of the camera and within the panel extents;
            // otherwise existing markers are hidden, not destroyed.
            if (targetVec.z > 0 && Mathf.Abs(targetVec.x) <= canvasWidth && Mathf.Abs(targetVec.y) <= canvasHeight){
                Vector2 newPos = new Vector2(targetVec.x / canvasScale, targetVec.y / canvasScale);
                Vector2 tgtPredPos = new Vector2(tgtGonnaBeVect.x / canvasScale, tgtGonnaBeVect.y / canvasScale);
                if (!playerMarkers.ContainsKey(target)){
                    GameObject newMarker = new GameObject();
                    Image img = newMarker.AddComponent<Image>();
                    img.sprite = markerImg;
                    RectTransform rt = newMarker.GetComponent<RectTransform>();
                    rt.SetParent(parentPanel.transform);
                    rt.localPosition = new Vector3(newPos.x, newPos.y, 0);
                    rt.localEulerAngles = Vector3.zero;
                    rt.localScale = new Vector3 (0.2f, 0.2f, 0.2f);
                    // Layer 11 marks targets rather than planes; they get their own sprites at
                    // half the plane marker scale and no name tag.
                    if (target.gameObject.layer == 11){
                        img.sprite = targetMarkerImg;
                        rt.localScale = new Vector3 ((1/10f),(1/10f),(1/10f));
                    }
                    newMarker.SetActive(true);
                    playerMarkers.Add(target, newMarker);

                    GameObject tgtPred = new GameObject();
                    Image imgTgt = tgtPred.AddComponent<Image>();
                    imgTgt.sprite = shootMarkerImg;
                    RectTransform rt_tgt = tgtPred.GetComponent<RectTransform>();
                    rt_tgt.SetParent(parentPanel.transform);
                    rt_tgt.localPosition = new Vector3(tgtPredPos.x, tgtPredPos.y, 0);
                    rt_tgt.localEulerAngles = Vector3.zero;
                    rt_tgt.localScale = new Vector3 (0.2f, 0.2f, 0.2f);
                    if (target.gameObject.layer == 11){
                        imgTgt.sprite = targetShootMarkerImg;
                        rt_tgt.localScale = new Vector3 ((1/10f),(1/10f),(1/10f));
                    }
                    tgtPred.SetActive(true);
                    shooterMarkers.Add(target, tgtPred);
                } else {
                    playerMarkers[target].SetActive(true);
                    shooterMarkers[target].SetActive(true);
                    RectTransform rt = playerMarkers[target].GetComponent<RectTransform>();
                    rt.localPosition = new Vector3(newPos.x, newPos.y, 0);
                    rt.localEulerAngles = Vector3.zero;

                    RectTransform target_rt = shooterMarkers[target].GetComponent<RectTransform>();
                    Vector3 plyrPos = target_rt.localPosition;
                    // An existing lead marker moves halfway from its last position toward the new
                    // prediction each step, which smooths jitter; a new one starts exactly on the
                    // prediction.
                    target_rt.localPosition = new Vector3(plyrPos.x + tgtPredPos.x,plyrPos.y + tgtPredPos.y,0) / 2;
                    target_rt.localEulerAngles = Vector3.zero;
                }

                //if the target is not a target, spawn a nametag which shows the username of the target above their marker
                if (target.gameObject.layer != 11){
                    if (!nameTags.ContainsKey(target)){
                        GameObject newNameTag = Instantiate(nameTagPrefab);
                        newNameTag.GetComponent<Text>().text = target.gameObject.GetComponent<PlaneController>().username;
                        RectTransform ntRT = newNameTag.GetComponent<RectTransform>();
                        ntRT.SetParent(parentPanel.transform);
                        ntRT.localPosition = new Vector3(newPos.x, newPos.y+20, 0);
                        ntRT.localEulerAngles = Vector3.zero;
                        ntRT.localScale = new Vector3(1,1,1);
                        newNameTag.SetActive(true);
                        nameTags.Add(target, newNameTag);
                    }else {
                        nameTags[target].SetActive(true);
                        RectTransform rt = nameTags[target].GetComponent<RectTransform>();
                        nameTags[target].GetComponent<Text>().text = target.gameObject.GetComponent<PlaneController>().username;
                        rt.localPosition = new Vector3(newPos.x, newPos.y+20, 0);
                        rt.localEulerAngles = Vector3.zero;
                    }
                }
                //if the plane is a controllable plane (not a target) and the plane is not alive disable markers and, if present
                //name tags
                try{
                    // For targets pC is null and there is no name tag, so the exception is
                    // swallowed; only planes whose isAlive is false get their markers hidden.
                    if (!pC.isAlive){
                        playerMarkers[target].SetActive(false);
                        shooterMarkers[target].SetActive(false);
                        nameTags[target].SetActive(false);
                    }
                } catch{}
            } else {
                if (playerMarkers.ContainsKey(target)){
                    playerMarkers[target].SetActive(false);
                    shooterMarkers[target].SetActive(false);
                    //only if the target is a plane, disable the name tags
                    if (target.gameObject.layer != 11){
                        nameTags[target].SetActive(false);
                    }
                }
            }
        }

    }

    public void DestroyObjectFunc(GameObject _obj){
        // NetworkServer.Destroy acts only on the server, so clients route through a command.
        if (isServer){DestroyObject(_obj);}

        //if the destroy is called on a nonserver device, request the server to destroy the object
        if (!isServer){
            CmdDestroyObject(_obj);
        }
    }

    public void DestroyObject(GameObject _obj){
        NetworkServer.Destroy(_obj);
    }

    [Command]
    void CmdDestroyObject(GameObject obj){
        DestroyObject(obj);
    }

    //Sigmoid function for affect speed at the given threshold you wanted
    float SpeedMultiplier(float speed){
        // Scales control torque by forward speed. Below zero the result is negative, so controls
        // reverse when moving backwards (-0.047 at 0). From 0 to 37 it rises with midpoint 12
        // (0.68 at 15, about 1.0 at 37). Above 37 it stays near 1 until it falls with midpoint 120
        // (0.993 at 110), so the two pieces meet at 37 with no visible step.
        float multiplier = 0;
        if (speed <= 0){
            multiplier = -1/(1+Mathf.Exp(speed/4+3));
        } else if (speed <= 37){
            multiplier = 1/(1+Mathf.Exp(-speed/4+3));
        } else if (speed > 37){
            multiplier = 1/(1+Mathf.Exp(speed/2-60));
        }
        return multiplier;
    }

    public void AddScore(int num, NetworkInstanceId id){
        if (isServer){
            ChangeScore(num, id, scoreLocal);
        } else {
            // scoreLocal isn't synced, so the client sends its own value for the server to add to.
            CmdAddScore(num, id, scoreLocal);
        }
        
    }

    [Command]
    void CmdAddScore(int num, NetworkInstanceId id, int cScore){
        ChangeScore(num, id, cScore);
    }

    void ChangeScore(int num, NetworkInstanceId id, int cScore){
        // Reports cScore plus num; scoreLocal itself is not changed here.
        sC.UpdatePlayerSettings(new ServerController.PlayerStatList{playerID = sC.netId, isAlive =  true, eA = true,  rA = true,  bA = true,  wA = true,  pA = true, score = cScore+num});
    }

    public void SpawnParticlesFunc(Vector3 pos){
        // Same split; the particles live 4 seconds on the server before being destroyed.
        if (isServer){StartCoroutine(SpawnParticles(pos));}

        if (!isServer){
            CmdSpawnParticles(pos);
        }
    }

    IEnumerator SpawnParticles(Vector3 pos){
        GameObject newParticles = Instantiate(particleObject);
        newParticles.transform.position = pos;
        NetworkServer.Spawn(newParticles);
        yield return new WaitForSeconds(4);
        NetworkServer.Destroy(newParticles);
        
    }

    [Command]
    void CmdSpawnParticles(Vector3 pos){
        StartCoroutine(SpawnParticles(pos));
    }

    [Command]
    void CmdSetUsername(string user){
        username = user;
    }

    //this method tells the room controller to stop gameplay if the player is the local client
    public void StopGame(){
        if (isLocalPlayer){
            Debug.Log("Stop Clicked");
            GameObject.Find("Network").GetComponent<NetworkRoomController>().StopGamePlay();
        }
    }

    public void SensitivityChanged(){
        sensitivity = sensSlider.value;
        PlayerPrefs.SetFloat("sens", sensitivity);
        PlayerPrefs.Save();
    }

    public void LinearityChanged(){
        linearity = linSlider.value;
        PlayerPrefs.SetFloat("lin", linearity);
        PlayerPrefs.Save();
    }

    public void SettingsPressed(){
        showingSettings = !showingSettings;
        settingsPanel.SetActive(showingSettings);
    }

    public void CloseSettingsPressed(){
        showingSettings = false;
        settingsPanel.SetActive(showingSettings);
    }

    [Command]
    void CmdUpdateVelocities(Vector3 vel){
        velocities = vel;
    }
}
