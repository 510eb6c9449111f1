/*
 * Moves the viewer's camera toward one of several destination transforms. It either jumps there at
 * once (Swap, Teleport) or builds a navigation-mesh route that a NavRoute line or a FlyRoute
 * walker then follows. Escape is the entry point: it picks the destination, computes paths through
 * CreatePath and GetPathTo, and hands the winning path to a route component on a new Navigation
 * object. Cancel tears down any active route, and Update watches a walking route so Guiding drops
 * back to false once it stops. Ground heights come from GetCorrectedPosition, which places points
 * CameraNudge above whatever GroundPointDetectionMask hits below them.
 */
using UnityEngine;

public class PlayerGuidance : MonoBehaviour {

    public enum NavMethod { LineFollow, BeaconFollow, Walk, WalkIn, Teleport, Swap }

    public Material PointMaterial;
    public Transform[] Destinations;
    public Material LineMaterial;
    public Texture White;
    public float MovementSpeed = 2.5f;
    public float TerminatorSize=5;
    public float BumpY = .2f;
    public float CameraNudge=2;
    public LayerMask GroundPointDetectionMask;

    [HideInInspector]
    public GameObject LineObject;
    /// <summary>
    /// Destination transform and computed camera position used by the Swap and Teleport branches of
    /// Escape.
    /// </summary>
    private Transform TeleObject;
    private Vector3 TeleDest;

    [HideInInspector]
    public bool Guiding;

    private UnityEngine.AI.NavMeshPath PathToFollow;
    private bool Approx;
    private NavRoute LRoute;

    private FlyRoute FRoute;

    private int TPPhase=-1;
    private float TPTime=-1;

    void Start()
    {
    }

    /// <summary>
    /// Fallback for GetPathTo: tries a path straight from the camera to Point without snapping. If
    /// that fails, it repeats the whole GetPathTo search for the parent object, climbing the
    /// hierarchy until something is reachable or the root is passed. Approx records that the route
    /// leads to an ancestor rather than the object itself.
    /// </summary>
    private bool GetNearestPath(UnityEngine.AI.NavMeshPath NMP,GameObject go, Vector3 Point)
    {
        if (UnityEngine.AI.NavMesh.CalculatePath(Camera.main.transform.position, Point, 1, NMP))
        {
            return true;
        }
        if (go.transform.parent != null)
        {
            Approx = true;
            return GetPathTo(NMP, go.transform.parent.gameObject);
        }
        return false;
    }

