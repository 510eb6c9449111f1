using UnityEngine;

// Extra panel drawn under a selected asset's details in the object menu (VEMouseUI, IndustrialUI).
// Activate when the asset is selected, Cancel when deselected; DrawIt returns the height used.
public abstract class AdditionalUIData : MonoBehaviour
{
	public abstract void Activate();

	public abstract void Cancel();

	public abstract float TotalHeight();

	public abstract float DrawIt(GUIStyle St);
}
