/*
 * Removes the panel with the given name, and does nothing when no panel matches.
 */
using UnityEngine;

public class scriptremoveimage : ScriptStep
{
    public string Name;
    public override void Begin()
    {
        base.Begin();

        DynamicPanelHandler.RemovePanel(DynamicPanelHandler.FindPanelByName(Name));

        Finished();
    }
}
