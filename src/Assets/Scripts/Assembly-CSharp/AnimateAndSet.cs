/*
 * Plays an optional animation on a target object and writes a fixed value into a named shared
 * property. With no clip the value is set at once. Otherwise Interact starts the clip and sets
 * Running, and Update writes the value when the clip ends.
 */
using UnityEngine;

public class AnimateAndSet : Interaction
{
	public string VariableName = string.Empty;

	public string VariableValue = string.Empty;

	private bool WasAnimating;

	private AnimationState State;

	public GameObject Target;

	public AnimationClip Anim;

	private SharedProperty Prop;

	private void Start()
	{
		if (Target == null)
		{
			Target = base.gameObject;
		}
		Prop = InteractionSystem.Link(base.gameObject, VariableName);
	}

	public override void Interact(Interactor I)
	{
		if (Anim != null)
		{
			Target.GetComponent<Animation>().Play(Anim.name);
			State = Target.GetComponent<Animation>()[Anim.name];
			Running = true;
		}
		else
		{
			Prop.Set(VariableValue);
		}
	}

	private void Update()
	{
		if (State == null)
		{
			return;
		}
		// Once the clip has been seen running, a normalized time of 0 or less is taken as its end.
		if (State.normalizedTime > 0f)
		{
			if (!WasAnimating)
			{
				WasAnimating = true;
			}
		}
		else if (WasAnimating)
		{
			Prop.Set(VariableValue);
			Running = false;
			WasAnimating = false;
			State = null;
		}
	}
}
