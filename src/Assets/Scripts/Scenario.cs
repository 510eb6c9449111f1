/*
 * Runs a step-by-step guided tutorial in a VR scene by walking a list of Step records by index.
 * Each step is set up once when it becomes current. It is then completed by a matching action
 * report, a shared-variable threshold, a key or rotation check, the end of its voice-over, or the
 * Enter key. Other code reaches the single active instance through static helpers that report
 * actions, query the current objective and edit the step list. Update handles teardown, the
 * loading of translated text and voice clips, new-step setup, completion polling and manual skips,
 * in that order. MoveToNextObjective is the only place the index advances: it undoes the finished
 * step's highlights, refuses to move while voice clips are loading, and never passes the last
 * step.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using System.IO;
using Valve.VR;

public class Scenario : MonoBehaviour {
    /// <summary>
    /// True while translated voice clips are still loading. MoveToNextObjective does nothing while
    /// it is set, so every advance waits for loading. Update clears it when there is no
    /// AudioSource, and Initialize clears it only for the duration of its skip loop.
    /// </summary>
    bool WaitingForAudio = true;

    /// <summary>
    /// Set in Start. Most static helpers read through it without a null check, so they must not run
    /// before this component's Start.
    /// </summary>
    public static Scenario Instance;
    
    /// <summary>
    /// Index into Steps of the step in progress. MoveToNextObjective raises it by one and stops at
    /// the last index. Initialize and CancelTutorial reset it to 0.
    /// </summary>
    public int CurrentStep;

    public Text Caption;
    public Text CaptionTitle;

    public AudioClip FailureIndicatorAudio;
    public GameObject FailureIndicatorBillboard;

    public Material HighlightMaterial;

    public GameObject IndicatorObject;

    public Teleport teleportSystem;
    public GameObject PlayerObject;

    /// <summary>
    /// Only stored and returned by pickUpItem, dropItem and heldItem; nothing else in this class
    /// reads it.
    /// </summary>
    public GameObject pickedUpItem;

    /// <summary>
    /// Becomes true once, on the first frame the translation manager reports loading complete.
    /// Until then voice clips are not collected and the captions are not refreshed.
    /// </summary>
    private bool TranslationsLoaded = false;
    public Translation TranslationManager;

    /// <summary>
    /// One tutorial step as edited in the inspector. Which fields matter depends on Style, and
    /// value, SV, Target and Action are read differently by different styles.
    /// </summary>
    [System.Serializable]
    public class Step {
        /// <summary>
        /// How the shared variable must compare with value to complete the step.
        /// ActionComplete(SharedVariable) checks it, and the skip paths in Initialize and Update
        /// force a passing value. For example, GreaterThan with value 2 is forced to 3.
        /// </summary>
        public enum Dependancy
        {
            NotDependant = 0,
            LessThan = 1,
            GreaterThan = 2,
            EqualTo = 3
        }

        public enum GeneratedType
        {
            Prefab = 0,
            RandomTarget = 1
        }

        /// <summary>
        /// Chooses what Update does when the step becomes current. description, KeyPress, Rotation,
        /// HighlightUI and HighlightImage queue a click-to-continue caption, ScriptStep queues its
        /// raw script, and EndOfTutorial ends the run. Every other non-end style with a Target gets
        /// highlight beacons.
        /// </summary>
        public enum StepType
        {
            interaction = 0,
            description = 1,
            ScriptStep = 2,
            KeyPress = 3,
            GeneratedTarget = 4,
            Rotation = 5,
            HighlightImage = 6,
            HighlightUI = 7,
            EndOfTutorial = 8
        }

        /// <summary>
        /// Translation lookup key, also matched by GetStepIndex. Initialize may prefix it with the
        /// step index and DumpDescriptions may append a number, and either change alters which
        /// translation is found.
        /// </summary>
        public string StepName;

        public string StepTitle;                            //used to name the step easily in the inspector
        public StepType Style;
        public AudioClip VO;                                //voice over clip, optional
        /// <summary>
        /// Pending translated voice clip. Update moves its clip into VO once it completes, and
        /// drops it on completion or failure.
        /// </summary>
        public Translation.ClipLoad CL;

        //Action knowledge
        public GameObject Target;                           //where the player's focus should be
        public string Action=string.Empty;                  //the action allowed (usually set in the event mananger to send the message, not hand coded in the inspector)

        //Variable tracking
        public SharedVariable SV;                           //have the player change this shared variable to do something (this requires the Event Manager to send a message to the Scenario Script)
        public Dependancy variableDependance;               //do we have to change it by a certain relative amount?
        /// <summary>
        /// Also reused as the hold setting for KeyPress steps and the maximum rotation for Rotation
        /// steps.
        /// </summary>
        public float value;                                 //the amount we have to change by (0, 1, or nothing)

        //activations
        public GameObject activatedObject;                  //activate this object
        public bool deactivateOnComplete;                   //do we need to deactivate it afterwards

        public GameObject objectivePoint;                   //where the player should be

        //indicator
        public bool hasIndicator = true;                    //does the player get an indicator above their head
        public string IndicatorText = string.Empty;         //what text does the indicator read
        public float IndicatorRotation;                     //how many degrees are we rotated?
        public float IndicatorScale = 1.0f;                 //How big does this indicator need to be
        public Vector3 IndicatorPosition = Vector3.zero;
        
        //Text
        public string Text = string.Empty;                  //Script text that appears in the UI

        /// <summary>
        /// When set, Update advances past the step as soon as MoveToNextObjective allows it.
        /// Because setup runs earlier in the same Update, the step's captions, beacons and locks
        /// are still applied once.
        /// </summary>
        public bool SkipThisStep;

        //script stuff
        public string ScriptStep;
        
        /// <summary>
        /// Copied into a fresh list on KeyCheck when the step starts, so KeyCheck never holds this
        /// step's own list.
        /// </summary>
        public List<KeyCode> WaitForKey;
        public KeyPressCheck.KeyPressType PressType;

        //generation
        public GeneratedType GenType;

        //user controls
        public bool LockControls;
        /// <summary>
        /// Copied into the static LockMouseWheel each time a step starts, just as LockControls sets
        /// LockKeyboard.
        /// </summary>
        public bool LockMouseWheel;

        //Highlights
        public Color HighlightColor;
        /// <summary>
        /// Name of the descendant searched for under the highlight root for HighlightImage; for
        /// HighlightUI it is passed to ToggleSet.SetColor instead.
        /// </summary>
        public string HighlightObjectName = string.Empty;
        /// <summary>
        /// For HighlightImage, search under Target and disable the ToggleSet while highlighted,
        /// rather than searching under the selected UI.
        /// </summary>
        public bool HighlightFromTarget;

        /// <summary>
        /// LockSelectedUI disables every Button under the selected HUD when the step starts, or
        /// re-enables them when false. LockUIButtons is copied into the static LockUI, and
        /// InteractLock goes to VEMouseUI.SetInteractLock.
        /// </summary>
        public bool LockSelectedUI;
        public bool LockUIButtons;
        public bool InteractLock;

        /// <summary>
        /// Only when this is false and ForceNext is also false does the queued waitforclick script
        /// get AllowNext="False".
        /// </summary>
        public bool UINext = true;
    }
    
    /// <summary>
    /// Ordered tutorial, indexed by CurrentStep and edited in place by the static Insert, Add and
    /// Clear helpers. Update indexes it with CurrentStep on many paths, so it must hold more than
    /// CurrentStep entries while this component runs.
    /// </summary>
    public List<Step> Steps = new List<Step>();

    /// <summary>
    /// Set by Initialize, StartScenario and each advance. Update runs the setup block once and then
    /// clears it.
    /// </summary>
    bool NewStep = true;

    /// <summary>
    /// Number of steps Initialize completes automatically. For example, 3 runs the completion
    /// routine on steps 0, 1 and 2 and leaves CurrentStep at 3.
    /// </summary>
    public int skipToStep;

    /// <summary>
    /// Which controller's touchpad Update watches for the return-to-objective gesture.
    /// </summary>
    public enum ReturnButton
    {
        LeftHand, RightHand, Both
    }

    public AudioSource Audio;
    public scriptindicator Indicator;

    public GameObject VRCamera;

    public bool DisableVoiceOver;

    public GameObject TeleportPointPrefab;
    /// <summary>
    /// Runtime copy of TeleportPointPrefab with its mesh hidden. Update moves it onto the current
    /// step's objectivePoint when the return gesture is made.
    /// </summary>
    GameObject ObjectivePoint;

    public ReturnButton ReturnToObjective = ReturnButton.RightHand;

    public bool DumpStepDescriptions;                                                   //this dumps the step names, titles and descriptions to C:\Builds\Steps.txt when the scenario is initialized.  You can then do things like make sure step descriptions are translatable

    public bool ForceNext = true;                                                       //tells the scenario whether or not to force users to click next to continue

    public bool AddStepNumbers;                                                         //this takes the name field in all the steps and puts the index in the list before them

    public GameObject LeftHandPoint;
    public GameObject RightHandPoint;
    public GameObject LeftHandGrab;
    public GameObject RightHandGrab;

    public KeyPressCheck KeyCheck;
    public RotateCheck RotCheck;

    /// <summary>
    /// Static, so they are shared and readable without an instance. Each new step overwrites them
    /// from its flags. CancelTutorial clears all three, and the end-of-tutorial teardown clears
    /// LockUI.
    /// </summary>
    public static bool LockKeyboard;
    public static bool LockMouseWheel;

    public static bool LockUI;

    /// <summary>
    /// Colour of the Image recoloured by the last HighlightImage step, restored by
    /// MoveToNextObjective. Only one is kept, so only one recoloured Image can be restored.
    /// </summary>
    Color oldColor;

    /// <summary>
    /// Resets to the first step, clears every static lock and re-enables buttons under the selected
    /// HUD. It then flags the end, so the next Update hides the script UI and disables this
    /// component. Initialize installs this as the UI's cancel action.
    /// </summary>
    public void CancelTutorial()
    {
        UnityEngine.Debug.Log("Cancelling Tutorial");
        CurrentStep = 0;
        LockKeyboard = false;
        LockMouseWheel = false;
        LockUI = false;
        UnityEngine.GameObject HUD = VEMouseUI.GetSelectedUI();

        if (HUD != null)
        {
            Button[] Buttons = HUD.GetComponentsInChildren<Button>();
            foreach (Button B in Buttons)
            {
                B.enabled = true;
            }
        }
        
        TutorialHasEnded = true;
        
    }

    public GameObject IndicatorPrefab;
    /// <summary>
    /// Single indicator reused by every highlight step. It is reparented onto each step's highlight
    /// root and hidden between steps.
    /// </summary>
    GameObject CurrentIndicator;
    
    /// <summary>
    /// Prepares a run: hooks up cancel, resets to step 0, creates the shared indicator and teleport
    /// marker, applies the list edits, then fast-forwards skipToStep steps. Numbering runs before
    /// the WaitForVO steps are removed, so numbers reflect positions in the full list. Because
    /// StepName is the translation key, numbering also changes which translations LoadTranslations
    /// finds.
    /// </summary>
    public void Initialize()
    {
        TutorialHasEnded = false;
        ScriptSystemNewUI UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        UI.ReadyButton(false);
        UI.CancelAction = CancelTutorial;
        this.NewStep = true;
        this.CurrentStep = 0;
        if (CurrentIndicator == null)
        {
            CurrentIndicator = GameObject.Instantiate(IndicatorPrefab);
            CurrentIndicator.GetComponent<Canvas>().overrideSorting = true;
            CurrentIndicator.SetActive(false);
        }
        WaitingForAudio = true;
        
        if (AddStepNumbers)
        {
            for (int i = 0; i < Steps.Count; i++)
            {
                // For example, step 3 named "Open valve" becomes "3. Open valve".
                Steps[i].StepName = i.ToString() + ". " + Steps[i].StepName;
            }
        }

        if (DisableVoiceOver)
        {
            // Action defaults to an empty string, so steps without an action are kept.
            Steps.RemoveAll(S => S.Action.CompareTo("WaitForVO") == 0);
        }

        if (DumpStepDescriptions)
        {
            DumpDescriptions();
        }

        if (TeleportPointPrefab != null)
        {
            ObjectivePoint = GameObject.Instantiate(TeleportPointPrefab);
            // The marker stays hidden; it is only positioned, never shown.
            ObjectivePoint.GetComponentInChildren<MeshRenderer>().enabled = false;            
        }

        this.Indicator = new scriptindicator();

        // Fast-forward: WaitingForAudio is cleared so MoveToNextObjective is not refused. Each
        // step's shared variable is forced to a passing value and notified, then the step is
        // advanced. The flag is set again afterwards, so normal steps wait for voice clips.
        if(skipToStep > CurrentStep)
        {
            WaitingForAudio = false;
            for(int i = 0; i < skipToStep; i++)
            {
                // NotDependant steps are advanced without touching any variable.
                switch (Steps[CurrentStep].variableDependance)
                {
                    case Step.Dependancy.GreaterThan:
                        Steps[CurrentStep].SV.SetValue(Steps[CurrentStep].value + 1f);
                        Steps[CurrentStep].SV.ForceNotify();
                        break;
                    case Step.Dependancy.LessThan:
                        Steps[CurrentStep].SV.SetValue(Steps[CurrentStep].value - 1f);
                        Steps[CurrentStep].SV.ForceNotify();
                        break;
                    case Step.Dependancy.EqualTo:
                        Steps[CurrentStep].SV.SetValue(Steps[CurrentStep].value);
                        Steps[CurrentStep].SV.ForceNotify();
                        break;
                }
                MoveToNextObjective();
            }
            WaitingForAudio = true;
        }
    }
    
    public void Start()
    {
        // Only registers the singleton. The indicator, teleport marker and skip handling come from
        // Initialize, which Start does not call.
        Scenario.Instance = this;
    }
    
    /// <summary>
    /// Cleans up the current step's activated object and interaction beacons, then empties the
    /// list. CurrentStep keeps its value.
    /// </summary>
    public static void ClearAllSteps()
    {
        int stepsNum = Scenario.Instance.CurrentStep;
        
        if(Scenario.Instance.Steps[stepsNum].Target != null)
        {
            if(Scenario.Instance.Steps[stepsNum].deactivateOnComplete)
                Scenario.Instance.Steps[stepsNum].activatedObject.SetActive(false);
            
            InteractionBeacon firstBeacon = Scenario.Instance.Steps[stepsNum].Target.GetComponent<InteractionBeacon>();
            GameObject.Destroy(firstBeacon);
            InteractionBeacon[] interactionBeacons = Scenario.Instance.Steps[stepsNum].Target.GetComponentsInChildren<InteractionBeacon>();
            foreach(InteractionBeacon iB in interactionBeacons)
                GameObject.Destroy(iB);
        }
        
        Scenario.Instance.Steps.Clear();
    }

    /// <summary>
    /// Plain List.Insert: index may equal Count to append, and any index outside 0..Count throws.
    /// </summary>
    public static void InsertStep(Step stp, int index)
    {
        Scenario.Instance.Steps.Insert(index, stp);
    }

    /// <summary>
    /// The new step takes afterStep's current index, so it lands directly in front of afterStep,
    /// which moves up one place. A step not in the list gives index -1, and Insert throws.
    /// </summary>
    public static void InsertStep(Step stp, Step afterStep)
    {
        int index = Scenario.Instance.Steps.IndexOf(afterStep);
        Scenario.Instance.Steps.Insert(index, stp);
    }

    /// <summary>
    /// Inserts in front of the first step whose Target and Action both match. With no match the
    /// index stays 0, so the step goes to the front of the list.
    /// </summary>
    public static void InsertStep(Step stp, GameObject FirstTarget, string FirstAction)
    {
        int index = 0;
        foreach (Step s in Scenario.Instance.Steps)
        {
            if(s.Target == FirstTarget && s.Action == FirstAction)
            {
                index = Scenario.Instance.Steps.IndexOf(s);
                break;
            }
            
        }
        Scenario.Instance.Steps.Insert(index, stp);
    }

    public static void AddStep(Step stp)
    {
        Scenario.Instance.Steps.Add(stp);
    }

    /// <summary>
    /// Re-enables the component and requests setup of the current step on the next Update; it does
    /// not reset CurrentStep.
    /// </summary>
    public static void StartScenario()
    {
        Scenario.Instance.enabled = true;
        Scenario.Instance.NewStep = true;
    }

    public static void pickUpItem(GameObject item)
    {
        Scenario.Instance.pickedUpItem = item;
    }

    public static void dropItem()
    {
        Scenario.Instance.pickedUpItem = null;
    }

    public static GameObject heldItem()
    {
        return Scenario.Instance.pickedUpItem;
    }

    /// <summary>
    /// True only for the exact Target object and Action string of the current step; the same action
    /// on a child object does not count.
    /// </summary>
    public static bool IsActionAllowed(GameObject G, string S)
    {
        int currentStep = Scenario.Instance.CurrentStep;
        
        if (G == Scenario.Instance.Steps[currentStep].Target
         && Scenario.Instance.Steps[currentStep].Action == S)
            return true;
        
        return false;
    }

    /// <summary>
    /// Returns null on an empty list rather than indexing it.
    /// </summary>
    public static GameObject getCurrentObjectiveObject()
    {
        int currentStep = Scenario.Instance.CurrentStep;
        if (Scenario.Instance.Steps.Count > 0)
            return Scenario.Instance.Steps[currentStep].Target;
        
        return null;
    }

    public static string getCurrentObjectiveAction()
    {
        int currentStep = Scenario.Instance.CurrentStep;
        if (Scenario.Instance.Steps.Count > 0)
            return Scenario.Instance.Steps[currentStep].Action;

        return null;
    }

    /// <summary>
    /// Matches on the action string alone, whatever object reported it, and ignores a mismatch.
    /// MoveToNextObjective may still refuse the advance while voice clips load.
    /// </summary>
    public static void ActionComplete(string S)
    {
        UnityEngine.Debug.Log("Action Complete Recieved: " + S);
        if (Scenario.Instance != null)
        {
            int currentStep = Scenario.Instance.CurrentStep;
            if (Scenario.Instance.Steps[currentStep].Action == S)
            {
                Scenario.Instance.MoveToNextObjective();
                UnityEngine.Debug.Log("Moving to next objective: " + S);
            }
        }

    }

    /// <summary>
    /// Both the reporting object and the action must match. A step with no Target ignores this
    /// overload entirely, even when the action matches.
    /// </summary>
    public static void ActionComplete(GameObject G, string S)
    {
        int currentStep = Scenario.Instance.CurrentStep;
        if (Scenario.Instance.Steps[currentStep].Target != null)
        {
            UnityEngine.Debug.Log("Action Completed: " + G.name + " - " + S + " - Expected: " + Scenario.Instance.Steps[currentStep].Target.name + " - " + Scenario.Instance.Steps[currentStep].Action);

            if (Scenario.Instance.Steps[currentStep].Target == G
             && Scenario.Instance.Steps[currentStep].Action == S)
            {
                UnityEngine.Debug.Log("Objective Completed");
                Scenario.Instance.MoveToNextObjective();
            }
        }
    }

    /// <summary>
    /// The variable must be the same SharedVariable object the step holds. For example, LessThan
    /// with value 5 completes at 4.9 but not at 5, and EqualTo needs exact float equality.
    /// </summary>
    public static void ActionComplete(SharedVariable sV)
    {
        int currentStep = Scenario.Instance.CurrentStep;
        if (Scenario.Instance.Steps[currentStep].SV == sV)
        {            
            bool completed = false;
            
            switch (Scenario.Instance.Steps[currentStep].variableDependance)
            {
                case Step.Dependancy.NotDependant:
                    completed = true;
                    break;
                case Step.Dependancy.LessThan:
                    if (Scenario.Instance.Steps[currentStep].SV.AsFloat<Scenario.Instance.Steps[currentStep].value)
                        completed = true;
                    break;
                case Step.Dependancy.GreaterThan:
                    if (Scenario.Instance.Steps[currentStep].SV.AsFloat > Scenario.Instance.Steps[currentStep].value)
                        completed = true;
                    break;
                case Step.Dependancy.EqualTo:
                    if (Scenario.Instance.Steps[currentStep].SV.AsFloat == Scenario.Instance.Steps[currentStep].value)
                        completed = true;
                    break;
            }
            
            if (completed)
                Scenario.Instance.MoveToNextObjective();
        }
    }

    public static Material GetHighlightMaterial()
    {
        return Scenario.Instance.HighlightMaterial;
    }

    public static GameObject GetIndicatorObject()
    {
        return Scenario.Instance.IndicatorObject;
    }

    /// <summary>
    /// Set by CancelTutorial or by an EndOfTutorial step. Update tears down on the following frame
    /// and clears it.
    /// </summary>
    bool TutorialHasEnded = false;
    
    public static GameObject GetVRCamera()
    {
        if (Scenario.Instance != null)
            return Scenario.Instance.VRCamera;

        return null;
    }

    /// <summary>
    /// Per frame: end-of-run teardown, voice and translation loading, the return-to-objective
    /// gesture, shared-variable polling, voice-over completion, one-time new-step setup, then
    /// manual skip and voice replay. Setup runs before the skip check, so a step flagged
    /// SkipThisStep is still set up before it is passed.
    /// </summary>
    void Update()
    {
        // Teardown returns early and disables this component, so nothing below runs on that frame.
        if (TutorialHasEnded)
        {
            LockUI = false;
            VEMouseUI.SetInteractLock(false);
            GameObject UI = GameObject.Find("ScriptUI");
            if (UI != null && UI.activeSelf)
                UI.SetActive(false);

            TutorialHasEnded = false;
            this.enabled = false;
            return;
        }

        // With no AudioSource there is nothing to wait for, which unblocks MoveToNextObjective.
        if (WaitingForAudio && Audio == null)
        {
            WaitingForAudio = false;
        }

        // Translations overwrite titles, texts and clip loads once. The captions are refreshed
        // because the current step's text may have just changed.
        if (TranslationsLoaded != true)
        {
            if (TranslationManager != null)
            {
                if (TranslationManager.LoadingComplete == true)
                {
                    LoadTranslations();

                    this.TranslationsLoaded = true;

                    if (Caption != null)
                    {
                        Caption.text = Steps[CurrentStep].Text;
                    }
                    if (CaptionTitle != null)
                    {
                        CaptionTitle.text = Steps[CurrentStep].StepTitle;
                        UnityEngine.Debug.Log("Set Caption Title to " + Steps[CurrentStep].StepTitle);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("Failed to set Caption Title to " + Steps[CurrentStep].StepTitle);
                    }
                }
            }
        }

        // Scans every step: a step with no VO but a pending clip load keeps the flag set, a
        // completed load becomes its VO, and a failed load is dropped. When a scan finds nothing
        // pending, the current step's voice-over starts unless voice-over is disabled.
        if (Audio != null && WaitingForAudio == true && TranslationsLoaded == true)
        {
            WaitingForAudio = false;
            foreach(Step S in Steps)
            {
                if(S.VO == null)
                {
                    if(S.CL != null)
                    {                        
                        // Set even when the load completes on this frame, so the clip only starts
                        // after the next frame's scan finds nothing pending.
                        WaitingForAudio = true;
                        
                        if (S.CL.State == Translation.ClipLoad.ClipState.complete)
                        {                            
                                S.VO = S.CL.Clip;

                                S.CL = null;

                                UnityEngine.Debug.Log("Successfully loaded AudioClip for " + S.StepName);
                        }
                        else if (S.CL.State == Translation.ClipLoad.ClipState.failed)
                        {
                            UnityEngine.Debug.Log("Error: Audio Clip for " + S.StepName + " failed to load");
                            S.CL = null;
                        }
                    }
                }
            }

            if (WaitingForAudio == false && Audio != null)
            {
                if (Steps[CurrentStep].VO != null)
                {
                    if (!DisableVoiceOver)
                    {
                        Audio.clip = Steps[CurrentStep].VO;
                        Audio.Play();
                    }
                }
            }
        }

        // Return-to-objective: a touchpad press on the chosen hand's controller with its vertical
        // axis below -0.3 (-0.5 counts, -0.2 does not) turns the player toward the step's
        // objective point and moves the marker there.
        if (Steps.Count > 0)
            if (Steps[CurrentStep].objectivePoint != null)
            {
                SteamVR_Controller.Device leftController = null;
                SteamVR_Controller.Device rightController = null;
                if (ReturnToObjective == ReturnButton.LeftHand || ReturnToObjective == ReturnButton.Both)
                {
                    // hands[0] is read for the left choice and hands[1] for the right.
                    leftController = PlayerObject.GetComponent<Player>().hands[0].controller;
                }

                if (ReturnToObjective == ReturnButton.RightHand || ReturnToObjective == ReturnButton.Both)
                {
                    rightController = PlayerObject.GetComponent<Player>().hands[1].controller;
                }

                if ((leftController != null && leftController.GetPressDown(SteamVR_Controller.ButtonMask.Touchpad) && leftController.GetAxis(EVRButtonId.k_EButton_Axis0).y < -.3f) ||
                    (rightController != null && rightController.GetPressDown(SteamVR_Controller.ButtonMask.Touchpad) && rightController.GetAxis(EVRButtonId.k_EButton_Axis0).y < -.3f))
                {
                    // For Observe and WaitForTeleport steps the gesture itself completes the step,
                    // so the objective point used below may be the next step's.
                    if (Steps[CurrentStep].Action == "Observe" || Steps[CurrentStep].Action == "WaitForTeleport")
                    {
                        MoveToNextObjective();
                    }

                    if (Steps[CurrentStep].objectivePoint != null)
                    {
                        Vector3 rotation = UnityEngine.Camera.main.transform.rotation.eulerAngles;
                        Vector3 destRotation = Steps[CurrentStep].objectivePoint.transform.rotation.eulerAngles;


                        // Turns the player by the yaw difference. For example, camera yaw 30 and
                        // objective yaw 90 rotate the player by 60, so the view faces the
                        // objective's direction.
                        PlayerObject.transform.Rotate(0f, destRotation.y - rotation.y, 0f);
                        ObjectivePoint.transform.position = Steps[CurrentStep].objectivePoint.transform.position;
                        ObjectivePoint.transform.rotation = Steps[CurrentStep].objectivePoint.transform.rotation;
                    }
                }
            }

        // Threshold steps with a Target are polled every frame, so they complete even if the
        // variable changes without a notification.
        if (Steps.Count > 0)
        {                    
            if(Steps[CurrentStep].Target != null)
                if(Steps[CurrentStep].SV != null)
                    if(Steps[CurrentStep].variableDependance != Step.Dependancy.NotDependant)                
                        Scenario.ActionComplete(Steps[CurrentStep].SV);
        }

        // WaitForVO steps end once the clip has stopped playing.
        if (Audio != null && Audio.clip != null)
            if (Steps[CurrentStep].Action.CompareTo("WaitForVO") == 0)
            {
                if (!Audio.isPlaying)
                    this.MoveToNextObjective();
            }
        
        // An empty list disables the component.
        if(Steps.Count == 0)
            Scenario.Instance.enabled = false;

        // One-time setup for the step that just became current.
        if (NewStep)
        {
            if (Steps.Count > 0)
            {
                if (CurrentIndicator != null)
                {
                    CurrentIndicator.SetActive(false);
                }
                else
                {
                    CurrentIndicator = GameObject.Instantiate(IndicatorPrefab);
                    CurrentIndicator.GetComponent<Canvas>().overrideSorting = true;
                    CurrentIndicator.SetActive(false);
                }

                // A step with LockSelectedUI disables every Button under the selected HUD; any
                // other step re-enables them.
                UnityEngine.GameObject HUD = VEMouseUI.GetSelectedUI();
                if (HUD != null)
                {
                    Button[] Buttons = HUD.GetComponentsInChildren<Button>();
                    if (Steps[CurrentStep].LockSelectedUI)
                    {
                        foreach (Button B in Buttons)
                        {
                            B.enabled = false;
                        }
                    }
                    else
                    {
                        foreach (Button B in Buttons)
                        {
                            B.enabled = true;
                        }
                    }
                }

                LockUI = Steps[CurrentStep].LockUIButtons;
                VEMouseUI.SetInteractLock(Steps[CurrentStep].InteractLock);

                if (Steps[CurrentStep].Style != Step.StepType.EndOfTutorial)
                {
                    // Colours the named toggle through ToggleSet and pins the shared indicator to
                    // Target. MoveToNextObjective later sets the toggle back to half-transparent
                    // white.
                    if (Steps[CurrentStep].Style == Step.StepType.HighlightUI)
                    {
                        ToggleSet S = GameObject.FindObjectOfType<ToggleSet>();

                        S.SetColor(Steps[CurrentStep].HighlightObjectName, Steps[CurrentStep].HighlightColor);


                        if (Steps[CurrentStep].hasIndicator)
                        {

                            CurrentIndicator.SetActive(true);
                            UnityEngine.Debug.Log(Steps[CurrentStep].Target.name + " , " + Steps[CurrentStep].Target.transform.name);
                            CurrentIndicator.transform.SetParent(Steps[CurrentStep].Target.transform);

                            CurrentIndicator.GetComponent<Canvas>().overrideSorting = true;

                            // The position is reset, then set as anchoredPosition3D under the new
                            // parent, so IndicatorPosition is an offset within the target.
                            CurrentIndicator.transform.position = Vector3.zero;
                            RectTransform ER = CurrentIndicator.GetComponent<RectTransform>();
                            ER.anchoredPosition3D = Steps[CurrentStep].IndicatorPosition;
                            ER.localScale = Vector3.one * Steps[CurrentStep].IndicatorScale;

                            float rot = Steps[CurrentStep].IndicatorRotation;
                            ER.localRotation = Quaternion.Euler(new Vector3(0f, 0f, rot));

                            //Text Fix
                            Text ET = ER.GetComponentInChildren<Text>();

                            RectTransform ET_RT = ET.GetComponent<RectTransform>();

                            // Counter-rotates the label so it stays level. With IndicatorRotation
                            // 30 and the parent's world z at 10, the indicator's world z is 40 and
                            // the label gets local z -40, a net 0 while all rotations are about z
                            // alone.
                            float y = 0f, x = 0f;

                            float z = 0 - rot;

                            z = z - CurrentIndicator.transform.parent.transform.rotation.eulerAngles.z;

                            ET_RT.localRotation = Quaternion.Euler(new Vector3(y, x, z));

                            // An empty IndicatorText falls back to the default label.
                            if (Steps[CurrentStep].IndicatorText != string.Empty)
                                ET.text = Steps[CurrentStep].IndicatorText;
                            else
                                ET.text = "HERE";
                        }

                        // The caption is queued as a waitforclick script carrying the step text.
                        string ignoreNext = string.Empty;
                        if (!Steps[CurrentStep].UINext && !ForceNext)
                            ignoreNext = "AllowNext=\"False\"";

                        ScriptQueue.AddScript("<waitforclick Caption=\"" + Steps[CurrentStep].Text + "\" " + ignoreNext + " />");
                    }
                    else if (Steps[CurrentStep].Style == Step.StepType.HighlightImage)
                    {
                        // Recolours one Image for this step, found under Target (with the
                        // ToggleSet disabled) or under the currently selected UI. It takes the
                        // first descendant named HighlightObjectName, or the root itself if none
                        // matches.
                        GameObject HighlightPlaceHolder;
                        if (Steps[CurrentStep].HighlightFromTarget)
                        {
                            HighlightPlaceHolder = Steps[CurrentStep].Target;
                            ToggleSet S = GameObject.FindObjectOfType<ToggleSet>();
                            S.enabled = false;
                        }
                        else
                        {
                            HighlightPlaceHolder = VEMouseUI.GetSelectedUI();
                        }
                        if (HighlightPlaceHolder != null)
                        {
                            Transform[] Ts = HighlightPlaceHolder.transform.GetComponentsInChildren<Transform>();
                            foreach (Transform T in Ts)
                            {
                                if (T.name == Steps[CurrentStep].HighlightObjectName)
                                {
                                    HighlightPlaceHolder = T.gameObject;
                                    break;
                                }
                            }

                            UnityEngine.UI.Image I = HighlightPlaceHolder.GetComponentInChildren<UnityEngine.UI.Image>();
                            // Saved so MoveToNextObjective can restore it. Because that method
                            // repeats this lookup, the selected UI must be unchanged when the step
                            // completes, or a different Image gets the colour.
                            oldColor = I.color;

                            I.color = Steps[CurrentStep].HighlightColor;

                            if (Steps[CurrentStep].hasIndicator)
                            {

                                CurrentIndicator.SetActive(true);
                                CurrentIndicator.transform.SetParent(HighlightPlaceHolder.transform);
                                CurrentIndicator.GetComponent<Canvas>().overrideSorting = true;

                                CurrentIndicator.transform.position = Vector3.zero;
                                RectTransform ER = CurrentIndicator.GetComponent<RectTransform>();
                                ER.anchoredPosition3D = Steps[CurrentStep].IndicatorPosition;
                                ER.localScale = Vector3.one * Steps[CurrentStep].IndicatorScale;

                                float rot = Steps[CurrentStep].IndicatorRotation;
                                ER.localRotation = Quaternion.Euler(new Vector3(0f, 0f, rot));

                                //Text Fix
                                Text ET = ER.GetComponentInChildren<Text>();

                                RectTransform ET_RT = ET.GetComponent<RectTransform>();

                                float y = 0f, x = 0f;

                                float z = 0 - rot;

                                z = z - CurrentIndicator.transform.parent.transform.rotation.eulerAngles.z;

                                ET_RT.localRotation = Quaternion.Euler(new Vector3(y, x, z));

                                if (Steps[CurrentStep].IndicatorText != string.Empty)
                                    ET.text = Steps[CurrentStep].IndicatorText;
                                else
                                    ET.text = "HERE";
                            }
                        }

                        string ignoreNext = string.Empty;
                        if (!Steps[CurrentStep].UINext && !ForceNext)
                            ignoreNext = "AllowNext=\"False\"";

                        ScriptQueue.AddScript("<waitforclick Caption=\"" + Steps[CurrentStep].Text + "\" " + ignoreNext + " />");
                    }
                    else if (Steps[CurrentStep].Target != null)
                    {
                        if (Steps[CurrentStep].Target != null)
                        {
                            if (Steps[CurrentStep].activatedObject != null)
                            {
                                if (!Steps[CurrentStep].activatedObject.activeSelf)
                                {
                                    Steps[CurrentStep].activatedObject.SetActive(true);
                                }
                            }

                            MeshFilter[] Ms = Steps[CurrentStep].Target.GetComponentsInChildren<MeshFilter>();
                            // A Target with no meshes gets a copy of IndicatorObject placed at and
                            // parented to it. The mesh search is then repeated, so the copy's
                            // meshes receive beacons.
                            if (Steps[CurrentStep].Target.GetComponent<MeshFilter>() == null && Ms.Length <= 0)
                            {
                                GameObject IndicatorCopy = GameObject.Instantiate(IndicatorObject);

                                IndicatorCopy.transform.position = Steps[CurrentStep].Target.transform.position;

                                IndicatorCopy.transform.SetParent(Steps[CurrentStep].Target.transform);

                                IndicatorCopy.GetComponent<Canvas>().overrideSorting = true;

                                Canvas C = IndicatorCopy.GetComponent<Canvas>();

                                if (C != null)
                                {
                                    C.overrideSorting = true;
                                }

                                Ms = Steps[CurrentStep].Target.GetComponentsInChildren<MeshFilter>();
                            }

                            if (Ms.Length > 0)
                            {
                                foreach (MeshFilter M in Ms)
                                {
                                    InteractionBeacon IB = M.gameObject.AddComponent<InteractionBeacon>();
                                    IB.Highlight = HighlightMaterial;
                                    IB.Active = true;
                                }
                            }
                        }
                    }
                    
                    // ScriptStep hands its raw script to ScriptQueue unchanged.
                    if (Steps[CurrentStep].Style == Step.StepType.ScriptStep)
                    {
                        ScriptQueue.AddScript(Steps[CurrentStep].ScriptStep);
                    }

                    // Arms KeyCheck with this step's keys, press type, hold value and the action
                    // name it is given.
                    if (Steps[CurrentStep].Style == Step.StepType.KeyPress)
                    {
                        this.KeyCheck.enabled = true;
                        this.KeyCheck.CheckType = Steps[CurrentStep].PressType;
                        this.KeyCheck.Hold = Steps[CurrentStep].value;

                        this.KeyCheck.WaitForKey = new List<KeyCode>();
                        foreach (KeyCode K in Steps[CurrentStep].WaitForKey)
                        {
                            this.KeyCheck.WaitForKey.Add(K);
                        }

                        this.KeyCheck.ActionComplete = Steps[CurrentStep].Action;

                        string ignoreNext = string.Empty;
                        if (!Steps[CurrentStep].UINext && !ForceNext)
                            ignoreNext = "AllowNext=\"False\"";

                        ScriptQueue.AddScript("<waitforclick Caption=\"" + Steps[CurrentStep].Text + "\" " + ignoreNext + " />");
                    }
                    
                    // Arms RotCheck from the main camera's current rotation, using value as the
                    // maximum rotation and the step's action name.
                    if (Steps[CurrentStep].Style == Step.StepType.Rotation)
                    {
                        this.RotCheck.enabled = true;
                        this.RotCheck.BeginRotation = UnityEngine.Camera.main.transform.rotation;


                        this.RotCheck.RotateObject = UnityEngine.Camera.main.gameObject;

                        this.RotCheck.MaxRotate = Steps[CurrentStep].value;

                        this.RotCheck.ActionComplete = Steps[CurrentStep].Action;

                        string ignoreNext = string.Empty;
                        if (!Steps[CurrentStep].UINext && !ForceNext)
                            ignoreNext = "AllowNext=\"False\"";

                        ScriptQueue.AddScript("<waitforclick Caption=\"" + Steps[CurrentStep].Text + "\" " + ignoreNext + " />");
                    }

                    if(Steps[CurrentStep].Style == Step.StepType.description)
                    {
                        string ignoreNext = string.Empty;
                        if (!Steps[CurrentStep].UINext && !ForceNext)
                            ignoreNext = "AllowNext=\"False\"";

                        ScriptQueue.AddScript("<waitforclick Caption=\"" + Steps[CurrentStep].Text + "\" " + ignoreNext + " />");
                    }
                }
                else
                {
                    // Presses the UI's next button and flags the end; the following Update hides
                    // ScriptUI and disables this component.
                    UnityEngine.Debug.Log("End of Tutorial, disabling ScriptUI");
                    ScriptSystemNewUI UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
                    UI.NextButtonPressed();
                    TutorialHasEnded = true;
                }

                // Keyboard and mouse-wheel locks are recomputed for every step, so a lock lasts
                // only while consecutive steps request it.
                if(Steps[CurrentStep].LockControls)
                {
                    LockKeyboard = true;
                }
                else
                {
                    LockKeyboard = false;
                }

                if(Steps[CurrentStep].LockMouseWheel)
                {
                    LockMouseWheel = true;
                }
                else
                {
                    LockMouseWheel = false;
                }

                // Only assigns the clip to an AudioSource on the main camera, adding one if
                // missing; playback goes through the Audio field.
                if (Steps[CurrentStep].VO != null)
                {
                    UnityEngine.Camera C = UnityEngine.Camera.main;
                    AudioSource source = C.gameObject.GetComponent<AudioSource>();

                    if (source == null)
                        source = C.gameObject.AddComponent<AudioSource>();

                    source.clip = Steps[CurrentStep].VO;
                }

                // Cleared so setup runs once; the next advance sets it again.
                NewStep = false;
            }
        }

        // Manual or automatic skip, triggered by Enter, SkipThisStep, or a WaitForVO step while
        // voice-over is disabled. As in Initialize, the shared variable is forced to a passing
        // value before advancing.
        if (Steps[CurrentStep] != null)
            if (Input.GetKeyDown(KeyCode.Return) || Steps[CurrentStep].SkipThisStep || (Steps[CurrentStep].Action.CompareTo("WaitForVO") == 0 && DisableVoiceOver))
            {
                // With voice-over disabled the loading wait is dropped, so the advance is not
                // refused.
                if (DisableVoiceOver)
                {
                    this.WaitingForAudio = false;
                }
                switch (Steps[CurrentStep].variableDependance)
                {

                    case Step.Dependancy.GreaterThan:
                        Steps[CurrentStep].SV.SetValue(Steps[CurrentStep].value + 1f);
                        Steps[CurrentStep].SV.ForceNotify();

                        break;
                    case Step.Dependancy.LessThan:
                        Steps[CurrentStep].SV.SetValue(Steps[CurrentStep].value - 1f);
                        Steps[CurrentStep].SV.ForceNotify();

                        break;
                    case Step.Dependancy.EqualTo:
                        Steps[CurrentStep].SV.SetValue(Steps[CurrentStep].value);
                        Steps[CurrentStep].SV.ForceNotify();

                        break;
                }
                MoveToNextObjective();
            }

        // Space replays the current step's voice-over through Audio.
        if (Audio != null)
            if (Steps[CurrentStep] != null)
                if (Steps[CurrentStep].VO != null)
                    if (Input.GetKeyDown(KeyCode.Space))
                    {
                        this.Audio.clip = Steps[CurrentStep].VO;
                        Audio.Play();
                    }
    }

    /// <summary>
    /// Completes the current step. It refuses while voice clips load or on an EndOfTutorial step,
    /// and otherwise undoes style-specific highlighting, hides the indicator, cleans up Target,
    /// advances, and shows the new step's voice-over and captions. On the last step the index stays
    /// put and the indicator and beacons are left in place; only the highlight undo and the refresh
    /// of that same step run.
    /// </summary>
    void MoveToNextObjective()
    {
        if (Steps[CurrentStep].Style != Step.StepType.EndOfTutorial)
        {            
            UnityEngine.Debug.Log("WaitingForAudio: " + WaitingForAudio);
            if (WaitingForAudio == false)
            {
                if (Steps[CurrentStep].Style == Step.StepType.HighlightUI)
                {
                    ToggleSet S = GameObject.FindObjectOfType<ToggleSet>();

                    // Half-transparent white.
                    S.SetColor(Steps[CurrentStep].HighlightObjectName, new Color(1f,1f,1f,0.5f));
                }

                if (Steps[CurrentStep].Style == Step.StepType.KeyPress)
                {
                    ScriptSystemNewUI UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();

                    // KeyPress steps hide the script UI panel on completion.
                    UI.UI.SetActive(false);
                }

                // Repeats the setup lookup to find the same Image and restore oldColor,
                // re-enabling the ToggleSet when it was disabled.
                if (Steps[CurrentStep].Style == Step.StepType.HighlightImage)
                {
                    GameObject HighlightPlaceHolder;
                    if (Steps[CurrentStep].HighlightFromTarget)
                    {
                        HighlightPlaceHolder = Steps[CurrentStep].Target;
                        ToggleSet S = GameObject.FindObjectOfType<ToggleSet>();
                        S.enabled = true;
                    }
                    else
                    {
                        HighlightPlaceHolder = VEMouseUI.GetSelectedUI();
                    }

                    if (HighlightPlaceHolder != null)
                    {
                        Transform[] Ts = HighlightPlaceHolder.transform.GetComponentsInChildren<Transform>();
                        foreach (Transform T in Ts)
                        {
                            if (T.name == Steps[CurrentStep].HighlightObjectName)
                            {
                                HighlightPlaceHolder = T.gameObject;
                                break;
                            }
                        }

                        UnityEngine.UI.Image I = HighlightPlaceHolder.GetComponentInChildren<UnityEngine.UI.Image>();

                        I.color = oldColor;
                    }
                }

                if (Steps.Count > 0)
                {
                    if (CurrentStep < Steps.Count - 1)
                    {
                        // The indicator is hidden only when the finished step used one.
                        if (Steps[CurrentStep].hasIndicator)
                        {
                            if (CurrentIndicator != null)
                                if (CurrentIndicator.activeSelf)
                                    CurrentIndicator.SetActive(false);

                        }
                        
                        if (Steps[CurrentStep].Target != null)
                        {
                            // Beacons are destroyed on Target and all its descendants, matching
                            // the ones added during setup.
                            if (Steps[CurrentStep].deactivateOnComplete)
                                Steps[CurrentStep].activatedObject.SetActive(false);

                            InteractionBeacon firstBeacon = Steps[CurrentStep].Target.GetComponent<InteractionBeacon>();
                            GameObject.Destroy(firstBeacon);
                            InteractionBeacon[] interactionBeacons = Steps[CurrentStep].Target.GetComponentsInChildren<InteractionBeacon>();
                            foreach (InteractionBeacon iB in interactionBeacons)
                                GameObject.Destroy(iB);
                        }
                        
                        this.CurrentStep++;
                        NewStep = true;
                    }
                }
                

                // Starts the new step's voice-over and shows its text.
                if (CurrentStep < Steps.Count)
                {
                    if (Audio != null && Steps[CurrentStep].VO != null)
                    {
                        if (!DisableVoiceOver)
                        {
                            Audio.clip = Steps[CurrentStep].VO;
                            Audio.Play();
                        }
                    }

                    if (Caption != null)
                    {
                        Caption.text = Steps[CurrentStep].Text;
                    }
                    if (CaptionTitle != null)
                    {
                        CaptionTitle.text = Steps[CurrentStep].StepTitle;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces the title, text and clip load of each step that has a translation under its
    /// StepName; other steps keep their inspector values. Update calls it once, when loading
    /// completes.
    /// </summary>
    public void LoadTranslations()
    {
        foreach (Step S in Steps)
        {
            Translation.TranslatedItem i = TranslationManager.Get(S.StepName);
            if (i != null)
            {
                UnityEngine.Debug.Log("Found Translation: " + i.Name);
                S.StepTitle = i.Title;
                S.Text = i.Description;
                S.CL = i.GetAudioClip();
            }
        }
    }
    
    /// <summary>
    /// Returns the index of the first step whose StepName appears anywhere inside the given string,
    /// or -1. For example, "3. Open valve" matches a step named "Open valve", so a short name can
    /// shadow later ones.
    /// </summary>
    public static int GetStepIndex(string StepName)
    {
        foreach (Step S in Scenario.Instance.Steps)
        {
            UnityEngine.Debug.Log("Comparing " + S.StepName + " to " + StepName);
            if (StepName.Contains(S.StepName))
            {
                UnityEngine.Debug.Log("Thats it!");
                return Scenario.Instance.Steps.IndexOf(S);
            }
            else
            {
                UnityEngine.Debug.Log("Not it");
            }
        }

        return -1;
    }

    /// <summary>
    /// Direct index with no range check, as in SetStepDescription.
    /// </summary>
    public static void SetStepTitle(int index, string StepTitle)
    {
        Scenario.Instance.Steps[index].StepTitle = StepTitle;
    }

    public static void SetStepDescription(int index, string StepDescription)
    {
        Scenario.Instance.Steps[index].Text = StepDescription;
    }

    /// <summary>
    /// Calls Cleanup on the scriptindicator that Initialize creates.
    /// </summary>
    public static void RemoveIndicator(GameObject associatedObject)
    {
        Scenario.Instance.Indicator.Cleanup();
    }

    /// <summary>
    /// Makes step names non-empty and unique, then writes each non-skipped step as a colon-prefixed
    /// name line, its title, its text and a blank line. The renaming also changes the keys
    /// LoadTranslations looks up.
    /// </summary>
    public void DumpDescriptions()
    {
        Dictionary<string, int> Nums = new Dictionary<string, int>();
        //Assign step names to all unnamed steps
        foreach (Step S in Steps)
        {
            if(string.IsNullOrEmpty(S.StepName))
            {
                S.StepName = S.StepTitle;
            }
        }

        //Find all duplicates and add numbers to these steps
        for (int i = 0; i < Steps.Count; i++)
        {
            // For names A, A, A, the first pass renames the second to A1. Since A is now counted,
            // the third becomes A2, and the first keeps its name.
            for (int j = i; j < Steps.Count; j++)
            {
                if (Nums.ContainsKey(Steps[j].StepName))
                {
                    Nums[Steps[j].StepName] = Nums[Steps[j].StepName] + 1;
                    Steps[j].StepName = Steps[j].StepName + Nums[Steps[j].StepName].ToString();
                }
                else
                {
                    if (Steps[j].StepName == Steps[i].StepName && j != i)
                    {
                        Nums.Add(Steps[j].StepName, 1);
                        Steps[j].StepName = Steps[j].StepName + Nums[Steps[j].StepName].ToString();
                    }
                }
            }
        }
        
        // Overwrites the file on each call; the writer is closed after the last step.
        StreamWriter writer = new StreamWriter(@"C:\Builds\Steps.txt");
        foreach(Step S in Steps)
        {
            if (!S.SkipThisStep)
            {
                if (string.IsNullOrEmpty(S.StepName))
                {
                    writer.WriteLine(":" + S.StepTitle);
                }
                else
                {
                    writer.WriteLine(":" +S.StepName);
                }
                writer.WriteLine(S.StepTitle);
                writer.WriteLine(S.Text);
                writer.WriteLine(string.Empty);
            }
        }
        writer.Close();        
    }
    
    /// <summary>
    /// Picks one of four hand objects by side and pose.
    /// </summary>
    public static GameObject GetHand(bool leftHand, bool pointing)
    {
        if (leftHand)
        {
            if (pointing)
                return Scenario.Instance.LeftHandPoint;
            else
                return Scenario.Instance.LeftHandGrab;
        }
        else
        {
            if (pointing)
                return Scenario.Instance.RightHandPoint;
            else
                return Scenario.Instance.RightHandGrab;
        }
    }
}
