using UnityEngine;

// On a relationship pointer of the dynamic layout: shows the layout by Relationship.
public class ChangeRelInteraction : Interaction
{
	public string Relationship;

	public override void Interact(Interactor I)
	{
		DynamicLayoutManager DLM = DataCore.GetCore().GetComponent<DynamicLayoutManager>();
		DLM.FocusOn(-1, Relationship);
		Running = false;
	}
}
