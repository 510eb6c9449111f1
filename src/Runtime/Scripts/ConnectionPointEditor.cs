/*
 * Runs an interactive placement of a connection point on the model this component sits on.
 * OnEnable builds hover markers from the object's ConnectionPoint components, gives the model's
 * parts and connected pipes mesh colliders where they lack one, and moves their renderers onto
 * EditorLayer for EditorMask raycasts. Update then drives Mode: in choosing, a cursor marker
 * follows mouse hits and a click starts sizing; in sizing, mouse distance sets the marker's scale;
 * in adjusting, the keypad slides it over the surface. Commit hands the result to ConEditor and
 * destroys this component, whose OnDisable and OnDestroy undo the collider and layer changes.
 */
using System.Collections.Generic;
using UnityEngine;
using PipeSystem;


public class ConnectionPointEditor : MonoBehaviour
{
    /// <summary>
    /// Layer index that OnEnable moves every collected renderer's object onto; OnDisable and
    /// OnDestroy put back the layers stored in OriginalLayers.
    /// </summary>
    public int EditorLayer = 27;
    public GameObject MouseIndicatorModel;
    /// <summary>
    /// Prefab cloned for each connection-point marker and for the cursor marker; while it is null
    /// OnEnable returns before changing anything.
    /// </summary>
    public GameObject ConPointModel;
    /// <summary>
    /// Receives prompts through SetText and the chosen point through PointInfo and Done.
    /// </summary>
    public ConnectionEditor ConEditor;

    /// <summary>
    /// Only layers in this mask are hit by the mouse ray in choosing mode and by the surface rays
    /// in adjusting mode.
    /// </summary>
    public LayerMask EditorMask;

    /// <summary>
    /// Read for PipeStart and PipeEnd in choosing mode; fetched from the main camera in OnEnable
    /// when unset and again in Start.
    /// </summary>
    public EditorMode Editor;
    /// <summary>
    /// Cursor marker that follows valid surface hits; on a click it becomes SelectedPoint and is
    /// what sizing and adjusting then move.
    /// </summary>
    GameObject MousePoint;
    /// <summary>
    /// The object's own BoxCollider, disabled while editing and re-enabled on teardown.
    /// </summary>
    private BoxCollider OriginalBox;
    /// <summary>
    /// Mesh colliders added by OnEnable; teardown destroys these but leaves ExistingMeshColliders
    /// in place.
    /// </summary>
    private List<MeshCollider> NewMeshColliders;
    /// <summary>
    /// Mesh colliders already present on collected parts; a hit on one of them counts as the model
    /// in choosing mode.
    /// </summary>
    private List<MeshCollider> ExistingMeshColliders;
    private int OriginalLayer;
    /// <summary>
    /// Layer each collected renderer object had before moving to EditorLayer. Only the first value
    /// per object is kept, because a renderer reached through two parts is visited twice and the
    /// second visit would otherwise record EditorLayer.
    /// </summary>
    private Dictionary<GameObject, int> OriginalLayers = new Dictionary<GameObject, int>();

    /// <summary>
    /// Marker objects, one per ConnectionPoint component in GetComponents order; the index taken by
    /// GetPointInfoFor and HighlightPoint refers to this order.
    /// </summary>
    List<GameObject> Points = new List<GameObject>();


    public GameObject NextObject;

    /// <summary>
    /// Update treats any value other than sizing and adjusting, including done and cancelled, as
    /// choosing.
    /// </summary>
    public enum ActiveMode : int
    {
        choosing,
        sizing,
        adjusting,
        done,
        cancelled

    };

    public ActiveMode Mode;
    /// <summary>
    /// Set while the mouse ray hits one of the Points markers; it keeps the last hovered marker
    /// after the mouse moves away.
    /// </summary>
    public ConnectionPoint.PointInfo Clicked;
    /// <summary>
    /// Marker being sized and adjusted; set to MousePoint when the surface is clicked, or to a
    /// Points marker when that marker is clicked, which does not change Mode.
    /// </summary>
    GameObject SelectedPoint;
    GameObject CustomAttach;

    public Vector3 SourcePoint = Vector3.zero;


    /// <summary>
    /// Copies marker i's world position, facing and x scale (as radius) into a fresh
    /// ConEditor.PointInfo and marks it defined; i must be a valid index into Points.
    /// </summary>
    public void GetPointInfoFor(int i)
    {
        ConEditor.PointInfo = new ConnectionEditor.ConnectionPointInfo();

        ConEditor.PointInfo.Position = Points[i].transform.position;
        ConEditor.PointInfo.Normal = Points[i].transform.forward;
        ConEditor.PointInfo.Radius = Points[i].transform.lossyScale.x;
        ConEditor.PointInfo.Defined = true;

    }

