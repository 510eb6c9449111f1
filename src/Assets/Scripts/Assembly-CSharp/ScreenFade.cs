/*
 * Interact starts a fade driven by OnGUI through Step. Step 1 fades black in over one second. Step
 * 2 draws full black for one call and writes VariableValue to the shared property. Step 3 fades
 * back out over one second, then Step returns to 0.
 */
using UnityEngine;

public class ScreenFade : Interaction
{
	public string VariableName = string.Empty;

	public string VariableValue = string.Empty;

	public bool AndBackAgain = true;

	private int Step;

	public Texture2D Black;

	private SharedProperty Prop;

	private float Timing = -1f;

	private void Start()
	{
		// With no variable name Prop stays null, and step 2 writes nothing.
		if (VariableName != string.Empty)
		{
			Prop = InteractionSystem.Connect(base.gameObject, VariableName);
		}
		base.Start();
	}

	public override void Interact(Interactor I)
	{
		Timing = Time.time;
		Step = 1;
	}

	private void OnGUI()
	{
		// Steps are tested 3, 2, 1, so a step set in one call is first drawn on a later call.
		if (Step == 3)
		{
			float num = Time.time - Timing;
			if (num >= 1f)
			{
				Timing = Time.time;
				num = 1f;
				Step = 0;
			}
			// Alpha falls as time passes, for example 0.25 s into step 3 gives 1 − 0.25 = 0.75.
			num = 1f - num;
			GUI.color = new Color(1f, 1f, 1f, num);
			GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Black);
			GUI.color = Color.white;
		}
		if (Step == 2)
		{
			Step = 3;
			GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Black);
			if (Prop != null)
			{
				Prop.Set(VariableValue);
			}
		}
		if (Step == 1)
		{
			float num2 = Time.time - Timing;
			if (num2 >= 1f)
			{
				Step = 2;
				Timing = Time.time;
				num2 = 1f;
			}
			GUI.color = new Color(1f, 1f, 1f, num2);
			GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Black);
			GUI.color = Color.white;
		}
	}
}
