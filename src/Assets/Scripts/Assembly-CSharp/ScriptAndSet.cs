/*
 * An Interaction subclass whose Interact override takes no action.
 */
using UnityEngine;

public class ScriptAndSet : Interaction
{
	private ScriptSystem2 Current;

	public override void Interact(Interactor I)
	{
	}
}