    /// <summary>
    /// Fills NMP with a navmesh path from the camera to go and reports success. The target is first
    /// dropped to the ground and then lowered by CameraNudge, which undoes the lift
    /// GetCorrectedPosition adds. It is then snapped to the nearest navmesh point within 8 units on
    /// area mask 1.
    /// </summary>
    public bool GetPathTo(UnityEngine.AI.NavMeshPath NMP, GameObject go)
    {
        Vector3 Point = go.transform.position;
        Point = GetCorrectedPosition(Point);
        Point.y -= CameraNudge;

        UnityEngine.AI.NavMeshHit Snapped;
        if ( UnityEngine.AI.NavMesh.SamplePosition(Point, out Snapped, 8f, 1))
        {
            if (UnityEngine.AI.NavMesh.CalculatePath(Camera.main.transform.position, Snapped.position, 1, NMP))
            {
                return true;
            }
            else
            {
                // If the direct path fails, retry from the camera's nearest navmesh point,
                // accepted only when that point lies within 2 units of the camera.
                UnityEngine.AI.NavMeshHit CameraSnapped;
                if (UnityEngine.AI.NavMesh.SamplePosition(Camera.main.transform.position, out CameraSnapped, 8f, 1))
                {
                    if ((CameraSnapped.position - Camera.main.transform.position).magnitude <= 2)
                    {
                        if (UnityEngine.AI.NavMesh.CalculatePath(CameraSnapped.position, Snapped.position, 1, NMP))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        if (!GetNearestPath(NMP, go, Point))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stops and destroys whichever route components exist; with none active it does nothing.
    /// </summary>
    public void Cancel()
    {
        if (LRoute != null)
        {
            LRoute.Cancel();
            Destroy(LRoute.gameObject);
            LRoute = null;
        }
        if (FRoute != null)
        {
            FRoute.Cancel();
            Destroy(FRoute.gameObject);
            FRoute = null;
        }
    }

    /// <summary>
    /// Resets Approx, stores a fresh path in PathToFollow, and on failure logs and raises an alert.
    /// Escape relies on PathToFollow holding the newest path after each call.
    /// </summary>
    public bool CreatePath(GameObject Destination)
    {
        Approx = false;
        PathToFollow = new UnityEngine.AI.NavMeshPath();
        if (!GetPathTo(PathToFollow, Destination))
        {
            Debug.LogError("Unable To Find Route To " + Destination.gameObject.name);
            AlarmManager.AddAlert("Unable To Find Route");
            return false;
        }
        return true;
    }
    /// <summary>
    /// Swap and Teleport use the first destination and return true; the route methods return false
    /// only when no destination can be routed to.
    /// </summary>
    public bool Escape(NavMethod Meth)
    {
        Guiding = true;

        if (Meth == NavMethod.Swap)
        {
            int best_body = 0;
            TeleObject = Destinations[best_body];
            TeleDest = TeleObject.transform.position;
            if (Camera.main.transform.parent == null)
            {
                Camera.main.transform.position = TeleDest;
                ControlSystem.SetRotation(TeleObject.transform.rotation);
            }
            else
            {
                Camera.main.transform.parent.position = TeleDest;
                ControlSystem.SetRotation(TeleObject.transform.rotation);
            }
            Guiding = false;
            ControlSystem.Tare();
            return true;
        }

        if (Meth == NavMethod.Teleport)
        {
            int BestBody = 0;
            TPPhase = 1;
            TPTime = Time.time;
            TeleObject = Destinations[BestBody];
            Identity I = Destinations[BestBody].GetComponent<Identity>();
            // A target with a non-zero ViewOffset is viewed from that fixed offset; otherwise the
            // camera stands off from the target by a distance taken from its renderer bounds.
            if ((I != null) && (I.ViewOffset.magnitude>0))
            {
                if (Meth != NavMethod.WalkIn)
                {
                    TeleDest = Destinations[BestBody].transform.position + I.ViewOffset;
                }
            }
            else
            {
                float Distance = 1;
                if (TeleObject.GetComponent<Renderer>()!=null)
                {
                    // Bounds half-diagonal plus 10 percent, at least 1: extents of (2,1,2) give 3
                    // × 1.1 = 3.3 units.
                    Distance = (TeleObject.GetComponent<Renderer>().bounds.extents).magnitude*1.1f;
                    if (Distance < 1) { Distance = 1; }
                }
                CreatePath(Destinations[BestBody].gameObject);
                if ((PathToFollow == null) || (PathToFollow.corners.Length<2))
                {
                    TeleDest = Destinations[BestBody].transform.position - new Vector3(Distance, 0, 0);
                }
                else
                {
                    // With a usable path, step back from its final corner along the last segment,
                    // so the camera ends Distance units short of the stop point on the side the
                    // path arrives from.
                    Vector3 Dirr = PathToFollow.corners[PathToFollow.corners.Length - 2] - PathToFollow.corners[PathToFollow.corners.Length - 1];
                    Vector3 Step = Dirr.normalized;
                    TeleDest = PathToFollow.corners[PathToFollow.corners.Length - 1] + Step * Distance;
                }
            }
            // Only the height is grounded; x and z stay as computed.
            TeleDest.y = GetCorrectedPosition(TeleDest).y;
            if (Camera.main.transform.parent == null)
            {
                Camera.main.transform.position = TeleDest;
                ControlSystem.LookAt(TeleObject.transform.position);
            }
            else
            {
                Camera.main.transform.parent.position = TeleDest;
                ControlSystem.LookAt(TeleObject.transform.position);
            }
            Guiding = false;
            ControlSystem.Tare();
            return true;
        }

        // Create The Route Path
        PathToFollow = new UnityEngine.AI.NavMeshPath();
        UnityEngine.AI.NavMeshPath Best_Path=null;
        int Best_Body = -1;
        // A path of 99999 units or more is never chosen.
        float Best_Length = 99999;
        int i = -1;
        // With a single destination, its path is used without measuring its length.
        if (Destinations.Length==1)
        {
            if (CreatePath(Destinations[0].gameObject))
            {
                Best_Body = 0;
            }
            // Best_Path keeps a reference to the path object CreatePath just built. Each later
            // CreatePath call gives PathToFollow a new object, so the chosen path is not
            // overwritten.
            Best_Path = PathToFollow;
        }
        else
        {
            foreach (Transform B in Destinations)
            {
                i++;
                if (CreatePath(B.gameObject))
                {
                    float PathLength = 0;
                    // Length is the sum of straight segments between corners, e.g. corners
                    // (0,0,0), (3,0,0), (3,0,4) give 3 + 4 = 7.
                    for (int j = 1; j < PathToFollow.corners.Length; j++)
                    {
                        PathLength += (PathToFollow.corners[j] - PathToFollow.corners[j - 1]).magnitude;
                    }
                    if (PathLength < Best_Length)
                    {
                        Best_Body = i;
                        Best_Length = PathLength;
                        Best_Path = PathToFollow;
                    }
                }
                else
                {
                    Debug.Log("No Route To " + B.gameObject.name);
                }
            }
        }

        if (Best_Body == -1)
        {
            Debug.LogError("Unable To Find Navigation Route From " + Camera.main.transform.position);
            return false;
        }

        Debug.Log("Original Target Position: " + Destinations[Best_Body].transform.position);
        Debug.Log("Final Stopping Point: "+Best_Path.corners[Best_Path.corners.Length-1]);

        // The route component sits on its own GameObject, which Cancel destroys along with it.
        GameObject LineStarter = new GameObject("Navigation");
        if (Meth == NavMethod.LineFollow)
        {
            // Any previous route is removed before the new one is attached.
            Cancel();
            LRoute = LineStarter.AddComponent<NavRoute>();
            LRoute.Target   = Destinations[Best_Body].gameObject;
            LRoute.Destination = Destinations[Best_Body].gameObject;
            LRoute.Indicator = LineMaterial;
            LRoute.TargetSize = TerminatorSize;
            LRoute.SetPath(Best_Path);
            LRoute.Offset = BumpY;
            LRoute.CreatePath(Destinations[Best_Body].gameObject);
            LineObject      = LRoute.Line;
        }
        if ((Meth == NavMethod.Walk)||(Meth==NavMethod.WalkIn))
        {
            Cancel();
            FRoute = LineStarter.AddComponent<FlyRoute>();
            FRoute.Target = Destinations[Best_Body].gameObject;
            FRoute.Destination = Destinations[Best_Body].gameObject;
            FRoute.Speed = 2.5f;
            if (Meth == NavMethod.WalkIn)
            {
                FRoute.SetPath(Best_Path,false);
            }
            else
            {
                FRoute.SetPath(Best_Path,true);
            }
        }
        return true;
    }
    /// <summary>
    /// Casts down up to 10 units and returns the hit point raised by CameraNudge; with no hit in
    /// that range the position comes back unchanged.
    /// </summary>
    public Vector3 GetCorrectedPosition(Vector3 Pos)
    {
        Ray R = new Ray(Pos, -Vector3.up);
        RaycastHit Info;
        if (Physics.Raycast(R, out Info, 10f, GroundPointDetectionMask))
        {
            return Info.point+(Vector3.up*CameraNudge);
        }
        return Pos;
    }
	
	// Update is called once per frame
	void Update () {
		// A walking route is polled every frame. When it reports it has stopped, Guiding clears
		// and the reference is dropped before Cancel, so Cancel then only affects a line route.
		if (FRoute!=null)
        {
            try
            {
                if (!FRoute.Routing)
                {
                    Guiding = false;
                    FRoute = null;
                    Cancel();
                }
            }
            catch
            {
                FRoute = null;
                Guiding = false;
            }
        }
	}
}
