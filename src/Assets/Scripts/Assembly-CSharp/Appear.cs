/*
 * Toggles a target object on and off by playing one clip forward or backward, and stores the state
 * as one of two values in a shared property. Start connects the property and picks the menu text
 * from its current value. Interact activates the target when turning on and starts the clip in the
 * direction set by AnimationTurnsOff. Update waits for the clip to end, then flips the stored
 * value and the text, and deactivates the target when turning off.
 */
using UnityEngine;

public class Appear : Interaction
{
	public string VariableName = string.Empty;

	public bool AnimationTurnsOff = true;

	public string AppearText = "Turn On";

	public string AppearValue = "1";

	public string DisappearText = "Turn Off";

	public string DisappearValue = "0";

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
		Prop = InteractionSystem.Connect(base.gameObject, VariableName);
		string value = Prop.Value;
		// An empty value counts as off, so a new property starts with AppearText.
		if (value == string.Empty || value == DisappearValue)
		{
			Name = AppearText;
		}
		else
		{
			Name = DisappearText;
		}
		base.Start();
	}

	public override void Interact(Interactor I)
	{
		WasAnimating = false;
		Target.GetComponent<Animation>().Play(Anim.name);
		State = Target.GetComponent<Animation>()[Anim.name];
		// When on, the clip runs backward from its end if AnimationTurnsOff is set, else forward
		// from its start; the off branch uses the opposite direction.
		if (Prop.Value == AppearValue)
		{
			if (!AnimationTurnsOff)
			{
				State.time = 0f;
				State.speed = 1f;
			}
			else
			{
				State.normalizedTime = 1f;
				State.speed = -1f;
			}
		}
		else
		{
			Activate(Target, true);
			Target.transform.parent = base.gameObject.transform;
			Debug.Log("Setting Parent!");
			if (!AnimationTurnsOff)
			{
				State.normalizedTime = 1f;
				State.speed = -1f;
			}
			else
			{
				State.time = 0f;
				State.speed = 1f;
			}
		}
	}

	/// <summary>
	/// Recurses into children before setting the object itself, so the whole hierarchy under GO
	/// ends up in the same active state.
	/// </summary>
	private void Activate(GameObject GO, bool en)
	{
		for (int i = 0; i < GO.transform.childCount; i++)
		{
			Activate(GO.transform.GetChild(i).gameObject, en);
		}
		GO.active = en;
	}

	private void Update()
	{
		if (State == null)
		{
			return;
		}
		if (State.normalizedTime > 0f)
		{
			if (!WasAnimating)
			{
				WasAnimating = true;
			}
		}
		else if (WasAnimating)
		{
			// Uses the same empty-or-off test as Start to decide which way to flip.
			if (Prop.Value == string.Empty || Prop.Value == DisappearValue)
			{
				Name = DisappearText;
				Prop.Set(AppearValue);
				State = null;
			}
			else
			{
				Name = AppearText;
				Prop.Set(DisappearValue);
				State = null;
				Activate(Target, false);
			}
			Running = false;
		}
	}
}
