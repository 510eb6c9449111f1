/*
 * Drives a floating VR guide character through a queue of scripted steps. Public helpers such as
 * FocusOn, PointLeft or SummonToPoint only add string-named steps through Queue. Update calls
 * ProcessQueue, which starts at most one step per frame, and only while no pause is running and no
 * turn or flight is in progress. A move runs as a timed turn followed by a fixed-length flight,
 * and look-at steps keep the body rotated toward a target every frame. Colour steps fade the
 * emissive material, which speech volume also pulses while audio plays, and Scenario is told when
 * the queue drains and when speech ends.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class TrixBehaviour : MonoBehaviour {
    /// <summary>
    /// Only scales the engine sound pitch in Update; a flight always lasts 1.5 seconds whatever its
    /// length.
    /// </summary>
    public float MaxSpeed = 5f;
    /// <summary>
    /// Divides the angle of every turn to get its duration, so a 90-degree turn at 40 takes 2.25
    /// seconds.
    /// </summary>
    public float TurningSpeed = 40f; // Degrees/sec
    public bool GreetOnEntry = true;
    public GameObject EngineTrail, TextBackground, Text, KeepLookingAt;
    GameObject Trix;

    public AudioSource EngineNoise, Speech;

    public GameObject Projector;
    public GameObject TextProjectionPlane;
    Animator AnimEngine;

    Vector3 LastPos;

    float TextTiming = 5f; // Shows 5 seconds of text, before being animated back into view
    /// <summary>
    /// -1 means no pause is active; otherwise this holds the time at which the current pause ends.
    /// </summary>
    float PauseTiming = -1f;

    Vector3 Destination;
    Vector3 Origin;
    Quaternion OriginRot;
    Quaternion DestRot;
    /// <summary>
    /// Extra local rotation applied after facing the LookAt target; each lookat step sets it.
    /// </summary>
    Quaternion BaseOffset = Quaternion.identity;
    /// <summary>
    /// While non-null, ProcessQueue re-aims the body at this object every frame outside the flight
    /// phase.
    /// </summary>
    GameObject LookAt = null;
    /// <summary>
    /// Target handed to laser tools when they are enabled; lookat and laser steps set it.
    /// </summary>
    GameObject LaserLookAt;

    Material InternalColour = null;
    Color InternalBaseColour = Color.yellow;

    Color ColourFrom, ColourTo;
    /// <summary>
    /// -1 means no fade; otherwise this is the start time of a half-second fade from ColourFrom to
    /// ColourTo.
    /// </summary>
    float ColourTransition = -1f;

    TrixActionType LastAction = TrixActionType.pause;

    /// <summary>
    /// End and start times of the current turn or flight phase; Update divides the elapsed time by
    /// their difference to get progress.
    /// </summary>
    float TravelTiming = -1f;
    float TravelStarted = -1f;

    public GameObject MainCamera = null;
    /// <summary>
    /// Start sets this, so it refers to whichever instance started last.
    /// </summary>
    public static TrixBehaviour Instance;

    /// <summary>
    /// One queued step: its kind plus an untyped parameter. The parameter's type depends on the
    /// kind: float, string, Vector3, Color, GameObject or TrixLookAt.
    /// </summary>
    private class TrixAction {
        public TrixActionType Typ = TrixActionType.pause;
        public object Parameter;
        public TrixAction() { Typ = TrixActionType.pause; Parameter = 1; }
        public TrixAction(TrixActionType Ty, object Param) { Typ = Ty; Parameter = Param; }
    }

    private class TrixPoint {
        public GameObject Obj;
        public float Distance = 3f;
        public TrixPoint(GameObject G, float D = 3f) { Obj = G; Distance = D; }
    }

    /// <summary>
    /// Parameter of a lookat step; StayHorizontal drops the vertical component, so the body only
    /// yaws toward the target.
    /// </summary>
    private class TrixLookAt {
        public GameObject Obj;
        public Quaternion RotationOffset;
        public bool          StayHorizontal = true;
        public TrixLookAt(GameObject G, Quaternion RO, bool Horiz = true) { Obj = G; RotationOffset = RO; StayHorizontal = Horiz; }
    }

    /// <summary>
    /// First-in, first-out list of pending steps. ProcessQueue takes from index 0, and
    /// PointLaserPointerAt may insert ahead of existing entries.
    /// </summary>
    List<TrixAction> ActionQueue = new List<TrixAction>();

    /// <summary>
    /// turn is the rotation before a flight, travel is the flight itself, and turnonly is a look-at
    /// turn with no flight; the queue only advances in none.
    /// </summary>
    private enum TravelMode { none, turn, travel, turnonly }
    private TravelMode Travelling = TravelMode.none;

    /// <summary>
    /// IsTalking remembers that speech was playing last frame, so its end is reported once;
    /// IsAnimating does the same for the queue draining.
    /// </summary>
    bool IsTalking = false, IsAnimating = false, ActivateLaser = false;

    public enum TrixActionType { delay, pause, animate, showtext, move, playaudio, lookat, point, light, turnon, turnoff, fittool, removetool, enabletool, disabletool, media, ui, laserpointer };

    float CameraDistanceThreshold = 5f;

    public bool ForceEnabled = false;

    /// <summary>
    /// Copied from the latest lookat step; LookatTurn and the per-frame tracking both read it.
    /// </summary>
    private bool StayHorizontal = true;

    private byte PendingTextRescale = 0;

    public void FitTool(string s) {
        Queue("fit", s);
    }

    public void RemoveTool(string s) {
        Queue("remove", s);
    }

    public void EnableTool(string s) {
        Queue("enable", s);
    }

    public void DisableTool(string s) {
        Queue("disable", s);
    }

    /// <summary>
    /// Each queued step starts only after earlier steps have been taken from the queue.
    /// </summary>
    public void Wave(string Speech = "Hello, I'm Trix.") {
        Queue("light", Color.yellow);
        Queue("anim", "Greeting");
        Queue("say", Speech);
    }

    /// <summary>
    /// Flies to a spot Distance units along the target's forward axis, facing the target before and
    /// after. For example, a target at the origin facing +Z with Distance 3 gives (0,0,3). The
    /// first lookat stays horizontal; the last one lets the body tilt.
    /// </summary>
    public void FocusOn(GameObject G, float Distance) {
        Vector3 TravelTo = G.transform.position + G.transform.forward * Distance;
        Queue("lookat", new TrixLookAt(G, Quaternion.identity));
        Queue("light", Color.cyan);
        Queue("move", TravelTo);
        Queue("point", new TrixPoint(G, Distance));
        Queue("lookat", new TrixLookAt(G, Quaternion.identity, false));
        Queue("light",Color.yellow);
    }

    public void PointRight(GameObject G, float Distance) {
        // DynamicPoint is set up immediately, before any of the queued steps below run.
        DynamicPoint dp = GetComponent<DynamicPoint>();
        if (dp != null) {
            dp.Target = G;
            dp.IsPointing = true;
        }

        Vector3 TravelTo = G.transform.position + G.transform.forward * Distance;
        Queue("light", Color.cyan);
        Queue("lookat", new TrixLookAt(G, Quaternion.identity));
        Queue("move", TravelTo);
        Queue("point", new TrixPoint(G, Distance));
        // The -90 degree yaw offset turns the body side-on to the target before the PointRight
        // animator bool is set.
        Queue("lookat", new TrixLookAt(G, Quaternion.Euler(0f, -90f, 0f)));
        Queue("turnon", "PointRight");
        Queue("light", Color.yellow);
    }

    public void PointRightAngled(GameObject G, float Distance, float YOffset = 0f) {
        Vector3 GPos = G.transform.position;
        GPos.y += YOffset;
        // Parr becomes the unit direction from the raised target toward the camera. Crossing it
        // with this object's up gives a sideways axis, so the destination sits beside the target
        // as seen from the camera.
        Vector3 Parr = GPos - MainCamera.transform.position;
        Parr = -Parr.normalized;
        Vector3 Right = Vector3.Cross(Parr, transform.up);
        // For example, Distance 2 puts the destination 2 units sideways and 0.5 units above the
        // target point.
        Vector3 TravelTo = GPos + (Right * Distance) + transform.up * Distance/4f;

        Queue("light", Color.cyan);
        Queue("lookat", new TrixLookAt(G, Quaternion.identity));
        Queue("move", TravelTo);
        Queue("point", new TrixPoint(G, Distance));
        Queue("lookat", new TrixLookAt(G, Quaternion.Euler(0f, -90f, 0f)));
        Queue("turnon", "PointRight");
        Queue("light", Color.yellow);
    }

    public void PointLeft(GameObject G, float Distance) {
        DynamicPoint dp = GetComponent<DynamicPoint>();
        if (dp != null) {
            dp.Target = G;
            dp.IsPointing = true;
        }

        Vector3 TravelTo = G.transform.position + G.transform.forward * Distance;
        Queue("light", Color.cyan);
        Queue("lookat", new TrixLookAt(G, Quaternion.identity));
        Queue("move", TravelTo);
        Queue("point", new TrixPoint(G, Distance));
        // Mirror of PointRight: the +90 degree yaw turns the other side toward the target.
        Queue("lookat", new TrixLookAt(G, Quaternion.Euler(0f, 90f, 0f)));
        Queue("turnon", "PointLeft");
        Queue("light", Color.yellow);
    }

    public void PointLeftAngled(GameObject G, float Distance) {
        Vector3 Parr = G.transform.position - MainCamera.transform.position;
        Parr = -Parr.normalized;
        // The negated cross product gives the side opposite to PointRightAngled; this variant has
        // no vertical offset parameter.
        Vector3 Left = -Vector3.Cross(Parr, transform.up);
        Vector3 TravelTo = G.transform.position + (Left * Distance) + transform.up * Distance/4f;

        Queue("light", Color.cyan);
        Queue("lookat", new TrixLookAt(G, Quaternion.identity));
        Queue("move", TravelTo);
        Queue("point", new TrixPoint(G, Distance));
        Queue("lookat", new TrixLookAt(G, Quaternion.Euler(0f, 90f, 0f)));
        Queue("turnon", "PointLeft");
        Queue("light", Color.yellow);
    }

    public void LookAtPoint(Vector3 Pos) {
        Vector3 Front = Pos - MainCamera.transform.position;
        Queue("light", Color.cyan);
        // The destination lies 2 units beyond Pos on the line from the camera. For example, a
        // camera at the origin and Pos at (0,0,3) give (0,0,5).
        Queue("move", Pos + Front.normalized * 2f);
        Queue("light", new Color(1.0f, 0.9f, 0.9f));
        Queue("turnon", "Summon");
    }

    public void SummonToPoint(Vector3 Pos) {
        Vector3 Front = Pos - MainCamera.transform.position;
        Queue("light", Color.cyan);
        Queue("move", Pos + Front.normalized * 2f);
        Queue("light", new Color(1.0f, 0.9f, 0.9f));
        Queue("turnon", "Summon");
        // Queue does not recognise delay, so this becomes a pause step of 2 seconds.
        Queue("delay", 2f);
        Queue("turnoff", "Summon");
        // Ends facing the camera without flattening, so the body can tilt up or down toward it.
        Queue("lookat", new TrixLookAt(MainCamera.gameObject, Quaternion.identity, false));
    }

    public void SayNothing() {
        // An empty text step sets the Projection parameter to 0 instead of showing text.
        Queue("say", string.Empty);
    }

    /// <summary>
    /// Say(string) acts at once, but this overload queues the text and, when a sound file is given,
    /// an audio step right after it.
    /// </summary>
    public void Say(string Text, string SoundFile) {
        Queue("say", Text);
        if (SoundFile != null)
            Queue("speak", SoundFile);
    }

    public void FlyTo(Vector3 Pos) {
        Queue("light", Color.cyan);
        Queue("move", Pos);
        Queue("light", Color.yellow);
    }

    public void Delay(float Del) {
        // Seconds; the pause starts counting only when the step reaches the front of the queue.
        Queue("pause", Del);
    }

    public void LookAtCam() {
        Queue("lookat", new TrixLookAt(MainCamera, Quaternion.identity, false));
    }

    public void ChangeColour(Color C) {
        Queue("light", C);
    }

    public void ArmsAway() {
        DynamicPoint dp = GetComponent<DynamicPoint>();
        if (dp != null) {
            dp.IsPointing = false;
        }

        // Turns off all four arm bools; DynamicPoint above is released immediately, not when these
        // steps run.
        Queue("turnoff", "OpenLeft");
        Queue("turnoff", "OpenRight");
        Queue("turnoff", "PointLeft");
        Queue("turnoff", "PointRight");
    }

    /// <summary>
    /// True while any animate, move, turnon or turnoff step is still queued. It is also true while
    /// animator layer 1 is before 90% of its current state or mid-transition.
    /// </summary>
    public bool AnimatorIsPlaying() {
        bool Playing = false;
        foreach (TrixAction TA in ActionQueue) {
            if (TA.Typ == TrixActionType.animate || TA.Typ == TrixActionType.move || TA.Typ == TrixActionType.turnoff || TA.Typ == TrixActionType.turnon) {
                Playing = true;
                break;
            }
        }
        return (AnimEngine.GetCurrentAnimatorStateInfo(1).normalizedTime < 0.9f || AnimEngine.IsInTransition(1)) | Playing;
    }

    public Animator GetAnimator() {
        return AnimEngine;
    }

    /// <summary>
    /// Matching ignores case. A name not listed keeps the TrixAction default type of pause, so its
    /// parameter is then used as seconds. The default parameter of 1 is always replaced by Param.
    /// </summary>
    public void Queue(string Act, object Param = null) {
            TrixAction TA = new TrixAction();

            switch (Act.ToLower()) {
                case "move": TA.Typ = TrixActionType.move; break;
                case "anim": TA.Typ = TrixActionType.animate; break;
                case "pause": TA.Typ = TrixActionType.pause; break;
                case "say": TA.Typ = TrixActionType.showtext; break;
                case "speak": TA.Typ = TrixActionType.playaudio; break;
                case "lookat": TA.Typ = TrixActionType.lookat; break;
                case "point": TA.Typ = TrixActionType.point; break;
                case "light": TA.Typ = TrixActionType.light; break;
                case "turnon": TA.Typ = TrixActionType.turnon; break;
                case "turnoff": TA.Typ = TrixActionType.turnoff; break;
                case "fit": TA.Typ = TrixActionType.fittool; break;
                case "remove": TA.Typ = TrixActionType.removetool; break;
                case "enable": TA.Typ = TrixActionType.enabletool; break;
                case "disable": TA.Typ = TrixActionType.disabletool; break;
                case "media": TA.Typ = TrixActionType.media; break;
                case "laserat": TA.Typ = TrixActionType.laserpointer; break;
            }

            TA.Parameter = Param;
            ActionQueue.Add(TA);
    }

    void Start () {

        // SetActive(false) does not end Start, so Instance and the references below are still set.
        if (!VRCameraState.VREnabled && !ForceEnabled) {
            gameObject.SetActive(false);
        }

        Instance = this;
        if (MainCamera == null)
            MainCamera = Camera.main.gameObject;
        // The first child holds the audio, the animator and the renderer whose material the light
        // and speech effects drive.
        Trix = transform.GetChild(0).gameObject;
        EngineNoise = Trix.GetComponentInChildren<AudioSource>();
        AnimEngine = Trix.GetComponentInChildren<Animator>();
        LastPos = transform.position;
        InternalColour = transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material;
        // The starting base colour comes from the material's emission, so the first light fade
        // starts from it.
        InternalBaseColour = InternalColour.GetColor("_EmissionColor");
    }

    /// <summary>
    /// Starts the two-phase move: first a turn to a rotation whose forward axis points from the
    /// destination back toward the current position. The turn lasts angle / TurningSpeed, after
    /// which Update switches to a 1.5 second flight.
    /// </summary>
    void TravelTo(Vector3 Dest) {
        Destination = Dest;
        Origin = transform.position;
        OriginRot = transform.rotation;
        Vector3 ToObj = Origin - Destination;
        Quaternion LookRot = Quaternion.LookRotation(ToObj);
        DestRot = LookRot;
        float RotTime = Quaternion.Angle(transform.rotation, LookRot) / TurningSpeed;
        Travelling = TravelMode.turn;
        TravelTiming = Time.time + RotTime;
        TravelStarted = Time.time;
    }

    public void ShowImage(string ImageName) {
        // These are Resources paths; the media step loads them with Resources.Load as a Texture.
        Queue("media", "Trix/Images/" + ImageName);
    }

    public void ShowVideo(string VideoName) {
        Queue("media", "Trix/Videos/" + VideoName);
    }

    public void CallCloser(float DistanceThreshold) {
        Queue("turnon", "Summon");
    }

    public void Greetings() {
        // Fires the trigger directly, bypassing the queue.
        AnimEngine.SetTrigger("Greeting");
    }

    public void SayNo() {
        Queue("anim", "No");
    }

    public void SayYes() {
        Queue("anim", "Yes");
    }

    public void PointLaserAt(GameObject G) {
        // laserat maps to the laserpointer step, whose handling may push further steps to the
        // front of the queue.
        Queue("laserat", G);
    }

    /// <summary>
    /// Acts immediately rather than through the queue; ProcessQueue calls it for non-empty text
    /// steps.
    /// </summary>
    public void Say(string S) {
        if (Text != null) {
            AnimEngine.SetInteger("Projection", 1);
            Text.SetActive(true);
            Text.GetComponent<TextMesh>().text = S;
            TextTiming = Time.time + 5f;
            // The text bounds are converted into the plane's parent space so the plane's scale
            // follows the text size. For example, text 10 by 2 local units gives a plane scale of
            // 1.2 by 0.24, with a fixed depth of 0.03.
            Bounds TextBounds = Text.GetComponent<MeshRenderer>().bounds;
            Vector3 LocalMin = TextProjectionPlane.transform.parent.InverseTransformPoint(TextBounds.min);
            Vector3 LocalMax = TextProjectionPlane.transform.parent.InverseTransformPoint(TextBounds.max);
            Vector3 TextSize = LocalMax - LocalMin;
            TextProjectionPlane.transform.localScale = new Vector3(Mathf.Abs(TextSize.x * 0.12f), Mathf.Abs(TextSize.y * 0.12f), Mathf.Abs(0.03f));
            Text.GetComponent<WrapTextMesh>().RefitText();
        }
    }

    public void Speak(string S) {
    }

    bool WaitingOnProximity = false;

    void Update () {
        // Reports FinishedAnimating once after the queue empties; without a Scenario the flag
        // stays set and the check repeats each frame.
        if (AnimEngine != null && ActionQueue.Count == 0 && IsAnimating) {
            if (Scenario.Instance != null) {
                Scenario.ActionComplete("FinishedAnimating");
                IsAnimating = false;
            }
        }
        else if (ActionQueue.Count > 0) {
            IsAnimating = true;
        }

        // Runs before the motion code below, so a turn started here is interpolated in the same
        // frame.
        ProcessQueue();
        if (LastPos != transform.position) {
            float Dist = (LastPos - transform.position).magnitude;
            // Pitch rises with the distance moved this frame; for example, 0.1 units at MaxSpeed 5
            // gives 1.02.
            EngineNoise.pitch = 1f + Dist / MaxSpeed;
            LastPos = transform.position;
        }


        if (Travelling == TravelMode.turn || Travelling == TravelMode.turnonly) {
            // fr runs from 0 to 1 over the phase, and SmoothStep eases it in and out.
            float fr = (Time.time - TravelStarted) / (TravelTiming - TravelStarted);
            if (fr > 1f) {
                if (Travelling == TravelMode.turnonly) {
                    transform.rotation = DestRot;
                    Travelling = TravelMode.none;
                    TravelStarted = -1f;
                    TravelTiming = -1f;
                }
                else {
                    // After a move's turn, the flight phase starts with a fixed 1.5 second
                    // duration.
                    transform.rotation = DestRot;
                    Travelling = TravelMode.travel;
                    TravelStarted = Time.time;
                    TravelTiming = Time.time + 1.5f;
                }
            }
            else {
                // This runs after ProcessQueue, so while a turn is in progress it replaces the
                // rotation that look-at tracking set this frame.
                transform.rotation = Quaternion.Slerp(OriginRot, DestRot, Mathf.SmoothStep(0f, 1f, fr));
            }
        }

        if (Travelling == TravelMode.travel) {
            float fr = (Time.time - TravelStarted) / (TravelTiming - TravelStarted);
            if (fr > 1f) {
                transform.position = Destination;
                Travelling = TravelMode.none;
            }
            else {
                transform.position = Vector3.Lerp(Origin, Destination, Mathf.SmoothStep(0f, 1f, fr));
            }
        }

        if (ColourTransition != -1f) {
            // Multiplying by 2 makes the fade last half a second.
            float ct = (Time.time - ColourTransition) * 2f;
            if (ct >= 1f) {
                // On completion only the base colour is stored; the silent-speech branch below
                // writes it to the material.
                InternalBaseColour = ColourTo;
                ColourTransition = -1f;
            }
            else {
                InternalBaseColour = Color.Lerp(ColourFrom, ColourTo, ct);
                gameObject.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material.SetColor("_Color", InternalBaseColour);
                gameObject.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", InternalBaseColour);
            }
        }

        // Audio level script follows
        if (Speech.isPlaying) {
            IsTalking = true;
            ProcessAudioLevel();
        }
        else {
            if (IsTalking) {
                // Audio finished playing
                IsTalking = false;
                // Talking is not reported finished if the next queued step is more audio, so
                // back-to-back clips count as one utterance.
                if (ActionQueue.Count == 0 || ActionQueue[0].Typ != TrixActionType.playaudio) {
                    if (Scenario.Instance != null) {
                        Scenario.ActionComplete("FinishedTalking");
                    }
                }
            }
            // Restores the steady emission colour on every silent frame and clears the filter sum.
            InternalColour.SetColor("_EmissionColor", InternalBaseColour);
            FilterSum = 0f;
        }
    }

    /// <summary>
    /// Spectrum buffer and a ring buffer holding the last MAFilterSize loudness readings, both
    /// allocated on first use.
    /// </summary>
    float[] Spectrum = null, MAFilter = null;
    int MAFilterPos = 0, MAFilterCount = 0; 
    int MAFilterSize = 8;
    float FilterSum = 0;

    void ProcessAudioLevel() {
        if (Spectrum == null) {
            Spectrum = new float[256];
            MAFilter = new float[MAFilterSize];
        }

        Speech.GetSpectrumData(Spectrum, 0, FFTWindow.Blackman);
        // voice freq range: 200 - 800 Hz
        float hz = 24000f;
        float fmin = 200;
        float fmax = 800;
        fmin = Mathf.Clamp(fmin, 20, hz);
        fmax = Mathf.Clamp(fmax, fmin, hz);
        int imin = (int)Mathf.Floor(fmin * 256 / hz);
        int imax = (int)Mathf.Floor(fmax * 256 / hz);
        float average = 0;
        for (int i = imin; i <= imax; i++) {
            average += Spectrum[i];
        }
        average /= (imax - imin + 1);

        // SoundSensitivity scales the band average before it enters the filter.
        average *= SoundSensitivity;

        // FilterSum averages only the readings stored before this frame's, so the newest value
        // affects the light from the next frame on.
        FilterSum = 0;
        for (int x = 0; x < MAFilterCount; x++) {
            FilterSum += MAFilter[x];
        }

        FilterSum /= (float)MAFilterCount;

        // The ring buffer fills like this: MAFilterCount grows to the buffer size of 8 and then
        // stays there, while MAFilterPos wraps back to 0.
        MAFilter[MAFilterPos++] = average;
        if (MAFilterPos > MAFilterCount)
            MAFilterCount = MAFilterPos;
        MAFilterPos %= MAFilterSize;

        // Louder speech dims the light: a filtered level of 0.3 gives brightness 0.7, and levels
        // above 1 give 0.
        average = 1.0f - FilterSum;
        if (average < 0f)
            average = 0f;
        InternalColour.SetColor("_EmissionColor", new Vector4(InternalBaseColour.r, InternalBaseColour.g, InternalBaseColour.b, InternalBaseColour.a) * average);
        if (average > 1f)
            average = 1f;
        InternalColour.SetColor("_Color", new Vector4(InternalBaseColour.r, InternalBaseColour.g, InternalBaseColour.b, InternalBaseColour.a) * average);

    }
    
    public float SoundSensitivity = 10f;


    /// <summary>
    /// LookRotation with -up as the up hint, followed by a 180-degree turn about local X, gives a
    /// rotation whose forward axis points away from the target with up kept upward. This matches
    /// the convention TravelTo uses, and Offset is then applied in that frame.
    /// </summary>
    void LookatTurn(GameObject G, Quaternion Offset) {
        Vector3 ToObj = (G.transform.position - transform.position).normalized;
        // Flattening keeps the turn to a yaw. When ProcessQueue calls this, the flag still holds
        // the previous lookat step's value, since StayHorizontal is updated after the call.
        if (StayHorizontal) {
            ToObj.y = 0f;
            ToObj.Normalize();
        }
        Vector3 Right = Vector3.Cross(ToObj, transform.up);
        Vector3 Every = Vector3.Cross(ToObj, Right);

        Quaternion Rot = Quaternion.LookRotation(ToObj, -Vector3.up);
        Quaternion TotalRot = Rot * Quaternion.Euler(180f, 0f, 0f) * Offset;

        OriginRot = transform.rotation;
        DestRot = TotalRot;
        // For example, a 180-degree turn at 40 degrees per second takes 4.5 seconds, and the queue
        // waits until it ends.
        float RotTime = Quaternion.Angle(OriginRot, DestRot) / TurningSpeed;
        Travelling = TravelMode.turnonly;
        TravelTiming = Time.time + RotTime;
        TravelStarted = Time.time;
    }

    /// <summary>
    /// Applies the step to every child TrixTool whose Name matches; when none match, nothing
    /// happens.
    /// </summary>
    void Tooling(TrixActionType Typ, string Name) {
        TrixTool[] TT = GetComponentsInChildren<TrixTool>();
        foreach (TrixTool T in TT) {
            if (T.Name == Name) {
                if (Typ == TrixActionType.fittool) {
                    T.FitTool();
                }
                if (Typ == TrixActionType.removetool) {
                    T.RemoveTool();
                }
                if (Typ == TrixActionType.enabletool) {
                    T.EnableTool(LaserLookAt);
                }
                if (Typ == TrixActionType.disabletool) {
                    T.DisableTool();
                }
            }
        }
    }

    void PointLaserPointerAt(GameObject G) {
        // does this have to be left or right?
        Vector3 Left = transform.position - transform.right * 5f;
        Vector3 Right = transform.position + transform.right * 5f;

        float DistFromRight = Vector3.Distance(Right, G.transform.position);
        float DistFromLeft = Vector3.Distance(Left, G.transform.position);

        LaserLookAt = G;

        DynamicPoint dp = GetComponent<DynamicPoint>();

        // DistFromRight is distance from Right To Target, DistFromLeft from Left backpack to Target
        // whichever one is further, we look to the other arm beacuse we're 'closer to it'
        if (DistFromLeft > DistFromRight) {
            bool LeftPointing = AnimEngine.GetBool("PointLeft");
            if (!LeftPointing) { // left isn't pointing
                // Arm not yet raised: the laser is fitted but kept off. Four steps go to the front
                // of the queue so the arm rises, the other arm lowers, 1.5 seconds pass, and only
                // then the laser turns on.
                Tooling(TrixActionType.fittool, "LLaser");
                Tooling(TrixActionType.disabletool, "LLaser");
                Tooling(TrixActionType.disabletool, "RLaser");
                ActionQueue.Insert(0, new TrixAction(TrixActionType.turnon, "PointLeft"));
                ActionQueue.Insert(1, new TrixAction(TrixActionType.turnoff, "PointRight"));
                ActionQueue.Insert(2, new TrixAction(TrixActionType.pause, 1.5f));
                ActionQueue.Insert(3, new TrixAction(TrixActionType.enabletool, "LLaser"));
                if (dp != null) {
                    dp.IsPointing = true;
                    dp.PointingArm = DynamicPoint.Arm.Left;
                    dp.SetTarget(G);
                }
            }
            else { // left is pointing, so just enable the tool now, and remove andy conflicts
                // Arm already raised: the laser is switched on at once, and the other laser is
                // turned off and removed.
                Tooling(TrixActionType.fittool, "LLaser");
                Tooling(TrixActionType.enabletool, "LLaser");
                Tooling(TrixActionType.disabletool, "RLaser");
                Tooling(TrixActionType.removetool, "RLaser");
                if (dp != null) {
                    dp.IsPointing = true;
                    dp.PointingArm = DynamicPoint.Arm.Left;
                    dp.SetTarget(G);
                }
            }
        }
        else {
            bool RightPointing = AnimEngine.GetBool("PointRight");
            if (!RightPointing) {
                Tooling(TrixActionType.fittool, "RLaser");
                Tooling(TrixActionType.disabletool, "RLaser");
                Tooling(TrixActionType.disabletool, "LLaser");
                ActionQueue.Insert(0, new TrixAction(TrixActionType.turnon, "PointRight"));
                ActionQueue.Insert(1, new TrixAction(TrixActionType.turnoff, "PointLeft"));
                ActionQueue.Insert(2, new TrixAction(TrixActionType.pause, 1.5f));
                ActionQueue.Insert(3, new TrixAction(TrixActionType.enabletool, "RLaser"));
                if (dp != null) {
                    dp.IsPointing = true;
                    dp.PointingArm = DynamicPoint.Arm.Right;
                    dp.SetTarget(G);
                }

            }
            else {
                Tooling(TrixActionType.fittool, "RLaser");
                Tooling(TrixActionType.enabletool, "RLaser");
                Tooling(TrixActionType.disabletool, "LLaser");
                Tooling(TrixActionType.removetool, "LLaser");
                if (dp != null) {
                    dp.IsPointing = true;
                    dp.PointingArm = DynamicPoint.Arm.Right;
                    dp.SetTarget(G);
                }
            }
        }
    }

    /// <summary>
    /// Only drops pending steps; a running pause, turn, flight, fade or look-at tracking carries
    /// on.
    /// </summary>
    public void ClearQueue() {
        ActionQueue.Clear();
    }

    void ProcessQueue() {
        // A pause ends once its end time has passed; -1 is also below Time.time, so the sentinel
        // is simply written again.
        if (PauseTiming < Time.time)
            PauseTiming = -1f;

        // At most one step starts per frame, and only with no pause or travel running. A lookat
        // step sets turnonly, so it also holds the queue until its turn ends.
        if (ActionQueue.Count > 0 && PauseTiming == -1f && Travelling == TravelMode.none) {
            TrixAction TA = ActionQueue[0];
            ActionQueue.RemoveAt(0);
            switch (TA.Typ) {
                case TrixActionType.pause:
                    PauseTiming = Time.time + (float)TA.Parameter;
                    break;
                case TrixActionType.move:
                    // Projected text is hidden before flying.
                    TextBackground.SetActive(false);
                    Text.SetActive(false);
                    TravelTo((Vector3)TA.Parameter);
                    break;
                case TrixActionType.showtext:
                    if ((string)TA.Parameter == string.Empty) {
                        AnimEngine.SetInteger("Projection", 0);
                    }
                    else {
                        Say((string)TA.Parameter);
                    }
                    break;
                case TrixActionType.animate: AnimEngine.SetTrigger((string)TA.Parameter);
                    break;
                case TrixActionType.turnon: AnimEngine.SetBool((string)TA.Parameter, true);
                    break;
                case TrixActionType.turnoff: AnimEngine.SetBool((string)TA.Parameter, false);
                    break;
                case TrixActionType.playaudio: PlayAudio((string)TA.Parameter);
                    break;
                case TrixActionType.fittool:
                case TrixActionType.removetool:
                case TrixActionType.enabletool:
                case TrixActionType.disabletool:
                    Tooling(TA.Typ, (string)TA.Parameter);
                    break;
                case TrixActionType.lookat:
                    TrixLookAt TL = (TrixLookAt)TA.Parameter;
                    LookatTurn(TL.Obj, TL.RotationOffset);
                    // The tracking target and offset persist after the turn, so later frames keep
                    // facing this object.
                    LookAt = TL.Obj;
                    LaserLookAt = TL.Obj;
                    BaseOffset = TL.RotationOffset;
                    StayHorizontal = TL.StayHorizontal;
                    break;
                case TrixActionType.light:
                    // InternalBaseColour is set to the target at once, then Update overwrites it
                    // with the fading value until the half second is up.
                    ColourFrom = InternalBaseColour;
                    ColourTo = (Color)TA.Parameter;
                    ColourTransition = Time.time;
                    InternalBaseColour = (Color)TA.Parameter;
                    break;
                case TrixActionType.media:
                    {
                        // Show the image the user wants
                        AnimEngine.SetInteger("Projection", 2); // pull back the projection hologram
                        // Switches the hologram to image mode: the text and its plane are hidden,
                        // the image plane is shown and the UI canvas is hidden.
                        TextBackground.SetActive(true);
                        TextProjectionPlane.SetActive(false);
                        Text.SetActive(false);

                        ImagePlane.SetActive(true);
                        UICanvas.SetActive(false);

                        // The texture is loaded from Resources by path; a missing path yields
                        // null.
                        ImagePlane.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", Resources.Load((string)TA.Parameter) as Texture);
                        break;
                    }
                case TrixActionType.laserpointer: {
                        PointLaserPointerAt((GameObject)TA.Parameter);
                        break;
                    }
            }
            LastAction = TA.Typ;
        }

        // Continuous look-at tracking snaps the rotation toward LookAt every frame outside the
        // flight phase, using the same axis convention as LookatTurn. WasLooking starts one smooth
        // turn when tracking resumes after a flight.
        if (Travelling != TravelMode.travel && LookAt != null) {
            if (!WasLooking) {
                LookatTurn(LookAt, BaseOffset);
                WasLooking = true;
            }
            Vector3 Frwd = LookAt.transform.position - transform.position;
            if (StayHorizontal) {
                Frwd.y = 0f;
                Frwd.Normalize();
            }
            Vector3 Right = Vector3.Cross(Frwd, transform.up);
            Vector3 Every = Vector3.Cross(Frwd, Right);
            
            Quaternion Rot = Quaternion.LookRotation(Frwd, -Vector3.up);
            transform.rotation = Rot * Quaternion.Euler(180f, 0f, 0f) * BaseOffset;
        }
        else {
            WasLooking = false;
        }
    }

    public GameObject ImagePlane = null, UICanvas = null;
    /// <summary>
    /// Stopping the clip makes the next Update treat speech as finished and report it to Scenario.
    /// </summary>
    public void CancelSpeech() {
        if (Speech.isPlaying) {
            Speech.Stop();
        }
    }


    bool WasLooking = false;

    /// <summary>
    /// Loads the clip from Resources under Trix/Audio; if no clip is found, Speech is left
    /// unchanged.
    /// </summary>
    void PlayAudio(string s) {
        AudioClip aud = null;
        Object o = Resources.Load("Trix/Audio/" + s);
        if (o != null) {
            aud = (AudioClip)o;
            if (aud != null) {
                Speech.clip = aud;
                Speech.Play();
            }
        }
    }
}
