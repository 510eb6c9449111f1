/*
 * Interact sets Running, and Update clears it once Current is set and no longer playing.
 */
using UnityEngine;

public class RunScriptInteraction : Interaction
{
	public string ScriptName = string.Empty;

	private ScriptSystem2 Current;

	public override void Interact(Interactor I)
	{
		Running = true;
	}

	public void Update()
	{
		if (Running && Current != null && !Current.Playing)
		{
			Running = false;
		}
	}
}
