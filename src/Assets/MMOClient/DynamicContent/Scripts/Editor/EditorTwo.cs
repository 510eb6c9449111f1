/*
 * Drives an in-scene asset editor: the user picks objects with the mouse, drops them onto surfaces
 * hit by a masked raycast, nudges, scales and rotates them with the keyboard, places a child AR
 * marker, and posts each resulting transform as a form to the server named by ARDIServer.WebURL.
 * Update runs a small state machine over Action while OnGUI draws the matching immediate-mode
 * panel plus a list of unplaced assets that is fetched once the connection is up. SelectedAsset,
 * SelectedIdent and MD hold the current selection and are shared by both loops. Keyboard edits
 * schedule a delayed save through PendingSaveTimer, which Update flushes when it expires.
 */
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class EditorTwo : MonoBehaviour
{
	/// <summary>
	/// The object being edited or placed; most paths below dereference it without a null check, so
	/// callers set it before entering placement or zoom.
	/// </summary>
	GameObject SelectedAsset;
	/// <summary>
	/// Marker spawned from ARMarkerPrefab; any path that changes or clears the selection destroys
	/// it and resets this to null so a stale marker never survives.
	/// </summary>
	private GameObject ARMarkerInstance = null;
	public GameObject ARMarkerPrefab;
	private Camera PerspectiveCam;
	public Camera OrthoCam;
	private Camera ActiveCam;
	public LayerMask PlacementHitMask;
    /// <summary>
    /// Set when a selected object carries HasARTag; it adds an extra button row and 30 pixels to
    /// the panel height in OnGUI.
    /// </summary>
    private bool HasAR = false;
    /// <summary>
    /// Camera local offset saved by ZoomIn and restored by Zoom Out or Place; the default covers a
    /// zoom-out that happens before any zoom-in.
    /// </summary>
    private Vector3 PreZoom = new Vector3(0.0f, 20.0f, 0.0f);
	public Material PlacementMaterial;
	enum CameraMode
	{
		Perspective,
		Top,
		Right,
		Front}
	;

	CameraMode CamMode;
	enum CurrentAction
	{
		Tweaking,
		Placing,
		ARPlacing,
        ARScaling,
		Connecting}
	;

	/// <summary>
	/// Current editor state; Update and OnGUI both branch on it, and Connecting hides the selection
	/// panel until Return is called.
	/// </summary>
	CurrentAction Action;
	private string[] TweakOptions;
	/// <summary>
	/// Debounce deadline in Time.time seconds; -1 means no save is pending, and Update calls
	/// SaveDetails once the deadline passes.
	/// </summary>
	private float PendingSaveTimer = -1.0f;
	enum TweakType
	{
		none,
		position,
		rotation,
		scaling}
	;

	TweakType CurrentTweak;
    MarkerDetail MD;
	Identity SelectedIdent;
	bool LoadingData;
    /// <summary>
    /// Guards the one-time unplaced-asset request; GetUnplacedAssets sets it back to false on a
    /// request error so Update retries on a later frame.
    /// </summary>
    bool LoadedUnplaced = false;
	/// <summary>
	/// Taken from the DataCore object in Start, so Update must not run before Start has assigned
	/// it.
	/// </summary>
	ARDIServer Connection;
	void Start()
	{
		Connection = DataCore.GetCore().GetComponent<ARDIServer>();
		PerspectiveCam = GetComponent<Camera>();
        ActiveCam = PerspectiveCam;
		// Order matters: OnGUI maps selection grid index 0, 1, 2 to position, scaling and rotation
		// respectively.
		TweakOptions = new string[3];
		TweakOptions[0] = "Move";
		TweakOptions[1] = "Size";
		TweakOptions[2] = "Rotate";
	}


	/// <summary>
	/// True while the camera is framed on SelectedAsset; keyboard tweaks and the expanded panel are
	/// only active in this state.
	/// </summary>
	bool ZoomedIn = false;
	int ElementMode;
    /// <summary>
    /// Tracks whether the placement preview's renderers are enabled, so MakeVisible is only called
    /// when the state actually flips.
    /// </summary>
    bool Visible = true;
	void Update()
	{
        // Starts the unplaced-asset fetch on the first frame the server connection reports
        // Connected, not in Start.
        if (!LoadedUnplaced && Connection.Connected)
        {
            LoadedUnplaced = true;
            LoadUnplacedAssetList();
        }
        // Flushes a debounced save once its deadline has passed; SaveDetails resets the timer to
        // -1 so this fires only once per burst of edits.
        if (PendingSaveTimer != -1.0f && PendingSaveTimer < Time.time)
        {
            SaveDetails();
        }
		Vector3 mouse = Input.mousePosition;
		// The pointer is converted to GUI coordinates with a top-left origin; when BlockoutTest
		// returns false the placement preview is hidden and the rest of the frame's editing is
		// skipped.
		if (ControlSystem.BlockoutTest(new Vector2(mouse.x, Screen.height - Input.mousePosition.y)) == false)
		{
			if (Action == CurrentAction.Placing && Visible == true)
			{
                MakeVisible(SelectedAsset, false);
				Visible = false;
			}
			if (Action == CurrentAction.ARPlacing && Visible == true)
			{
                MakeVisible(ARMarkerInstance, false);
				Visible = false;
			}
			return;
		}

		if (Action == CurrentAction.Placing && Visible == false)
		{
            MakeVisible(SelectedAsset, true);
			Visible = true;
		}
		if (Action == CurrentAction.ARPlacing && Visible == false)
		{
            ARMarkerInstance.SetActive(true);
			MakeVisible(ARMarkerInstance, true);
			Visible = true;
		}

        // Left click in Tweaking mode selects what the ray hits; clicking the already-selected
        // object a second time zooms in on it.
        if (Action == CurrentAction.Tweaking && Input.GetMouseButtonDown(0))
        {
            var Ray = ActiveCam.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            RaycastHit RH;
            if (Physics.Raycast(Ray, out RH, 50000))
            {
                if (Action == CurrentAction.Tweaking)
                {
                    // Hits on layer 11 are ignored, which leaves the current selection untouched.
                    if (RH.collider.gameObject.layer == 11)
                    {
                        return;
                    }
                    // Flushes a pending debounced save before the selection can change, so the
                    // edits are written for the object they were made on.
                    if (SelectedAsset != null && PendingSaveTimer != -1.0f)
                    {
                        SaveDetails();
                    }
                    if (RH.collider.gameObject != SelectedAsset)
                    {
                        MD = RH.collider.gameObject.GetComponent<MarkerDetail>();
                        SelectedIdent = RH.collider.gameObject.GetComponent<Identity>();
                        SelectedAsset = RH.collider.gameObject;
                        if (SelectedAsset.GetComponent<HasARTag>() != null)
                        {
                            HasAR = true;
                        }
                        if (ARMarkerInstance != null)
                        {
                            Destroy(ARMarkerInstance);
                            ARMarkerInstance = null;
                        }
                    }
                    else if (ZoomedIn == false)
                    {
                        ZoomIn();
                    }
                }
            }
        }
        // While placing, the asset follows the cursor each frame, snapping to whatever
        // PlacementHitMask surface the ray hits.
        if (Action == CurrentAction.Placing)
        {
            var Ray = ActiveCam.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            RaycastHit RH;
            if (Physics.Raycast(Ray, out RH, 50000, PlacementHitMask))
            {
                if (Visible == false)
                {
                    MakeVisible(SelectedAsset, true);
                    Visible = true;
                }
                SelectedAsset.transform.position = RH.point;
                // LookRotation points the forward axis along the surface normal, and the extra 90
                // degrees about X then turns the object's local up onto that normal, so it stands
                // upright on the surface.
                SelectedAsset.transform.rotation = Quaternion.LookRotation(RH.normal) * Quaternion.Euler(new Vector3(90.0f, 0.0f, 0.0f));
                // A click commits the placement: restores the material and layer saved by
                // StartPositioning, saves at once instead of debouncing, and frames the camera on
                // the new spot.
                if (Input.GetMouseButtonDown(0))
                {
                    Action = CurrentAction.Tweaking;
                    SelectedAsset.GetComponent<Renderer>().material = Original;
                    SelectedAsset.layer = OriginalLayer;
                    SaveImmediate();
                    ZoomIn();
                    return;
                }
            }
            else if (Visible == true)
            {
                MakeVisible(SelectedAsset, false);
                Visible = false;
            }
        }
        // Same cursor-following logic as asset placement, applied to the AR marker; committing
        // sends it to the AR save instead.
        if (Action == CurrentAction.ARPlacing)
        {
            var Ray = ActiveCam.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            RaycastHit RH;
            if (Physics.Raycast(Ray, out RH, 50000, PlacementHitMask))
            {
                if (Visible == false)
                {
                    ARMarkerInstance.SetActive(true);
                    Debug.Log("Trying To Make Object Visible!");
                    MakeVisible(ARMarkerInstance, true);
                    Visible = true;
                }
                ARMarkerInstance.transform.position = RH.point;
                ARMarkerInstance.transform.rotation = Quaternion.LookRotation(RH.normal) * Quaternion.Euler(new Vector3(90.0f, 0.0f, 0.0f));
                if (Input.GetMouseButtonDown(0))
                {
                    Action = CurrentAction.Tweaking;
                    SaveARImmediate();
                    return;
                }
            }
            else if (Visible == true)
            {
                MakeVisible(ARMarkerInstance, false);
                Visible = false;
            }
        }
		// Right click cancels: it saves any pending edit, restores a placing asset, and clears the
		// whole selection including the AR marker.
		if (Input.GetMouseButtonDown(1))
		{
			if (PendingSaveTimer != -1.0f)
			{
				SaveDetails();
			}
            EndPlacement();
            SelectedIdent = null;
            MD = null;
            SelectedAsset = null;
            if (ARMarkerInstance != null)
            {
                Destroy(ARMarkerInstance);
                ARMarkerInstance = null;
            }
		}
		// Keeps the orthographic view's extent tied to the perspective zoom distance; a camera
		// local position of (0, 0, -5) gives an orthographic size of 5.
		OrthoCam.orthographicSize = PerspectiveCam.transform.localPosition.magnitude;
		if (SelectedAsset != null && ZoomedIn == true)
		{
			bool Blocked = false;
			// Keyboard tweaks are suppressed while a UI InputField has focus, so typing into a
			// text box does not also move the asset.
			if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.InputField>() != null)
			{
				Blocked = true;
			}
			if (Action == CurrentAction.Tweaking && Scenario.LockKeyboard == false && Blocked == false)
			{
				float H = Input.GetAxis("Horizontal");
				float V = Input.GetAxis("Vertical");
                ControlSystem.ConsumeKeyboardInput();
				if (H != 0.0f || V != 0.0f)
				{
					if (CurrentTweak == TweakType.position)
					{
						// Moves 0.05 units per frame at full axis input, along the asset's own
						// right and up axes rather than world axes.
						SelectedAsset.transform.localPosition += SelectedAsset.transform.right * H * 0.05f;
						SelectedAsset.transform.localPosition += SelectedAsset.transform.up * V * 0.05f;
						SavePending();
					}
					if (CurrentTweak == TweakType.scaling)
					{
						// The scale factor compounds each frame; holding right at 50 fps
						// (deltaTime 0.02) multiplies the scale by 1.02 per frame.
						float S = 1.0f + ((H + V) * Time.deltaTime);
						SelectedAsset.transform.localScale = SelectedAsset.transform.localScale * S;
						SavePending();
					}
					if (CurrentTweak == TweakType.rotation)
					{
						// Spins about the local Y axis at 12 degrees per second at full input; at
						// deltaTime 0.02 that is 0.24 degrees per frame.
						float R = ((H + V) * Time.deltaTime);
						SelectedAsset.transform.Rotate(new Vector3(0.0f, R * 12.0f, 0.0f));
						SavePending();
					}
				}
			}
		}
	}

	/// <summary>
	/// Switches between the perspective camera and one orthographic camera; ActiveCam is what the
	/// mouse raycasts in Update use.
	/// </summary>
	private void SelectCamera(CameraMode CM)
	{
		if (CM == CamMode)
		{
			return;
		}
		if (CamMode == CameraMode.Perspective)
		{
			PerspectiveCam.enabled = false;
		}
		if (CM == CameraMode.Perspective)
		{
			PerspectiveCam.enabled = true;
			OrthoCam.enabled = false;
			CamMode = CM;
			ActiveCam = PerspectiveCam;
			return;
		}
		// The orthographic camera is placed 20 units from the perspective camera's parent pivot
		// along the chosen axis and turned to look back at it.
		OrthoCam.enabled = true;
		OrthoCam.transform.position = PerspectiveCam.transform.parent.position;
		switch (CM)
		{
		case CameraMode.Top:
			OrthoCam.gameObject.transform.position += new Vector3(0.0f, 20.0f, 0.0f);
			OrthoCam.gameObject.transform.rotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
			break;
		case CameraMode.Front:
			OrthoCam.gameObject.transform.position += new Vector3(0.0f, 0.0f, -20.0f);
			OrthoCam.gameObject.transform.rotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
			break;
		case CameraMode.Right:
			OrthoCam.gameObject.transform.position += new Vector3(-20.0f, 0.0f, 0.0f);
			OrthoCam.gameObject.transform.rotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);
			break;
		}
		ActiveCam = OrthoCam;
		CamMode = CM;
	}

	/// <summary>
	/// Frames SelectedAsset by moving the camera's parent pivot to it and backing the camera off by
	/// 1.85 times the largest renderer bounds dimension; bounds of 2 by 4 by 1 give a local Z of
	/// -7.4.
	/// </summary>
	private void ZoomIn()
	{
		ZoomedIn = true;
		CurrentTweak = TweakType.none;
		PerspectiveCam.transform.parent.position = SelectedAsset.transform.position;
		PreZoom = PerspectiveCam.transform.localPosition;
		// Needs a Renderer on SelectedAsset, since bounds are read from it with no null check.
		PerspectiveCam.transform.localPosition = new Vector3(0.0f, 0.0f, -Mathf.Max(SelectedAsset.GetComponent<Renderer>().bounds.size.x, SelectedAsset.GetComponent<Renderer>().bounds.size.y, SelectedAsset.GetComponent<Renderer>().bounds.size.z) * 1.85f);
        Debug.Log("Initial Offset " + PerspectiveCam.transform.parent.rotation);
        // Turns the pivot by the inverse of the asset's rotation with roll zeroed, so the view
        // lines up with the object's orientation.
        Vector3 Rot = Quaternion.Inverse(SelectedAsset.transform.rotation).eulerAngles;
        Rot.z = 0.0f;
        PerspectiveCam.transform.parent.rotation = Quaternion.Euler(Rot);
        Debug.Log("New Offset " + PerspectiveCam.transform.parent.rotation);

        HasARTag HT = SelectedAsset.GetComponent<HasARTag>();
        // For tagged objects, rebuilds the AR marker from the stored HasARTag transform; it is
        // positioned in world space first and only then parented so the values stay world values.
        if (HT != null)
        {
            if (ARMarkerInstance != null)
            {
                Destroy(ARMarkerInstance);
                ARMarkerInstance = null;
            }
            ARMarkerInstance = GameObject.Instantiate<GameObject>(ARMarkerPrefab);
            ARMarkerInstance.SetActive(true);
            ARMarkerInstance.transform.parent = null;
            ARMarkerInstance.transform.position = HT.Position;
            ARMarkerInstance.transform.localScale = HT.Scaling;
            ARMarkerInstance.transform.rotation = HT.Rotation;
            ARMarkerInstance.transform.parent = SelectedAsset.transform;
            ARMarkerInstance.name = "AR Tag";
        }
	}
	/// <summary>
	/// Brings the editor back to Tweaking, which makes OnGUI draw the selection panel again after
	/// Connecting.
	/// </summary>
	public void Return()
	{
		Action = CurrentAction.Tweaking;
	}
    private class UnplacedAsset
    {
        public string Name;
        public int ID;
        public int Skin;
        public int Model;
    }
    private List<UnplacedAsset> Unplaced;
	/// <summary>
	/// Draws either a compact placing panel with Cancel or the full selection panel whose height is
	/// built from the rows shown, then always registers the drawn rect with
	/// ControlSystem.BlockoutRect.
	/// </summary>
	void OnGUI()
	{
        if (SelectedIdent != null)
        {
            string Name;
            if (Action == CurrentAction.Connecting)
            {
                return;
            }
            if (Action != CurrentAction.Tweaking)
            {
                GUI.Box(new Rect(10, 10, 120, 60), string.Empty);
                Name = "Placing";
                if (Action == CurrentAction.ARPlacing)
                {
                    Name = "AR Tagging";
                }
                if (Action == CurrentAction.Connecting)
                {
                    Name = "Connect";
                }
                GUI.Label(new Rect(15, 15, 100, TextSplitter.TotalHeight), Name);
                if (GUI.Button(new Rect(15, 35, 110, 25), "Cancel"))
                {
                    Escapable.Escape();
                    EndPlacement();
                }
                ControlSystem.BlockoutRect(new Rect(10, 10, 120, 60));
                return;
            }
            else
            {
                // Height starts at 105 plus the wrapped name height, adds 120 for the zoomed tool
                // rows and 30 more for the AR button; this must match the button offsets laid out
                // below.
                float BoxHeight = 105;
                string Ident = TextSplitter.Split(SelectedIdent.Name, 100, GUI.skin.label);
                BoxHeight += TextSplitter.TotalHeight;
                if (ZoomedIn == true)
                {
                    BoxHeight += 120;
                    if (HasAR == true)
                    {
                        BoxHeight += 30;
                    }
                }
                GUI.Box(new Rect(10, 10, 120, BoxHeight), string.Empty);
                ControlSystem.BlockoutRect(new Rect(10, 10, 120, BoxHeight));
                float Offset = 25 + TextSplitter.TotalHeight;
                GUI.Label(new Rect(15, 15, 100, TextSplitter.TotalHeight), Ident);
                if (ZoomedIn == false)
                {
                    if (GUI.Button(new Rect(15, Offset, 110, 25), "Zoom In"))
                    {
                        ZoomIn();
                    }
                    Offset += 30;
                    if (GUI.Button(new Rect(15, Offset, 110, 25), "Place"))
                    {
                        StartPositioning();
                    }
                    Offset += 30;
                    if (GUI.Button(new Rect(15, Offset, 110, 25), "Cancel"))
                    {
                        SelectedIdent = null;
                    }
                }
                else
                {
                    if (GUI.Button(new Rect(15, Offset, 110, 25), "Zoom Out"))
                    {
                        ZoomedIn = false;
                        PerspectiveCam.transform.parent.position = new Vector3(0.0f, 0.0f, 0.0f);
                        PerspectiveCam.transform.localPosition = PreZoom;
                    }
                    Offset += 30;
                    // Place leaves zoom and restores the saved camera offset so the user can see
                    // the surfaces to drop the asset on.
                    if (GUI.Button(new Rect(15, Offset, 110, 25), "Place"))
                    {
                        StartPositioning();
                        ZoomedIn = false;
                        PerspectiveCam.transform.parent.position = new Vector3(0.0f, 0.0f, 0.0f);
                        PerspectiveCam.transform.localPosition = PreZoom;
                    }
                    Offset += 30;
                    int Current = 0;
                    if (CurrentTweak == TweakType.scaling)
                    {
                        Current = 1;
                    }
                    if (CurrentTweak == TweakType.rotation)
                    {
                        Current = 2;
                    }
                    // The grid shows the current tweak and returns the clicked index, which is
                    // mapped back through the TweakOptions order.
                    Current = GUI.SelectionGrid(new Rect(15, Offset, 110, 30 * TweakOptions.Length), Current, TweakOptions, 1);
                    if (Current == 0)
                    {
                        CurrentTweak = TweakType.position;
                    }
                    if (Current == 1)
                    {
                        CurrentTweak = TweakType.scaling;
                    }
                    if (Current == 2)
                    {
                        CurrentTweak = TweakType.rotation;
                    }
                    Offset += (TweakOptions.Length * 30);
                    Offset += 8;
                    if (GUI.Button(new Rect(15, Offset, 110, 25), "Connect"))
                    {
                        // Hands the selection to ConnectionEditor; the editor stays in Connecting,
                        // with no panel drawn, until Return is called.
                        ConnectionEditor CE = GetComponent<ConnectionEditor>();
                        CE.StartConnecting(SelectedAsset);
                        Action = CurrentAction.Connecting;
                    }
                    if (HasAR == true)
                    {
                        Offset += 30;
                        if (GUI.Button(new Rect(15, Offset, 110, 25), "Place AR Tag"))
                        {
                            // A new ARTagger component is added to this object on each click of
                            // the button.
                            ARTagger AT = gameObject.AddComponent<ARTagger>();
                            AT.TagObject(SelectedAsset);
                            StartARPositioning();
                        }
                    }
                }
                if (CurrentTweak == TweakType.rotation)
                {
                    GUI.Box(new Rect(130, 10, 40, 180), string.Empty);
                    Offset = 15;
                    if (GUI.Button(new Rect(135, Offset, 30, 30), "0"))
                    {
                    }
                    Offset += 35;
                    if (GUI.Button(new Rect(135, Offset, 30, 30), "90"))
                    {
                    }
                    Offset += 35;
                    if (GUI.Button(new Rect(135, Offset, 30, 30), "180"))
                    {
                    }
                    Offset += 35;
                    if (GUI.Button(new Rect(135, Offset, 30, 30), "-90"))
                    {
                        // Sets an absolute world rotation, replacing any rotation the asset had.
                        SelectedAsset.transform.rotation = Quaternion.Euler(0.0f, -90.0f, 0.0f);
                    }
                }
            }
        }
        // Lists assets the server reports as unplaced; picking one instantiates it and goes
        // straight into placement mode.
        if (Unplaced != null)
        {
            if (Unplaced.Count > 0)
            {
                GUI.Box(new Rect(Screen.width - 120, 0, 120, Screen.height), string.Empty);
                int ListY = 10;
                GUI.Label(new Rect(Screen.width - 110, ListY, 100, 30), "Unplaced");
                ListY += 20;
                foreach (UnplacedAsset UA in Unplaced)
                {
                    if (GUI.Button(new Rect(Screen.width - 110, ListY, 100, 30), UA.Name))
                    {
                        Debug.Log("Requesting Runtime Creation of Asset " + UA.ID + " / " + UA.Name);
                        // Instantiate receives the Model and Skin values, which GetUnplacedAssets
                        // always sets to 0.
                        GameObject Instance = OptimisedEnvBuild.Bob.Instantiate(UA.ID, UA.Name, UA.Model, UA.Skin);
                        SelectedIdent = Instance.GetComponent<Identity>();
                        SelectedAsset = Instance;
                        StartPositioning();
                    }
                    ListY += 32;
                }
            }
        }
	}

	/// <summary>
	/// Editor gizmos mark one unit along the selected asset's forward axis and, in red, one unit
	/// along its up axis.
	/// </summary>
	public void OnDrawGizmos()
	{
		if (SelectedAsset != null)
		{
			Gizmos.DrawSphere(SelectedAsset.transform.position + SelectedAsset.transform.forward, 0.1f);
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(SelectedAsset.transform.position + SelectedAsset.transform.up, 0.1f);
		}
	}

	private Material Original;
    private Vector3 InitialScale;
    private int OriginalLayer;
	/// <summary>
	/// Puts SelectedAsset into placement: swaps in PlacementMaterial, hides it until the ray finds
	/// a surface, and moves it to layer 0, recording the material and layer so EndPlacement or the
	/// committing click can restore them.
	/// </summary>
	public void StartPositioning()
	{
		if (SelectedAsset.GetComponent<Renderer>() != null)
		{
			Original = SelectedAsset.GetComponent<Renderer>().material;
			SelectedAsset.GetComponent<Renderer>().material = PlacementMaterial;
		}
        MakeVisible(SelectedAsset, false);
		Visible = false;
		InitialScale = SelectedAsset.transform.localScale;
		OriginalLayer = SelectedAsset.layer;
		SelectedAsset.layer = 0;
		Action = CurrentAction.Placing;
	}
	/// <summary>
	/// Reuses an existing AR marker if one is present; a freshly made one starts at 0.2 scale.
	/// </summary>
	public void StartARPositioning()
	{
		if (ARMarkerInstance == null)
		{
			ARMarkerInstance = GameObject.Instantiate<GameObject>(ARMarkerPrefab);
			ARMarkerInstance.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
		}
        MakeVisible(ARMarkerInstance, false);
		Visible = false;
		InitialScale = new Vector3(0.2f, 0.2f, 0.2f);
		Action = CurrentAction.ARPlacing;
	}
    /// <summary>
    /// Recursively toggles every Renderer in the object and all its descendants; objects without a
    /// Renderer are skipped but their children are still visited.
    /// </summary>
    private void MakeVisible(GameObject O, bool Vis)
    {
        if (O.GetComponent<Renderer>() != null)
        {
            O.GetComponent<Renderer>().enabled = Vis;
        }
        for (int i = 0; i < O.transform.childCount; i++)
        {
            MakeVisible(O.transform.GetChild(i).gameObject, Vis);
        }
    }
    /// <summary>
    /// Undoes StartPositioning's material and layer changes only for asset placement; AR placement
    /// needs no restore and just returns to Tweaking.
    /// </summary>
    private void EndPlacement()
    {
        if (Action == CurrentAction.Placing && SelectedAsset != null)
        {
            if (SelectedAsset.GetComponent<Renderer>() != null)
            {
                SelectedAsset.GetComponent<Renderer>().material = Original;
            }
            SelectedAsset.layer = OriginalLayer;
            MakeVisible(SelectedAsset, true);
            Visible = true;
        }
        if (Action == CurrentAction.Placing || Action == CurrentAction.ARPlacing)
        {
            Action = CurrentAction.Tweaking;
        }
    }
	/// <summary>
	/// Public selection entry: drops any AR marker, takes the object's Identity and MarkerDetail,
	/// and zooms straight in on it.
	/// </summary>
	public void Select(GameObject G)
	{
        if (ARMarkerInstance != null)
        {
            Destroy(ARMarkerInstance);
            ARMarkerInstance = null;
        }
        SelectedIdent = G.GetComponent<Identity>();
		SelectedAsset = G;
		MD = G.GetComponent<MarkerDetail>();
        if (SelectedAsset.GetComponent<HasARTag>() != null)
        {
            HasAR = true;
        }
        ZoomIn();
	}

	/// <summary>
	/// Each call pushes the deadline 0.5 seconds past now, so continuous key input delays the save
	/// until 0.5 seconds after the last change.
	/// </summary>
	void SavePending()
	{
		PendingSaveTimer = Time.time + 0.5f;
	}

    void SaveImmediate()
    {
        SaveDetails();
    }
    /// <summary>
    /// Packs the AR marker's world position, rotation and lossy scale with the selected asset's
    /// ARDIID, in the same order as SaveDetails.
    /// </summary>
    void SaveARImmediate()
    {
        Vector3 Pos = ARMarkerInstance.transform.position;
        Quaternion Rot = ARMarkerInstance.transform.rotation;
        Vector3 Scale = ARMarkerInstance.transform.lossyScale;
        object[] Para = new object[4];
        Identity ID = SelectedAsset.GetComponent<Identity>();
        Para[0] = ID.ARDIID;
        Para[1] = Shave(Pos.ToString("R"));
        Para[2] = Shave(Rot.ToString("R"));
        Para[3] = Shave(Scale.ToString("R"));
        StartCoroutine(SaveARPosition(Para));
    }

	/// <summary>
	/// Posts the packed id, position, rotation and scale as form fields; para must hold an int
	/// followed by three strings or the casts throw.
	/// </summary>
	IEnumerator SavePosition(object[] para)
	{
        Debug.Log("Saving Position Information");
		string ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		WWWForm WF = new WWWForm();
		WF.AddField("id", (int)para[0]);
		WF.AddField("position", (string)para[1]);
		WF.AddField("rotation", (string)para[2]);
		WF.AddField("scale", (string)para[3]);
		WWW www = new WWW("http://" + ServerName + "/api/setlocation.php", WF);
		yield return www;
		Debug.Log("Saved Item Position - " + www.text);
	}

    IEnumerator SaveARPosition(object[] para)
    {
        Debug.Log("Saving AR Position Information");
        string ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
        WWWForm WF = new WWWForm();
        WF.AddField("id", (int)para[0]);
        WF.AddField("position", (string)para[1]);
        WF.AddField("rotation", (string)para[2]);
        WF.AddField("scale", (string)para[3]);
        WWW www = new WWW("http://" + ServerName + "/api/setarlocation.php", WF);
        yield return www;
        Debug.Log("Saved AR Tag Position - " + www.text);
    }
	/// <summary>
	/// Strips the first and last character, turning Unity's parenthesised vector text such as (1,
	/// 2, 3) into 1, 2, 3; the input needs at least two characters.
	/// </summary>
	string Shave(string S)
	{
		return S.Substring(1, S.Length - 2);
	}
	void SaveDetails()
	{
		PendingSaveTimer = -1.0f;
		Vector3 Pos = SelectedAsset.transform.position;
		Quaternion Rot = SelectedAsset.transform.rotation;
		// lossyScale is the world scale, so a scaled parent is folded into the saved value.
		Vector3 Scale = SelectedAsset.transform.lossyScale;
		object[] Para = new object[4];
		Identity ID = SelectedAsset.GetComponent<Identity>();
		Para[0] = ID.ARDIID;
		Para[1] = Shave(Pos.ToString("R"));
		Para[2] = Shave(Rot.ToString("R"));
		Para[3] = Shave(Scale.ToString("R"));
		StartCoroutine(SavePosition(Para));
	}
    /// <summary>
    /// Fetches an XML list for the current environment asset; each unplacedasset element supplies
    /// id and name attributes.
    /// </summary>
    IEnumerator GetUnplacedAssets()
    {
        WWW www = new WWW("http://" + Connection.WebURL + "/api/getunplaceditems.php?id=" + Connection.EnvironmentAsset.ToString());
        yield return www;
        if (string.IsNullOrEmpty(www.error) == false)
        {
            LoadedUnplaced = false;
            yield break;
        }
        else
        {
            LoadedUnplaced = true;
        }
        Unplaced = new List<UnplacedAsset>();
        XmlDocument XMLDOC = new XmlDocument();
        // With no resolver set, external references in the response are not fetched while parsing.
        XMLDOC.XmlResolver = null;
        XMLDOC.LoadXml(www.text);
        XmlNodeList UnplacedNodes = XMLDOC.GetElementsByTagName("unplacedasset");
        foreach (XmlNode Node in UnplacedNodes)
        {
            // A node with a missing attribute or a non-integer id is logged and skipped; the rest
            // of the list is still read.
            try
            {
                UnplacedAsset UA = new UnplacedAsset();
                UA.ID = int.Parse(Node.Attributes["id"].Value);
                UA.Name = Node.Attributes["name"].Value;
                UA.Model = 0;
                UA.Skin = 0;
                Unplaced.Add(UA);
            }
            catch
            {
                Debug.Log("Exception Processing Unplaced Asset");
            }
        }
    }
    private void LoadUnplacedAssetList()
    {
        Debug.LogWarning("Loading Unplaced Assets!");
        // StartCoroutine returns at the first yield, so the next log is written before any
        // response has arrived.
        StartCoroutine(GetUnplacedAssets());
        Debug.Log("Unplaced Assets Returned");
    }
}
