using UnityEngine;
using System;

// Scriptcommand is one line per call
// script says how many arguments (or none) depending on command
// Runner Handles Autonomous Commands


public class lockcurrentrange : ScriptStep {
	
	
	public lockcurrentrange()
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

		disp.LockCurrentRange();
		
		Debug.Log ("Locking Display Mode Range!");
		
		Finished();
	}

}
