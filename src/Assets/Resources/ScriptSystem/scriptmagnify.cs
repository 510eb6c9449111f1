using UnityEngine;

// Scriptcommand is one line per call
// script says how many arguments (or none) depending on command
// Runner Handles Autonomous Commands

public class scriptmagnify : ScriptStep {

public string Target="";
public string Amount="1.5";

	public scriptmagnify()
		{
		}

	
	public override void Begin()
	{

FaderSystem Fs=DataCore.GetCore().GetComponent<FaderSystem>();
if (Fs!=null) Fs.MagnifyExcepted(ScriptStep.ParseFloat(Amount));
	
	base.Begin();
	Finished();
	}
}
