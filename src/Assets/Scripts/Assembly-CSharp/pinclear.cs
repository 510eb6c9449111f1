/*
 * Script step that removes every pin, then reports finishing at once.
 */
using UnityEngine;

public class pinclear : ScriptStep {

    public override void Begin() {
        PinSet.Clear();
        Finished();
    }
}
