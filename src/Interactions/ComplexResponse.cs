/*
 * Base for responses that track whether their Interaction conditions hold instead of being
 * triggered directly: it subscribes to each condition variable, reports the initial state once in
 * Start, then calls StatusChanged only on transitions.
 */
using UnityEngine;



public abstract class ComplexResponse : Interaction, ISharedPropertyUser
{
	bool WasActive = false;

	public override bool isReady()
	{
		// Never ready itself, so readiness is read through base.isReady instead.
		return (false);
	}
	public override void Interact(Interactor I)
	{
	}
	public abstract void StatusChanged(bool f);

	public virtual void Init() { }

	void Start()
	{
		foreach (InteractionLink IL in Conditions)
		{
			IL.Prop = InteractionSystem.Depend(gameObject, this as ISharedPropertyUser, IL.Variable);
		}

		// StatusChanged runs before Init, so subclasses must handle it without Init having run.
		if (base.isReady() == true)
		{
			WasActive = true;
			StatusChanged(true);
		}
		else
		{
			WasActive = false;
			StatusChanged(false);
		}

		Init();
	}


	public void PropertyUpdated()
	{
		if (!enabled)
		{
			
			return;
		}
		Debug.Log("Subscribed Property Has Been Updated!");
		if (base.isReady() == true)
		{
			if (WasActive == false)
			{
				StatusChanged(true);
			}
			WasActive = true; // ready activated
		}
		else
		{
			if (WasActive == true)
			{
				StatusChanged(false);
			}
			WasActive = false;
		}
	}
}
