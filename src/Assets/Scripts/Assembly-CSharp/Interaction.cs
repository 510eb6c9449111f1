using UnityEngine;

// One action offered in an asset's object menu. The menus list it by Name (the button label)
// and run it through an Interactor. It is ready when it is not running and all its
// conditions hold.
public abstract class Interaction : MonoBehaviour
{
	public string Name = string.Empty;

	public bool Running;

	public InteractionLink[] Conditions = new InteractionLink[0];

	public abstract void Interact(Interactor I);

	public virtual bool isReady()
	{
		if (Running)
		{
			return false;
		}
		foreach (InteractionLink IL in Conditions)
		{
			if (IL.Prop.Value != IL.Value)
			{
				return false;
			}
		}
		return true;
	}

	protected virtual void Start()
	{
		foreach (InteractionLink IL in Conditions)
		{
			IL.Prop = InteractionSystem.Connect(gameObject, IL.Variable);
		}
	}
}
