/*
 * Drives a first-person camera rig from mouse, keyboard and touch input, turning yaw on its own
 * transform and pitch either on that transform or on an optional RedirectY child, and feeding a
 * move direction to a CharacterMotor. Update runs the per-frame path: Tab and Left Control toggles
 * first, then rotation for the selected ControlMethod, then keyboard axes merged with the
 * touch-built MovementVector and sent to the motor. For Touchscreen2, OnGUI lays out and draws the
 * direction pad, zeroes MovementVector and stores the rectangles, and Update later refills
 * MovementVector from touches inside them. The static Active flag is shared by every instance and
 * gates both Update and OnGUI. Start registers the component with ControlSystem and OnDestroy
 * unregisters it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Camera and Movement Control
/// Handles Touch(1&2) and Mouse Controls 
/// </summary>

[AddComponentMenu("Camera-Control/melnoLin Camera Control")]
public class CameraAndMovement : MonoBehaviour, IControlMethod
{
    /// <summary>
    /// Static, so toggling it through Tab, Enable, Disable or the controller methods affects every
    /// instance at once; Update and OnGUI return early while it is false.
    /// </summary>
    public static bool Active = true;

    //Static methods for simplified interfacing

    public static void SetGlobalRotation(Quaternion Q)
    {
        // Acts on the instance found on the main camera or its parent, not necessarily on the
        // object this was called through; with none found the call does nothing.
        CameraAndMovement script = GetInstance();

        if (script == null)
            return;
        
        if (script.RedirectY)
        {
            // The full rotation is applied first only so that a point one unit ahead in the
            // requested direction can be captured.
            script.transform.rotation = Q;
            Vector3 EarlierLook = script.transform.position + script.transform.forward;
            Vector3 EulerAngles = Q.eulerAngles;
            EulerAngles.z = 0.0f;
            // This transform then keeps Q's x and y angles with roll removed, and the RedirectY
            // child is turned to face the captured point, so the view direction is kept while roll
            // is dropped.
            script.transform.rotation = Quaternion.Euler(EulerAngles);
            script.RedirectY.LookAt(EarlierLook, script.RedirectY.up);
        }
        else
        {
            script.transform.rotation = Q;
        }
    }

    //Other functions
    public static CameraAndMovement GetInstance()
    {
        // Looks on the main camera first, then on its direct parent, which covers rigs where this
        // component sits on a body object with the camera as a child.
        CameraAndMovement script = Camera.main.GetComponent<CameraAndMovement>();

        if (script == null && Camera.main.transform.parent != null)
            script = Camera.main.transform.parent.gameObject.GetComponent<CameraAndMovement>();

        return script;
    }

    public static bool Enable()
    {
        CameraAndMovement script = GetInstance();

        if (script == null)
            return false;
        
        // The returned value is Active as it was before this call, so a caller can tell whether
        // control had already been on.
        bool WasActive = Active;

        script.enabled = true;
        script.EnableMovement();
        // Tare re-reads the current pitch into rotationY so the next mouse movement starts from
        // the camera's present angle instead of an old accumulated value.
        script.Tare();

        return WasActive;
    }

    public static bool Disable()
    {
        CameraAndMovement script = GetInstance();

        if (script == null)
            return false;
        
        bool WasActive = Active;

        // Unlike Enable, this leaves the component enabled and only clears Active, which stops
        // input handling while keeping the motor at rest.
        script.DisableMovement();

        return WasActive;
    }

    /// <summary>
    /// Selects which mouse axes the MouseMove and MouseClick modes turn: both, yaw only, or pitch
    /// only.
    /// </summary>
    public RotationAxes axes = RotationAxes.MouseXAndY;
    /// <summary>
    /// Degrees per pixel of touch drag; x scales yaw and y scales pitch or forward drive depending
    /// on the mode.
    /// </summary>
    public Vector2 TouchSensitivity = new Vector2(1f, 0.5f);
    public Vector2 MouseSensitivity = new Vector2(8f, 8f);
    public float TouchMovementSensitivity = 4.0f;
    public float MovementSensitivity = 1.0f;
    public Texture2D MoveOverlayTexture;
    public MouseCursorState AutoMouseCursor = MouseCursorState.always;
    public AnimationClip UIAnimation;

    public bool FlightMode = false;

    public ControlMethod Mode;

    [HideInInspector]
    public bool Convertible = false; //This will be set if we are using a convertible system

    public bool Movement = true;
    public bool Turning = true;

    /// <summary>
    /// Optional child that receives pitch, so this transform only yaws; when null, pitch and yaw
    /// both go on this transform.
    /// </summary>
    public Transform RedirectY;

    //Private members
    private float minimumY = -60f;
    /// <summary>
    /// Pitch limits in degrees applied to rotationY wherever it is changed.
    /// </summary>
    private float maximumY = 60f;
    /// <summary>
    /// Accumulated pitch in degrees, positive meaning looking up; it is written as a negated x
    /// angle because a positive Euler x tilts the view down.
    /// </summary>
    private float rotationY = 0f;

    /// <summary>
    /// Per-instance first-frame flag, separate from the static Active; it seeds MovementTouchOrigin
    /// from the mouse once.
    /// </summary>
    private bool WasActive = false;

    /// <summary>
    /// Finger id that owns movement in the touch modes, -1 meaning the slot is free; the first new
    /// touch claims it.
    /// </summary>
    private int MovementTouchID = -1;
    /// <summary>
    /// Finger id of the second touch in Touchscreen1, used only for pitch; -1 means free.
    /// </summary>
    private int RotationTouchID = -1;

    /// <summary>
    /// Yaw in degrees captured when the movement touch began, so drags in Touchscreen1 are measured
    /// from it instead of compounding each frame.
    /// </summary>
    private float RotationBase = 0.0f;

    private Vector2 MovementTouchOrigin;
    /// <summary>
    /// Extra movement from touch input, added to the keyboard axes in Update; in Touchscreen2 mode
    /// OnGUI zeroes it every GUI pass.
    /// </summary>
    private Vector3 MovementVector; //Touch screen movement control
    private Vector2 RotationTouchOrigin;

    private CharacterMotor motor;

    class DeadZone
    {
        public Rect Zone;
        public int ID;
        public bool Set;
    }

    /// <summary>
    /// Pad rectangles in GUI coordinates with origin top-left, empty until OnGUI runs in
    /// Touchscreen2 mode; while empty, Within never matches them.
    /// </summary>
    private Rect ClipRegion = new Rect(0, 0, 0, 0), UpRegion = new Rect(0, 0, 0, 0), DownRegion = new Rect(0, 0, 0, 0), LeftRegion = new Rect(0, 0, 0, 0), RightRegion = new Rect(0, 0, 0, 0);

    public bool UsingTouchControls = true; //If this is true - when mouse buttons are pressed, the camera will act in 'drag' mode instead of calculated rotation based on position around au center point.

    public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }
    public enum ControlMethod { MouseMove = 0, MouseClick = 1, Touchscreen1 = 2, Touchscreen2 = 3 }

    //ControlMethod 1/2: Touchscreen 1 - The MovementVector is set by moving the touch arbitrarily around the screen
    //                   Touchscreen 2 - In the bottom left of the screen there is an area which will respond to touch

    public void ToggleFlight()
    {
        if (FlightMode)
        {
            FlightMode = false;
            // Uses the motor fetched in Start, so this must not be called before Start has run.
            motor.movement.gravity = 10.0f;
        }
        else
        {
            FlightMode = true;
            motor.movement.gravity = 0.0f;
        }
    }

    void Update()
    {
        if (!WasActive)
        {
            // Seeds the drag origin so the first frame's mouse delta is measured from where the
            // cursor already is.
            MovementTouchOrigin = Input.mousePosition;
            WasActive = true;
        }

        if (Input.GetKeyDown(KeyCode.LeftControl))
        {
            ToggleFlight();
        }

        // Tab is ignored in MouseClick mode, where the mouse button controls turning instead.
        if (Input.GetKeyDown(KeyCode.Tab) && Mode != ControlMethod.MouseClick)
        {
            //Toggle 'Active'
            if (Active)
            {
                Active = false;

                if (AutoMouseCursor != MouseCursorState.never)
                    Cursor.visible = true;

                // Zeroing both velocity and input direction stops the body at once instead of
                // letting it coast while control is off.
                CharacterMotor tabMotor = GetComponent<CharacterMotor>();

                if (tabMotor != null)
                {
                    tabMotor.SetVelocity(Vector3.zero);
                    tabMotor.inputMoveDirection = Vector3.zero;
                }
            }
            else
            {
                Active = true;

                if (AutoMouseCursor != MouseCursorState.never)
                    Cursor.visible = false;
            }
        }

        if (!Active) 
            return;

        if (Input.touches.Length > 0 && Input.multiTouchEnabled)
        {
            Debug.Log("This system is convertible!");
            Convertible = true;
        }

        if (Mode == ControlMethod.MouseClick)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Turning starts only when ControlSystem.BlockoutTest accepts the click position,
                // and releasing the button ends it.
                bool Test = ControlSystem.BlockoutTest(Input.mousePosition);

                //If true, a window has requested control capture
                if (Test)
                {
                    Cursor.visible = false;
                    Turning = true;
                    MovementTouchOrigin = Input.mousePosition;
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                if (Turning == true)
                {
                    Turning = false;
                    Cursor.visible = true;
                }
            }
        }

        // Cleared every frame before the rotation code below reads it.
        UsingTouchControls = false;

        Vector3 KeyboardVector = new Vector3(Input.GetAxis("Horizontal"), 0.0f, Input.GetAxis("Vertical"));

        if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
        {
            if (Input.GetMouseButton(0) == false)
                UsingTouchControls = false;
        }
        
        if (Turning)
        {
            //Interpret mouse movement as rotation/ turning
            if (Mode == ControlMethod.MouseMove || Mode == ControlMethod.MouseClick)
            {
                if (axes == RotationAxes.MouseXAndY)
                {
                    if (UsingTouchControls)
                    {
                        //Alternative imroved control method, emulates touchscreen

                        float RotationYBase = transform.localEulerAngles.y;

                        float MovementX = RotationYBase + ((MovementTouchOrigin.x - Input.mousePosition.x) * (TouchSensitivity.x / 2.0f));
                        // Pitch grows by the vertical pixel delta scaled by half the touch
                        // sensitivity and by the mouse sensitivity, then is clamped to the limits.
                        rotationY += ((MovementTouchOrigin.y - Input.mousePosition.y) * (TouchSensitivity.y / 2.0f)) * MouseSensitivity.y;

                        rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

                        if (RedirectY)
                        {
                            transform.localEulerAngles = new Vector3(0, MovementX, 0);
                            RedirectY.localEulerAngles = new Vector3(-rotationY, 0, 0);
                        }
                        else
                        {
                            transform.localEulerAngles = new Vector3(-rotationY, MovementX, 0);
                        }

                        // Resetting the origin each frame makes the next frame's difference a
                        // per-frame delta instead of a total drag.
                        MovementTouchOrigin = Input.mousePosition;
                    }
                    else
                    {
                        float RotationYBase = transform.localEulerAngles.y;
                        // Yaw is the current angle plus the mouse delta; with MouseSensitivity.x
                        // at 8, a Mouse X reading of 0.5 turns 4 degrees this frame.
                        float MovementX = RotationYBase + Input.GetAxis("Mouse X") * MouseSensitivity.x;

                        // Example with MouseSensitivity.y of 8: a Mouse Y of 1 adds 8 degrees, and
                        // from 55 the sum of 63 is clamped to 60.
                        rotationY += Input.GetAxis("Mouse Y") * MouseSensitivity.y;
                        rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

                        if (RedirectY)
                        {
                            transform.localEulerAngles = new Vector3(0, MovementX, 0);
                            RedirectY.localEulerAngles = new Vector3(-rotationY, 0, 0);
                        }
                        else
                        {
                            transform.localEulerAngles = new Vector3(-rotationY, MovementX, 0);
                        }
                    }

                    // Kept in step with the mouse so that switching to the drag branch does not
                    // produce a jump.
                    MovementTouchOrigin = Input.mousePosition;

                }
                else if (axes == RotationAxes.MouseX)
                {
                    // Yaw-only mode rotates relatively and leaves pitch and rotationY untouched.
                    transform.Rotate(0, Input.GetAxis("Mouse X") * MouseSensitivity.x, 0);
                }
                else
                {
                    rotationY += Input.GetAxis("Mouse Y") * MouseSensitivity.y;
                    rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

                    // Pitch-only mode keeps the current yaw and ignores RedirectY, so pitch goes
                    // on this transform.
                    transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
                }
            }
        }

        if (Mode == ControlMethod.Touchscreen1)
        {
            foreach (Touch TouchElement in Input.touches)
            {
                if (TouchElement.phase == TouchPhase.Began)
                {
                    // The first new finger becomes the movement touch and a second one becomes the
                    // rotation touch; further fingers are ignored until a slot frees.
                    if (MovementTouchID == -1)
                    {
                        MovementTouchID = TouchElement.fingerId;
                        MovementTouchOrigin = TouchElement.position;
                        RotationBase = transform.localEulerAngles.y;
                    }
                    else if (RotationTouchID == -1)
                    {
                        RotationTouchID = TouchElement.fingerId;
                        RotationTouchOrigin = TouchElement.position;
                    }
                }

                if (TouchElement.phase == TouchPhase.Canceled)
                {
                    if (TouchElement.fingerId == MovementTouchID)
                    {
                        // A cancelled movement touch clears its state but, unlike Ended, leaves
                        // the current yaw where the drag put it.
                        MovementTouchID = -1;
                        RotationBase = 0.0f;
                        MovementTouchOrigin = Vector2.zero;
                        MovementVector = Vector3.zero;
                    }

                    if (TouchElement.fingerId == RotationTouchID)
                    {
                        RotationTouchID = -1;
                        RotationTouchOrigin = Vector3.zero;
                    }
                }

                if (TouchElement.phase == TouchPhase.Ended)
                {
                    if (TouchElement.fingerId == MovementTouchID)
                    {
                        MovementTouchID = -1;
                        // On lift, yaw is returned to the heading captured when the touch began.
                        transform.localEulerAngles = new Vector3(0, RotationBase, 0);
                        RotationBase = 0.0f;
                        MovementTouchOrigin = Vector2.zero;
                        MovementVector = Vector3.zero;
                    }

                    if (TouchElement.fingerId == RotationTouchID)
                    {
                        RotationTouchID = -1;
                        RotationTouchOrigin = Vector3.zero;
                    }
                }

                if (TouchElement.phase == TouchPhase.Moved)
                {
                    if (TouchElement.fingerId == MovementTouchID)
                    {

                        // Horizontal drag from the touch origin sets yaw absolutely: with
                        // TouchSensitivity.x of 1, a 90 pixel drag right gives RotationBase plus
                        // 90 degrees.
                        float MovementX = ((TouchElement.position.x - MovementTouchOrigin.x) * TouchSensitivity.x);

                        float NewRotation = RotationBase + MovementX;

                        transform.localEulerAngles = new Vector3(-rotationY, NewRotation, 0);

                        // Vertical drag becomes forward or back drive instead of pitch.
                        float MovementY = ((TouchElement.position.y - MovementTouchOrigin.y) * TouchSensitivity.y);

                        //Blind-spot around zero
                        if (MovementY > 0)
                        {
                            // Removes a dead band of 10 / TouchSensitivity.y; at 0.5 that is 20,
                            // so a 100 pixel drag up gives 50, then 30 after the band.
                            MovementY -= 10.0f / TouchSensitivity.y;
                            if (MovementY < 0)
                                MovementY = 0;

                        }
                        else if (MovementY < 0)
                        {
                            MovementY += 10.0f / TouchSensitivity.y;
                            if (MovementY > 0)
                                MovementY = 0;

                        }

                        if (MovementY > 0)
                        {
                            // The square root softens large drags: 30 becomes about 5.48, which is
                            // later normalized and clamped by the movement code at the end of
                            // Update.
                            MovementY = Mathf.Sqrt(MovementY);
                        }
                        else
                        {
                            MovementY = -Mathf.Sqrt(Mathf.Abs(MovementY));
                        }

                        MovementVector = new Vector3(0.0f, 0.0f, MovementY);

                        if (Movement)
                        {
                            // Written from the keyboard axes only; the end of Update overwrites it
                            // with keyboard plus MovementVector whenever Movement is true.
                            motor.inputMoveDirection = transform.rotation * KeyboardVector;
                        }
                    }

                    if (Turning && TouchElement.fingerId == RotationTouchID)
                    {
                        // Pitch is absolute from where the second touch began: an 80 pixel drag at
                        // 0.5 sensitivity gives 40 degrees, within the limits.
                        float MovementY = ((TouchElement.position.y - RotationTouchOrigin.y) * TouchSensitivity.y);
                        rotationY = MovementY;
                        rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
                        transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
                    }
                }
            }
        }

        /////////////////////////////////
        // ControlMethod.Touchscreen2: //
        /////////////////////////////////
        if (Mode == ControlMethod.Touchscreen2)
        {
            foreach (Touch TouchElement in Input.touches)
            {
                Vector2 position = TouchElement.position;
                // Touch positions have their origin at the bottom-left while the GUI rectangles
                // from OnGUI use top-left, so y is flipped before testing.
                position.y = Screen.height - TouchElement.position.y;

                if (Within(position, ClipRegion)) //Is this touch within the Clip (bounding) Region
                {
                    // A lifted touch leaves MovementVector alone; it returns to zero on the next
                    // OnGUI pass, which resets it.
                    if (TouchElement.phase == TouchPhase.Canceled || TouchElement.phase == TouchPhase.Ended) //Lifted touch so cancel the direction we are going
                    {
                        continue;
                    }

                    // Only one direction applies per touch, checked in the order up, down, left,
                    // right; the last matching touch in the frame wins.
                    if (Within(position, UpRegion)) //Within up region
                    {
                        MovementVector = new Vector3(0, 0, 0.8f);
                    }
                    else if (Within(position, DownRegion)) //Within down region
                    {
                        MovementVector = new Vector3(0, 0, -0.8f);
                    }
                    else if (Within(position, LeftRegion)) //Within left region
                    {
                        MovementVector = new Vector3(-0.8f, 0, 0);
                    }
                    else if (Within(position, RightRegion)) //Within right region
                    {
                        MovementVector = new Vector3(0.8f, 0, 0);
                    }
                }
                else //Not within bounds
                {
                    if (TouchElement.phase == TouchPhase.Began)
                    {
                        if (MovementTouchID == -1)
                        {
                            MovementTouchID = TouchElement.fingerId;
                            MovementTouchOrigin = TouchElement.position;
                            RotationBase = transform.localEulerAngles.y;
                        }
                    }

                    if (TouchElement.phase == TouchPhase.Ended || TouchElement.phase == TouchPhase.Canceled)
                    {
                        if (TouchElement.fingerId == MovementTouchID)
                        {
                            MovementTouchID = -1;
                        }
                    }

                    // Touches outside the pad turn the view by per-frame delta instead of an
                    // origin, with yaw moving opposite to horizontal finger motion.
                    if (Turning && TouchElement.phase == TouchPhase.Moved)
                    {
                        if (TouchElement.fingerId == MovementTouchID)
                        {
                            float NewRotation = transform.localEulerAngles.y - (TouchElement.deltaPosition.x * TouchSensitivity.x);
                            rotationY += TouchElement.deltaPosition.y * TouchSensitivity.y;

                            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
                            // Here rotationY is written to the x angle without negation, unlike
                            // the other modes.
                            transform.localEulerAngles = new Vector3(rotationY, NewRotation, 0);
                        }
                    }
                }
            }
        }

        if (Movement)
        {
            KeyboardVector += MovementVector;

            if (KeyboardVector != Vector3.zero)
            {
                // The direction is normalized, then its length is clamped to 1 and squared: keys
                // at 0.5 give length 0.25, while a diagonal of length 1.41 stays at 1.
                float tempMagnitude = KeyboardVector.magnitude;

                KeyboardVector /= tempMagnitude;

                // clamped to [0...1]
                tempMagnitude = Mathf.Min(1, tempMagnitude);

                // make the button easier to hold down
                tempMagnitude *= tempMagnitude;

                // scaled back to [0..runSpeed]
                KeyboardVector *= tempMagnitude;
            }

            // While ControlSystem reports a lock, touch movement is dropped and the motor gets no
            // input.
            if (ControlSystem.isLocked)
            {
                MovementVector = Vector3.zero; //Zero on the input so that the motor doesn't push us
                motor.inputMoveDirection = MovementVector;
            }
            else
                motor.inputMoveDirection = transform.rotation * (KeyboardVector * MovementSensitivity);
        }
    }

    #region Dead Zone
    /// <summary>
    /// Ranges are half-open, so a point on the right or bottom edge is outside, and a zero-size
    /// rectangle never matches.
    /// </summary>
    private bool Within(Vector2 position, Rect Region)
    {
        if (position.x >= Region.x && position.x < Region.x + Region.width)
        {
            if (position.y >= Region.y && position.y < Region.y + Region.height)
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    public void Tare()
    { //While this doesn't actually re-position anything it will reset mouse input state so that the mouse will start from zero with its new position (assuming it ie off-center)
        // Pitch is read back from whichever transform carries it, negated to match the sign used
        // by rotationY.
        if (RedirectY)
        {
            rotationY = -RedirectY.localEulerAngles.x;
        }
        else
        {
            rotationY = -transform.localEulerAngles.x;
        }

        // Euler x comes back in 0 to 360, so a view tilted 30 degrees up reads 330, giving -330;
        // adding 360 brings it to 30, inside the limits.
        if (rotationY > maximumY || rotationY < minimumY)
        {
            if (rotationY + 360 >= minimumY && rotationY + 360 <= maximumY)
            {
                rotationY = rotationY + 360;
            }
            else if (rotationY - 360 >= minimumY && rotationY - 360 <= maximumY)
            {
                rotationY = rotationY - 360;
            }
            else
            {
                // An angle that fits neither wrap is pinned to the upper limit.
                rotationY = maximumY;
            }
        }

        // Re-seeding the origin keeps the drag path from reading the gap since the last frame as
        // movement.
        MovementTouchOrigin = Input.mousePosition;
    }

    void Start()
    {
        // Freezing physics rotation keeps collisions from turning the rig away from the angles set
        // here.
        if (GetComponent<Rigidbody>())
            GetComponent<Rigidbody>().freezeRotation = true;

        // Stored once; Update, ToggleFlight and the Touchscreen1 path use it without a null check.
        motor = GetComponent<CharacterMotor>();

        Active = true;

        if (Mode == ControlMethod.MouseClick)
        {
            // MouseClick mode starts with turning off until a click is accepted by
            // ControlSystem.BlockoutTest.
            Turning = false;
        }

        //Register with the Control System
        ControlSystem.RegisterControlMethod(this);
        // OnEnable also calls this, and it runs before Start on first enable, so activation is
        // requested twice at startup.
        ControlSystem.ActiveControlMethod(this);
    }

    void OnDestroy()
    {
        ControlSystem.UnregisterControlMethod(this);
    }

    void OnEnable()
    {
        ControlSystem.ActiveControlMethod(this);
    }

    public void EnableMovement()
    {
        Debug.Log("Enabling Camera Movement");

        if (AutoMouseCursor == MouseCursorState.always)
            Cursor.visible = false;

        Active = true;
    }

    public void DisableMovement()
    {
        Debug.Log("Disabling Camera Movement...");

        if (AutoMouseCursor == MouseCursorState.always)
            Cursor.visible = true;

        // Fetched fresh instead of using the stored motor, so this works even if Start has not yet
        // run.
        CharacterMotor motor = GetComponent<CharacterMotor>();

        if (motor != null)
        {
            motor.SetVelocity(Vector3.zero);
            motor.inputMoveDirection = Vector3.zero;
        }

        Active = false;
    }

    public void OnGUI()
    {
        if (!Active)
            return;

        if (!Movement)
            return;

        if (Mode == ControlMethod.Touchscreen2)
        {
            //Calculate squares

            float AspectRatio = (float)Screen.width / Screen.height;
            // Screen.height / 6 is integer division before conversion: 1080 gives 180, while 1000
            // gives 166 instead of 166.67.
            float regionBase = Screen.height / 6;

            float MoveBase = regionBase / 2;
            float MoveBaseBase = MoveBase / 2;
            float MoveBaseTop = regionBase - MoveBaseBase;
            float MoveBaseRegion = regionBase * 2;

            GUI.color = new Color(1, 1, 1, 0.5f);

            // On a 1920 by 1080 screen this gives x 10, y 710, width 360 and height about 640,
            // since the height is scaled by the aspect ratio.
            ClipRegion = new Rect(10, Screen.height - (((regionBase * 2) + 10)), regionBase * 2, (regionBase * 2) * AspectRatio);

            GUI.DrawTexture(ClipRegion, MoveOverlayTexture);

            // Zeroed on each GUI pass, so pad movement lasts only while a touch keeps landing in a
            // region during the following Update.
            MovementVector = Vector3.zero;

            // With the 1080p numbers, MoveBase is 90 and MoveBaseTop 135, so the up region starts
            // at x about 250 with width 160 and height 135.
            UpRegion = new Rect(10 + (MoveBaseTop * AspectRatio), Screen.height - ((MoveBaseRegion + 10)), MoveBase * AspectRatio, MoveBase * 1.5f);

            DownRegion = new Rect(10 + (MoveBaseTop * AspectRatio), Screen.height - (10 + (MoveBase * 1.5f)), MoveBase * AspectRatio, MoveBase * 1.5f);

            LeftRegion = new Rect(10, Screen.height - ((MoveBaseRegion / 2) + MoveBaseBase + 10), MoveBase * AspectRatio * 1.5f, MoveBase);
            RightRegion = new Rect(10 + (MoveBaseRegion * AspectRatio) - (MoveBase * AspectRatio * 1.5f), Screen.height - ((MoveBaseRegion / 2) + MoveBaseBase + 10), MoveBase * AspectRatio * 1.5f, MoveBase);

        }
    }

    public void DisableController() //Disable Movement
    {
        // Looks on the main camera first and falls back to this object, covering rigs where the
        // motor sits on either one.
        CharacterMotor motor = Camera.main.GetComponent<CharacterMotor>();
        if (motor == null)
        {
            motor = gameObject.GetComponent<CharacterMotor>();
        }
        if (motor != null)
        {
            motor.SetVelocity(Vector3.zero);

            motor.enabled = false;
        }

        CharacterController controller = Camera.main.GetComponent<CharacterController>();
        if (controller != null)
            controller.enabled = false;

        // Clearing Movement and Turning as well as Active means Enable or the Tab toggle alone do
        // not restore control; EnableController is needed.
        Movement = false;
        Turning = false;

        Active = false;
    }

    public void EnableController() //Enable Movement
    {
        CharacterMotor motor = Camera.main.GetComponent<CharacterMotor>();
        if (motor == null)
        {
            motor = gameObject.GetComponent<CharacterMotor>();
        }
        if (motor != null)
        {
            motor.enabled = true;
        }

        CharacterController controller = Camera.main.GetComponent<CharacterController>();
        if (controller != null)
            controller.enabled = true;

        Movement = true;

        // MouseClick mode keeps turning off so that a click is still required before the view
        // turns.
        if (!(Mode == ControlMethod.MouseClick))
        {
            Turning = true;
        }

        Active = true; //Activate movement
    }

    public void Sync()
    {
        Tare();
    }

    public void LookAt(Vector3 V)
    {
        // The main camera is turned only to compute the target rotation and is restored at once,
        // so the change goes through SetGlobalRotation and its RedirectY handling.
        Quaternion PreviousRotation = Camera.main.transform.rotation;
        Camera.main.transform.LookAt(V);
        Quaternion DesiredRotation = Camera.main.transform.rotation;
        Camera.main.transform.rotation = PreviousRotation;

        SetGlobalRotation(DesiredRotation);
    }

    public void SetRotation(Quaternion Q)
    {
        SetGlobalRotation(Q);
    }

    public enum MouseCursorState
    {
        always,
        never,
        ontab,
        whenlocked
    }

    public GameObject GetObject()
    {
        // Returns the object this component is attached to, which may be the camera's parent and
        // not the camera itself.
        return this.gameObject;
    }
}
