using UnityEngine;

public class scriptvisionoption : ScriptStep {

    public string Name = "alerts";
    public string Value = "true";

    public override void Begin()
    {
        IconToolbar.SetOption(Name, ParseBool(Value));
    }
    public override void Cleanup()
    {
    }
}
