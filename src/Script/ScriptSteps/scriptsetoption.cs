/*
 * Script step that switches the toolbar option named in Option on or off according to Mode.
 */
using UnityEngine;

public class scriptsetoption : ScriptStep {

	public string Option = "Alarm";
    public string Mode = "False";
	
	public override void Begin()
    {
        base.Begin();
        IconToolbar.SetOption(Option, BoolActive(Mode));
        Finished();
    }
}
