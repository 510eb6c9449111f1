/*
 * Defines the step types a script runs; each is a ScriptStep subclass whose public fields carry
 * its parameters as text or numbers. Begin starts a step. Instant steps call Finished inside
 * Begin, while timed or waiting steps set a state such as blocking or persistent and poll in
 * OnUpdate until they call Finished. Skip jumps an animated step to its end, and Cleanup puts back
 * what the step changed. Targets are found through VEAssetHierarchy.Find or through the parent
 * script's lookups, and a missing asset is reported to AlarmManager. StandaloneScriptPoint runs a
 * single step on its own GameObject, which pumps OnUpdate each frame and destroys itself once the
 * step stops or finishes.
 */
using UnityEngine;
using System;

/// <summary>
/// Put your substeps in here for automatic reflection (sub steps are steps, which only run after their parents have finished)
/// </summary>
public class activate : ScriptStep
{
    public string Target = string.Empty;

    public override void Begin()
    {
        // The asset is looked up through VEAssetHierarchy, not the parent script; a missing asset
        // raises a minor alarm and the step still finishes.
        GameObject GO = VEAssetHierarchy.Find(Target);

        if (GO == null)
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);        
        else
            GO.SetActive(true);
        Finished();
    }
}

public class scriptunhide : ScriptStep
{
    public string Target = string.Empty;
    public string IncludeChildren = "yes";

    public override void Begin()
    {
        GameObject GO = VEAssetHierarchy.Find(Target);

        if (GO == null)
        {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Finished();
            return;
        }

        //This seems like it needs to be concurrent
        ShaderHistory.Show(Parent.gameObject, Parent, true, 1);
        // With children included, each Renderer under the asset is passed to ShaderHistory on its
        // own, so objects that have no Renderer are left alone; otherwise only the asset itself is
        // passed.
        if (BoolActive(IncludeChildren))
        {
            Renderer[] RS = GO.GetComponentsInChildren<Renderer>();

            foreach (Renderer R in RS)
            {
                ShaderHistory.Show(R.gameObject, Parent, true, 1);
            }
        }
        else
        {
            ShaderHistory.Show(GO, Parent, true, 1);
        }


        Finished();
    }
}

public class scripthide : ScriptStep
{
    public string Target = string.Empty;
    public string IncludeChildren = "yes";

    public override void Begin()
    {
        GameObject GO = VEAssetHierarchy.Find(Target);

        if (GO == null)
        {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Finished();
            return;
        }

        bool incc = BoolActive(IncludeChildren);


        // Mirrors scriptunhide, but calls ShaderHistory.Hide with its own priority value.
        if (BoolActive(IncludeChildren))
        {
            Renderer[] RS = GO.GetComponentsInChildren<Renderer>();

            foreach (Renderer R in RS)
            {
                ShaderHistory.Hide(R.gameObject, Parent, true, 900);
            }
        }
        else
        {
            ShaderHistory.Hide(GO, Parent, true, 900);
        }

        Finished();
    }
}

public class cameralookat : ScriptStep
{
    public string Target;
    Quaternion Start;
    Quaternion End;
    float StartTime;
    Camera Cam;
    public float Timing = 2;

    #region implemented abstract members of ScriptStep

    public override void Begin()
    {
        // To find the end rotation, the camera is turned toward the target with LookAt, the result
        // is read, and Start is then restored, so no jump appears this frame.
        Start = Camera.main.transform.rotation;

        GameObject Trg = Parent.Get(Target);

        Cam = Camera.main;
        Cam.transform.LookAt(Trg.transform);
        End = Cam.transform.rotation;

        Cam.transform.rotation = Start;
        StartTime = Time.time;
    }

    public override void OnUpdate()
    {
        // t is the elapsed fraction of Timing: with Timing 2 and one second gone, t is 0.5,
        // SmoothStep gives 0.5 and the camera is halfway. SmoothStep clamps t to 0..1, so the last
        // frame lands exactly on End.
        float t = (Time.time - StartTime) / Timing;

        if (t > 1)
        {
            Finished();
        }

        Cam.transform.rotation = Quaternion.Slerp(Start, End, Mathf.SmoothStep(0, 1, t));
    }

