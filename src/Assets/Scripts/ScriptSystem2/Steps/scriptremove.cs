/*
 * Script step that destroys a named scene object, but only when the object carries a
 * ScriptedObject component. It logs failures and raises a minor alarm when no object has that
 * name. Finished runs on every path through Begin.
 */
using UnityEngine;

public class scriptremove : ScriptStep {
    public string Target;


    public scriptremove()
	{}
	
	public override void Begin() {
      
        GameObject theObject = VEAssetHierarchy.Find(Target,null); 
        if (theObject != null && theObject.GetComponent<ScriptedObject>() != null)
        {
            Debug.Log(Target + " successfully removed");
            // Destroy takes effect at the end of the current frame, so the object still exists
            // when Finished runs below.
            GameObject.Destroy(theObject);
        }
        else
        {
            Debug.Log("Failed to remove: " + Target);

            if (theObject == null)
            {
                Debug.Log("Error: Object does not exist in scene");

                AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            }
            else if(theObject.GetComponent<ScriptedObject>()== null)
            {
                Debug.Log("Illegal Target: " + Target + " is not a scripted object");
            }
            
        }
        Finished();
    
    }

}
