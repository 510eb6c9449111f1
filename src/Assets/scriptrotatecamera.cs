/*
 * Turns the main camera over a set time until it faces a named object, interpolating between its
 * starting rotation and its facing rotation.
 */
using UnityEngine;

public class rotatecamera : ScriptStep
{
    public string Target;
    public string Duration = "1";

    Quaternion InitialRotation;
    Quaternion FinalRotation;

    float StartTime;

    float RealDuration = 1;

    public override void Begin()
    {
        GameObject TargetObject = Parent.GetObjectByName(Target);

        InitialRotation = Camera.main.transform.rotation;
        // The facing rotation is found by briefly aiming the camera and then restoring it within
        // the same call.
        Camera.main.transform.LookAt(TargetObject.transform);
        FinalRotation = Camera.main.transform.rotation;
        Camera.main.transform.rotation = InitialRotation;

        RealDuration = float.Parse(Duration);

        StartTime = Time.time;
    }
    public override void Skip()
    {
        Camera.main.transform.rotation = FinalRotation;
        base.Skip();
    }
    public override void OnUpdate()
    {
        // Example: 0.5 seconds into a "2" duration gives 0.25. Slerp clamps values past 1, so the
        // last frame lands on FinalRotation.
        float Delta = (Time.time - StartTime) / RealDuration;

        if (Delta > 1)
        {
            Camera.main.transform.rotation = FinalRotation;
            Finished();
        }

        Camera.main.transform.rotation = Quaternion.Slerp(InitialRotation, FinalRotation, Delta);
    }
}
