/*
 * Drives an interactive editor for drawing a path between two objects in orthographic side views.
 * Connect captures the main camera, frames both objects and moves them to the editor layer, then
 * seeds the path with a start point and a destination. Update animates the camera in and projects
 * the mouse onto the grid plane to get a candidate point, which Clipper snaps and the laser
 * previews; clicks then place or remove points. Points live as GameObjects in LEA.WorldPoints,
 * while ActivePoint, camOrient and CriticalPoints are shared by every step. Clicking on the
 * destination builds a CosmeticLinks object and passes it to ConEditor, and disabling the
 * component removes the helpers and restores cameras and layers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PathEditorControl : MonoBehaviour
{
    /// <summary>
    /// Objects switched off while the editor view is shown and switched back on in OnDisable.
    /// </summary>
    public GameObject[] DisableWhenActive;
    /// <summary>
    /// Layer the two objects being connected are moved to while they are edited; their earlier
    /// layer is kept in OriginalLayer.
    /// </summary>
    public int EditorLayerID = 28;
    /// <summary>
    /// Orthographic size shared by both editor cameras; SetCameraTargets sets it from the framed
    /// bounds and the scroll wheel changes it.
    /// </summary>
    private float ZoomLevel = 10f;
    public Camera EditorCamera;
    /// <summary>
    /// Second camera kept at the same orthographic size and projection as EditorCamera; when
    /// InactiveShader is set it draws with that shader instead.
    /// </summary>
    public Camera EditorCamera2;
    private CameraOrientation camOrient;
    /// <summary>
    /// The pair of objects currently on EditorLayerID; null until SetCameraTargets first runs.
    /// </summary>
    private GameObject ConnectingA = null;
    private GameObject ConnectingB = null;

    public Shader InactiveShader;

    /// <summary>
    /// Rotations of the camera's parent at the start and end of an orientation change; Update
    /// slerps between them.
    /// </summary>
    private Quaternion InitialCamOrientation;
    private Vector3 InitialCamPosition;
    private Quaternion FinalCamOrientation;
    private Vector3 FinalCamPosition;
    /// <summary>
    /// Point the camera's parent is moved to whenever no spin is running; set to the centre of the
    /// framed bounds and panned with the arrow keys.
    /// </summary>
    private Vector3 FocalPoint = Vector3.zero;

    public Image UILeft;
    public Image UITop;
    public Image UIRight;
    public Image UIFront;
    public Image UIBottom;
    public Text UIDirName;
    public RectTransform UICanvas;
    public Text UIMouseText;
    private GameObject StartObject;
    private GameObject EndObject;

    public GameObject GridPlane;

    /// <summary>
    /// View direction of the current orientation as a unit axis; Clipper labels a snap only on axes
    /// where this is zero, that is axes lying in the view plane.
    /// </summary>
    private Vector3 Multiplier = new Vector3(0, -1, 0);
    private Vector3 Offset = new Vector3(0, -10, 0);
    /// <summary>
    /// Last camera found as Camera.main, kept so OnDisable can switch it back on after
    /// SetCameraOrientation turned it off.
    /// </summary>
    private Camera DisabledCam;
    /// <summary>
    /// Time.time when an orientation spin began, or -1 when none is running.
    /// </summary>
    private float CameraSpinTimer = -1;
    /// <summary>
    /// Time.time when the fly-in from the main camera began, or -1 once it has finished.
    /// </summary>
    private float InitialAnimationTime = -1;

    /// <summary>
    /// Projection of the main camera at Connect time and of the editor camera after framing; Update
    /// lerps between them.
    /// </summary>
    private Matrix4x4 InitialProjection = Matrix4x4.identity;
    private Matrix4x4 DestinationProjection = Matrix4x4.identity;
    private Quaternion InitialRotation = Quaternion.identity;
    private Quaternion DestinationRotation = Quaternion.identity;
    /// <summary>
    /// Main camera position at Connect time, where the fly-in starts.
    /// </summary>
    private Vector3 InitialPosition = Vector3.zero;
    private Vector3 DestinationPosition = Vector3.zero;
    /// <summary>
    /// Last placed path point; the next segment is drawn from here and the grid plane follows it.
    /// </summary>
    private Vector3 ActivePoint = Vector3.zero;
    /// <summary>
    /// Direction the path must leave the start in; while LockedToDirection, mouse offsets are
    /// scaled by it per axis.
    /// </summary>
    private Vector3 ActiveDirection = Vector3.zero;
    private Vector3 ActiveSize = Vector3.one;
    /// <summary>
    /// Position and facing of the destination the path has to reach.
    /// </summary>
    private Vector3 DestPoint = Vector3.zero;
    private Vector3 DestDirection = Vector3.zero;
    public List<GameObject> Decorations = new List<GameObject>();
    public GameObject PointIndicator;
    public int DefaultLayer = 6;

    /// <summary>
    /// Holds the placed path points in WorldPoints; Rebuild is called on it after each change to
    /// that array.
    /// </summary>
    public LinkEditorAdjustable LEA;
    /// <summary>
    /// Layer of the first connected object before it moved to EditorLayerID; both objects are
    /// returned to it.
    /// </summary>
    private int OriginalLayer = 0;
    public ConnectionEditor ConEditor;

    /// <summary>
    /// True until the first click, so the first segment can only run along ActiveDirection; after
    /// that, segments follow the dominant mouse axis.
    /// </summary>
    private bool LockedToDirection = true;

    public List<PathLine> OtherLines = new List<PathLine>();
    /// <summary>
    /// Named positions Clipper snaps the cursor to, filled by SetStartpoint and SetEndpoint.
    /// </summary>
    public List<CriticalPoint> CriticalPoints = new List<CriticalPoint>();
    private List<GameObject> Highlights = new List<GameObject>();

    public GameObject Laser;
    /// <summary>
    /// Layers whose hits along the preview segment turn the laser red; QuestionableMask hits turn
    /// it yellow.
    /// </summary>
    public LayerMask BadMask;
    public LayerMask QuestionableMask;

    /// <summary>
    /// Orthographic size change per unit of the scroll-wheel axis.
    /// </summary>
    public float WheelSensitivity = 2f;
    /// <summary>
    /// Arrow-key pan speed in world units per second.
    /// </summary>
    public float MovementSpeed = 2f;

    public enum CameraOrientation
    {
        top, bottom, left, right, front, back
    }

    /// <summary>
    /// Setting the orientation starts the same animated view change as SetCameraOrientation.
    /// </summary>
    public CameraOrientation Orientation
    {
        get { return camOrient; }
        set { SetCameraOrientation(value); }
    }

    public void ViewLeft() { SetCameraOrientation(CameraOrientation.left); }
    public void ViewRight() { SetCameraOrientation(CameraOrientation.right); }
    public void ViewTop() { SetCameraOrientation(CameraOrientation.top); }
    public void ViewBottom() { SetCameraOrientation(CameraOrientation.bottom); }
    public void ViewFront() { SetCameraOrientation(CameraOrientation.front); }

    /// <summary>
    /// Largest component of ActiveSize, for example 0.3 for a size of (0.2, 0.3, 0.1).
    /// </summary>
    public float LineSize()
    {
        return Mathf.Max(ActiveSize.z, Mathf.Max(ActiveSize.x, ActiveSize.y));
    }

    /// <summary>
    /// Starts the path anew: records the start position, direction and size, adds the origin as a
    /// critical point, makes a GameObject for it the single entry of LEA.WorldPoints and places a
    /// facing indicator that OnDisable later destroys.
    /// </summary>
    public void SetStartpoint(GameObject G, Vector3 VP, Vector3 Direction, Vector3 Size)
    {
        ActivePoint = VP;
        ActiveDirection = Direction;
        ActiveSize = Size;

        StartObject = G;
        CriticalPoints.Add(new CriticalPoint("Origin Point", ActivePoint));

        GameObject GameStart = new GameObject();
        GameStart.name = "Point #0";
        GameStart.transform.position = ActivePoint;
        GameStart.transform.localScale = ActiveSize;

        LEA.WorldPoints = new GameObject[] { GameStart };

        GameObject indicator = Instantiate(PointIndicator);
        Decorations.Add(indicator);
        indicator.transform.position = VP;
        indicator.transform.rotation = Quaternion.LookRotation(Direction);
        indicator.transform.localScale = Size;
        indicator.SetActive(true);
    }

    /// <summary>
    /// Records the destination and adds two snap targets, the destination and a guide 0.5 units out
    /// along its direction, so (2, 0, 1) with direction (0, 0, 4) gives (2, 0, 1.5). The indicator
    /// is scaled by ActiveSize, so SetStartpoint must run first.
    /// </summary>
    public void SetEndpoint(GameObject G, Vector3 VP, Vector3 Direction)
    {
        DestPoint = VP;
        DestDirection = Direction;

        EndObject = G;
        CriticalPoints.Add(new CriticalPoint("Destination", DestPoint));
        CriticalPoints.Add(new CriticalPoint("Destination Guide", DestPoint + (Direction.normalized * 0.5f)));

        GameObject indicator = Instantiate(PointIndicator);
        Decorations.Add(indicator);
        indicator.transform.position = VP;
        indicator.transform.rotation = Quaternion.LookRotation(Direction);
        indicator.transform.localScale = ActiveSize;
        indicator.SetActive(true);
    }

    /// <summary>
    /// Ends any running spin by jumping the camera's parent to the target rotation of the last
    /// SetCameraOrientation call.
    /// </summary>
    public void SkipAnimation()
    {
        EditorCamera.transform.parent.rotation = FinalCamOrientation;
        CameraSpinTimer = -1f;
    }

    /// <summary>
    /// Picks a view from the largest signed component of ActiveDirection: Y gives front, X or Z
    /// gives top. Ties and all-negative directions fall to X, so (0, -1, 0) also gives top.
    /// </summary>
    public void SelectOrientation()
    {
        int OrientAxis = 0;
        //0 means X
        //1 means Y
        //2 means Z

        if (ActiveDirection.y > ActiveDirection.x && ActiveDirection.y > ActiveDirection.z)
        {
            OrientAxis = 1;

        }
        else if (ActiveDirection.z > ActiveDirection.x && ActiveDirection.z > ActiveDirection.y)
        {
            OrientAxis = 2;
        }

        if (OrientAxis == 0)
        {
            SetCameraOrientation(CameraOrientation.top);
        }
        else if (OrientAxis == 1)
        {
            SetCameraOrientation(CameraOrientation.front);
        }
        else
        {
            SetCameraOrientation(CameraOrientation.top);
        }
        
    }

    /// <summary>
    /// Switches the editor view: hides the main camera and DisableWhenActive objects, highlights
    /// the matching UI image and starts a one-second spin of the camera's parent from its current
    /// rotation to the view's rotation. For back no case matches, so the target rotation is the
    /// current one and Multiplier keeps its last value.
    /// </summary>
    public void SetCameraOrientation(CameraOrientation Cam)
    {
        // A call where Camera.main is null disables the camera stored by an earlier call.
        if(Camera.main != null)
        {
            DisabledCam = Camera.main;
        }
        DisabledCam.gameObject.SetActive(false);

        foreach(GameObject G in DisableWhenActive)
        {
            G.SetActive(false);
        }

        camOrient = Cam;

        //Set the Initial translation
        InitialCamOrientation = EditorCamera.transform.parent.rotation;
        InitialCamPosition = EditorCamera.transform.parent.position;

        //Set the Final translation
        Color GreyOut = new Color(1, 1, 1, 0.5f);

        UIFront.color = GreyOut;
        UITop.color = GreyOut;
        UILeft.color = GreyOut;
        UIRight.color = GreyOut;
        UIBottom.color = GreyOut;
        Color Selected = new Color(1, 1, 0, 0.5f);

        switch (camOrient)
        {
            case CameraOrientation.top:
                Multiplier = Vector3.down;
                Offset = Multiplier * ZoomLevel;
                EditorCamera.transform.parent.rotation = Quaternion.LookRotation(Vector3.down,Vector3.forward);
                UIDirName.text = "Top";
                UITop.color = Selected;
                break;

            case CameraOrientation.bottom:
                Multiplier = Vector3.up;
                Offset = Multiplier * ZoomLevel;
                UIDirName.text = "Bottom";
                UIBottom.color = Selected;
                EditorCamera.transform.parent.rotation = Quaternion.LookRotation(Vector3.up, -Vector3.forward);
                break;

            case CameraOrientation.front:
                Multiplier = Vector3.back;
                Offset = Multiplier * ZoomLevel;
                UIDirName.text = "Front";
                UIFront.color = Selected;
                EditorCamera.transform.parent.rotation = Quaternion.LookRotation(-Vector3.forward, Vector3.up);
                break;

            case CameraOrientation.left:
                Multiplier = Vector3.right;
                Offset = Multiplier * ZoomLevel;
                UIDirName.text = "Left";
                UILeft.color = Selected;
                EditorCamera.transform.parent.rotation = Quaternion.LookRotation(-Vector3.left, Vector3.up);
                break;

            case CameraOrientation.right:
                Multiplier = Vector3.left;
                Offset = Multiplier * ZoomLevel;
                UIDirName.text = "Right";
                UIRight.color = Selected;
                EditorCamera.transform.parent.rotation = Quaternion.LookRotation(Vector3.left, Vector3.up);
                break;

            default:
                break;
        }

        // The switch set the rotation only so it could be read back; the parent returns to its
        // start so Update can slerp from there, beginning at CameraSpinTimer.
        FinalCamOrientation = EditorCamera.transform.parent.rotation;
        EditorCamera.transform.parent.rotation = InitialCamOrientation;

        CameraSpinTimer = Time.time;
    }

    /// <summary>
    /// Combines the world-space bounds of all MeshRenderers on A and its children; with none it
    /// returns a zero-size box at the world origin.
    /// </summary>
    private Bounds GetAssetBounds(GameObject A)
    {
        MeshRenderer[] GameRenders;
        GameRenders = A.GetComponentsInChildren<MeshRenderer>();

        if (GameRenders == null)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
        else if (GameRenders.Length == 0)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        Bounds Box = new Bounds();

        // Starts from the first renderer's box, since a default Bounds sits at the origin and
        // encapsulating into it would pull the origin into the union.
        Box = new Bounds(GameRenders[0].bounds.center, GameRenders[0].bounds.size);

        //Combine Bounds into one
        for (int i = 1; i < GameRenders.Length; i++)
        {
            Box.Encapsulate(GameRenders[i].bounds);
        }
        return Box;
    }

    /// <summary>
    /// Frames both objects for the editor cameras and moves them to EditorLayerID. The orthographic
    /// size is half the diagonal of the combined box, so a combined size of (6, 8, 0) gives 5. If
    /// an object has no MeshRenderer, its zero box at the origin is still encapsulated, which
    /// stretches the frame to reach the origin.
    /// </summary>
    public void SetCameraTargets(GameObject Ax, GameObject Bx)
    {
        Bounds BoundsA = GetAssetBounds(Ax);
        Bounds BoundsB = GetAssetBounds(Bx);

        Bounds MasterBounds = BoundsA;
        MasterBounds.Encapsulate(BoundsB);

        FocalPoint = MasterBounds.center;
        float halfHeight = MasterBounds.size.magnitude / 2f;

        EditorCamera.orthographicSize = halfHeight;
        EditorCamera2.orthographicSize = halfHeight;
        ZoomLevel = halfHeight;

        EditorCamera.ResetAspect();
        EditorCamera2.ResetAspect();

        // Re-applies the current view so the spin restarts with the new ZoomLevel.
        SetCameraOrientation(camOrient);

        // Returns the previously edited pair to its layer first; if the remembered layer was the
        // editor layer itself, DefaultLayer is used so nothing stays on EditorLayerID.
        if (ConnectingA != null)
        {
            if (OriginalLayer == EditorLayerID)
                OriginalLayer = DefaultLayer;

            ConnectingA.layer = OriginalLayer;
            ConnectingB.layer = OriginalLayer;
        }

        // Only Ax's layer is remembered, and both objects are restored to it.
        OriginalLayer = Ax.layer;
        ConnectingA = Ax;
        ConnectingB = Bx;
        ConnectingA.layer = EditorLayerID;
        ConnectingB.layer = EditorLayerID;
    }

    /// <summary>
    /// The second camera draws objects with InactiveShader in place of their own shaders, matching
    /// subshaders by the RenderType tag; this is done on each enable as well as in Start.
    /// </summary>
    void OnEnable()
    {
        if (InactiveShader != null)
        {
            EditorCamera2.SetReplacementShader(InactiveShader, "RenderType");

        }
    }

    /// <summary>
    /// Tears the editor down: destroys the indicators and the point objects, switches
    /// DisableWhenActive and the stored main camera back on, and returns the connected objects to
    /// their layer. It also runs inside Update when the destination is reached.
    /// </summary>
    void OnDisable()
    {
        foreach (GameObject G in Decorations)
        {
            Destroy(G);
        }
        foreach (GameObject G in LEA.WorldPoints)
        {
            Destroy(G);
        }

        foreach (GameObject G in DisableWhenActive)
        {
            // An exception from one entry is ignored, so the remaining entries are still switched
            // on.
            try
            {
                G.SetActive(true);
            }
            catch { }
        }

        //The view that was turned off for the editor's cameras
        if (DisabledCam != null)
            DisabledCam.gameObject.SetActive(true);

        if (ConnectingA != null)
        {
            if (OriginalLayer == EditorLayerID)
                OriginalLayer = DefaultLayer;

            ConnectingA.layer = OriginalLayer;
            ConnectingB.layer = OriginalLayer;
        }
    }

    // Use this for initialization
    void Start()
    {
        if (InactiveShader != null)
        {
            EditorCamera2.SetReplacementShader(InactiveShader, "RenderType");

        }
    }

    /// <summary>
    /// Opens the editor for a new path from APoint on A to BPoint on B, with the path size set to
    /// Size on every axis.
    /// </summary>
    public void Connect(GameObject A, Vector3 APoint, Vector3 AVector, GameObject B, Vector3 BPoint, Vector3 BVector, float Size)
    {
        // The main camera's position and projection are read before SetCameraTargets, whose call
        // to SetCameraOrientation switches that camera off; they are where the fly-in in Update
        // starts.
        Camera Cam = Camera.main;

        InitialPosition = Cam.transform.position;
        InitialProjection = Cam.projectionMatrix;

        CriticalPoints.Clear();
        OtherLines.Clear();
        LockedToDirection = true;
        // Activating the object runs OnEnable if it was inactive, before the targets are framed.
        gameObject.SetActive(true);

        SetCameraTargets(A, B);

        SetStartpoint(A, APoint, AVector, new Vector3(Size, Size, Size));
        SetEndpoint(B, BPoint, BVector);
        // SelectOrientation starts a spin and SkipAnimation ends it at once, so the view turns
        // immediately and only the fly-in is animated.
        SelectOrientation();

        SkipAnimation();
        gameObject.SetActive(true);
        // Read after framing, so it is the projection for the new orthographic size.
        DestinationProjection = EditorCamera.projectionMatrix;
        InitialAnimationTime = Time.time;
    }

    /// <summary>
    /// Empties the snap targets and stored lines but leaves the placed points and the destination.
    /// </summary>
    public void Clear()
    {
        CriticalPoints.Clear();
        OtherLines.Clear();
    }

    /// <summary>
    /// Reframes the stored start and end objects and replays the fly-in without touching placed
    /// points or snap targets. LockedToDirection is set again, so the next segment is constrained
    /// to ActiveDirection.
    /// </summary>
    public void ConnectAssets()
    {
        Camera Cam = Camera.main;

        InitialPosition = Cam.transform.position;
        InitialProjection = Cam.projectionMatrix;

        LockedToDirection = true;
        SetCameraTargets(StartObject, EndObject);


        SelectOrientation();

        SkipAnimation();
        gameObject.SetActive(true);
        DestinationProjection = EditorCamera.projectionMatrix;
        InitialAnimationTime = Time.time;
    }

    /// <summary>
    /// Blends all 16 elements independently, with time above 1 cut to 1; an element going from 0 to
    /// 2 is 0.5 at time 0.25.
    /// </summary>
    public static Matrix4x4 MatrixLerp(Matrix4x4 from, Matrix4x4 to, float time)
    {
        if (time > 1f)
            time = 1f;
        Matrix4x4 ret = new Matrix4x4();
        for (int i = 0; i < 16; i++)
            ret[i] = Mathf.Lerp(from[i], to[i], time);
        return ret;
    }

    // Update is called once per frame
    void Update()
    {
        // Fly-in: over one second the editor camera moves from the main camera's position to 10
        // units behind its parent along the parent's forward axis, while its projection blends
        // from the main camera's to its own. SmoothStep clamps the elapsed time, so at 0.5 s both
        // are halfway, and from 1 s on the step ends.
        if (InitialAnimationTime != -1)
        {
            float Proper;

            Proper = Mathf.SmoothStep(0, 1f, (Time.time - InitialAnimationTime));

            //This checks as 'Initial'. With initial, I did it as deltas.
            EditorCamera.transform.position = Vector3.Lerp(InitialPosition, EditorCamera.transform.parent.TransformPoint(0f,0f,-10f), Proper);
            EditorCamera.projectionMatrix = MatrixLerp(InitialProjection, DestinationProjection, Proper);
            EditorCamera2.projectionMatrix = EditorCamera.projectionMatrix;

            if (Proper >= 1)
            {
                InitialAnimationTime = -1;
                // Resetting hands the projection back to the cameras' own orthographic settings,
                // which the scroll wheel changes later.
                EditorCamera.ResetProjectionMatrix();
                EditorCamera2.ResetProjectionMatrix();
            }
        }

        float TotalTime;
        // Spin: the parent's rotation eases from the initial to the final view over one second,
        // then snaps to the final one. The parent only follows FocalPoint when no spin runs, so
        // panning during a spin shows only after it ends.
        if (CameraSpinTimer != -1)
        {
            TotalTime = Time.time - CameraSpinTimer;

            if (TotalTime >= 1)
            {
                //Camera Orientation is close enough. Fine.
                EditorCamera.transform.parent.rotation = FinalCamOrientation;
                CameraSpinTimer = -1;
            }
            else
            {
                TotalTime = Mathf.SmoothStep(0, 1f, TotalTime);
                EditorCamera.transform.parent.rotation = Quaternion.Slerp(InitialCamOrientation, FinalCamOrientation, TotalTime);
            }
        }
        else
        {
            EditorCamera.transform.parent.position = FocalPoint;
        }

        // The grid moves with the last placed point, so the mouse is projected onto a plane
        // through that point.
        GridPlane.transform.position = ActivePoint;

        if (Input.GetKeyDown(KeyCode.Keypad8))
        {
            SetCameraOrientation(CameraOrientation.top);
        }

        if (Input.GetKeyDown(KeyCode.Keypad2))
        {
            SetCameraOrientation(CameraOrientation.front);
        }

        if (Input.GetKeyDown(KeyCode.Keypad4))
        {
            SetCameraOrientation(CameraOrientation.left);
        }
        if (Input.GetKeyDown(KeyCode.Keypad6))
        {
            SetCameraOrientation(CameraOrientation.right);
        }


        // When opposite arrows are both held, the later check wins, so Left with Right gives x = 1
        // and Up with Down gives y = -1.
        Vector3 Direction = Vector3.zero;
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            Direction.x = -1;
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            Direction.x = 1;
        }
        if (Input.GetKey(KeyCode.UpArrow))
        {
            Direction.y = 1;
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            Direction.y = -1;
        }

        FocalPoint += Direction * (MovementSpeed * Time.deltaTime);


        //Raycasting doesn't render to plane correctly.
        //Instead, perform a plane projection

        Vector3 MouseDir = Vector3.zero;
        // If the ray runs parallel to the plane or misses it, MouseDir stays at the world origin.
        Ray MouseRay = EditorCamera.ScreenPointToRay(Input.mousePosition);
        Plane P = new Plane(GridPlane.transform.up, GridPlane.transform.position);

        float EnterRay = 0;
        if (P.Raycast(MouseRay, out EnterRay))
        {
            MouseDir = MouseRay.origin + MouseRay.direction * EnterRay;
        }

        Vector3 Result = MouseDir;
        Vector3 Clipped;
        // While locked, the offset from ActivePoint is scaled per axis by ActiveDirection. With
        // ActivePoint (1, 2, 3), ActiveDirection (0, 0, 1) and a hit at (4, 5, 9), the offset (3,
        // 3, 6) becomes (0, 0, 6) and Result becomes (1, 2, 9).
        if (LockedToDirection)
        {
            MouseDir -= ActivePoint;
            //Now Apply the axis modifiers
            Result = new Vector3(MouseDir.x * ActiveDirection.x, MouseDir.y * ActiveDirection.y, MouseDir.z * ActiveDirection.z);
            Result = ActivePoint + Result;

            //Clip the result
            Clipped = Result;
            Clipped = Clipper(Clipped);
        }
        else
        {
            //Locked to principle axis
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                Result = MouseDir - ActivePoint;
            }
            else
            {
                Vector3 Proposed = MouseDir - ActivePoint;
                float X = Mathf.Abs(Proposed.x);
                float Y = Mathf.Abs(Proposed.y);
                float Z = Mathf.Abs(Proposed.z);

                if (X > Y && X > Z)
                {
                    Result = new Vector3(Proposed.x, 0, 0);
                }
                else if (Y > Z && Y > X)
                {
                    Result = new Vector3(0, Proposed.y, 0);
                }
                else
                {
                    Result = new Vector3(0, 0, Proposed.z);
                }

            }
            //Clip the result
            Clipped = Clipper(Result + ActivePoint);
        }
        UpdateLaser(Clipped);

        // Clipper set the text this frame; when it holds snap labels, the label follows the
        // cursor, offset 10 units up and right in the canvas's local space.
        if (UIMouseText.text != string.Empty)
        {
            Vector2 Position = Vector2.zero;
            RectTransform Rect = UIMouseText.GetComponent<RectTransform>();

            RectTransformUtility.ScreenPointToLocalPointInRectangle(UICanvas, Input.mousePosition, null, out Position);

            Rect.anchoredPosition = Position + new Vector2(10, 10);
            UIMouseText.gameObject.SetActive(true);
        }
        else
        {
            UIMouseText.gameObject.SetActive(false);
        }


        //Zoom Sensitivity
        var Scroll = Input.GetAxis("Mouse ScrollWheel");

        // Scrolling forward lowers ZoomLevel and narrows the view: with ZoomLevel 10, Scroll 0.1
        // and sensitivity 2, the size becomes 9.8.
        if (Scroll != 0)
        {
            ZoomLevel -= Scroll * WheelSensitivity;
            EditorCamera.orthographicSize = ZoomLevel;
            EditorCamera2.orthographicSize = ZoomLevel;
        }

        // Clicks over UI elements neither place nor remove points; the preview, zoom and camera
        // work above still run.
        if (EventSystem.current.IsPointerOverGameObject())
            return;

        //Commit reslt to clipper and place point
        Vector3 MouseUp = Clipped;

        if (Input.GetMouseButtonDown(0))
        {
            // The first click releases the direction lock, and the clicked point becomes the start
            // of the next segment.
            LockedToDirection = false;
            ActivePoint = MouseUp;

            // Turns the view when the remaining gap to the destination lies along the current
            // view's depth axis.
            AxisSwapIfRequired(MouseUp);

            //If holding alt, then we move the last point
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                LEA.WorldPoints[LEA.WorldPoints.Length - 1].transform.position = MouseUp;
            }
            else
            {
                //Place a new point
                GameObject GameStart = new GameObject();
                GameStart.name = "Point #" + LEA.WorldPoints.Length;
                GameStart.transform.position = MouseUp;
                GameStart.transform.localScale = ActiveSize;
                GameObject[] AWP = new GameObject[LEA.WorldPoints.Length + 1];
                for (int i = 0; i < LEA.WorldPoints.Length; i++)
                {
                    AWP[i] = LEA.WorldPoints[i];
                }
                AWP[AWP.Length - 1] = GameStart;
                LEA.WorldPoints = AWP;
            }

            LEA.Rebuild();

            //If point is within reticle, then make the connection
            if ((ActivePoint - DestPoint).magnitude < 0.1f)
            {
                // Deactivating runs OnDisable at once, which queues the point objects for
                // destruction; their positions can still be read below because Destroy takes
                // effect after the current update.
                gameObject.SetActive(false);

                // The link keeps its world position under the start object and receives each
                // point's world position, with ActiveSize.x as its diameter.
                GameObject LinkObj = new GameObject();
                LinkObj.name = "Link To " + EndObject.name;
                LinkObj.transform.position = ActivePoint;
                LinkObj.transform.SetParent(StartObject.transform, true);

                CosmeticLinks Link = LinkObj.AddComponent<CosmeticLinks>();
                Link.MaterialToUse = LEA.MaterialToUse;
                List<Vector3> APoints = new List<Vector3>();
                Link.Diameter = ActiveSize.x;
                for (int i = 0; i < LEA.WorldPoints.Length; i++)
                {
                    APoints.Add(LEA.WorldPoints[i].transform.position);
                }
                Link.Points = APoints;

                ConEditor.Complete(LinkObj);
            }

        }

        // Right click removes the last point and makes the one before it active if there is one;
        // removing the only point leaves ActivePoint as it was.
        if (Input.GetMouseButtonDown(1) && LEA.WorldPoints.Length > 0)
        {

            GameObject GameStart = LEA.WorldPoints[LEA.WorldPoints.Length - 1];
            if (LEA.WorldPoints.Length > 1)
                ActivePoint = LEA.WorldPoints[LEA.WorldPoints.Length - 2].transform.position;

            GameObject[] AWP = new GameObject[LEA.WorldPoints.Length - 1];
            for (int i = 0; i < LEA.WorldPoints.Length - 1; i++)
            {
                AWP[i] = LEA.WorldPoints[i];
            }
            LEA.WorldPoints = AWP;

            LEA.Rebuild();
            Destroy(GameStart);

            // MouseUp is the cursor's snapped position, not the removed point.
            AxisSwapIfRequired(MouseUp);
        }

    }

    /// <summary>
    /// Flags each axis on which Input is within 0.1 times the orthographic size of DestPoint. When
    /// the view's depth axis is unflagged but another axis is flagged, the view turns so that axis
    /// lies in the screen plane: front or back goes to left, and left, right, top or bottom go to
    /// front. At size 10 the limit is 1, so in front view an offset of (0.2, 3, 4) flags only x and
    /// switches to left.
    /// </summary>
    private void AxisSwapIfRequired(Vector3 Input)
    {
        float MinimumDistance = EditorCamera.orthographicSize * 0.02f;
        MinimumDistance *= 5;

        Vector3 Distances = Input - DestPoint;

        Vector3 Result = Vector3.zero;

        if (Mathf.Abs(Distances.x) < MinimumDistance)
        {
            Result.x = 1;
        }
        if (Mathf.Abs(Distances.y) < MinimumDistance)
        {
            Result.y = 1;
        }
        if (Mathf.Abs(Distances.z) < MinimumDistance)
        {
            Result.z = 1;
        }

        switch (camOrient)
        {
            case CameraOrientation.front:
            case CameraOrientation.back:
                if (Result.z == 0f)
                {
                    if (Result.x == 1f || Result.y == 1f)
                    {
                        SetCameraOrientation(CameraOrientation.left);
                    }
                }
                break;
            case CameraOrientation.left:
            case CameraOrientation.right:
                if (Result.x == 0f)
                {
                    if (Result.y == 1f || Result.z == 1f)
                    {
                        SetCameraOrientation(CameraOrientation.front);
                    }
                }
                break;
            case CameraOrientation.top:
            case CameraOrientation.bottom:
                if (Result.y == 0f)
                {
                    if (Result.x == 1f || Result.z == 1f)
                    {
                        SetCameraOrientation(CameraOrientation.front);
                    }
                }
                break;

        };
    }

    private void ClearHighlights()
    {
    }

    private void HighlightPoint(Vector3 V)
    {
        ClearHighlights();
    }

    private void HighlightAxis(Vector3 V)
    {

    }

    //Check to see if Input is clipped to any critical points
    public Vector3 Clipper(Vector3 In, float Multi = 1f)
    {
        // Shift bypasses snapping and returns before the label is cleared, so the previous frame's
        // text stays.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            return In;

        UIMouseText.text = string.Empty;
        // Limits scale with the orthographic size: the destination snaps within five times this
        // (0.1 × size) and each critical-point axis within 2.5 times (0.05 × size), so at size 10
        // that is 1 and 0.5 units. Multi scales only the destination distance.
        float MinimumDistance = EditorCamera.orthographicSize * 0.02f;

        float Dist = (In - DestPoint).magnitude * Multi;
        if (Dist < MinimumDistance * 5)
        {
            UIMouseText.text = "Snap To Destination Point";
            HighlightPoint(DestPoint);
            return DestPoint;
        }

        foreach (CriticalPoint V in CriticalPoints)
        {
            Vector3 PointPos = V.Position;

            //Skip the current active point
            if (PointPos == ActivePoint && Multi == 1f)
                continue;

            //Add preemptive to reduce length.
            if (PointPos == DestPoint)
            {
                //Project DestPoint to Normals
                Vector3 I2 = new Vector3((In.x * DestDirection.x), (In.y * DestDirection.y), (In.z * DestDirection.z));
                // I2 is In scaled per axis by DestDirection; with DestDirection (0, 0, 1) and In.z
                // of 0.1 its magnitude is 0.1, so the destination entry is passed over.
                if (I2.magnitude < 0.2f)
                {
                    continue;
                }
            }

            // Offsets are taken before any axis changes, so all three tests for this point use its
            // unsnapped position, while later points see the snapped values and can override them.
            Vector3 Proposed = In - PointPos;

            // Keeps one label per critical point even when several axes snap; only axes with a
            // zero Multiplier component, the ones in the view plane, add a label, while the depth
            // axis snaps silently.
            bool APriority = false;

            if (Mathf.Abs(Proposed.x) < MinimumDistance * 2.5f)
            {
                if (Multiplier.x == 0)
                {
                    if (UIMouseText.text != string.Empty)
                        UIMouseText.text += "\n";
                    UIMouseText.text += "Snap To " + V.Name;
                    APriority = true;
                }
                In.x = PointPos.x;
            }

            if (Mathf.Abs(Proposed.y) < MinimumDistance * 2.5f)
            {
                if (Multiplier.y == 0)
                {
                    if (!APriority)
                    {
                        if (UIMouseText.text != string.Empty)
                            UIMouseText.text += "\n";
                        UIMouseText.text += "Snap To " + V.Name;
                    }
                    APriority = true;
                }
                In.y = PointPos.y;
            }

            if (Mathf.Abs(Proposed.z) < MinimumDistance * 2.5f)
            {
                if (Multiplier.z == 0)
                {
                    if (!APriority)
                    {
                        if (UIMouseText.text != string.Empty)
                            UIMouseText.text += "\n";
                        UIMouseText.text += "Snap To " + V.Name;
                    }
                    APriority = true;
                }
                In.z = PointPos.z;
            }
        }

        return In;
    }

    /// <summary>
    /// Stretches the laser from ActivePoint to V, scaled by ActiveSize across and by the distance
    /// along it. A BadMask hit turns it red, otherwise a QuestionableMask hit turns it yellow, and
    /// if neither it stays green; hits on the start or end object are ignored, and only the nearest
    /// hit per mask is checked.
    /// </summary>
    private void UpdateLaser(Vector3 V)
    {
        Laser.SetActive(true);
        Laser.transform.position = ActivePoint;
        Laser.transform.LookAt(V);

        float Distance = (V - ActivePoint).magnitude;
        Laser.transform.localScale = new Vector3(ActiveSize.x, ActiveSize.y, Distance);

        Vector3 Direction = V - ActivePoint;

        Color LineColor = Color.green;
        MeshRenderer LaserRenderer = Laser.GetComponent<MeshRenderer>();

        Ray HitRay = new Ray(ActivePoint, Direction);
        RaycastHit HitResult = new RaycastHit();
        if (Physics.Raycast(HitRay, out HitResult, Direction.magnitude,BadMask))
        {
            if(HitResult.collider.gameObject != StartObject && HitResult.collider.gameObject != EndObject)
                LineColor = Color.red;
        }
        if (LineColor == Color.green)
        {
            if (Physics.Raycast(HitRay, out HitResult, Direction.magnitude, QuestionableMask))
            {
                if (HitResult.collider.gameObject != StartObject && HitResult.collider.gameObject != EndObject)
                    LineColor = Color.yellow;
            }
        }
        LaserRenderer.material.SetColor("_Color", new Color(LineColor.r, LineColor.g, LineColor.b,1f));
    }

    void OnDrawGizmos()
    {

    }

    /// <summary>
    /// Serializable pair of end points; this class only ever empties OtherLines.
    /// </summary>
    [System.Serializable]
    public class PathLine
    {
        public Vector3 A;
        public Vector3 B;
    }

    /// <summary>
    /// Named snap target: Clipper shows Name in its label and matches Position per axis.
    /// </summary>
    public class CriticalPoint
    {
        public CriticalPoint(string N, Vector3 V)
        {
            Name = N;
            Position = V;
        }

        public string Name;
        public Vector3 Position;
    }
}
