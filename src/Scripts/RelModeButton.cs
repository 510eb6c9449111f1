using UnityEngine;

// Entry of the RelationshipList: clicking it refocuses the relationship view on Target.
public class RelModeButton : MonoBehaviour
{
	public GameObject Target;

	public void OnClick()
	{
		RelationshipDetails D = DataCore.GetCore().GetComponent<RelationshipDetails>();
		D.RefocusOn(Target);
	}
}