    public override void Cleanup()
    {
        // Cleanup returns the camera to where it was before the step, while Skip below leaves it
        // facing the target.
        Cam.transform.rotation = Start;
    }

    public override void Skip()
    {
        Cam.transform.rotation = End;
    }

    #endregion
}

public class deactivate : ScriptStep
{
    public string Target;

    #region implemented abstract members of ScriptStep

    public override void Begin()
    {
        GameObject GO = VEAssetHierarchy.Find(Target);

        if (GO == null)
        {
            Finished();
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            return;
        }


        Deactivate(GO);

        Finished();
    }

    void Deactivate(GameObject GO)
    {
        GO.SetActive(false);
    }

    #endregion
}

public class lookat : ScriptStep
{
    public string Target;
    public string Obj;
    Quaternion Start;
    Quaternion End;
    float StartTime;
    GameObject Ob;
    public float Timing = 2;

    #region implemented abstract members of ScriptStep

    public override void Begin()
    {
        Debug.Log("Looking At " + Target);

        // Both objects are looked up by name through the parent script. If the target is missing,
        // the step logs and finishes without turning anything.
        GameObject Trg = Parent.GetObjectByName(Target);

        if (Trg == null)
        {
            Debug.Log("Can't Find The Object!");
            Finished();
            return;
        }
        Ob = Parent.GetObjectByName(Obj);
        Start = Ob.transform.rotation;
        // Uses the same LookAt, read, restore trick as cameralookat to get the end rotation
        // without a visible jump.
        Ob.transform.LookAt(Trg.transform);
        End = Ob.transform.rotation;

        Ob.transform.rotation = Start;
        StartTime = Time.time;
    }

    public override void OnUpdate()
    {
        float t = (Time.time - StartTime) / Timing;

        if (t > 1)
        {
            Finished();
        }

        Ob.transform.rotation = Quaternion.Slerp(Start, End, Mathf.SmoothStep(0, 1, t));
    }

    public override void Cleanup()
    {
        Ob.transform.rotation = Start;
    }

    public override void Skip()
    {
        Ob.transform.rotation = End;
    }

    #endregion
}

public class moveobject : ScriptStep
{
    public string Target;
    public string To;
    public string Offset;
    Vector3 Start;
    Vector3 End;
    GameObject Ob;
    float StartTime;
    public float Timing = 2;

    #region implemented abstract members of ScriptStep

    public override void Begin()
    {
        Ob = Parent.GetObjectByName(Target);
        Start = Ob.transform.position;
        GameObject Trg = Parent.GetObjectByName(To);
        Vector3 Off = new Vector3(1, 1, 1);
        // Offset is read as three comma-separated floats: "0,2,0" puts End two units above To.
        // When Offset is empty, Off keeps its (1,1,1) value. Fewer than three parts, or text that
        // is not a number, throws inside Begin.
        if (!string.IsNullOrEmpty(Offset))
        {
            string[] O = Offset.Split(',');
            Off = new Vector3(float.Parse(O[0]), float.Parse(O[1]), float.Parse(O[2]));
        }
        End = Trg.transform.position + Off;

        Debug.Log("Moving To " + End);

        StartTime = Time.time;
    }

    public override void OnUpdate()
    {
        float t = (Time.time - StartTime) / Timing;

        if (t > 1)
        {
            // The object is snapped to End before finishing. The clamped SmoothStep below writes
            // the same position again.
            Ob.transform.position = End;
            Finished();
        }

        // Each axis is eased on its own: Start.x 0, End.x 4 and t 0.5 give x 2.
        Ob.transform.position = new Vector3(Mathf.SmoothStep(Start.x, End.x, t), Mathf.SmoothStep(Start.y, End.y, t), Mathf.SmoothStep(Start.z, End.z, t));
    }

