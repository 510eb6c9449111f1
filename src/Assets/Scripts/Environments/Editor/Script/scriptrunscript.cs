/*
 * Starts another script file from the parent script's folder, either finishing at once or blocking
 * until the child script ends.
 */
using UnityEngine;

using static ScriptSystem2;

public class scriptrunscript : ScriptStep
{
	public string ScriptFile;
	public string WaitUntilComplete="True";
	ScriptSystem2 SCR;

	public override void Begin() 
	{
		base.Begin ();

		string Path = Parent.Folder;
		// Folder "Scripts" with ScriptFile "b.txt" gives "Scripts\b.txt".
		Path = Path + "\\"+ScriptFile;

		Debug.Log ("Attempting to run script: " + Path);
		SCR = ScriptSystem2.RunFile (DataCore.GetCore(), Path);
		// The child gets the same folder, so relative paths inside it resolve there too.
		SCR.Folder = Parent.Folder;

		// Set it so we wait for the child script to complete before continuing.
		bool WaitForCompete = ParseBool (WaitUntilComplete);

		if(!WaitForCompete)
		{
			Debug.Log ("Not waiting until complete, moving to next step");
			Finished ();
		}
		else
		{
				Debug.Log ("Waiting for subscript to finish");
				this.State = StepStyle.blocking;
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate ();

			// The blocking step ends only once SCR is null.
			if(SCR == null)
			{
				Debug.Log ("Subscript finished");
				Finished ();
			}
	}

}