    /// <summary>
    /// Advances sizing to adjusting, or commits the selected marker's transform from adjusting; in
    /// any other mode it does nothing. Adjustment calls it to skip sizing.
    /// </summary>
    public void Continue()
    {
        if (Mode == ActiveMode.sizing)
        {
            Mode = ActiveMode.adjusting;
            ConEditor.SetText("Use the keypad to perform any final adjustments on the position of the connector.", true);
        }
        else if (Mode == ActiveMode.adjusting)
        {
            Commit(base.gameObject, SelectedPoint.transform.position, SelectedPoint.transform.forward, SelectedPoint.transform.lossyScale);
        }
    }

    /// <summary>
    /// Shows only the marker at index and hides the rest; an index outside Points hides all of
    /// them.
    /// </summary>
    public void HighlightPoint(int index)
    {
        for (int i = 0; i < Points.Count; i++)
        {
            if (i == index)
            {
                Points[i].SetActive(true);
            }
            else
            {
                Points[i].SetActive(false);
            }
        }
    }

    public void UnhighlightPoint()
    {
        foreach (GameObject G in Points)
        {
            G.SetActive(false);
        }
    }

    /// <summary>
    /// OnEnable runs before Start, so a null NewMeshColliders means it returned early because
    /// ConPointModel was unset; calling it again lets a model assigned in between still take
    /// effect.
    /// </summary>
    void Start()
    {
        if (NewMeshColliders == null)
        {
            OnEnable();
        }
        Editor = Camera.main.GetComponent<EditorMode>();
    }


    /// <summary>
    /// Teardown when disabled, including by Commit's Destroy(this): removes the markers, re-enables
    /// the original BoxCollider, destroys the added mesh colliders while re-enabling any
    /// BoxCollider on their objects, and restores recorded layers.
    /// </summary>
    void OnDisable()
    {
        foreach (GameObject G in Points)
        {
            Destroy(G);
        }

        if (MousePoint != null)
        {
            Destroy(MousePoint);
        }


        if (OriginalBox != null)
        {
            OriginalBox.enabled = true;
        }
        if (NewMeshColliders != null)
        {
            foreach (MeshCollider C in NewMeshColliders)
            {
                C.enabled = false;

                // Unity destroys components at the end of the frame, so C.gameObject is still
                // readable on the next line.
                GameObject.Destroy(C);
                BoxCollider B = C.gameObject.GetComponent<BoxCollider>();
                if (B != null)
                {
                    B.enabled = true;
                }
            }
        }

        var AffectedObjects = base.gameObject.GetComponents<MeshRenderer>();
        foreach (var M in AffectedObjects)
        {
            // Runs once per MeshRenderer on this object, setting this object's layer each time;
            // with no renderer here, only the OriginalLayers loop below can restore it.
            base.gameObject.layer = OriginalLayer;
        }
        // Keys whose objects were destroyed meanwhile compare equal to null and are skipped.
        foreach (var KV in OriginalLayers)
        {
            if (KV.Key != null)
            {
                KV.Key.layer = KV.Value;
            }
        }
        OriginalLayers.Clear();

    }
    /// <summary>
    /// Repeats the OnDisable teardown, consuming NewMeshColliders from the front.
    /// </summary>
    void OnDestroy()
    {
        foreach (GameObject G in Points)
        {
            Destroy(G);
        }

        if (MousePoint != null)
        {
            Destroy(MousePoint);
        }


        if (OriginalBox != null)
        {
            OriginalBox.enabled = true;
        }
        if (NewMeshColliders != null)
        {
            while (NewMeshColliders.Count > 0)
            {
                MeshCollider C = NewMeshColliders[0];

                // A destroyed collider compares equal to null, so the loop ends at the first entry
                // already destroyed instead of touching it.
                if (C == null)
                {
                    break;
                }
                C.enabled = false;
                GameObject.Destroy(C);
                BoxCollider B = C.gameObject.GetComponent<BoxCollider>();
                if (B != null)
                {
                    B.enabled = true;
                }

                NewMeshColliders.RemoveAt(0);
            }
        }

        var AffectedObjects = base.gameObject.GetComponents<MeshRenderer>();
        foreach (var M in AffectedObjects)
        {
            base.gameObject.layer = OriginalLayer;
        }
        foreach (var KV in OriginalLayers)
        {
            if (KV.Key != null)
            {
                KV.Key.layer = KV.Value;
            }
        }
        OriginalLayers.Clear();

    }

