/*
 * Unpauses the core's live data source and finishes at once, whether or not a pause step had
 * paused it; without a source it logs and returns unfinished.
 */
using UnityEngine;

public class scriptresumelivedata : ScriptStep
{
    public override void Begin()
    {
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        if (DSS == null)
        {
            Debug.Log("DSS Not Found");
            return;
        }
        DSS.Unpause();
        Finished();
    }
}
