/*
 * Clears Running and passes this object to the core's EditMode to be moved.
 */
using UnityEngine;

public class MoveObject : Interaction
{
    public override void Interact(Interactor I)
	{
        Running = false;
		EditMode EM = DataCore.GetCore().GetComponent<EditMode>();
        EM.Begin(this.gameObject);
	}
}
