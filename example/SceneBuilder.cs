// The scene that Unity's editor would hold, built in code from the game's own scripts and wired as the editor
// wires them. Art is a blank placeholder; the numbers the editor would hold are plain, plausible values.
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public static class SceneBuilder
{
    static GameObject Child(GameObject parent, string name, int layer = 0)
    {
        GameObject g = new GameObject(name) { layer = layer };
        if (parent != null) g.transform.parent = parent.transform;
        return g;
    }

    static T UI<T>(GameObject parent, string name, float x = 0, float y = 0) where T : Component, new()
    {
        T element = Child(parent, name).AddComponent<T>();
        element.transform.localPosition = new Vector3(x, y, 0);
        return element;
    }

    static Text Label(GameObject parent, string name, string text, float x, float y)
    {
        Text label = UI<Text>(parent, name, x, y);
        label.text = text;
        return label;
    }

    /// <summary>
    /// A collider is added only for a positive radius, so Particles and the Plane itself get none;
    /// the plane collides through its five part children.
    /// </summary>
    static GameObject Body(GameObject parent, string name, int layer, float mass, float radius, bool gravity = true)
    {
        GameObject g = Child(parent, name, layer);
        Rigidbody rb = g.AddComponent<Rigidbody>();
        rb.mass = mass;
        rb.useGravity = gravity;
        if (radius > 0)
        {
            g.AddComponent<SphereCollider>().radius = radius;
        }
        return g;
    }

    /// <summary>
    /// Each Net part is a layer-10 body of mass 0.3 with a radius-1 collider, its own material, a
    /// mesh named after it, and waitForCollisions 2.
    /// </summary>
    static GameObject NetPart(GameObject prefabs, string name)
    {
        GameObject part = Body(prefabs, name, 10, 0.3f, 1);
        part.AddComponent<MeshFilter>().mesh = Mesh(name);
        part.AddComponent<Renderer>().material = new Material();
        part.AddComponent<NetworkPartController>().waitForCollisions = 2;
        return part;
    }

    static Mesh Mesh(string name) => new Mesh { name = name };

    // Builds the scene anew (the previous one is cleared) and returns the Network object's room controller.
    public static NetworkRoomController Build()
    {
        // Clearing first lets Build run again without the earlier scene or network surviving.
        PlayerLoop.Clear();

        // Flat terrain tiles, named as CameraController looks them up, at heights between 0 and 300.
        for (int x = -5; x <= 2; x++)
        {
            // Sixty-four tiles, x from -5 to 2 and z from -4 to 3, 1000 apart; the name is built
            // from the corner before its height is set, so it holds y 0.
            for (int z = -4; z <= 3; z++)
            {
                Vector3 corner = new Vector3(x * 1000, 0, z * 1000);
                GameObject tile = Child(null, x == 0 && z == 0 ? "Terrain" : "Terrain_" + corner);
                tile.AddComponent<Terrain>();
                // Height is |3x + 7z| mod 4 times 100: x 1, z 1 gives 10 mod 4 = 2, so 200; x -1,
                // z 0 gives 300; the origin tile stays at 0.
                corner.y = System.Math.Abs(x * 3 + z * 7) % 4 * 100;
                tile.transform.position = corner;
            }
        }

        GameObject prefabs = Child(null, "Prefabs");
        // Everything under Prefabs is inactive, so it is neither shown nor run by the player loop;
        // Instantiate makes copies into new active roots.
        prefabs.SetActive(false);

        GameObject target = Body(prefabs, "Target", 11, 30, 10, false);
        target.tag = "NonLocalPlayer";
        target.GetComponent<Rigidbody>().drag = 2;
        target.AddComponent<NetworkTargetController>();

        GameObject particles = Body(prefabs, "Particles", 0, 1, 0, false);
        // Particles are kinematic and have no collider, so physics does not move them.
        particles.GetComponent<Rigidbody>().isKinematic = true;

        GameObject bullet = Body(prefabs, "Bullet", 9, 1, 0.5f, false);
        bullet.AddComponent<BulletController>().bouncesAllowed = 2;

        Text nameTag = UI<Text>(prefabs, "Name Tag");

        // The player's plane: flies along its right (x) axis.
        GameObject plane = Body(prefabs, "Plane", 0, 1.5f, 0);
        plane.transform.position = new Vector3(500, 100, 500);
        Rigidbody planeBody = plane.GetComponent<Rigidbody>();
        planeBody.angularDrag = 1;
        PlaneController pc = plane.AddComponent<PlaneController>();
        plane.AddComponent<ServerController>();
        pc.rb = planeBody;
        pc.bulletForce = new Vector3(500, 0, 0);
        pc.netBody = NetPart(prefabs, "Net Body");
        pc.netWing = NetPart(prefabs, "Net Wing");
        pc.netRudder = NetPart(prefabs, "Net Rudder");
        pc.netEl = NetPart(prefabs, "Net Elevator");
        pc.netProp = NetPart(prefabs, "Net Propellor");
        pc.netBullet = bullet;
        pc.particleObject = particles;
        pc.nameTagPrefab = nameTag.gameObject;
        // Three meshes each for elevator, wing and rudder, two deflected and one neutral, told
        // apart only by name.
        pc.elUp = Mesh("Elevator Up");
        pc.elDown = Mesh("Elevator Down");
        pc.elNeutral = Mesh("Elevator");
        pc.wLeft = Mesh("Wing Left");
        pc.wRight = Mesh("Wing Right");
        pc.wNeutral = Mesh("Wing");
        pc.rLeft = Mesh("Rudder Left");
        pc.rRight = Mesh("Rudder Right");
        pc.rNeutral = Mesh("Rudder");
        pc.markerImg = new Sprite { name = "Marker" };
        pc.shootMarkerImg = new Sprite { name = "Lead Marker" };
        pc.targetMarkerImg = new Sprite { name = "Target Marker" };
        pc.targetShootMarkerImg = new Sprite { name = "Target Lead Marker" };

        GameObject cameraObject = Child(plane, "Main Camera");
        // The camera sits 20 behind the plane on its flight axis and 4 above.
        cameraObject.transform.localPosition = new Vector3(-20, 4, 0);
        Camera camera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<AudioListener>();
        CameraController cam = cameraObject.AddComponent<CameraController>();
        cam.plane = plane;
        cam.planeController = pc;
        pc.cameraController = cam;

        GameObject canvas = Child(plane, "Canvas");
        // While this camera is disabled, Program.Shown hides every element on this canvas, the
        // whole HUD with the settings panel.
        canvas.AddComponent<Canvas>().worldCamera = camera;
        pc.speedText = Label(canvas, "Speed", "0", -300, 250);
        pc.throttleText = Label(canvas, "Throttle", "50", -300, 220);
        pc.altitudeText = Label(canvas, "Altitude", "0", -300, 190);
        pc.scoreText = Label(canvas, "Score", "0", 300, 250);
        Text[] indicators = new Text[5];
        string[] parts = { "Body", "Wing", "Rudder", "Elevator", "Propellor" };
        // radii and along are read by index with parts: the collider radius and the offset along x
        // of each part.
        float[] radii = { 2, 3, 1, 1, 1 };
        float[] along = { 0, 0, -6, -6, 4 };
        for (int i = 0; i < 5; i++)
        {
            // Health labels stand at x 300 from y 200 down in steps of 30: Body 200, Wing 170,
            // Rudder 140, Elevator 110, Propellor 80, each starting at 10.
            indicators[i] = Label(canvas, parts[i] + " Health", parts[i] + ": 10", 300, 200 - 30 * i);
        }
        MeshFilter[] meshes = new MeshFilter[5];
        for (int i = 0; i < 5; i++)
        {
            // Plane parts are on layer 8, each with its own material and sphere collider.
            GameObject part = Child(plane, parts[i], 8);
            part.transform.localPosition = new Vector3(along[i], 0, 0);
            meshes[i] = part.AddComponent<MeshFilter>();
            meshes[i].mesh = Mesh(parts[i]);
            part.AddComponent<Renderer>().material = new Material();
            part.AddComponent<SphereCollider>().radius = radii[i];
            // Each part gets its own collision controller, but all five share the same five
            // indicators and camera controller.
            PlaneCollisionController collisions = part.AddComponent<PlaneCollisionController>();
            collisions.bodyInd = indicators[0];
            collisions.wingInd = indicators[1];
            collisions.rudInd = indicators[2];
            collisions.elInd = indicators[3];
            collisions.propInd = indicators[4];
            collisions.cam = cam;
        }
        // Meshes are handed out by index in parts order; the propellor is given only as a
        // transform.
        pc.body = meshes[0];
        pc.wing = meshes[1];
        pc.rudder = meshes[2];
        pc.eL = meshes[3];
        pc.propellorTR = meshes[4].transform;

        pc.cursor = (RectTransform)UI<Image>(canvas, "Cursor").transform;
        Image panel = UI<Image>(canvas, "Panel");
        ((RectTransform)panel.transform).sizeDelta = new Vector2(10, 6);
        pc.parentPanel = panel.gameObject;
        pc.respawnButton = UI<Button>(canvas, "Respawn", 300, -250);
        // The Settings button is not stored: its click reaches PlaneController through
        // GetComponentInParent.
        UI<Button>(canvas, "Settings", 300, -280);
        pc.settingsPanel = Child(canvas, "Settings Panel");
        // The settings panel starts inactive, so its sliders and Close Settings button can be
        // neither seen nor clicked until it is shown.
        pc.settingsPanel.SetActive(false);
        pc.sensSlider = UI<Slider>(pc.settingsPanel, "Sensitivity", 0, 30);
        pc.linSlider = UI<Slider>(pc.settingsPanel, "Linearity", 0, 0);
        UI<Button>(pc.settingsPanel, "Close Settings", 0, -30);

        // The menu and the network manager.
        GameObject network = Child(null, "Network");
        NetworkRoomController room = network.AddComponent<NetworkRoomController>();
        // The player prefab is the inactive Plane under Prefabs.
        room.playerPrefab = plane;
        GameObject menu = Child(network, "Main Screen");
        room.mainScreen = menu.AddComponent<Canvas>();
        room.usernameInput = UI<TMP_InputField>(menu, "Username", 0, 60);
        room.portInput = UI<TMP_InputField>(menu, "Port", 0, 30);
        // Port and IP start filled with 7777 and localhost; Username starts empty.
        room.portInput.text = "7777";
        room.ipInput = UI<TMP_InputField>(menu, "IP", 0, 0);
        room.ipInput.text = "localhost";
        UI<Button>(menu, "Host", -100, -40);
        UI<Button>(menu, "Client", 0, -40);
        UI<Button>(menu, "Server", 100, -40);
        // Close carries a WaitingRoomController because its click calls OnClosedClicked on the
        // button's own object.
        UI<Button>(menu, "Close", 0, -80).gameObject.AddComponent<WaitingRoomController>();
        // Loading has no sprite, so Screen shows it only through its WaitingRotater angle.
        UI<Image>(menu, "Loading", 0, -120).gameObject.AddComponent<WaitingRotater>();
        // Stop sits on the Network object, outside the menu canvas, and starts hidden.
        room.serverStopButton = UI<Button>(network, "Stop", 300, 280).gameObject;
        room.serverStopButton.SetActive(false);

        // The game's network object: inactive until a server starts it.
        GameObject game = Child(null, "Game");
        game.AddComponent<NetworkIdentity>();
        game.AddComponent<GameNetworkController>().targetObject = target;
        game.SetActive(false);
        return room;
    }
}
