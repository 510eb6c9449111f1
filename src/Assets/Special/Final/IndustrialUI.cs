/*
 * Runs an interaction pointer for 3D objects in one of two modes: a centre crosshair cast along
 * this transform's forward axis, or a mouse-driven popup bubble. Update raycasts each frame and
 * updates the shared Target, Int, Ident and Interacting fields, then starts or reverses the fade
 * timers. OnGUI reads those same fields to draw either the crosshair or the bubble, with its name,
 * description, property rows, extra data blocks, interaction buttons and an optional submenu.
 * LateUpdate registers the drawn popup and submenu rectangles with ControlSystem while an
 * interaction is open. Escaped, EndInteraction and the public InteractWith are the other paths
 * that open or close an interaction.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This is the main UI system for Ghast.  It handles the BubbleUI (yuck) as well as submenus, registering itself
/// as an escapable action so users can "escape", and allows objects to keep track of interactions without
/// knowing anything more than the name of the interaction
/// </summary>
public class IndustrialUI : MonoBehaviour, EscapableAction
{
    /// <summary>
    /// In view mode the target is whatever the ray along this transform's forward axis hits, shown
    /// with a crosshair; in click mode it comes from a mouse ray and is shown in the popup bubble.
    /// </summary>
    public enum UsageMode { view, click };
    /// <summary>
    /// In walker mode a click in click mode refocuses RelationshipDetails on the hit object and
    /// opens no popup.
    /// </summary>
    public enum SpecialModes { none, walker };
	public UsageMode Mode;
	/// <summary>
	/// Cast to int and passed as the layer mask to both raycasts, so only colliders on these layers
	/// can become targets.
	/// </summary>
	public LayerMask ColliderLayer;
	public Texture2D Black;
	public Texture2D Crosshair;
    public Texture2D ActiveCrosshair;
    public Texture2D Pointer;
    public GUISkin Skin;
    public GUISkin HighResSkin;
    public SpecialModes CurrentMode = SpecialModes.none;

    // distance from camera for interactions
    public float Distance = 10f;
    /// <summary>
    /// Start raises this to 1.25 on screens above 150 dpi.
    /// </summary>
    public float ZoomLevel = 1f;
    private CameraAndMovement Cam;
    private float OriginalHeight;

    /// <summary>
    /// Time.time of the last click on DoubleClickItem; -1 marks that no click is pending after a
    /// double click has fired.
    /// </summary>
    private float DoubleClickTimer = -1f;
    private Identity DoubleClickItem;

    /// <summary>
    /// Only ever cleared, in EndInteraction.
    /// </summary>
    private List<int> Taps = new List<int>();

    /// <summary>
    /// While interacting in click mode, the popup is anchored to this world point projected to the
    /// screen instead of following the mouse.
    /// </summary>
    private Vector3 LockPosition = new Vector3(0, 0, 0);

    /// <summary>
    /// OriginRot and DestinationRot hold the camera rotation before a selection and the rotation
    /// that would face the target with zero roll.
    /// </summary>
    private Quaternion OriginRot;
    private Quaternion DestinationRot;

    /// <summary>
    /// Gives the same result as the static Interact, but on this instance directly.
    /// </summary>
    public void Select(GameObject GO)
    {
        InteractWith(GO);
    }

    public static void Interact(GameObject G)
    {
        // Assumes the main camera carries an IndustrialUI; if it has none, ui is null and the next
        // call throws.
        IndustrialUI ui = Camera.main.GetComponent<IndustrialUI>();
        ui.InteractWith(G);
    }

    /// <summary>
    /// Returns the selected Identity's object, which can differ from the raw Target because the
    /// Update paths replace Ident with the result of Follow.
    /// </summary>
    public GameObject GetSelection()
    {
        if (Ident != null)
        {
            return Ident.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Programmatic selection: closes any open interaction, points every target field at G, opens
    /// the interaction and computes the camera look rotation. Unlike the Update paths it does not
    /// call Follow, load HoverProperties or activate AdditionalData.
    /// </summary>
    public void InteractWith(GameObject G)
    {
        Debug.Log("Interacting With " + G.name);
        // Before switching, the previous identity's SelectedBehaviour components get
        // AssetUnselected, so each one hears unselect before the new object hears select.
        if (Interacting)
        {
            Escapable.RemoveEscapable(this);
            if (Ident != null)
            {
                /// <summary>
                /// Handle the Selection
                /// </summary>
                SelectedBehaviour [] ss = Ident.GetComponentsInChildren<SelectedBehaviour>();
                foreach (SelectedBehaviour s in ss)
                {
                    s.AssetUnselected();
                }
            }
        }
        Target = G;
        Int = new Interactor(Target);
        LockPosition = G.transform.position;

        
        // With no Identity the interactor is dropped too, so OnGUI draws no bubble, because it
        // requires Ident, but Interacting is still set below.
        Ident = Target.GetComponent<Identity>();
        if (Ident == null)
        {
            Int = null;
            Ident = null;
        }
        else
        {
            OldIdent = Ident;
        }
        Interacting = true;
        Escapable.AddEscapable(this,true);
        // Start normally creates Tmr; this guard covers a call that arrives while Tmr is still
        // null.
        if (Tmr == null)
        {
            Tmr = new LinearTimer(0.5f);
            Tmr.Start();
        }
        Tmr.Upwards();
        OptionFade.Upwards();
        // The popup replaces the hover preview, so the hover fade is reversed.
        if (MouseHover!=null)
        {
            MouseHover.Downwards();
        }
        // The camera is turned with LookAt only to read the facing rotation and is then restored,
        // so nothing visibly moves here; only the two stored rotations change.
        OriginRot = Camera.main.transform.rotation;
        Camera.main.transform.LookAt(Target.transform, Camera.main.transform.up);
        DestinationRot = Camera.main.transform.rotation;
        Vector3 temp = DestinationRot.eulerAngles;
        // Dropping the z Euler angle removes roll, so the stored rotation keeps the horizon level.
        DestinationRot = Quaternion.Euler(new Vector3(temp.x, temp.y, 0));
        Camera.main.transform.rotation = OriginRot;

        /// <summary>
        /// Handle the Selection
        /// </summary>
        SelectedBehaviour[] ss2 = G.GetComponentsInChildren<SelectedBehaviour>();
        foreach (SelectedBehaviour s2 in ss2)
        {
            s2.AssetSelected();
        }
    }

    LinearTimer Tmr;
    LinearTimer OptionFade;

    /// <summary>
    /// OptionFade is only created here, so Update, InteractWith and EndInteraction all rely on
    /// Start having run first.
    /// </summary>
    void Start()
    {
        Tmr = new LinearTimer(0.5f);
        OptionFade = new LinearTimer(0.5f);
        Cam = Camera.main.GetComponent<CameraAndMovement>();
        if (Cam == null && Camera.main.transform.parent!=null)
        {
            Cam = Camera.main.transform.parent.GetComponent<CameraAndMovement>();
        }
        
        if (Screen.dpi > 150)
        {
            ZoomLevel = 1.25f;
        }
    }

    DisplayModeBase DMB;

    private AdditionalUIData[] AdditionalData;

    private SharedVariable[] HoverProperties;

    /// <summary>
    /// Runs every GUI event; the saved matrix is restored before the submenu is drawn so that the
    /// submenu is not placed with any matrix set on the way.
    /// </summary>
    void OnGUI()
    {
        if (Skin != null)
        {
            GUI.skin = Skin;
        }
        Matrix4x4 orig = GUI.matrix;
        bool validHover = false;
        if (Mode == UsageMode.view)
        {
            if (Int != null)
            {
                // While another UI is active, validHover is set so the plain crosshair is hidden,
                // but the active crosshair is not drawn either.
                if (!ControlSystem.isUIActive())
                {
                    // The interaction list is rebuilt for Target on each GUI call, so the
                    // crosshair reacts when the target's available interactions change.
                    Int.GetInteractions(Target);
                    
                    if (Int.Interactions.Count >= 1)
                    {
                        // A 40 pixel square centred on the screen: on a 1920x1080 screen it sits
                        // at x 940, y 520.
                        GUI.DrawTexture(new Rect(Screen.width / 2 - 20, Screen.height / 2 - 20, 40, 40), ActiveCrosshair);
                        validHover = true;
                    }
                }
                else
                {
                    validHover = true;
                }
            }
            // The 30 pixel plain crosshair shows whenever no usable target was found, including
            // when Int is null because the ray missed.
            if (!validHover)
            {
                if (Crosshair != null)
                {
                    GUI.DrawTexture(new Rect(Screen.width / 2 - 15, Screen.height / 2 - 15, 30, 30), Crosshair);
                }
            }
        }
        else
        {
            /// <summary>
            /// click based usage mode
            /// compute the drawing region
            /// figure out the height and place the stuff
            /// make it so that all interaction options are equally sized
            /// </summary>
            if (MouseHover != null || Interacting)
            {
                // The bubble is only drawn for objects that have an Identity, whether hovered or
                // selected.
                if (Ident != null)
                {

                    // A hover bubble follows the mouse; an open interaction pins it to
                    // LockPosition so the buttons stay still while the mouse moves to them.
                    Vector3 ScreenPosition = Input.mousePosition;
                    if (Interacting)
                    {
                        ScreenPosition = Camera.main.WorldToScreenPoint(LockPosition);
                    }


                    GUIStyle LabStyle = GUI.skin.GetStyle("PopupLabel");
                    GUIStyle ButStyle = GUI.skin.GetStyle("BubbleButton");
                    GUIStyle TagStyle = GUI.skin.GetStyle("PopupTag");

                    Vector2 titleSize = TagStyle.CalcSize(new GUIContent(Ident.Name));
                    Vector2 descSize = LabStyle.CalcSize(new GUIContent(Ident.Description));

                    // Width starts as the wider of title and description and grows to fit the
                    // widest property row before being clamped below.
                    float itmW = Mathf.Max(titleSize.x, descSize.x);
                    float itmH = 20;
                    // Height starts at 20 plus 12 per property row: three properties give 56.
                    if (HoverProperties != null)
                    {
                        itmH += HoverProperties.Length * 12;
                        for (int i = 0; i < HoverProperties.Length; i++)
                        {
                            Vector2 ss = LabStyle.CalcSize(new GUIContent(HoverProperties[i].Name + " = " + HoverProperties[i].AsString()));
                            float w = ss.x;
                            if (w > itmW)
                            {
                                itmW = w;
                            }
                        }
                    }
                    
                    if (AdditionalData != null)
                    {
                        
                        foreach (AdditionalUIData auid in AdditionalData)
                        {
                            itmH += auid.TotalHeight();
                        }
                    }
                    if (Interacting)
                    {
                        // Room for every interaction button plus the Cancel / Close button and 10
                        // pixels of padding: three interactions with a fixedHeight of 30 add 120 +
                        // 10.
                        itmH += (Int.Interactions.Count+1) * ButStyle.fixedHeight;
                        itmH += 10;
                    }

                    GUI.color = new Color(1, 1, 1, 0.85f);
                    // A negative z from WorldToScreenPoint means the locked point is behind the
                    // camera, so nothing is drawn this event.
                    if (ScreenPosition.z < 0)
                    {
                        return;
                    }
                    // Screen coordinates have y pointing up and GUI coordinates have y pointing
                    // down, so y is flipped: a point at y 300 on a 1080 screen becomes 780.
                    ScreenPosition = new Vector3(ScreenPosition.x, Screen.height - ScreenPosition.y, 0);
                    ScaleDetails sd = UIScaling.Scale(ScreenPosition.x, ScreenPosition.y);


                    // Caps the bubble at a quarter of the scaled screen width: 1920 gives at most
                    // 480, and longer text is wrapped by TextSplitter below.
                    if (itmW > sd.ScreenWidth / 4.0f)
                    {
                        itmW = sd.ScreenWidth / 4.0f;
                    }
                    // While an interaction is open and a hover fade is still running, alpha goes
                    // from 0.5 at Percentage 1 to 0.85 at Percentage 0; a pure hover fades in up
                    // to 0.5.
                    if (MouseHover != null && Interacting)
                    {
                        GUI.color = new Color(1, 1, 1, Mathf.Lerp(0.5f, 0.85f, (1 - MouseHover.Percentage)));
                    }
                    else if (MouseHover != null)
                    {
                        GUI.color = new Color(1, 1, 1, MouseHover.Percentage * 0.5f);
                    }
                    /// <summary>
                    /// Name Of Identity Component
                    /// </summary>
                    string splitStr = TextSplitter.Split(Ident.Name, itmW, TagStyle);
                    float tagHeight = TextSplitter.TotalHeight;

                    string splitDesc = TextSplitter.Split(Ident.Description, itmW, LabStyle);
                    float descHeight = TextSplitter.TotalHeight;
                    
                    // The text heights are only known after wrapping to the clamped width, so they
                    // are added to the height last.
                    itmH += tagHeight+ descHeight;

                    // The box is 24 scaled units wider than the content, to match the 12 unit left
                    // offset used for the labels.
                    PopupRect = new Rect(ScreenPosition.x, ScreenPosition.y, 
                        itmW + sd.Offset(24), itmH);
                    GUI.Box(PopupRect, string.Empty,
                        GUI.skin.GetStyle("Popup"));
                    
                    float HeightStep = 0;
                    GUI.Label(new Rect(ScreenPosition.x + sd.Offset(12), ScreenPosition.y + sd.Offset(10), itmW + 20, tagHeight), splitStr,
                        TagStyle);

                    HeightStep += tagHeight + 3;

                    GUI.Label(new Rect(ScreenPosition.x + sd.Offset(12),
                        ScreenPosition.y + HeightStep + 10, itmW + 20, descHeight), splitDesc,
                        LabStyle);

                    HeightStep += descHeight;
                    
                    HeightStep += 10;

                    // Property rows are tinted red with the same alpha rules as the bubble; their
                    // buttons take clicks but run no action.
                    if (HoverProperties != null)
                    {
                        if (MouseHover != null && Interacting)
                        {
                            GUI.color = new Color(1, 0.5f, 0.5f, Mathf.Lerp(0.6f, 0.85f, (1 - MouseHover.Percentage)));
                        }
                        else if (MouseHover != null)
                        {
                            GUI.color = new Color(1, 0.5f, 0.5f, MouseHover.Percentage * 0.6f);
                        }
                        else
                        {
                            GUI.color = new Color(1, 0.5f, 0.5f, 0.85f);
                        }

                        for (int i = 0; i < HoverProperties.Length; i++)
                        {
                            if (GUI.Button(new Rect(ScreenPosition.x + 12,
                            ScreenPosition.y + HeightStep, itmW + 20, 15), HoverProperties[i].Name + " = " + HoverProperties[i].AsString(),
                                LabStyle))
                            {
                            }
                            // Each row advances 12 pixels, matching the 12 per property already
                            // added to itmH.
                            HeightStep += 12; ;
                        }
                    }
                    if (Interacting)
                    {
                        if (AdditionalData != null)
                        {
                            
                            foreach (AdditionalUIData auid in AdditionalData)
                            {
                                // Each block is drawn inside a group the width of the popup and as
                                // tall as it reports, and it returns the height it used to advance
                                // HeightStep.
                                GUI.BeginGroup(new Rect(PopupRect.x,ScreenPosition.y+HeightStep,PopupRect.width,auid.TotalHeight()));
                                HeightStep += auid.DrawIt(LabStyle);
                                GUI.EndGroup();
                            }
                        }
                        HeightStep += 10;
                        
                        
                        if (MouseHover != null && Interacting)
                        {
                            GUI.color = new Color(1, 1, 1, Mathf.Lerp(0.6f, 0.85f, (1 - MouseHover.Percentage)));
                        }
                        else if (MouseHover != null)
                        {
                            GUI.color = new Color(1, 1, 1, MouseHover.Percentage * 0.6f);
                        }
                        else
                        {
                            GUI.color = new Color(1, 1, 1, 0.85f);
                        }

                        for (int i = 0; i < Int.Interactions.Count; i++)
                        {
                            // Records the vertical centre of the active interaction's button so
                            // the submenu lines up with it.
                            if (i == ActiveInteraction)
                            {
                                PopupY = (ScreenPosition.y + HeightStep + (ButStyle.fixedHeight / 2));
                            }
                            if (GUI.Button(new Rect(ScreenPosition.x + 5,
                                ScreenPosition.y + HeightStep, itmW + 20, ButStyle.fixedHeight), Int.Interactions[i],
                                ButStyle))
                            {

                                // An interaction with no sub items closes the bubble at once;
                                // otherwise its index is kept so the submenu is drawn and its
                                // items re-invoke this same interaction.
                                Int.Interact(Int.Interactions[i]);
                                if (Int.Subs.Count == 0)
                                {
                                    ActiveInteraction = -1;
                                    EndInteraction();
                                }
                                else
                                {
                                    ActiveInteraction = i;
                                }
                            }
                            HeightStep += ButStyle.fixedHeight;
                        }

                        // Closes through EndInteraction, which does not cancel AdditionalData;
                        // Escaped does.
                        if (GUI.Button(new Rect(ScreenPosition.x + 5,
                            ScreenPosition.y + HeightStep, itmW + 20, ButStyle.fixedHeight), "Cancel / Close",
                            ButStyle))
                        {
                            ActiveInteraction = -1;
                            EndInteraction();
                        }



                        if (Int.Subs.Count > 0)
                        {
                            // The submenu overlaps the popup's right edge by 25 pixels; if the
                            // popup already runs past the screen's right edge, it is mirrored to
                            // the left and the button text is right-aligned.
                            Rect subMenu = new Rect(PopupRect.x+ PopupRect.width - 25, 
                                PopupY, PopupRect.width, 
                                (Int.Subs.Count+1)* ButStyle.fixedHeight);
                            if (PopupRect.x + PopupRect.width > Screen.width)
                            {
                                subMenu = new Rect(PopupRect.x - PopupRect.width + 25,
                                PopupY, PopupRect.width,
                                (Int.Subs.Count + 1) * ButStyle.fixedHeight);
                                // This changes the shared skin style, so the right alignment also
                                // applies to later draws that use BubbleButton.
                                ButStyle.alignment = TextAnchor.MiddleRight;
                            }

                            SubMenuRect = subMenu;

                            GUI.matrix = orig;
                            sd = UIScaling.Scale(subMenu.x, subMenu.y);
                            /// <summary>
                            /// The submenu rect is kept so that clicks inside the menu are ignored by the world
                            /// </summary>
                            GUI.Box(subMenu, string.Empty,
                                GUI.skin.GetStyle("Popup"));
                            // The first item starts half a button down, inside the box that has
                            // room for one extra button height.
                            float startY = subMenu.y + ButStyle.fixedHeight / 2;
                            for (int i = 0; i < Int.Subs.Count; i++)
                            {
                                if (GUI.Button(new Rect(subMenu.x + 4, startY, subMenu.width-4, ButStyle.fixedHeight), Int.Subs[i].Name, ButStyle))
                                {
                                    // The chosen sub item index is stored on the interactor, and
                                    // the active interaction is then invoked again to act on it;
                                    // the submenu closes the bubble when the interactor reports no
                                    // more sub items.
                                    Int.ActiveSubItem = i;
                                    Int.Interact(Int.Interactions[ActiveInteraction]);
                                    if (Int.Subs.Count == 0)
                                    {
                                        EndInteraction();
                                    }
                                }
                                startY += ButStyle.fixedHeight;
                            }
                        }
                        GUI.color = Color.white;
                    }
                    else
                    {
                        GUI.color = Color.white;
                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// Unlike Escaped, this keeps AdditionalData active, and in view mode it keeps Target so the
    /// crosshair stays on the same object.
    /// </summary>
    private void EndInteraction()
    {
        Interacting = false;
        Escapable.RemoveEscapable(this);
        OptionFade.Downwards();
        Taps.Clear();
        if (Mode == UsageMode.click)
        {
            Target = null;
            Tmr.Downwards();
        }
    }

    /// <summary>
    /// Null means no hover fade is in progress; Update drops the timer once it has fallen to the
    /// low state.
    /// </summary>
    LinearTimer MouseHover = null;
    GameObject Target;
    Interactor Int;
    bool Interacting = false;
    Identity Ident;
    /// <summary>
    /// Records the last non-null identity assigned on each selection path.
    /// </summary>
    Identity OldIdent;

    /// <summary>
    /// Advances the timers, then finds the target for the current mode; any path that reaches the
    /// end without setting keepTarget clears the selection and fades the UI out.
    /// </summary>
    void Update()
    {
        Tmr.Update();
        OptionFade.Update();
        if (MouseHover != null)
        {
            MouseHover.Update();
            // Discarding the timer once it reaches low lets the hover branch start a fresh 0.3
            // second timer next time.
            if (MouseHover.State == Timer.TimerState.low)
            {
                MouseHover = null;
            }
        }
        bool keepTarget = false;
        if (Mode == UsageMode.view)
        {
            RaycastHit cast = new RaycastHit();
            
            // A miss leaves keepTarget false, so losing the ray in view mode clears the target at
            // the end of the frame.
            if (Physics.Raycast(this.transform.position, this.transform.forward, out cast, Distance,(int)ColliderLayer))
            {
                keepTarget = true;
                // The interactor and identity are only rebuilt when the ray hits a different
                // object than last frame.
                if (cast.transform.gameObject != Target)
                {
                    Target = cast.transform.gameObject;
                    Int = new Interactor(Target);
                    // An object with no interactions stays targeted only if it has an Identity;
                    // without one, every target field is cleared and the fade is reversed.
                    if (Int.Interactions.Count == 0)
                    {
                        
                        Ident = Target.GetComponent<Identity>();
                        if (Ident == null)
                        {
                            Int = null;
                            Target = null;
                            Ident = null;
                            Tmr.Downwards();
                        }
                        else
                        {
                            Ident = Ident.Follow();
                            OldIdent = Ident;
                            Tmr.Upwards();
                        }
                    }
                    else if (Target != null)
                    {
                        Ident = Target.GetComponent<Identity>();
                        if (Ident != null)
                        {
                            Ident = Ident.Follow();
                            OldIdent = Ident;
                            Tmr.Upwards();
                        }
                        else
                        {
                            Tmr.Downwards();
                        }
                    }
                }
                // A left click or E opens the interaction even when Ident is null, but the escape
                // registration and the options fade only happen with an identity.
                if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.E))
                {
                    if (!ControlSystem.isUIActive())
                    {
                        Interacting = true;
                        if (Ident != null)
                        {
                            LockPosition = Ident.transform.position;
                            Escapable.AddEscapable(this, true);
                            OptionFade.Upwards();
                        }
                        // Data blocks from a previous selection are cancelled before the current
                        // identity's blocks are collected and activated, so only one set is active
                        // at a time.
                        if (AdditionalData != null)
                        {
                            foreach (AdditionalUIData auid in AdditionalData)
                            {
                                auid.Cancel();
                            }
                            AdditionalData = null;
                        }
                        if (Ident != null)
                        {
                            AdditionalData = Ident.gameObject.GetComponents<AdditionalUIData>();
                        }
                        if (AdditionalData != null)
                        {
                            foreach (AdditionalUIData auid in AdditionalData)
                            {
                                auid.Activate();
                            }
                        }
                            
                        
                    }
                }
                

            }
        }
        else
        {
            // Click mode only picks up objects when ControlSystem.BlockoutTest passes for the
            // mouse position; LateUpdate registers the popup rectangles with
            // ControlSystem.BlockoutRect.
            if (ControlSystem.BlockoutTest(Input.mousePosition))
            {
                RaycastHit cast = new RaycastHit();
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray,out cast, Distance*4,(int)ColliderLayer))
                {
                    // The press position is stored so the release can tell a click from a drag.
                    if (Input.GetMouseButtonDown(0))
                    {
                        InitialClickPoint = Input.mousePosition;
                    }
                    if (Input.GetMouseButtonUp(0)) 
                    {
                        // The click tolerance is a tenth of an inch in pixels: 96 dpi gives 9.6
                        // pixels. A dpi of 10 or less, including 0, uses 2 pixels.
                        float Dist = 2;
                        if (Screen.dpi > 10)
                        {
                            Dist = Screen.dpi / 10.0f;
                        }
                        if ((InitialClickPoint - Input.mousePosition).magnitude < Dist)
                        {
                            // The old escape registration is removed before reselecting so that
                            // the AddEscapable call below does not stack a second one.
                            if (Interacting)
                            {
                                Escapable.RemoveEscapable(this);
                            }
                            Target = cast.transform.gameObject;
                            Int = new Interactor(Target);
                            keepTarget = true;
                            Ident = Target.GetComponent<Identity>();
                            if (Ident == null)
                            {
                                Int = null;
                                Ident = null;

                                Debug.Log("No Identity Component Found!");
                            }
                            else
                            {
                                Ident = Ident.Follow();
                                OldIdent = Ident;
                            }

                            if (Ident != null)
                            {
                                // An empty component array is turned into null so the null checks
                                // in OnGUI alone decide whether property rows are drawn.
                                HoverProperties = Ident.gameObject.GetComponents<SharedVariable>();
                                if (HoverProperties!=null && HoverProperties.Length == 0)
                                {
                                    HoverProperties = null;
                                }
                            }
                            else
                            {
                                HoverProperties = null;
                            }
                            
                            // In walker mode the frame ends right after refocusing, so
                            // Interacting, the popup and the camera rotations are left as they
                            // were.
                            if (CurrentMode == SpecialModes.walker)
                            {
                                RelationshipDetails rd = DataCore.GetCore().GetComponent<RelationshipDetails>();
                                rd.RefocusOn(Target, Vector3.zero);
                                return;
                            }
                            else
                            {
                                /// <summary>
                                /// I am not comfortable at all with this design decision
                                /// </summary>
                                Interacting = true;
                                LockPosition = cast.point;
                                /// <summary>
                                /// DoubleClick Code
                                /// </summary>
                                if (DoubleClickItem == Ident)
                                {
                                    // A second click on the same identity within 0.5 seconds runs
                                    // its first interaction directly and returns before any popup
                                    // is opened.
                                    if (Time.time - DoubleClickTimer < 0.5f && Int != null && Int.Interactions.Count > 0)
                                    {
                                        Int.Interact(Int.Interactions[0]);
                                        Interacting = false;
                                        Ident = null;
                                        DoubleClickTimer = -1;
                                        DoubleClickItem = null;
                                        return;
                                    }
                                    else
                                    {
                                        // A slow second click on the same identity restarts the
                                        // window from this click.
                                        DoubleClickTimer = Time.time;
                                    }
                                }
                                else
                                {
                                    DoubleClickItem = Ident;
                                    DoubleClickTimer = Time.time;
                                }

                                if (Ident == null)
                                {
                                    Debug.LogError("No Identity Found!");
                                }




                                Escapable.AddEscapable(this, true);
                                if (AdditionalData != null)
                                {
                                    foreach (AdditionalUIData auid in AdditionalData)
                                    {
                                        auid.Cancel();
                                    }
                                    AdditionalData = null;
                                }
                                // If Ident is null the dereference throws, and the catch logs the
                                // message, leaving AdditionalData null.
                                try
                                {
                                    AdditionalData = Ident.gameObject.GetComponents<AdditionalUIData>();
                                    if (AdditionalData != null)
                                    {
                                        foreach (AdditionalUIData auid in AdditionalData)
                                        {
                                            auid.Activate();
                                        }
                                    }
                                } 
                                catch(System.Exception se)
                                {
                                    Debug.Log(se.Message);
                                }
                                if (Tmr == null)
                                {
                                    Tmr = new LinearTimer(0.5f);
                                    Tmr.Start();
                                }
                                Tmr.Upwards();
                                OptionFade.Upwards();
                                if (MouseHover != null)
                                {
                                    MouseHover.Downwards();
                                }

                                /// <summary>
                                /// Here is the code for rotating the camera to the target
                                /// </summary>
                                if (Target == null)
                                {
                                    Debug.Log("TARGET IS NULL");
                                }
                                OriginRot = Camera.main.transform.rotation;
                                // If Target were null, LookAt would throw; the catch logs the
                                // message and the rotations are still read from the unchanged
                                // camera.
                                try
                                {
                                    Camera.main.transform.LookAt(Target.transform, Camera.main.transform.up);
                                }
                                catch (System.Exception se)
                                {
                                    Debug.Log("WTF.... " + se.Message);
                                }
                                DestinationRot = Camera.main.transform.rotation;
                                Vector3 temp = DestinationRot.eulerAngles;
                                DestinationRot = Quaternion.Euler(new Vector3(temp.x, temp.y, 0));
                                Camera.main.transform.rotation = OriginRot;
                                // Returning here skips the keepTarget cleanup and the hover
                                // fade-down at the end of Update.
                                return;
                            }
                        }
                    }

                    else
                    {
                        // Hovering only changes the selection while no interaction is open; while
                        // the button is held, only Target follows the mouse so the bubble does not
                        // flicker during a drag.
                        if (cast.transform.gameObject != null && !Interacting)
                        {
                            if (!Input.GetMouseButton(0))
                            {
                                Target = cast.transform.gameObject;
                                
                                Ident = Target.GetComponent<Identity>();
                                if (Ident == null)
                                {
                                    Int = null;
                                    Ident = null;
                                }
                                else
                                {
                                    Ident = Ident.Follow();
                                }
                                if (Ident!=null)
                                {
                                    HoverProperties = Ident.gameObject.GetComponents<SharedVariable>();
                                    if (HoverProperties != null && HoverProperties.Length == 0)
                                    {
                                        HoverProperties = null;
                                    }
                                }
                                else
                                {
                                    HoverProperties = null;
                                }
                                // The hover timer is created on first hover; later frames only
                                // turn an existing timer upward again.
                                if (MouseHover == null)
                                {
                                    MouseHover = new LinearTimer(0.3f);
                                    MouseHover.Start();
                                }
                                else
                                {
                                    MouseHover.Upwards();
                                }
                            }
                            else
                            {
                                Target = cast.transform.gameObject;
                            }
                        }
                        else if (!Interacting)
                        {
                            Tmr.Downwards();
                            if (MouseHover != null)
                            {
                                MouseHover.Downwards();
                            }
                        }
                        else
                        {
                            keepTarget = true;
                        }
                        // Every frame that hits an object without a button release ends here,
                        // before the cleanup at the end of Update.
                        return;
                    }
                }
                else if (Interacting)
                {
                    keepTarget = true;
                }

                // Reached after a release that moved too far to count as a click, or after a miss,
                // so an existing target survives a drag.
                if (Target != null)
                {
                    keepTarget = true;
                }
            }
            else if (!Interacting)
            {
                Target = null;
                
                if (MouseHover != null)
                {
                    MouseHover.Downwards();
                }
                Tmr.Downwards();
            }
            else
            {
                keepTarget = true;
            }
        }
        // Dropping the target also closes any open interaction and removes its escape
        // registration.
        if (!keepTarget)
        {
            if (Interacting)
            {
                Interacting = false;
                Escapable.RemoveEscapable(this);
            }
            Target = null;
            Int = null;
            Ident = null;
            Tmr.Downwards();
            OptionFade.Downwards();
        }
        // Each frame that reaches this point reverses the hover fade, so the hover bubble only
        // stays up while the hover branch keeps turning the timer upward.
        if (MouseHover != null)
        {
            MouseHover.Downwards();
        }
    }

    /// <summary>
    /// Called when the user escapes; it does nothing unless an interaction is open, and it then
    /// cancels the extra data blocks and clears every target field.
    /// </summary>
    public void Escaped()
    {
        if (Interacting)
        {
            Interacting = false;
            Escapable.RemoveEscapable(this);
            if (AdditionalData != null)
            {
                foreach (AdditionalUIData auid in AdditionalData)
                {
                    auid.Cancel();
                }
                AdditionalData = null;
            }
            Target = null;
            Ident = null;
            Int = null;
            Tmr.Downwards();
            OptionFade.Downwards();
        }
    }

    /// <summary>
    /// Runs after OnGUI has stored PopupRect and SubMenuRect from the previous frame.
    /// </summary>
    private void LateUpdate()
    {
        if (Interacting)
        {
            ScaleDetails sd = UIScaling.ScaleDetail();
            // The GUI rectangle is scaled and flipped to screen space with y pointing up: y 100
            // with height 200 on a 1080 screen gives y 780.
            Rect forBlocking = new Rect(PopupRect.x,PopupRect.y,PopupRect.width,PopupRect.height);
            forBlocking.height*= sd.Scaling;
            forBlocking.width*= sd.Scaling;
            forBlocking.y = Screen.height - (forBlocking.y + forBlocking.height);
            ControlSystem.BlockoutRect(forBlocking);
            // Without an interactor only the popup is blocked; the submenu needs Int.Subs.
            if (Int == null)
            {
                return;
            }
            if (Int.Subs != null && Int.Subs.Count > 0)
            {
                forBlocking = new Rect(SubMenuRect.x, SubMenuRect.y, SubMenuRect.width, SubMenuRect.height);
                forBlocking.height *= sd.Scaling;
                forBlocking.width *= sd.Scaling;
                forBlocking.y = Screen.height - (forBlocking.y + forBlocking.height);
                ControlSystem.BlockoutRect(forBlocking);
            }
        }

    }

    /// <summary>
    /// Index into Int.Interactions of the interaction whose submenu is open; -1 when no submenu is
    /// open.
    /// </summary>
    private int ActiveInteraction = -1;
    /// <summary>
    /// Written by OnGUI in GUI coordinates and read by LateUpdate to block clicks under the bubble.
    /// </summary>
    private Rect PopupRect;
    private Rect SubMenuRect;
    /// <summary>
    /// Vertical centre of the active interaction's button, used as the submenu's top edge.
    /// </summary>
    private float PopupY;
    /// <summary>
    /// Mouse position at the last left press in click mode; a release farther than the dpi-based
    /// tolerance from it is not treated as a click.
    /// </summary>
    private Vector3 InitialClickPoint;
}
