using UnityEngine;

// Added by the builder when a property built into a model is bound to an ARDI property:
// the model's SharedVariable takes the ARDI property's name.
public class SVRenamer : MonoBehaviour {
	public SharedVariable Property;
	public string NewName;

	void Start () {
		if (Property != null && !string.IsNullOrEmpty(NewName))
			Property.Name = NewName;
	}
}