    public override void Cleanup()
    {
        Ob.transform.position = Start;
    }

    public override void Skip()
    {
        Ob.transform.position = End;
    }

    #endregion
}

public class pulseemitter : ScriptStep
{
    public string Target;
    #region implemented abstract members of ScriptStep

    public override void Begin()
    {
        GameObject GO = Parent.GetObjectByName(Target);
        ParticleSystem P = GO.GetComponent<ParticleSystem>();
        // Turns emission on and finishes at once, without waiting for any particles.
        P.enableEmission = true;
        Finished();
    }

    #endregion
}

public class emit : ScriptStep
{
    public string Target;
    ParticleSystem Sys;
    bool WasRunning;
    #region implemented abstract members of ScriptStep

    public override void Begin()
    {
        GameObject GO = Parent.GetObjectByName(Target);


        Sys = GO.GetComponent<ParticleSystem>();
        Sys.enableEmission = true;
        Sys.Play();
        // WasRunning stays false until the system reports playing, so the step does not finish in
        // a frame before playback has started.
        WasRunning = false;
    }

    #endregion

    public override void OnUpdate()
    {
        if (Sys.isPlaying)
            WasRunning = true;

        // The step finishes on the first frame the system stops after it has been seen playing at
        // least once.
        if (Sys.isPlaying == false && WasRunning == true)
        {

            Debug.Log("Emission Complete!");
            Finished();
        }
    }
}

public class pointer : ScriptStep
{
    public string Target;
    public string Obj;
    public string Offset;
    Quaternion Start;
    Quaternion End;

    #region implemented abstract members of ScriptStep

    public override void Begin()
    {
        GameObject GO = Parent.GetObjectByName(Obj);
        GameObject Trg = Parent.GetObjectByName(Target);

        // Obj and all its children are switched on before being placed at the target plus the
        // offset, which defaults to (1,1,1), and then turned to face the target.
        Activate(GO);
        Vector3 Off = new Vector3(1, 1, 1);
        if (!string.IsNullOrEmpty(Offset))
        {
            string[] O = Offset.Split(',');
            Off = new Vector3(float.Parse(O[0]), float.Parse(O[1]), float.Parse(O[2]));
        }

        GO.transform.position = Trg.transform.position + Off;
        GO.transform.LookAt(Trg.transform);
        Finished();
    }

    void Activate(GameObject GO)
    {
        // Children are handled depth-first before the object itself.
        for (int i = 0; i < GO.transform.childCount; i++)
        {
            Activate(GO.transform.GetChild(i).gameObject);
        }

        GO.active = true;
    }

    void Deactivate(GameObject GO)
    {
        for (int i = 0; i < GO.transform.childCount; i++)
        {
            Deactivate(GO.transform.GetChild(i).gameObject);
        }

        GO.active = false;
    }

    #endregion
}

public class scriptshowlevel : ScriptStep
{
    public string Target = "None";
    public string SelectAs = "Solo";

    #region implemented abstract members of ScriptStep

    public override void Begin()
    {
        // LevelUI.RefreshList runs before any selection. If LevelUI.Instance is null, the step
        // only logs and finishes.
        base.Begin();

        LevelUI L = LevelUI.Instance;
        Debug.Log("Selecting Level: " + Target);
        if (L != null)
        {
            L.RefreshList();
            // SelectAs is matched without regard to case. Any value other than solo, toggle, all
            // or none changes nothing, but the step still finishes.
            switch (SelectAs.ToLower())
            {
                case "solo":
                    L.SoloLevel(Target);
                    break;
                case "toggle":
                    L.ToggleLevel(Target);
                    break;

                case "all":
                    L.RestoreAll();
                    break;

                case "none":
                    L.DockAll();
                    break;
            }
        }


        Finished();
    }

    #endregion
}

