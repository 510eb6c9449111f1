/*
 * Drives a two-level camera rig: this transform orbits, pans and flies, and a child Camera found
 * in Start (Controls) dollies along its own local axis to zoom. Each Update runs a fixed pipeline:
 * XR head tracking (which ends the frame), MoveTo interpolation, flight reticle fade, wheel and
 * middle-drag movement, keyboard or touch flight, right-drag panning, the focus panel raycast,
 * touch drag and pinch tracking, choosing the input device, orbit rotation, and a terrain dodge.
 * State carries over between frames in the pitch accumulator rotationY, the touch midpoint PTX/PTY
 * and the finger ids, which the touch and orbit stages both read and write. Start registers the
 * rig with ControlSystem, and OnDestroy unregisters it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.XR;


public class OrbitalCamera : MonoBehaviour, IControlMethod
{
    /// <summary>
    /// Chooses the local axis that a middle-button drag moves the rig along; Free instead turns on
    /// the keyboard and touch flight block in Update.
    /// </summary>
    public enum OrbitMovement { Fixed = 0, X, Y, Z, Free };
    public OrbitMovement Movement;
    /// <summary>
    /// AlwaysMoving rotates on any axis input, ClickAndDrag rotates only while Held is set, and
    /// Locked skips the whole orbit block.
    /// </summary>
    public enum OrbitMode { AlwaysMoving, ClickAndDrag, Locked };
    public OrbitMode Mode = OrbitMode.ClickAndDrag;
    /// <summary>
    /// Accumulated pitch in degrees, applied as the negated X Euler angle and kept as its own value
    /// so clamping never meets the 0..360 wrap of eulerAngles.
    /// </summary>
    private float rotationY = 0F;

    public float MouseSensitivityX = 2.0F;
    public float MouseSensitivityY = 1.0F;
    public float WheelSensitivity = 0.2F;
    /// <summary>
    /// When minimumY equals maximumY, neither Update nor Sync clamps the pitch.
    /// </summary>
    public float minimumY = -60F;
    public float maximumY = 60F;
    /// <summary>
    /// Mask for the downward ray in the collider-aware block.
    /// </summary>
    public LayerMask Layer;
    /// <summary>
    /// Optional marker placed at height 250 over the camera's XZ position when the downward ray
    /// hits something.
    /// </summary>
    public GameObject Indicator;
    public float FlightSpeed = 1.5f;
    public bool FlightMode = false;
    public bool AutoFlight = true;
    public Image FlightReticle;
    public float ScaleSensitivity = 0.2F;
    public float TouchSensitivity = 0.01F;
    /// <summary>
    /// Overwritten in Start with TouchSensitivity scaled to the screen size.
    /// </summary>
    private float TouchSensitivityX = 0.1f;
    private float TouchSensitivityY = 0.1f;
    /// <summary>
    /// Camera moved for zoom and used for rays and direction vectors; Update swaps in Camera.main
    /// when it is disabled.
    /// </summary>
    Camera Controls = null;
    private float prevMouseX;
    private float prevMouseY;
    private float MouseX;
    private float MouseY;
    public bool ColliderAware = true;
    /// <summary>
    /// Base swipe threshold; Start derives the per-axis thresholds from it, e.g. a width of 1920
    /// gives 0.005 × 0.192 = 0.00096 pixels.
    /// </summary>
    public float SwipeThrehold = 0.005f;
    public float SwipeThresholdX = 0f;
    public float SwipeThresholdY = 0f;
    /// <summary>
    /// Touches with this finger id are ignored by the drag and pinch handling; -1 matches no
    /// finger.
    /// </summary>
    public int CancelledTouch = -1;

    /// <summary>
    /// Update rewrites Controller every frame from whichever device moved most, unless
    /// RemoteEnabled forces Remote.
    /// </summary>
    public enum ControlMethod { MouseAndKeyboard = 0, Controller = 1, Remote = 2 };
    public ControlMethod Controller = ControlMethod.MouseAndKeyboard;
    public bool InvertYAxis = false;

    public GameObject FocusUI;
    public Text ObjectHeading;
    public Text ObjectContent;

    private Ray CamRay;
    private RaycastHit RayInfo;
    public bool RemoteEnabled = false;
    public bool LockControls;

    public bool TouchControlsActivated = false;
    public GameObject TouchControls;
    /// <summary>
    /// This class only reads TouchX/TouchY, as the flight movement vector while touch controls are
    /// active.
    /// </summary>
    public float TouchX = 0F; //Touch Axis Point
    public float TouchY = 0F; //Touch Axis Point
    /// <summary>
    /// Zeroed at the start of each frame's touch handling, then set to the scaled midpoint delta;
    /// the orbit block uses them as mouse axes in touch mode.
    /// </summary>
    public float NTX = 0F; //Normalised Axis Power
    public float NTY = 0F; //Normalised Axis Power
    /// <summary>
    /// -1 means no drag finger is being tracked.
    /// </summary>
    public int CurrentFingerID = -1; //Movement Finger
    /// <summary>
    /// The gesture midpoint from the last processed frame; the orbit block also copies it into
    /// prevMouseX/Y.
    /// </summary>
    private float PTX = -0.0001F; //Previous Touch
    private float PTY = -0.0001F; //Previous Touch
    private float NCTX; //New Current Touch
    private float NCTY; //New Current Touch
    /// <summary>
    /// False on the first frame of a drag, so that frame only primes PTX/PTY and produces no jump
    /// from a stale position.
    /// </summary>
    bool updateTouch = false;

    public float smoothTime = 1f;
    private float smoothRotate = 0F;

    /// <summary>
    /// Finger distance captured when a pinch starts; ZoomMod is measured against it.
    /// </summary>
    private float BaseZoomDistance = -1F;
    /// <summary>
    /// Id of the second (pinch) finger, -1 when there is no pinch.
    /// </summary>
    private int ZoomFingerID = -1;
    float ZoomMod = 0F;

    public GameObject UI = null;

    List<KeyCode> Keys = new List<KeyCode>();

    /// <summary>
    /// Compared each frame without touches; a mouse move of more than one pixel leaves touch mode.
    /// </summary>
    private Vector3 LastMousePosition;
    /// <summary>
    /// Speed multiplier for flight and right-drag panning: 5 by default, ×10 with Shift or the left
    /// trigger, ×0.1 with Ctrl or the right trigger.
    /// </summary>
    public float Factor;
    public Vector2 MovementAxis;

    public PerspectiveUI PerspUI;

    /// <summary>
    /// Gate for ClickAndDrag orbiting: set by a left press off the UI or by a tracked finger,
    /// cleared on release.
    /// </summary>
    private bool Held = false;

    int LastTouchCount = 0;

    bool ResetInputAxes = false;

    /// <summary>
    /// When set, flight speed is cut to a quarter.
    /// </summary>
    public bool DynamicSpeed = false;

    /// <summary>
    /// Start and end of the MoveTo interpolation, read by Update while Moving is true.
    /// </summary>
    private Vector3 OriginPoint;
    private Vector3 DestinationPoint;
    public bool Moving;

    /// <summary>
    /// Both start at negative infinity until Start seeds them with the real cursor position.
    /// </summary>
    public Vector3 PanMousePoint = Vector3.negativeInfinity;
    public Vector3 PreviousPanMousePoint = Vector3.negativeInfinity;

    // Use this for initialization
    void Start()
    {
        // Equal points make the first right-drag frame produce a zero pan delta.
        PanMousePoint = Input.mousePosition;
        PreviousPanMousePoint = PanMousePoint;
        Keys.Add(KeyCode.DownArrow);
        Keys.Add(KeyCode.LeftArrow);
        Keys.Add(KeyCode.UpArrow);
        Keys.Add(KeyCode.RightArrow);
        Keys.Add(KeyCode.Keypad2);
        Keys.Add(KeyCode.Keypad4);
        Keys.Add(KeyCode.Keypad6);
        Keys.Add(KeyCode.Keypad8);
        LastMousePosition = Input.mousePosition;
        // Thresholds grow with the resolution, so a swipe needs about the same fraction of the
        // screen on any display.
        SwipeThresholdX = SwipeThrehold * (Screen.width / 10000f);
        SwipeThresholdY = SwipeThrehold * (Screen.height / 10000f);
        // Example: TouchSensitivity 0.01 on a 1920-wide screen gives 0.01 × 1920 / 10000 = 0.00192
        // per pixel.
        TouchSensitivityX = TouchSensitivity * (Screen.width) / 10000;
        TouchSensitivityY = TouchSensitivity * (Screen.height) / 10000;
        // Hardware cursor mode comes from PlayerPrefs, and the -hwcursor argument below can also
        // turn it on, but never off.
        if (PlayerPrefs.GetInt("UseHardwareCursor") == 1)
        {
            RemoteEnabled = true;
        }
        else
        {
            RemoteEnabled = false;
        }
        if(PlayerPrefs.GetInt("InvertControllerY") == 1)
        {
            InvertYAxis = true;
        }
        else
        {
            InvertYAxis = false;
        }
        string[] args = System.Environment.GetCommandLineArgs();
        foreach (string arg in args)
        {
            if (arg.CompareTo("-hwcursor") == 0)
            {
                RemoteEnabled = true;
                break;
            }
        }

        prevMouseX = Input.mousePosition.x;
        prevMouseY = Input.mousePosition.y;
        // Seeds pitch from the current tilt without Sync's 360-degree wrap: an X angle of 30 gives
        // -30, and 330 gives -330.
        rotationY = -transform.rotation.eulerAngles.x;
        // Registers first, then makes this the active control method.
        ControlSystem.RegisterControlMethod(this);
        ControlSystem.ActiveControlMethod(this);
         

        // Only direct children are searched, and the first one with a Camera becomes Controls.
        for(int i = 0; i < gameObject.transform.childCount; i++)
        {
            GameObject G = transform.GetChild(i).gameObject;

            if (G.GetComponent<Camera>() != null)
            {
                Controls = G.GetComponent<Camera>();
                break;
            }
        }

        // The reticle starts fully transparent, in the same green that Update fades in and out.
        FlightReticle.color = new Color(0.2f, 0.8f, 0.2f, 0f);
    }

    void OnDestroy()
    {
        ControlSystem.UnregisterControlMethod(this);
    }

    /// <summary>
    /// Re-enabling, for example through EnableController, makes this the active control method
    /// again.
    /// </summary>
    void OnEnable()
    {
        ControlSystem.ActiveControlMethod(this);
    }

    /// <summary>
    /// Enters flight mode without a visible jump: the rig detaches, moves to where the camera was,
    /// and the camera's local offset is zeroed. The Free-movement block in Update runs the same
    /// steps when flight starts automatically.
    /// </summary>
    public void UpdatePosition()
    {
        FlightMode = true;
        transform.parent = null;
        Vector3 NewBase = Controls.transform.position;
        Controls.transform.localPosition = Vector3.zero;
        transform.position = NewBase;
        PerspUI.UnlockCameraFromAsset();
    }

    void OnGUI()
    {
        // Raw axes are sampled in OnGUI, which can run several times per frame; ResetInputAxes
        // ends up set when the event carries no key while an axis is still non-zero.
        MovementAxis.x = Input.GetAxisRaw("Horizontal");
        MovementAxis.y = Input.GetAxisRaw("Vertical");

        //Reset Input Axes
        Event e = Event.current;
        ResetInputAxes = false;
        if (e != null)
        {
            if (e.keyCode == KeyCode.None)
            {
                if (MovementAxis != Vector2.zero)
                {
                    ResetInputAxes = true;
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

        // Falls back to the main camera whenever the child camera is disabled.
        if (Controls.enabled == false)
        {
            Controls = Camera.main;
        }

        // With an active XR device, head tracking drives the camera rotation and everything below
        // is skipped for the frame.
        if (XRSettings.enabled && XRDevice.isPresent)
        {
            Controls.transform.localRotation = InputTracking.GetLocalRotation(XRNode.CenterEye);
            return;
        }

        if (Moving)
        {
            // MovementSpeed is the duration in seconds. Example: a duration of 2 with 1 second
            // elapsed gives 0.5, which SmoothStep maps to the midpoint while easing both ends.
            float TimePercentage = (Time.time - MovementTiming) / MovementSpeed;

            transform.position = Vector3.Lerp(OriginPoint, DestinationPoint, Mathf.SmoothStep(0f, 1f, TimePercentage));
            if (TimePercentage >= 1f)
            {
                Moving = false;
            }
        }

        // LastMoved -1 means hidden. Otherwise the reticle shows at alpha 0.45 for one second
        // after the last flight move, then fades linearly, e.g. 1.5 s gives 0.45 × 0.5 = 0.225,
        // and after 2 s it is hidden and reset.
        if (LastMoved == -1f)
        {
            FlightReticle.color = new Color(0.2f, 0.8f, 0.2f, 0f);
        }
        else
        {
            float Diff = (Time.time - LastMoved);
            if (Diff > 1f)
            {
                if (Diff > 2f)
                {
                    FlightReticle.color = new Color(0.2f, 0.8f, 0.2f, 0f);
                    LastMoved = -1;
                }
                else
                {
                    FlightReticle.color = new Color(0.2f, 0.8f, 0.2f, 0.45f * (1f - (Diff - 1f)));
                }
            }
            else
            {
                FlightReticle.color = new Color(0.2f, 0.8f, 0.2f, 0.45f);
            }
        }

        // Half the camera's distance from the rig, e.g. a local position (0,0,-20) gives 10. It
        // scales zoom, middle-drag and ground movement so they speed up as the camera moves away.
        float PosMod = Controls.transform.localPosition.magnitude * 0.5f;
        if (Controls == null)
        {
            return;
        }
        // When another system has taken the mouse this frame, all camera input below is skipped.
        if (ControlSystem.ConsumedMouseInput())
        {
            return;
        }

        //Mouse Wheel Zoom
        float wheel = Input.GetAxis("Mouse ScrollWheel");
        if (wheel != 0 && !Scenario.LockMouseWheel)
        {
            // Zoom steps are proportional to the current distance, so each wheel notch changes the
            // distance by about the same fraction.
            Controls.transform.Translate(new Vector3(0, 0, 1) * wheel * WheelSensitivity * PosMod);
        }

        //Move forward or back
        if (Input.GetMouseButton(2))
        {
            // Horizontal mouse motion moves the rig along the chosen local axis, negated so the
            // scene follows the cursor.
            if (Movement != OrbitalCamera.OrbitMovement.Fixed)
            {
                if (Movement == OrbitalCamera.OrbitMovement.X)
                    transform.Translate(new Vector3(Input.GetAxis("Mouse X") * MouseSensitivityX * PosMod * -1f, 0, 0));
                if (Movement == OrbitalCamera.OrbitMovement.Y)
                    transform.Translate(new Vector3(0, Input.GetAxis("Mouse X") * MouseSensitivityX * PosMod * -1f, 0));
                if (Movement == OrbitalCamera.OrbitMovement.Z)
                    transform.Translate(new Vector3(0, 0, Input.GetAxis("Mouse X") * MouseSensitivityX * PosMod * -1f));
            }
        }

        //Free Movement
        if (!ControlSystem.ConsumedKeyboardInput() || TouchControlsActivated)
        {
            if (Movement == OrbitalCamera.OrbitMovement.Free)
            {
                if (Scenario.Instance == null || Scenario.LockKeyboard == false)
                {
                    Factor = 5f;

                    Vector3 MovementVector;
                    if (TouchControlsActivated)
                        MovementVector = new Vector3(TouchX, 0F, TouchY);
                    else
                        MovementVector = new Vector3(Input.GetAxis("Horizontal"), Input.GetAxis("Igloo_Lift"), Input.GetAxis("Vertical"));

                    // Outside flight, the input is turned to camera space, flattened onto the
                    // horizontal plane and normalised, so looking down does not slow ground
                    // travel; it is then scaled by PosMod/10.
                    Vector3 Intended = Controls.transform.rotation * MovementVector;
                    Vector3 ProjectedIntended = new Vector3(Intended.x, 0, Intended.z);
                    Intended = ProjectedIntended.normalized;
                    Intended *= (PosMod / 10f);

                    // Turning off AutoFlight also drops out of flight mode.
                    if (!AutoFlight && FlightMode)
                    {
                        FlightMode = false;
                    }
                    // Any movement input while not in flight, or while the camera still has a
                    // local offset, switches to flight by collapsing the camera offset into the
                    // rig position.
                    if (!FlightMode || Controls.transform.localPosition != Vector3.zero)
                    {
                        if (Intended.sqrMagnitude > 0f && AutoFlight)
                        {
                            FlightMode = true;
                            transform.parent = null;
                            Vector3 NewBase = Controls.transform.position;
                            Controls.transform.localPosition = Vector3.zero;
                            transform.position = NewBase;
                            PerspUI.UnlockCameraFromAsset();
                        }
                    }
                    // In flight, the unflattened camera-space vector, which includes lift,
                    // replaces the ground vector and is scaled by FlightSpeed; LastMoved restarts
                    // the reticle display.
                    if (FlightMode && MovementVector.sqrMagnitude != 0f)
                    {
                        float TempVelocity = FlightSpeed;

                        if (DynamicSpeed)
                        {
                            TempVelocity *= 0.25f;
                        }

                        Intended = Controls.transform.TransformVector(MovementVector);
                        Intended *= TempVelocity;
                        LastMoved = Time.time;
                    }
                    // Factor is rebuilt each frame: 5, or 50 with Shift, and Ctrl then scales by
                    // 0.1, to 0.5 or to 5 with both held.
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || Input.GetAxis("Left Trigger") > .9f)
                    {
                        Factor *= 10f;
                    }
                    else
                    {
                        Factor = 5f;
                    }
                    if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetAxis("Right Trigger") > .9f)
                    {
                        Factor *= 0.1f;
                    }
                    // Scaled by deltaTime so speed does not depend on frame rate.
                    transform.position += Intended * Time.deltaTime * Factor;
                }
            }
        }
        // Yaw computed by the orbit block and reused by the collider block; it stays 0 when the
        // orbit block does not compute it.
        float Result = 0F;
        PanMousePoint = Input.mousePosition;
        // Right-drag pans: the pixel delta is negated so the scene follows the cursor, deltas
        // under 0.0001 are dropped, and the camera's TransformVector maps it to world space.
        if (Input.GetMouseButton(1))
        {
            float YDiff = (PanMousePoint.y - PreviousPanMousePoint.y);
            float XDiff = (PanMousePoint.x - PreviousPanMousePoint.x);
            float Thresh = 0.0001f;
            if (Mathf.Abs(YDiff) < Thresh)
            {
                YDiff = 0;
            }
            if (Mathf.Abs(XDiff) < Thresh)
            {
                XDiff = 0;
            }
            Vector3 MouseMovement = new Vector3(-1F * XDiff, -1F * YDiff, 0);
            Vector3 IntendedLocation = Controls.transform.TransformVector(MouseMovement);

            // Uses the Factor left from this frame's free-movement block, or from an earlier frame
            // when that block did not run.
            transform.position += IntendedLocation * Time.deltaTime * (FlightSpeed * (Factor / 4f));
        }
        // Updated even without the button held, so the next drag starts from the current cursor
        // position.
        PreviousPanMousePoint = PanMousePoint;

        // With a gamepad, the focus ray runs straight ahead from the camera. Otherwise it follows
        // the mouse, but only while the left button is up and the pointer is off the UI. FocusUI
        // shows the name of the hit asset.
        if (Controller == ControlMethod.Controller)
        {
            CamRay = new Ray(TouchControlsActivated ? Controls.transform.position : Controls.transform.position, TouchControlsActivated ? Controls.transform.forward : Controls.transform.forward);

            // The gamepad ray is limited to 1000 units.
            GameObject AssetContained = InteriorRaycast.Cast(CamRay, 1000f);
            if (AssetContained != null)
            {
                Identity AssetIdentity = AssetContained.GetComponent<Identity>();
                if (AssetIdentity != null)
                {
                    // In pipe editing the panel is not shown, but its text is still updated.
                    if (Camera.main.GetComponent<EditorMode>().CurrentMode != EditorMode.EditingMode.Pipes)
                    {
                        FocusUI.SetActive(true);

                    }
                    ObjectHeading.text = AssetIdentity.Name;
                    ObjectContent.text = "Press the A button to focus on this asset.";
                }
                else
                {
                    FocusUI.SetActive(false);

                }

            }
            else
            {
                FocusUI.SetActive(false);

            }
        }
        else
        {
            if (!Input.GetMouseButton(0))
            {
                if (!EventSystem.current.IsPointerOverGameObject())
                {
                    CamRay = Controls.ScreenPointToRay(Input.mousePosition);


                    GameObject AssetContained = InteriorRaycast.Cast(CamRay);
                    if (AssetContained != null)
                    {
                        // The panel may be activated before the Identity check, but the Identity
                        // check sets its final state for this frame.
                        if (Camera.main.GetComponent<EditorMode>().CurrentMode != EditorMode.EditingMode.Pipes)
                        {
                            FocusUI.SetActive(true);

                        }
                        Identity AssetIdentity = AssetContained.GetComponent<Identity>();
                        if (AssetIdentity != null)
                        {
                            if (Camera.main.GetComponent<EditorMode>().CurrentMode != EditorMode.EditingMode.Pipes)
                            {
                                FocusUI.SetActive(true);

                            }
                            ObjectHeading.text = AssetIdentity.Name;
                            ObjectContent.text = "Double Click to focus on this asset.";
                        }
                        else
                        {
                            FocusUI.SetActive(false);
                        }

                    }
                    else
                    {
                        FocusUI.SetActive(false);
                    }
                }
                else
                {
                    FocusUI.SetActive(false);

                }
            }
            else
            {
                FocusUI.SetActive(false);
            }
        }

        bool TooCloseToZeroVector = false;
        #region Touch Gesture Control

        #region Touch Gesture Variables
        bool Blocked = false;
        float FirstX = 0F;
        float FirstY = 0F;
        bool TouchFound = false;

        int CurrentFingerTouch = -1;
        int FirstFingerTouch = -1;


        // Finds where the tracked drag and pinch fingers sit in this frame's touch array; -1 means
        // the finger has lifted.
        for (int i = 0; i < Input.touches.Length; i++)
        {
            if (Input.touches[i].fingerId == CurrentFingerID)
            {
                CurrentFingerTouch = i;
            }

            if (Input.touches[i].fingerId == ZoomFingerID)
            {
                FirstFingerTouch = i;
            }
        }
        // The drag finger lifted while the pinch finger remains, so the pinch finger becomes the
        // drag finger and PTX/PTY are resynced to it to avoid a jump.
        if(CurrentFingerTouch == -1 && CurrentFingerID != -1 && FirstFingerTouch != -1)
        {
            CurrentFingerID = ZoomFingerID;
            PTX = Input.touches[FirstFingerTouch].position.x;
            PTY = Input.touches[FirstFingerTouch].position.y;
            ZoomFingerID = -1;
        }
        // The pinch finger lifted: resync to the remaining drag finger, or clear tracking if it is
        // gone too.
        if(FirstFingerTouch == -1 && ZoomFingerID != -1)
        {
            if(CurrentFingerTouch != -1)
            {
                PTX = Input.touches[CurrentFingerTouch].position.x;
                PTY = Input.touches[CurrentFingerTouch].position.y;
            }
            else
            {
                CurrentFingerID = -1;
            }
        }
        NTX = 0;
        NTY = 0;
        // Any touch switches into touch mode and shows the on-screen controls.
        if (Input.touchCount > 0)
        {
            if(TouchControls != null)
                TouchControls.SetActive(true);
            TouchControlsActivated = true;
            LastMousePosition = Input.mousePosition;
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch cTouch = Input.GetTouch(i);
                // A second finger, while a drag is being tracked, becomes the pinch finger if
                // there is no pinch yet or it already is the pinch finger; any further fingers
                // fall through to the drag handling below.
                if (cTouch.fingerId != CancelledTouch && cTouch.fingerId != CurrentFingerID && CurrentFingerID != -1) //Cancel the touch
                {
                    if (cTouch.fingerId == ZoomFingerID || ZoomFingerID == -1) //Is a Zooming touch, or no current zoom touch
                    {

                        Blocked = true;

                        // The drag finger's touch, used as the other end of the pinch distance.
                        Touch PrimaryMTouch = cTouch;
                        foreach (Touch AssistTouch in Input.touches)
                        {
                            if (AssistTouch.fingerId == CurrentFingerID)
                            {
                                PrimaryMTouch = AssistTouch;
                                break;
                            }
                        }

                        if (ZoomFingerID == -1) //Beginning the zoom gesture
                        {
                            ZoomFingerID = cTouch.fingerId;

                            // BaseZoomDistance starts at -1 and is reset to 0 when no pinch is
                            // blocked, so while unlocked it is only measured once a reset has
                            // happened.
                            if(PerspUI.GetLockedObject() != null || (PerspUI.GetLockedObject() == null && BaseZoomDistance == 0))
                            {
                                BaseZoomDistance = Vector2.Distance(PrimaryMTouch.position, cTouch.position);
                                
                            }
                            ZoomMod = 0F;


                            Touch OtherTouch = cTouch; //Assume other is same finger
                            foreach (Touch PTouch in Input.touches)
                            {
                                if (PTouch.fingerId != CancelledTouch && PTouch.fingerId != cTouch.fingerId)
                                {
                                    OtherTouch = PTouch;
                                    break;
                                }
                            }

                            // Sets PTX/PTY to the new midpoint, so the drag delta restarts at zero
                            // when a pinch begins.
                            Vector2 NewPoint = (cTouch.position + OtherTouch.position) / 2;
                            NCTX = NewPoint.x;
                            NCTY = NewPoint.y;
                            PTX = NCTX;
                            PTY = NCTY;
                            NTX = NTY = 0;
                        }
                        else //Continuting the zoom gesture
                        {
                            // ZoomMod is absolute, not incremental. Example: a base of 200 px, now
                            // 300 px, with sensitivity 0.01 gives 100 × 0.00001 = 0.001 units,
                            // applied every frame the pinch stays spread.
                            ZoomMod = (Vector2.Distance(PrimaryMTouch.position, cTouch.position) - BaseZoomDistance) * (TouchSensitivity / 1000f);
                        }
                        // The pinch finger skips the drag handling below.
                        continue;
                    }
                }
                if (cTouch.fingerId != CancelledTouch)
                {
                    // Handles the drag finger, or adopts this finger as the drag when none is
                    // tracked. Using the midpoint with another non-cancelled finger makes a
                    // two-finger drag track its centre.
                    if (cTouch.fingerId == CurrentFingerID || CurrentFingerID == -1)
                    {
                        Touch OtherTouch = cTouch; //Assume other is same finger
                        foreach (Touch PTouch in Input.touches)
                        {
                            if (PTouch.fingerId != CancelledTouch && PTouch.fingerId != cTouch.fingerId)
                            {
                                OtherTouch = PTouch;
                                break;
                            }
                        }

                        Vector2 NewPoint = (cTouch.position + OtherTouch.position) / 2;
                        NCTX = NewPoint.x;
                        NCTY = NewPoint.y;
                        float XDiff = NCTX - PTX; //Difference between the current touch and the previous touch
                        float YDiff = NCTY - PTY;
                        // The swipe threshold only applies while the camera is locked to an
                        // object; a free camera accepts any delta.
                        if (Mathf.Abs(XDiff) > SwipeThresholdX || Mathf.Abs(YDiff) > SwipeThresholdY || PerspUI.GetLockedObject() == null)
                        { 
                            if(updateTouch)
                            {
                                // Example: a 50-pixel move at 0.00192 per pixel gives NTX = 0.096.
                                NTX = (NCTX - PTX) * TouchSensitivityX;
                                NTY = (NCTY - PTY) * TouchSensitivityY;
                            }
                            else
                            {
                                updateTouch = true;
                            }
                            PTX = NCTX;//Previous X Position
                            PTY = NCTY; //Previous Y Position
                            TouchFound = true;
                            CurrentFingerID = cTouch.fingerId;
                        }
                    }
                }
            }
        }
        else
        {
            // With no touches, touch mode ends only once the mouse has moved more than one pixel
            // since the last frame.
            if(Vector3.Distance(Input.mousePosition, LastMousePosition) > 1)
            {
                TouchControlsActivated = false;
                if (TouchControls != null)
                    TouchControls.SetActive(false);
            }
            LastMousePosition = Input.mousePosition;
        }

        // In touch mode the focus ray goes through the current gesture midpoint.
        if (TouchControlsActivated)
        {
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                CamRay = Controls.ScreenPointToRay(new Vector2(NCTX, NCTY));


                GameObject AssetContained = InteriorRaycast.Cast(CamRay);
                if (AssetContained != null)
                {
                    if (Camera.main.GetComponent<EditorMode>().CurrentMode != EditorMode.EditingMode.Pipes)
                    {
                        FocusUI.SetActive(true);

                    }
                    Identity AssetIdentity = AssetContained.GetComponent<Identity>();
                    if (AssetIdentity != null)
                    {
                        if (Camera.main.GetComponent<EditorMode>().CurrentMode != EditorMode.EditingMode.Pipes)
                        {
                            FocusUI.SetActive(true);

                        }
                        ObjectHeading.text = AssetIdentity.Name;
                        ObjectContent.text = "Double Click to focus on this asset.";
                    }
                    else
                    {
                        FocusUI.SetActive(false);
                    }

                }
                else
                {
                    FocusUI.SetActive(false);
                }
            }
            else
            {
                FocusUI.SetActive(false);

            }
        }

        // Without a pinch the zoom state is reset. With one, a locked camera dollies along its
        // forward axis, and an unlocked rig is released from its asset and moved along the main
        // camera's forward axis.
        if (!Blocked)
        {
            BaseZoomDistance = ZoomMod = 0F;
            ZoomFingerID = -1;
        }
        else
        {
            if (PerspUI.GetLockedObject() != null)
            {
                Controls.transform.Translate(new Vector3(0, 0, 1) * ZoomMod);
            }
            else
            {

                PerspUI.UnlockCameraFromAsset();
                transform.position += Camera.main.transform.forward * ZoomMod;
            }

        }
        // No drag finger was processed, so the next drag starts primed and with zero input.
        if (!TouchFound)
        {
            updateTouch = false;
            NTX = NTY = 0F;
            CurrentFingerID = -1;
        }
        #endregion

        #endregion
        DevConsole.DebugOutput("TouchPad ID: " + CancelledTouch + "\nFirst Finger ID: " + CurrentFingerID + "\nSecond Finger ID: " + ZoomFingerID + "\nX: " + NTX + "\nY: " + NTY + "\nUpdatetouch: " + updateTouch + "\nTouchfound: " + TouchFound + "\nTouchControlsActivated: " + TouchControlsActivated + "\nController: " + Controller + "\nMode: " + Mode + "\nZoomMod: " + ZoomMod + "\nFlightMode: " + FlightMode);
        
        #region Input Control Management
        // Chooses the device separately for each axis by the larger magnitude, mouse against right
        // stick, and then the stronger axis decides. Example: Mouse X 0.3 and Horizontal2 0.5 give
        // Controller. With all axes at zero, the current choice is kept.
        if (!RemoteEnabled)
        {
            ControlMethod Cont = Controller;
            ControlMethod Cont2 = Controller;
            if (Mathf.Abs(Input.GetAxis("Mouse X")) > FirstX)
            {
                FirstX = Mathf.Abs(Input.GetAxis("Mouse X"));
                Cont = OrbitalCamera.ControlMethod.MouseAndKeyboard;
            }
            if (Mathf.Abs(Input.GetAxis("Horizontal2")) > FirstX)
            {
                FirstX = Mathf.Abs(Input.GetAxis("Horizontal2"));
                Cont = OrbitalCamera.ControlMethod.Controller;
            }


            if (Mathf.Abs(Input.GetAxis("Mouse Y")) > FirstY)
            {
                FirstY = Mathf.Abs(Input.GetAxis("Mouse Y"));
                Cont2 = OrbitalCamera.ControlMethod.MouseAndKeyboard;
            }
            if (Mathf.Abs(Input.GetAxis("Vertical2")) > FirstY)
            {
                FirstY = Mathf.Abs(Input.GetAxis("Vertical2"));
                Cont2 = OrbitalCamera.ControlMethod.Controller;
            }

            // Touch mode always counts as MouseAndKeyboard, weighted by the touch deltas.
            if (TouchControlsActivated)
            {
                FirstY = Mathf.Abs(NTY);
                FirstX = Mathf.Abs(NTX);
                Cont = OrbitalCamera.ControlMethod.MouseAndKeyboard;
                Cont2 = OrbitalCamera.ControlMethod.MouseAndKeyboard;
            }

            if (FirstY > FirstX)
            {
                Controller = Cont2;
            }
            else
            {
                Controller = Cont;
            }
        }
        else
        {
            Controller = ControlMethod.Remote;
        }
        #endregion

        #region Orbital Control
        if (Mode != OrbitMode.Locked)
        {

            float Horizontal = 0f;
            float Vertical = 0f;

            // In touch mode the previous-position pair follows the gesture midpoint; otherwise a
            // left press resets it so Remote starts with a zero delta.
            if (TouchControlsActivated)
            {
                prevMouseX = PTX;
                prevMouseY = PTY;
            }
            else
            {
                if (Input.GetMouseButtonDown(0))
                {
                    prevMouseX = Input.mousePosition.x;
                    prevMouseY = Input.mousePosition.y;
                }
            }
            OrbitMode TempMode = Mode;

            switch (Controller)
            {
                case ControlMethod.MouseAndKeyboard:
                    if (TouchControlsActivated)
                    {
                        Horizontal = NTX;
                        Vertical = NTY;
                    }
                    else
                    {
                        Horizontal = Input.GetAxis("Mouse X");
                        Vertical = Input.GetAxis("Mouse Y");
                    }
                    TempMode = Mode;
                    break;
                // The right stick forces AlwaysMoving, so no click is needed; its vertical axis is
                // negated to match mouse direction.
                case ControlMethod.Controller:

                    Horizontal = Input.GetAxis("Horizontal2");
                    Vertical = -Input.GetAxis("Vertical2");
                    TempMode = OrbitMode.AlwaysMoving;
                    break;
                case ControlMethod.Remote:
                    // Remote mode turns pixel movement into axes, e.g. 20 pixels gives 2.
                    Horizontal = ((Input.mousePosition.x - prevMouseX) / 10f);
                    Vertical = ((Input.mousePosition.y - prevMouseY) / 10f);
                    TempMode = Mode;
                    break;
                default:
                    Horizontal = Input.GetAxis("Mouse X");
                    Vertical = Input.GetAxis("Mouse Y");
                    TempMode = Mode;
                    break;
            }

            if (InvertYAxis)
            {
                Vertical = -Vertical;
            }


            // Stored after reading, so the next frame's Remote delta is measured from here.
            if (TouchControlsActivated)
            {
                prevMouseX = PTX;
                prevMouseY = PTY;
            }
            else
            {
                prevMouseX = Input.mousePosition.x;
                prevMouseY = Input.mousePosition.y;
            }
            // Zero input keeps the last non-zero MouseX/MouseY, but the rotation step below is
            // skipped.
            if (Horizontal == 0F && Vertical == 0F)
            {
                TooCloseToZeroVector = true;
            }
            else
            {
                MouseX = Horizontal;
                MouseY = Vertical;

                TooCloseToZeroVector = false;
            }
            
            // BlockoutTest receives Y flipped to a top-left origin. The return below leaves Update
            // altogether, so the collider block also skips frames that are not held.
            if (TempMode == OrbitMode.ClickAndDrag)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    if (ControlSystem.BlockoutTest(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y))  && !EventSystem.current.IsPointerOverGameObject())
                    {
                        Held = true;
                    }
                }
                if (TouchControlsActivated && Input.touchCount > 0)
                {
                    if (CurrentFingerID != -1 || ZoomFingerID != -1)
                    {
                        Held = true;
                    }
                    else
                    {
                        Held = false;
                    }
                }

                if (!Held)
                {
                    return;
                }
                // Held clears after this check, so the release frame still rotates.
                if (Input.GetMouseButtonUp(0))
                {
                    Held = false;
                }
            }
            if (!TooCloseToZeroVector)
            {
                Vector3 Euler = transform.localEulerAngles;
                // Yaw adds to the current local yaw, while pitch goes through the clamped
                // accumulator. Example: rotationY 50 with MouseY 20 at sensitivity 1 gives 70,
                // clamped to 60, so the X angle is -60.
                Result = Euler.y + MouseX * MouseSensitivityX;

                rotationY += MouseY * MouseSensitivityY;

                if (minimumY != maximumY)
                {
                    rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
                }

                transform.localEulerAngles = new Vector3(-rotationY, Result, 0);
            }


        }
        #endregion

        #region COLLIDERAWARE

        /* Quick Dodge To Prevent Collisions */
        if (ColliderAware)
        {
            // Casts down from height 500 above the camera's XZ position. If the surface is less
            // than 2 units below the camera, or above it, pitch is nudged by 0.5 degrees and the
            // test repeats while the camera has a local offset; in flight, with no offset,
            // rotation cannot move the camera.
            bool ReTest = true;
            while (ReTest)
            {
                ReTest = false;
                // This is a Transform reference, so each pass reads the camera's position after
                // the last nudge.
                Transform OriginalPosition = Controls.transform;
                Ray ray = new Ray(new Vector3(OriginalPosition.position.x, 500f, OriginalPosition.position.z), new Vector3(0, -1F, 0));
                RaycastHit hit = new RaycastHit();
                if (Physics.Raycast(ray, out hit, 500f, Layer))
                {
                    if (Indicator != null)
                    {
                        Indicator.transform.position = new Vector3(OriginalPosition.position.x, 250F, OriginalPosition.position.z);

                    }
                    if (hit.point.y > (OriginalPosition.position.y - 2f))
                    {
                        rotationY -= .5f;
                        transform.localEulerAngles = new Vector3(-rotationY, Result, 0);
                        ReTest = Controls.transform.localPosition != Vector3.zero;
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Disabling the component stops Update; EnableController's re-enable runs OnEnable, which
    /// reactivates this control method.
    /// </summary>
    public void DisableController()
    {
        enabled = false;
    }

    public void EnableController()
    {
        enabled = true;
    }

    /// <summary>
    /// Re-reads pitch from the transform and wraps it by 360 into range. Example: range -60..60
    /// with an X angle of 330 gives -330, then +360 gives 30. If neither wrap fits, pitch becomes
    /// maximumY.
    /// </summary>
    public void Sync()
    {
        rotationY = -transform.rotation.eulerAngles.x;
        if (minimumY != maximumY)
        {

            if (rotationY > maximumY || rotationY < minimumY)
            {
                if (rotationY + 360f >= minimumY && rotationY + 360f <= maximumY)
                {
                    rotationY += 360f;
                }
                else if (rotationY - 360f >= minimumY && rotationY - 360f <= maximumY)
                {
                    rotationY -= 360f;
                }
                else
                {
                    rotationY = maximumY;
                }
            }
        }
    }

    public void LookAt(Vector3 V)
    {

    }

    public void SetRotation(Quaternion V)
    {

    }


    /// <summary>
    /// Captures the object's position at call time; later movement of the object is not followed.
    /// Speed is the duration in seconds.
    /// </summary>
    public void MoveTo(GameObject G, float Speed)
    {
        Moving = true;
        MovementTiming = Time.time;
        OriginPoint = transform.position;
        DestinationPoint = G.transform.position;
        MovementSpeed = Speed;
    }

    public void MoveTo(Vector3 Pos, float Speed)
    {
        Moving = true;
        MovementTiming = Time.time;
        OriginPoint = transform.position;
        DestinationPoint = Pos;
        MovementSpeed =  Speed;
    }

    public GameObject GetObject()
    {
        return gameObject;
    }

    /// <summary>
    /// -1 keeps the reticle hidden until the first flight move.
    /// </summary>
    private float LastMoved = -1;
    /// <summary>
    /// Start time and duration of the current MoveTo interpolation.
    /// </summary>
    private float MovementTiming = -1;
    private float MovementSpeed = -1;
}
