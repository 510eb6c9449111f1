/*
 * Pauses the core's live data source and remembers whether this step did so, so Cleanup resumes it
 * only in that case. If no source is found, Begin logs and returns without finishing the step.
 */
using UnityEngine;

public class scriptpauselivedata : ScriptStep
{
    bool IPausedIt;
    public override void Begin()
    {
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        if (DSS == null)
        {
            Debug.Log("DSS Not Found");
            return;
        }
        if (DSS.Paused == false)
        {
            DSS.Pause();
            // A source already paused by something else stays paused after Cleanup.
            IPausedIt = true;
        }
        Finished();
    }
    public override void Cleanup()
    {
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        if (DSS == null)
        {
            Debug.Log("DSS Not Found");
            return;
        }
        if (IPausedIt)
        {
            DSS.Unpause();
        }
        base.Cleanup();
    }
}
