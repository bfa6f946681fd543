/*
 * Keeps a detached camera orbiting its plane at an offset measured in the plane's own axes,
 * letting the player swing it with the right mouse button and keeping it at least 5 units above
 * the terrain found under it. Start records the starting local offset as the default and detaches
 * the camera. Each Update rebuilds the offset from two angles and stores the world-space
 * difference, so that once isCrashed is set the camera holds that last difference instead of
 * orbiting.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public bool isCrashed;
    public Vector3 planeDistance;  //how far the camera is from the plane
    /// <summary>
    /// Orbit angles in degrees: xRot turns the camera around the plane's up axis, and yRot tilts it
    /// from above (near 170) to below (near 10).
    /// </summary>
    private float xRot = 177.2f;
    private float yRot = 106.5f;
    public GameObject plane;
    private Vector3 planePrevRot;
    private Vector3 planeDifference;
    private Vector3 defaultPos;
    public PlaneController planeController; //for accesing the respawnButton
    private float minHeight;

    //For changing distance
    float defXRot;
    float defYRot;
    float distanceFloat; //base distance of camera from plane (during no dragging event)
    float defDistance;


    // Start is called before the first frame update
    void Start()
    {
        planeDistance = this.transform.localPosition;
        planeDifference = planeDistance;
        defaultPos = planeDistance;
        this.transform.parent = null;
        planePrevRot = plane.transform.rotation.eulerAngles;
        distanceFloat = planeDistance.magnitude;
        defDistance = distanceFloat;
        defXRot = xRot;
        defYRot = yRot;

        Terrain[] terrains = Terrain.activeTerrains;
        foreach (Terrain t in terrains)
        {
            t.detailObjectDistance = 500;
            t.detailObjectDensity = 0.03f;
            t.treeBillboardDistance = 4000;
            t.treeDistance = 5000;
        
        }

    }

    // Update is called once per frame
    void Update()
    {
        try
        {
            // GetClosestCurrentTerrain returns null when no terrain name matches, and the
            // resulting exception falls back to a floor of 5.
            minHeight = GetClosestCurrentTerrain(this.transform.position).SampleHeight(this.transform.position) + 5f;
        }
        catch (System.NullReferenceException)
        {
            minHeight = 5;
        }
       
        if (plane != null)
        {
            if (isCrashed)  //creates lerp towards plane once the plane has crashed
            {
                // Holds the camera at the last offset recorded before the crash, still clamped
                // above the terrain.
                Vector3 vectorWithDifference = plane.transform.position - planeDifference;
                if (vectorWithDifference.y < minHeight)
                {
                    vectorWithDifference.y = minHeight;
                }
                this.transform.position = vectorWithDifference;
                this.transform.LookAt(plane.transform, Vector3.up);
                planeController.respawnButton.interactable = true;
                planeController.StopCoroutine(planeController.RespawnCooldown());
            }

            else
            {
                //uses the planes right to set sideways distance
                Vector3 right = plane.transform.right;
                if (Input.GetMouseButton(1))
                {
                    // Higher sensitivity shrinks the divisor: at sensitivity 1 xRot moves by the
                    // axis value over 10, and at sensitivity 0 by the value over 20.
                    xRot += Input.GetAxis("Horizontal")/(20-(planeController.sensitivity*10));
                    yRot -= Input.GetAxis("Vertical")/(15-(planeController.sensitivity*10));
                    yRot = Mathf.Clamp(yRot, 10, 170);

                    //new rotation distance determination
                    float yValue = (((yRot - 90) / 90) * defDistance);
                    // Height grows linearly with yRot, while the horizontal radius is sin(yRot)
                    // times the starting distance; the default yRot of 106.5 gives a height of
                    // about 0.18 and a radius of about 0.96 of defDistance.
                    distanceFloat = Mathf.Sin(yRot * Mathf.PI / 180) * defDistance;
                    // cos and -sin of xRot split the radius between the plane's right and forward
                    // axes; at the default of 177.2 nearly all of it goes left, x about -0.999 of
                    // the radius.
                    planeDistance = new Vector3((Mathf.Cos(xRot * Mathf.PI / 180) * distanceFloat), yValue, -(Mathf.Sin(xRot * Mathf.PI/180) * distanceFloat));
                    
                }
                else
                {
                    if (Input.GetKey(KeyCode.C))
                    {
                        xRot = defXRot;
                        yRot = defYRot;
                    }
                    // defaultPos survives only while F is held, which mirrors it to the other
                    // side; otherwise the angle-based offset below replaces it.
                    planeDistance = defaultPos;
                    //For toggling to behind when pressing 'f'
                    if (Input.GetKey(KeyCode.F))
                    {
                        planeDistance.x *= -1;
                    }
                    else
                    {
                        float yValue = (((yRot - 90) / 90) * defDistance);
                        distanceFloat = Mathf.Sin(yRot * Mathf.PI / 180) * defDistance;
                        planeDistance = new Vector3((Mathf.Cos(xRot * Mathf.PI / 180) * distanceFloat), yValue, -(Mathf.Sin(xRot * Mathf.PI / 180) * distanceFloat));
                    }
                }

                //Debugs for rotation values
                Debug.Log(yRot);
                Debug.Log(xRot);
         
                // Offset components multiply the plane's right, up and forward vectors, so the
                // camera turns with the plane.
                Vector3 newPos = plane.transform.position + (right * planeDistance.x) + (plane.transform.up * planeDistance.y) + (plane.transform.forward * planeDistance.z);
                if (newPos.y < minHeight)
                {
                    newPos.y = minHeight;
                }
                this.transform.position = newPos;
                this.transform.LookAt(plane.transform, Vector3.up);

                //calculates the difference in position between the plane and camera each frame so at crashtime it knows the exact distance
                planeDifference = plane.transform.position - this.transform.position;
            }

            planePrevRot = plane.transform.rotation.eulerAngles;
        }
    }

    public void ResetClicked() //resets the plane
    {
        isCrashed = false;
        // Uses planeDistance in world axes; the next Update replaces this position with the
        // plane-relative one.
        this.transform.position = plane.transform.position + planeDistance;
    }

    #region terrain
    public Terrain GetClosestCurrentTerrain(Vector3 playerPos) //finds the terrain the player is currently over
    {
        Terrain[] activeTerrains = Terrain.activeTerrains;
        if (activeTerrains.Length == 1)
        {
            return Terrain.activeTerrain;
        }
        int xValue = 0, zValue = 0;

        if (Mathf.Sign(playerPos.x) == 1)
        {
            // Snaps x to the 1000-unit tile the position lies in: x 2500 leaves xValue at 2000,
            // and x -2500 walks 0, -1000 and -2000 and leaves -3000. An exact multiple such as
            // 2000 lands one tile lower, at 1000.
            for (int i = 0; i < playerPos.x; i += 1000)
            {
                xValue = i;
            }
        }
        else if (Mathf.Sign(playerPos.x) == -1)
        {
            for (int i = 0; i >= playerPos.x; i -= 1000)
            {
                xValue = i - 1000;
            }
        }

        if (Mathf.Sign(playerPos.z) == 1)
        {
            for (int i = 0; i < playerPos.z; i += 1000)
            {
                zValue = i;
            }
        }
        else if (Mathf.Sign(playerPos.z) == -1)
        {
            for (int i = 0; i >= playerPos.z; i -= 1000)
            {
                zValue = i - 1000;
            }
        }

        Vector3 newPlayerPos = new Vector3(xValue, 0, zValue);
        // The name is built from the tile corner's printed Vector3, such as Terrain_(2000.0, 0.0,
        // 1000.0); the corner at the origin maps to the plain name Terrain.
        string terrainName = string.Format("Terrain_{0}", newPlayerPos);
        if (terrainName == "Terrain_(0.0, 0.0, 0.0)")
        {
            terrainName = "Terrain";
        }

        foreach (Terrain t in activeTerrains)
        {
            if (t.transform.name == terrainName)
            {
                return t;
            }
        }

        // No active terrain with that name, including the case of no terrains at all, yields null.
        return null;
    }
    #endregion
}
