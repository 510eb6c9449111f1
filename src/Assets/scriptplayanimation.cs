/*
 * A script step that plays a named clip on a named object and finishes once the clip has run
 * through. Begin finds the object through Parent, activates it if needed and takes camera control
 * when it is the main camera. OnUpdate watches the clip's normalized time. Cleanup plays the clip
 * backwards and restores the object's active state and the camera control.
 */
using UnityEngine;

public class playanimation : ScriptStep
{
    public string Target;
    public string AnimationName;

    public float Speed = 1.0f;

    GameObject TargetObject;
    AnimationState Anim;

    bool WasActive = true;

    bool CameraPhysics;

    int State;

    public override void Begin()
    {
        TargetObject = Parent.GetObjectByName(Target);
        if (TargetObject == null)
        {
            Debug.LogWarning("Object '" + Target + "' Could Not Be Found");
            Finished();
            return;
        }
        if (TargetObject.active == false)
        {
            TargetObject.active = true;
            WasActive = false;
        }

        if (TargetObject == Camera.main.gameObject)
        {
            CameraPhysics = ControlSystem.StartControl();
        }

        try
        {
            Anim = TargetObject.GetComponent<Animation>()[AnimationName];
            Anim.normalizedSpeed = Speed;
            // A positive speed starts at the clip's beginning, and a zero or negative speed starts
            // at its end.
            if (Speed > 0)
            {
                Anim.normalizedTime = 0;
            }
            else
            {
                Anim.normalizedTime = 1;
            }
            TargetObject.GetComponent<Animation>().Play(AnimationName);

            Anim.speed = Speed;
            if (Speed > 0)
            {
                Anim.normalizedTime = 0;
            }
            else
            {
                Anim.normalizedTime = 1;
            }
        }
        catch
        {
            Debug.LogError("Unable To Start Animation!");
            Finished();
        }
        base.Begin();
    }
    public override void Skip()
    {
        Anim.normalizedTime = 1;
        base.Skip();
    }
    public override void Cleanup()
    {
        if (Anim == null)
        {
            return;
        }
        // Rewinds from near the start at speed -1, so the clip plays back toward its first frame.
        Anim.normalizedTime = 0.05f;
        Anim.normalizedSpeed = -1;
        TargetObject.GetComponent<Animation>().Play(AnimationName);

        if (WasActive == false)
        {
            TargetObject.active = false;
        }

        if (TargetObject == Camera.main.gameObject && CameraPhysics)
        {
            ControlSystem.EndControl();
        }
        base.Cleanup();
    }
    public override void OnUpdate()
    {
        // State 0 waits for the time to move past 0, which shows playback began. State 1 then
        // waits for it to return to 0, when the clip has stopped.
        if (State == 0)
        {
            if (Anim.normalizedTime > 0)
            {
                State = 1;
            }
        }
        else if (State == 1)
        {
            if (Anim.normalizedTime == 0)
            {
                Finished();
            }
        }
    }
}