    // Update is called once per frame
    void Update()
    {

        // Adjusting: keypad 4/6 and 2/8 push along world x and y while held; if both keys of a
        // pair are held, 6 or 8 wins because it is checked last.
        if (Mode == ActiveMode.adjusting)
        {
            Vector3 AdjustFac = Vector3.zero;
            if (Input.GetKey(KeyCode.Keypad4))
            {
                AdjustFac.x = -1.0f;
            }

            if (Input.GetKey(KeyCode.Keypad6))
            {
                AdjustFac.x = 1.0f;
            }

            if (Input.GetKey(KeyCode.Keypad2))
            {
                AdjustFac.y = -1.0f;
            }

            if (Input.GetKey(KeyCode.Keypad8))
            {
                AdjustFac.y = 1.0f;
            }


            if (AdjustFac != Vector3.zero)
            {
                // Offset rate in world units per second, scaled by deltaTime: 0.1 normally, 1.0
                // with either Shift. At 60 fps one frame moves about 0.0017 units, or 0.017 with
                // Shift.
                float Multi = 0.1f;
                if ((Input.GetKey(KeyCode.LeftShift)) || ((Input.GetKey(KeyCode.RightShift))))
                {
                    Multi = 1.0f;
                }

                // The ray starts one unit out along the marker's facing, shifted by the offset,
                // and points back at the surface, so the hit lands under the shifted position and
                // the marker turns to face along that surface's normal.
                Ray R = new Ray(SelectedPoint.transform.position + SelectedPoint.transform.forward + AdjustFac * Time.deltaTime * Multi, -SelectedPoint.transform.forward);

                RaycastHit RH;
                if (Physics.Raycast(R, out RH, 30.0f, EditorMask))
                {
                    SelectedPoint.transform.position = RH.point;
                    SelectedPoint.transform.rotation = Quaternion.LookRotation(RH.normal);

                }
                else
                {
                    // On a miss, for example past an edge, the ray is tilted against the push
                    // direction so it can still reach a face that curves away.
                    R = new Ray(R.origin, (R.direction - AdjustFac).normalized);
                    if (Physics.Raycast(R, out RH, 30.0f, EditorMask))
                    {
                        SelectedPoint.transform.position = RH.point;
                        SelectedPoint.transform.rotation = Quaternion.LookRotation(RH.normal);
                    }
                    else
                    {
                        Debug.Log("Can't Move - No Hit");
                    }
                }

            }
        }
        else if (Mode == ActiveMode.sizing)
        {
            // Sizing: the mouse ray is intersected with the plane through the marker,
            // perpendicular to its facing.
            Plane P = new Plane(SelectedPoint.transform.forward, SelectedPoint.transform.position);

            Ray R = Camera.main.ScreenPointToRay(Input.mousePosition);

            float Result;
            if (P.Raycast(R, out Result))
            {
                Vector3 Point = R.origin + R.direction * Result;

                Vector3 Dif = (Point - SelectedPoint.transform.position);
                // The offset is multiplied by the length of this object's lossy scale; with scale
                // (1,1,1) that is about 1.732, so a mouse 0.5 units from the marker gives size
                // 0.866.
                Vector3 Localized = Dif * base.gameObject.transform.lossyScale.magnitude;

                // Uniform scale never drops below 0.1.
                float MinSize = 0.1f;
                float Diag = Localized.magnitude;

                if (Diag > MinSize)
                {
                    MinSize = Diag;
                }
                SelectedPoint.transform.localScale = new Vector3(MinSize, MinSize, MinSize);

            }

            // A click enters adjusting directly rather than through Continue.
            if (Input.GetMouseButtonDown(0))
            {
                Mode = ActiveMode.adjusting;
                ConEditor.SetText("Use the keypad to perform any final adjustments on the position of the connector.", true);
            }
        }
        else
        {

            // Choosing: RaycastAll does not guarantee nearest-first order, so the hit handled is
            // the first qualifying one in the returned array.
            Ray R = Camera.main.ScreenPointToRay(Input.mousePosition);

            RaycastHit[] RRH = Physics.RaycastAll(R, 1000, EditorMask);

            foreach (RaycastHit RH in RRH)
            {
                bool SelfPipe = false;

                // A hit counts as the model if its object carries a pre-existing mesh collider, or
                // is PipeStart, PipeEnd or one of their descendants; a hit on an object with only
                // an added collider passes only through the pipe checks.
                foreach (MeshCollider MC in ExistingMeshColliders)
                {
                    if (RH.collider.gameObject == MC.gameObject)
                    {
                        SelfPipe = true;
                        break;
                    }
                }

                {
                    Transform[] ChildTransforms;
                    if (Editor.PipeStart != null)
                    {
                        if (!SelfPipe)
                        {
                            ChildTransforms = Editor.PipeStart.GetComponentsInChildren<Transform>();
                            foreach (Transform Child in ChildTransforms)
                            {
                                if (Child.gameObject == RH.collider.gameObject)
                                {
                                    SelfPipe = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (Editor.PipeEnd != null)
                    {
                        if (!SelfPipe)
                        {
                            if (!SelfPipe)
                            {
                                ChildTransforms = Editor.PipeEnd.GetComponentsInChildren<Transform>();
                                foreach (Transform Child in ChildTransforms)
                                {
                                    if (Child.gameObject == RH.collider.gameObject)
                                    {
                                        SelfPipe = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (SelfPipe == true)
                    {

                        // Hovering a Points marker records it in Clicked; clicking it makes it
                        // SelectedPoint without leaving choosing.
                        int Index = -1;
                        foreach (GameObject G in Points)
                        {
                            Index++;
                            if (G == RH.collider.gameObject)
                            {
                                Clicked = new ConnectionPoint.PointInfo(G);
                                if (Input.GetMouseButtonDown(0))
                                {
                                    SelectedPoint = G;
                                }

                            }
                        }

                        {

                            // Only hits on a collected mesh collider move the cursor marker; a
                            // model hit on any other collider hides it.
                            bool Valid = false;
                            foreach (MeshCollider MC in NewMeshColliders)
                            {
                                if (RH.collider.gameObject == MC.gameObject)
                                {
                                    Valid = true;
                                    break;
                                }
                            }

                            foreach (MeshCollider MC in ExistingMeshColliders)
                            {
                                if (RH.collider.gameObject == MC.gameObject)
                                {
                                    Valid = true;
                                    break;
                                }
                            }

                            if (Valid)
                            {
                                // A click here starts sizing with the cursor marker as
                                // SelectedPoint.
                                AttachToModel(RH.point, RH.normal);
                                if (Input.GetMouseButtonDown(0))
                                {
                                    SelectedPoint = MousePoint;
                                    Adjustment();
                                }
                            }
                            else
                            {
                                MousePoint.SetActive(false);
                            }

                            // Only the first qualifying hit is handled each frame.
                            break;
                        }
                    }
                }
            }




        }
    }

    /// <summary>
    /// Rebuilds the editing state; returns before any change while ConPointModel is null.
    /// </summary>
    void OnEnable()
    {
        if (Editor == null)
        {
            Editor = Camera.main.GetComponent<EditorMode>();
        }

        if (ConPointModel == null)
        {
            return;
        }
        OriginalLayer = base.gameObject.layer;

        foreach (GameObject G in Points)
        {
            Destroy(G);
        }


        Points.Clear();


        var CPoints = base.gameObject.GetComponents<ConnectionPoint>();
        foreach (var CP in CPoints)
        {
            GameObject G = GameObject.Instantiate(ConPointModel);
            G.SetActive(true);
            G.transform.SetParent(base.gameObject.transform, false);
            // Marker placed at the point's Position plus Base in this object's local space, facing
            // its Normal, with z scale stretched five times.
            G.transform.localPosition = CP.Detail.Position + CP.Detail.Base;
            G.transform.localRotation = Quaternion.LookRotation(CP.Detail.Normal, G.transform.parent.up);
            G.transform.localScale = new Vector3(CP.Detail.Size.x, CP.Detail.Size.y, CP.Detail.Size.z * 5.0f);

            // The BoxCollider lets mouse rays hit the marker so it can be hovered and clicked.
            BoxCollider B = G.AddComponent<BoxCollider>();

            Points.Add(G);

        }


        // Markers start hidden; HighlightPoint shows one at a time.
        UnhighlightPoint();

        // Created hidden at 0.15 scale when absent; AttachToModel later shows and places it.
        if (MousePoint == null)
        {
            MousePoint = GameObject.Instantiate(ConPointModel);
            MousePoint.transform.parent = base.gameObject.transform;
            MousePoint.transform.position = Vector3.zero;
            MousePoint.transform.localRotation = Quaternion.identity;
            MousePoint.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
            MousePoint.SetActive(false);
        }

        {
            BoxCollider BC = base.gameObject.GetComponent<BoxCollider>();
            if (BC != null)
            {
                OriginalBox = BC;
            }

            FaderSystem FC = DataCore.GetCore().GetComponent<FaderSystem>();

            NewMeshColliders = new List<MeshCollider>();
            ExistingMeshColliders = new List<MeshCollider>();

            {
            
            List<MeshRenderer> MR = new List<MeshRenderer>();

            {
                List<GameObject> Parts = new List<GameObject>();

                {

                    // Collects the model's parts and every pipe connected to the asset; all their
                    // child renderers are prepared for picking below.
                    GameObject[] R = ShaderHistory.FindParts(base.gameObject, true);
                    foreach (GameObject G in R)
                    {
                        Parts.Add(G);
                    }

                    {

                        var ConnectedPipes = PipeSystem_Superpipe.GetAllPipesFromAsset(base.gameObject);
                        foreach (var P in ConnectedPipes)
                        {
                            Parts.Add(P.gameObject);
                        }

                        foreach (GameObject G in Parts)
                        {
                            MeshRenderer[] Rs = G.GetComponentsInChildren<MeshRenderer>();

                            foreach (MeshRenderer Rend in Rs)
                            {
                                if (Rend != null)
                                {
                                    MR.Add(Rend);
                                    FC.UnFadeItem(Rend.gameObject, true);

                                    MeshCollider C = Rend.gameObject.GetComponent<MeshCollider>();

                                    // Objects without a collider but with a MeshFilter get a
                                    // MeshCollider on that mesh, tracked as new; those without a
                                    // MeshFilter get no collider here.
                                    if (C == null)
                                    {
                                        MeshFilter F = Rend.gameObject.GetComponent<MeshFilter>();
                                        if (F != null)
                                        {
                                            C = Rend.gameObject.AddComponent<MeshCollider>();
                                            C.sharedMesh = F.sharedMesh;
                                            NewMeshColliders.Add(C);
                                        }
                                    }
                                    else
                                    {
                                        ExistingMeshColliders.Add(C);
                                    }


                                }
                            }
                        }

                        if (BC != null)
                        {
                            BC.enabled = false;
                        }

                        foreach (MeshRenderer Rend in MR)
                        {
                            if (!OriginalLayers.ContainsKey(Rend.gameObject))
                            {
                                OriginalLayers[Rend.gameObject] = Rend.gameObject.layer;
                            }
                            Rend.gameObject.layer = EditorLayer;
                        }

                        scriptperspective.Standalone(base.gameObject, "auto");
                        ConEditor.SetText("Click where you want to connect to, or pick from the list of connection points below...", false);
                    }
                }
            }
            }
        }
    }


    /// <summary>
    /// Moves the selected marker into sizing; when ConEditor.FixedStartScale is set, Continue
    /// passes straight on to adjusting so the scale stays as it is.
    /// </summary>
    void Adjustment()
    {
        Mode = ActiveMode.sizing;
        if (ConEditor.FixedStartScale)
        {
            Continue();
        return;
        }

        ConEditor.SetText("Move the mouse to adjust the scale of the connection...", true);
    }

    /// <summary>
    /// Reparents the main camera's parent under NextObject, keeping its local position and
    /// rotation, so the rig is placed relative to NextObject.
    /// </summary>
    void FocusOnNext()
    {

        Camera.main.transform.parent.SetParent(NextObject.transform, false);

    }

    /// <summary>
    /// Destroy(this) takes effect at the end of the frame, so the rest of the method still runs and
    /// teardown follows afterwards. Radius is the largest lossy scale component, e.g. scale (0.3,
    /// 0.3, 1.5) gives 1.5.
    /// </summary>
    void Commit(GameObject G, Vector3 P, Vector3 V, Vector3 S)
    {
        SelectedPoint = null;

        Destroy(this);

        ConEditor.PointInfo = new ConnectionEditor.ConnectionPointInfo();

        ConEditor.PointInfo.Position = P;
        ConEditor.PointInfo.Normal = V;

        ConEditor.PointInfo.Radius = Mathf.Max(S.x, Mathf.Max(S.y, S.z));

        ConEditor.Done();
    }

    /// <summary>
    /// Shows the cursor marker at the hit point, facing along the surface normal.
    /// </summary>
    void AttachToModel(Vector3 Point, Vector3 Normal)
    {
        MousePoint.SetActive(true);
        MousePoint.transform.position = Point;

        MousePoint.transform.rotation = Quaternion.LookRotation(Normal);


    }

}
