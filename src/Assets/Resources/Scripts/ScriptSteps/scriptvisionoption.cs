/*
 * Script step that sets the toolbar option in Name to the boolean parsed from Value, then finishes
 * immediately.
 */
using UnityEngine;

public class scriptvisionoption : ScriptStep {

    public string Name = "alerts";
    public string Value = "true";

    public override void Begin()
    {
        IconToolbar.SetOption(Name, ParseBool(Value));
        Finished();
    }
    public override void Cleanup()
    {
    }
}
