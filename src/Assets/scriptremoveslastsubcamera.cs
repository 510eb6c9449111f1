/*
 * Asks RoamingCameras to remove the sub camera named "last", then finishes.
 */
using UnityEngine;

public class scriptremovelastsubcamera : ScriptStep
{
    public override void Begin()
    {
        base.Begin();
        RoamingCameras.RemoveSubCamera("last");

        Finished();
    }
}
