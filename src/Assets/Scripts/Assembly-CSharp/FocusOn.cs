/*
 * Hands this object to the perspective script in "auto" mode and locks the controlling
 * PerspectiveUI's camera onto it; it is always ready.
 */
using UnityEngine;

public class FocusOn : Interaction
{
	public override void Interact(Interactor I)
	{
		scriptperspective.Standalone(base.gameObject, "auto");
		Running = false;
		ControlledBy controlledBy = Camera.main.GetComponent<ControlledBy>();
		PerspectiveUI component = controlledBy.Obj.GetComponent<PerspectiveUI>();
		component.LockCameraToAsset(base.gameObject);
	}

	public override bool isReady()
	{
		return true;
	}
}
