/*
 * Script step that switches the core DisplayModeBase to the mode in Name, clears its sub-mode, and
 * finishes at once.
 */
using UnityEngine;
using ProtoBuf;

public class visionmode : ScriptStep
{
    public string Name = string.Empty;

    DisplayModeBase Bs;

    public override void Begin()
    {
        Bs = DataCore.GetCore().GetComponent<DisplayModeBase>();
        Bs.ModeName = Name;
        Bs.SubModeName = string.Empty;

        Debug.Log("Changing Vision Mode To " + Name);
        Finished();
    }
}
