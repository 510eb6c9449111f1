using UnityEngine;

public class animateproperty : ScriptStep
{
    public string Target;
    public string Value = "-1";
    public string Amount = "-1";
    public string Duration = "2";
    public string Within = string.Empty;
    private float Timing = 2f;
    private float StartTime = -1f;
    private float ToValue = 100f;
    private float FromValue;
    SharedProperty Prop;

    public override void Begin()
    {
        string NewValue = Value;
        if (NewValue == "-1")
        {
            NewValue = Amount;
        }

        if (Within != string.Empty) //This allows you to find properties on children. Helpful for getting the right data when there are multiple children + parents with same named precedes
        {
            GameObject Relative = VEAssetHierarchy.Find(Within);
            if (Relative == null)
            {
                Debug.Log("Unable to locate asset");
                AlarmManager.AddError("Unable to locate asset: " + Within, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                Finished();
                return;
            }

            SharedProperty[] Properties = Relative.GetComponents<SharedProperty>();
            foreach (SharedProperty SP in Properties)
            {
                if (SP.Name == Target)
                {
                    Prop = SP;
                }
            }
            if (Prop == null) //we didn't find it in the current object. How about in it's children...
            {
                Properties = Relative.GetComponentsInChildren<SharedProperty>();
                foreach (SharedProperty SP in Properties)
                {
                    if (SP.Name == Target) //it's only valid if one unique name can be found
                    {
                        if (Prop == null) //we havn't seen one yet
                        {
                            Prop = SP;
                        }
                        else //we've seen a name
                        {
                            Prop = null;
                            break;
                        }
                    }
                }
            }

        }

        if (Prop == null)
        {
            Prop = InteractionSystem.GetProp(Target);
        }

        if (Prop == null)
        {
            Debug.Log("Unable to animate - couldn't find property " + Target);
            Finished();
            return;
        }
        try
        {
            Timing = float.Parse(Duration);
            ToValue = float.Parse(NewValue);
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
        float Value = Mathf.SmoothStep(0f, 1f, (Time.time - StartTime) / Timing);
        if (Value >= 1.0f)
        {
            Prop.Set(Mathf.Lerp(FromValue, ToValue, Value).ToString(), true);
            Finished();
            return;
        }
        Prop.Set(Mathf.Lerp(FromValue, ToValue, Value).ToString(), true);
    }
}
