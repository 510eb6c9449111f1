/*
 * Removes the sub camera whose name is given, logging the attempt, and finishes in the same call.
 */
using UnityEngine;

public class scriptremovesubcamera : ScriptStep
{
    public string Name = string.Empty;

    public override void Begin()
    {
        base.Begin();
        Debug.Log("Attempting to remove camera with name: " + Name);
        RoamingCameras.RemoveSubCamera(Name);

        Finished();
    }
}
