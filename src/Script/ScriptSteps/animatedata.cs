/*
 * Script step that eases one live data point from its current value to Value over Duration
 * seconds. Begin resolves the asset's ID by name, then the property's ID and a data node, and
 * combines them into the key that DynamicServerSource reads and writes. OnUpdate then injects an
 * eased value under that key each frame until the time is used up.
 */
using UnityEngine;

public class animatedata : ScriptStep
{
    public string Asset;
    public string Property;
    public string Value;
    public string Duration = "2";
    private float Timing = 2f;
    private float StartTime = -1f;
    private float ToValue = 100f;
    private float FromValue;
    string Translation;

    DynamicServerSource DSS;
    
    public override void Begin()
    {
        GameObject E = GameObject.Find("Environment");
        OptimisedEnvBuild EBuild = E.GetComponent<OptimisedEnvBuild>();
        int ID = EBuild.GetIDForName(Asset);
        if (ID == -1)
        {
            GameObject DOB = GameObject.Find("Dynamic Object Base");
            Identity[] Ids = DOB.GetComponentsInChildren<Identity>();
            string Name = Asset.ToLower();
            // There is no break, so if several identities match without regard to case, the last
            // one's ID wins.
            foreach (Identity Asses in Ids)
            {
                if (Asses.Name.ToLower() == Name)
                {
                    ID = Asses.ARDIID;
                }
            }
        }
        if (ID == -1)
        {
            Debug.LogWarning("Unable to locate an asset for " + Asset);
            Finished();
            return;
        }

        string Node = "measurement";

        // If no property matches, PID stays 0 and the node stays measurement.
        int PID = 0;
        ARDIServer Src = DataCore.GetCore().GetComponent<ARDIServer>();
        foreach (ARDIServer.Prop Pr in Src.ARDIProperties)
        {
            if (Pr.Name == Property)
            {
                PID = Pr.ID;
                if (Pr.Type == "STATUS") //status type is not an enum, but defaults to false being off and true being on for animations
                    Node = "state";
                // ENUM properties are read and written through the value node.
                if (Pr.Type == "ENUM")
                    Node = "value";
                break;
            }
        }
        DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        // For example, asset 12 with STATUS property 3 gives the key "12:3:state".
        Translation = ID.ToString() + ":" + PID.ToString() + ":" + Node;

        // Assignments made before a parse failure are kept. If Duration parses but Value does not,
        // Timing is updated while ToValue stays 100 and FromValue stays 0.
        try
        {
            Timing = float.Parse(Duration);
            ToValue = float.Parse(Value);
            FromValue = DSS.GetAsFloat(Translation);
            if (float.IsNaN(FromValue))
            {
                FromValue = 0f; //if the data doesn't exist, use 0
            }
        }
        catch
        {
            //we failed to derive starting and ending keypoints, keep the defaults.
        }
        StartTime = Time.time;
    }

    public override void OnUpdate()
    {
        // SmoothStep clamps progress to 0..1 and eases it. With Timing 2 and 0.5 s elapsed,
        // progress is 0.25, which eases to 0.15625.
        float Value = Mathf.SmoothStep(0f, 1f, (Time.time - StartTime) / Timing);
        if (Value >= 1.0f)
        {
            // The last frame injects ToValue exactly rather than an interpolated value.
            DSS.Inject(Translation, ToValue);
            Finished();
            return;
        }
        DSS.Inject(Translation, Mathf.Lerp(FromValue, ToValue, Value));

    }
}
