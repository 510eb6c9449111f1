using UnityEngine;
using System;

// Scriptcommand is one line per call
// script says how many arguments (or none) depending on command
// Runner Handles Autonomous Commands

public class unlockrange : ScriptStep {
	
	
	public unlockrange()
	{
	}
	
	
	public override void Begin()
	{
		DisplayModeBase disp=DataCore.GetCore().GetComponent<DisplayModeBase>();
		if (disp==null) 
		{ 
			Debug.Log("Display Mode Base Not Found");
			return;
		}

		disp.AutoRange();
		
		Debug.Log ("Unlocking Display Mode Range!");
		Finished();
	}
}