public class StandaloneScriptPoint : MonoBehaviour
{
    public ScriptStep Step;
    #region Static Interface
    public static GameObject RunScriptStep(ScriptStep SS)
    {
        GameObject Res = new GameObject();
        StandaloneScriptPoint SSP = Res.AddComponent<StandaloneScriptPoint>();
        SSP.Step = SS;
        // The state is set to running before Begin, so a state that Begin sets itself, such as
        // blocking or finished, replaces it.
        SSP.Step.State = ScriptStep.StepStyle.running;
        SSP.Step.Begin();


        return Res;
    }
    #endregion

    void Update()
    {
        // OnUpdate runs before the state check, so a step that finished in Begin still gets one
        // OnUpdate call, and the host object is destroyed in that same frame.
        Step.OnUpdate();

        if (Step.State == ScriptStep.StepStyle.stopped || Step.State == ScriptStep.StepStyle.finished)
        {
            Destroy(gameObject);
        }
    }
}

public class focus : ScriptStep
{
    public string Target;
    #region implemented abstract members of ScriptStep

    public override void Begin()
    {
        // An empty target or the word "none" clears the parent's focus instead of looking anything
        // up.
        if (Target == string.Empty || Target == "none")
        {
            Parent.FocusedObject = null;
            Finished();
            return;
        }

        Parent.FocusedObject = VEAssetHierarchy.Find(Target);

        // A missing asset leaves FocusedObject null and is reported both as an alarm and as a
        // warning in the log.
        if (Parent.FocusedObject == null)
        {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Debug.LogWarning("Instruction System: Focus Object '" + Target + "' Not Found");
        }
        Finished();
    }

	#endregion
}
public class comment : ScriptStep
{
    public string Text = string.Empty;

    ScriptSystemNewUI UI;

    public override void Begin()
    {
        UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();

        // Sets the caption and shows the panel directly, without going through the Animator path
        // in ShowLittleText.
        UI.Caption.text = Text;
        UI.UI.SetActive(true);

        // The persistent state keeps the caption up until Cleanup hides the panel and marks the
        // step finished.
        State = StepStyle.persistent;
    }

    public override void Cleanup()
    {
        UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>(); 
        UI.UI.SetActive(false);
        Finished();
        base.Cleanup();
    }
}

public class voiceover : ScriptStep
{
    public string Name = string.Empty;
    AudioSource Src;
    ScriptSystem2.ScriptResource Res;
    bool HasPlayed;

    public override void Begin()
    {
        // A new AudioSource is added to the main camera for each run and removed in Cleanup.
        Src = Camera.main.gameObject.AddComponent<AudioSource>();
        Src.bypassEffects = true;
        // ".ogg" is added unless the name already contains it, in any case: "intro" becomes
        // "intro.ogg", while "Intro.OGG" is used as it is.
        if (Name.ToLower().Contains(".ogg") == true)
        {
            Res = Parent.GetExternalResource(Name);
        }
        else
        {
            Res = Parent.GetExternalResource(Name + ".ogg");
        }
    }

    public override void Cleanup()
    {
        UnityEngine.Object.Destroy(Src);
        base.Cleanup();
    }

    public override void OnUpdate()
    {
        // While Res is set, the step is still waiting for the download. A success plays the clip
        // and clears Res, so later frames fall through to the playback checks below.
        if (Res != null)
        {
            if (Res.State == ScriptSystem2.ScriptResource.DownloadState.failed)
            {
                Finished();
            }

            if (Res.State == ScriptSystem2.ScriptResource.DownloadState.success)
            {
                try
                {
                    Src.clip = Res.Content.GetAudioClip();
                    Src.Play();
                    Res = null;
                }
                catch (Exception E)
                {
                    Debug.LogError("Unable to play script audio: " + E.Message);
                    Finished();
                    Res = null;
                    return;
                }
            }

            return;
        }

        // HasPlayed keeps the step from finishing in a frame before isPlaying turns true; it
        // finishes once playback has been seen and has then stopped. With no clip at all, it
        // finishes at once.
        if (Src.clip != null)
        {
            if (Src.isPlaying == true)
                HasPlayed = true;
            else
            {
                if (HasPlayed)
                    Finished();
            }

        }
        else
        {
            Finished();
        }


        base.OnUpdate();
    }
}

