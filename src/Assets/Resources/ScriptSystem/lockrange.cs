using UnityEngine;

// Scriptcommand is one line per call
// script says how many arguments (or none) depending on command
// Runner Handles Autonomous Commands

public class lockrange : ScriptStep {
	
	public string minimum="0";
	public string maximum="100";
	
	public lockrange()
	{
	}
	
	
	public override void Begin()
	{
		float min=float.Parse(minimum);
		float max=float.Parse(maximum);
		
		DisplayModeBase disp=DataCore.GetCore().GetComponent<DisplayModeBase>();
		if (disp==null) 
		{ 
			Debug.Log("Display Mode Base Not Found");
			return;
		}

		disp.LockRange(min,max);

		Finished();
	}
}
