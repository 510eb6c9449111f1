/*
 * Clones a named scene asset, tags the clone with the empty ScriptedObject marker, and optionally
 * parents, positions and renames it, all within one Begin call.
 */
using UnityEngine;

public class scriptduplicateobject : ScriptStep {

    public string Target;
    public string Position;
    public string Name;
    public string AttachTo;

    public scriptduplicateobject()
	{ }

	public override void Begin() {

        if (Target != null)
        {

            GameObject theObject = VEAssetHierarchy.Find(Target,null);

            // A missing Target raises an alarm and ends the step with nothing created.
            if (theObject == null)
            {
                AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);

                Finished();
                return;
            }
            GameObject newObject = GameObject.Instantiate(theObject);
            newObject.AddComponent<ScriptedObject>();

            if (AttachTo != null)
            {
                GameObject attachTo = VEAssetHierarchy.Find(AttachTo, null);
                // A parented clone first takes the parent's world position and rotation, then
                // Position becomes a local offset. A missing AttachTo asset raises an alarm and
                // leaves the clone where Instantiate placed it.
                if (attachTo != null) {
                    newObject.transform.SetParent(attachTo.transform);
                    newObject.transform.position = attachTo.transform.position;
                    newObject.transform.rotation = attachTo.transform.rotation;

                    if (Position != null)
                    {
                        newObject.transform.localPosition = ScriptStepUtils.ParsePosition(Position);
                    }
                }
                else
                {
                    AlarmManager.AddError("Unable to locate asset: " + AttachTo, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                }

            }
            else
            { 
                if (Position != null)
                {
                    newObject.transform.position = ScriptStepUtils.ParsePosition(Position); 
                }
            }

            if (Name != null)
            {
                newObject.transform.name = Name;
            }
        }
        else
        {
            Debug.Log("Error: No object of name: " + Target + " found in current scene.");
        }
        Finished();
    }
}

/// <summary>
/// Has no members; the steps in these files attach it to objects they create as a tag.
/// </summary>
public class ScriptedObject : MonoBehaviour
{

}
