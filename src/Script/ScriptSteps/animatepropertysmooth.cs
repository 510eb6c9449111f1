/*
 * Script step that animates a shared property found by InteractionSystem.GetProp from its current
 * numeric value to Value over Duration seconds. The easing is steeper than a single SmoothStep.
 * Each frame writes the interpolated value back as a string, and the step finishes once the eased
 * progress reaches 1.
 */
using UnityEngine;

public class animatepropertysmooth : ScriptStep
{
    public string Target;
    public string Value = "100";
    public string Duration = "2";
    private float Timing = 2f;
    private float StartTime = -1f;
    private float ToValue = 100f;
    private float FromValue;
    SharedProperty Prop;

    public override void Begin()
    {
        Prop = InteractionSystem.GetProp(Target);
        if (Prop == null)
        {
            Finished();
        }
        try
        {
            Timing = float.Parse(Duration);
            ToValue = float.Parse(Value);
            FromValue = float.Parse(Prop.Value);
        }
        catch
        {
            //we failed to derive starting and ending keypoints, keep the defaults.
        }
        StartTime = Time.time;

    }

    public override void OnUpdate()
    {
        // Applying SmoothStep twice flattens both ends further. For example, progress 0.25 becomes
        // 0.15625 and then about 0.066.
        float Value = Mathf.SmoothStep(0f, 1f, Mathf.SmoothStep(0f, 1f, (Time.time - StartTime) / Timing));
        if (Value >= 1.0f)
        {
            // Once the clamped progress reaches 1, the Lerp gives exactly ToValue.
            Prop.Set(Mathf.Lerp(FromValue, ToValue, Value).ToString(), true);
            Finished();
            return;
        }
        Prop.Set(Mathf.Lerp(FromValue, ToValue, Value).ToString(), true);
    }
}
