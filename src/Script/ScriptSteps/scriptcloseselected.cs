/*
 * Script step that clears the current VEMouseUI selection and finishes immediately.
 */
using UnityEngine;

public class scriptcloseselected : ScriptStep {

	public override void Begin()
    {
        base.Begin();
        VEMouseUI.Instance.Deselect();
        Finished();
    }
}
