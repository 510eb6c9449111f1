/*
 * Script step that undoes scripthighlight on a named asset and reports a minor error if the asset
 * cannot be found. It returns Unfaded objects to the Interactive layer and removes every
 * InteractionBeacon on the asset or its descendants.
 */
using UnityEngine;

public class scriptunhighlight : ScriptStep {

	public string Target;


    public override void Begin()
    {
        GameObject T = VEAssetHierarchy.Find(Target);
        if (T != null)
        {
            if (T.layer == LayerMask.NameToLayer("Unfaded"))
                T.layer = LayerMask.NameToLayer("Interactive");
            InteractionBeacon[] Components = T.GetComponentsInChildren<InteractionBeacon>();
            foreach (InteractionBeacon B in Components)
            {
                // Object.Destroy takes effect at the end of the current frame, so the beacons
                // disappear after this step.
                Object.Destroy(B);
            }
            
                MeshFilter[] Arr = T.GetComponentsInChildren<MeshFilter>();
                int Unfaded = LayerMask.NameToLayer("Unfaded");
                foreach (MeshFilter M in Arr)
                {
                    // Objects on any layer other than Unfaded keep their layer.
                    if (M.gameObject.layer == Unfaded)
                        M.gameObject.layer = LayerMask.NameToLayer("Interactive");
                }
            
        }
        else
        {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
        }
        Finished();
    }
}
