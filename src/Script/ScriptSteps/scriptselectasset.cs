/*
 * Script step that selects a named asset through VEMouseUI. It can also move the view to it with
 * scriptperspective in auto mode, and only logs when the asset is missing.
 */
using UnityEngine;

public class scriptselectasset : ScriptStep
{
    public string Target = string.Empty;
    public string UpdatePerspective = "False";

    GameObject TargetObject;

    public override void Begin()
    {
        base.Begin();
        TargetObject = VEAssetHierarchy.Find(Target);
        if (TargetObject != null)
        {
            VEMouseUI.Interact(TargetObject);
            // The perspective change is made only when the asset was found and UpdatePerspective
            // is active.
            if (BoolActive(this.UpdatePerspective))
            {
                scriptperspective.Standalone(TargetObject, "auto");
            }
        }
        else
        {
            Debug.Log("Error: Target Object not found: " + Target);
        }
        Finished();
    }
}
