/*
 * Passes target and amount to InteractionSystem.SetValue, then finishes immediately.
 */
using UnityEngine;

public class setproperty : ScriptStep
{
    public string target;
    public string amount;

    public override void Begin()
    {
        InteractionSystem.SetValue(target, amount);
        Finished();
    }
}