public class setvalue : ScriptStep
{
  

    protected BindingReflectionOptions T;

    public string Target = string.Empty;

    public string Property = string.Empty;

    public string Value = string.Empty;

    private string OldValue = string.Empty;

    public override void Begin()
    
    {
        GameObject _GO =  Parent.GetObjectByName(Target);
           
        if (_GO == null)
        {                        
            AlarmManager.AddError("Could Not Find Target Object: "+ Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Finished();
            return;
        }        
        //try to find the asset
        T = BindingReflectionOptions.Get(_GO, Property);
        
        if (T == null)
        {
            AlarmManager.AddError("Could Not Find Target Object: "+ Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Finished();
            return;
        }

        // The old value is read as text before the new one is written, so Cleanup can restore it
        // after the step has finished.
        OldValue = T.GetValue();	
        T.SetValue(Value);
        Finished();
    }
    
    public override void Cleanup()
    {          
        if (T != null)
            T.SetValue(OldValue);
    }
}

public class pause : ScriptStep
{
    float EndTime;
    public string time = "1";

    public override void Begin()
    {
        // time is in seconds: with "2.5" at Time.time 10, the step finishes on the first frame
        // after 12.5.
        EndTime = Time.time + float.Parse(time);
        State = StepStyle.blocking;
    }

    public override void OnUpdate()
    {
        if (Time.time > EndTime)
        {
            Finished();
        }
    }
}

public class enable : ScriptStep
{
    public string Target;
    public string AndChildren;
    public override void Begin()
    {
        // Looks the target up through the parent script, not VEAssetHierarchy. A missing target is
        // logged and the step still finishes.
        GameObject GO = Parent.GetObjectByName(Target);

        if (GO == null)
        {
            Debug.LogError("Could Not Find Target Object");
            AlarmManager.AddError("Could Not Find Target Object: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
        }
        else
        {
            GO.SetActive(true);
        }

        Finished();
    }
}

public class disable : ScriptStep
{
    public string Target;
    public string AndChildren;
    public override void Begin()
    {
        // Same lookup and failure handling as enable, but switches the object off.
        GameObject GO = Parent.GetObjectByName(Target);

        if (GO == null)
        {
            Debug.LogError("Could Not Find Target Object");
            AlarmManager.AddError("Could Not Find Target Object: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
        }
        else
        {
            GO.SetActive(false);
        }
        Finished();
    }
}

public class showobject : ScriptStep
{
    public string Target;
    public string AndChildren = "yes";
    public string Priority = "500";
    public override void Begin()
    {
        GameObject GO = VEAssetHierarchy.Find(Target);

        if (GO == null)
        {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Debug.LogError("Could Not Find Target Object");
        }
        else
        {
            // Unlike scriptunhide, this passes the asset itself together with the children flag,
            // and the priority comes from the Priority text.
            ShaderHistory.Show(GO, Parent, ParseBool(AndChildren), ParseInt(Priority, 10));
        }
        Finished();
    }
}

public class hideobject : ScriptStep
{
    public string Target;
    public string AndChildren = "yes";
    public string Priority = "500";
    public override void Begin()
    {
        GameObject GO = VEAssetHierarchy.Find(Target);

        if (GO == null)
        {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Debug.LogError("Could Not Find Target Object");
        }
        else
        {
            ShaderHistory.Hide(GO, Parent, ParseBool(AndChildren), ParseInt(Priority, 10));
        }
        Finished();
    }
}

public class behaviour : ScriptStep
{
    public string Target;
    public string Script;
    public string Enable;

    public override void Begin()
    {
        GameObject GO = Parent.GetObjectByName(Target);
        if (GO == null)
        {
            Debug.LogError("Could Not Find Target Object");
            AlarmManager.AddError("Error: Could not find asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
        }
        else
        {
            MonoBehaviour[] Scripts = GO.GetComponents<MonoBehaviour>();
            foreach (MonoBehaviour M in Scripts)
            {
                // Components are matched by their type name without namespace, and every match is
                // changed.
                if (M.GetType().Name == Script)
                {
                    // Only the exact, case-sensitive "true" or "yes" enables; any other value,
                    // including empty or null, disables.
                    if (Enable == "true" || Enable == "yes")
                    {
                        M.enabled = true;
                    }
                    else
                    {
                        M.enabled = false;
                    }

                }
            }
        }
        Finished();
    }
}

public class SubScriptStep : ScriptStep
{
}

public class block : ScriptStep
{
    public override void Begin()
    {
        State = StepStyle.blocking;
    }

    public override void OnUpdate()
    {
        // Stays blocking until the first frame in which the parent script reports that no steps
        // are waiting.
        if (!Parent.AnyWaiting())
        {
            Finished();
        }
    }
}

public class waitforclick : ScriptStep
{
    float Timing = 0;
    bool IEnabledIt;
    public string Caption = string.Empty;
    public string AllowNext = "True";
    public string Big = "false";
    bool TrixText = false;

    public override void Begin()
    {
        State = StepStyle.blocking;
        ScriptSystemNewUI UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        // Registering the parent as ActiveScript lets the Cancel button stop this script.
        UI.ActiveScript = Parent;
        if (UI.UI.activeSelf == false)
        {
            UI.UI.SetActive(true);
            IEnabledIt = true;
        }

        if (BoolActive(Big))
        {
            UI.ShowBigText(Caption);
        }
        else
        {
            UI.ShowLittleText(Caption);
        }

        // ReadyButton(true) clears any earlier Next press before waiting. AllowNext can then hide
        // the button again, and the step stays blocked until NextPressed becomes true some other
        // way.
        Parent.UI.ReadyButton(true);

        if (BoolActive(AllowNext))
        {
            Parent.UI.Next.SetActive(true);
        }
        else
        {
            Parent.UI.Next.SetActive(false);
        }


    }

    public override void OnUpdate()
    {
        if (Parent.UI.NextPressed)
        {
            // The latch is cleared and the button hidden before finishing, and Scenario is told
            // "NextPressed" when one exists.
            Parent.UI.ReadyButton(false);
            Finished();

            if (Scenario.Instance != null)
            {
                Scenario.ActionComplete("NextPressed");
            }

        }

        // The caption is sent to TrixBehaviour once; the step tries again each frame until an
        // instance exists.
        if (!TrixText)
        {
            if (TrixBehaviour.Instance != null)
            {
                TrixBehaviour.Instance.Say(Caption);
                TrixText = true;
            }
        }

    }

    public override void OnFinish()
    {
        ScriptSystemNewUI UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        // Both text kinds are hidden, and each closes half a second later through the UI's Update.
        UI.HideLittleText();
        UI.HideBigText();
        base.OnFinish();
    }
}

public class delay : ScriptStep
{
    public string Duration = "0.1";
    float Timing = -1;
    float Dur = 0.1f;

    public override void Begin()
    {
        State = StepStyle.blocking;
        Timing = Time.time;
        try
        {
            // If Duration does not parse, Dur keeps its 0.1 second default.
            Dur = float.Parse(Duration);
        }
        catch
        {
        }
    }

    public override void Skip()
    {
        Finished();
    }

    public override void OnUpdate()
    {
        if ((Time.time - Timing) > Dur)
        {
            Finished();
        }
        // Holding Space or the left mouse button ends the wait early, since GetKey and
        // GetMouseButton report a held input in any frame.
        if (Input.GetKey(KeyCode.Space) || Input.GetMouseButton(0))
        {
            Finished();
        }
    }
}

public class cancel : ScriptStep
{
    public override void Begin()
    {
        // Finishes in Begin and does nothing else.
        Finished();
    }
}
