/*
 * Script step that pins the variable named by Target, then finishes at once.
 */
using UnityEngine;

public class pinproperty : ScriptStep {

    public string Target;

    public override void Begin() {
        PinSet.Pin(Target);
        Finished();
    }
}
