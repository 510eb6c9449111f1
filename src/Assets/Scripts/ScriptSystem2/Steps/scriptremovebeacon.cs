/*
 * Script step that finds the named object and destroys the first LightShaft whose TargetObject is
 * that object. If the target is missing, it raises a minor alarm and ends the step early.
 */
using UnityEngine;

public class scriptremovebeacon : ScriptStep {
    public string Target;


    public scriptremovebeacon()
	{}
	
	public override void Begin() {

        GameObject targetObj = VEAssetHierarchy.Find(Target,null);
        if (targetObj == null)
        {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);

            Finished();
            return;
        }

        // FindObjectsOfType returns only active LightShafts, so beacons on inactive objects are
        // not considered.
        LightShaft[] FoundBeacons= Object.FindObjectsOfType<LightShaft>();

        Debug.Log("Removing bacon from object - " + targetObj.name);
        foreach (LightShaft ls in FoundBeacons)
        {
            Debug.Log("Attempting to remove bacon");
            if (ls.TargetObject == targetObj)
            { 
                Debug.Log("Destroying this piece of bacon");
                GameObject.Destroy(ls.gameObject);
                // The loop stops after the first match, so any further LightShafts aimed at the
                // same object stay in place.
                break; 
            }
        }
        Finished();
    }

}
