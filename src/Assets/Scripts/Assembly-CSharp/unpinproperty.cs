/*
 * Script step that unpins the variable named by Target, then finishes at once.
 */
using UnityEngine;

public class unpinproperty : ScriptStep {

    public string Target = string.Empty;

    public override void Begin() {
        PinSet.Unpin(Target);
        Finished();
    }
}
