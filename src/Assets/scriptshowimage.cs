/*
 * Shows the script UI with a caption and blocks until the Next button is pressed. Begin turns the
 * UI on if needed and remembers that it did, OnUpdate polls the Next flag and finishes the step,
 * and OnFinish hides the Next button and turns the UI off only when this step had turned it on.
 */
using UnityEngine;
using UnityEngine.UI;

public class showimagemedia : ScriptStep
{
    public string File = string.Empty;
    public string Caption = string.Empty;

    bool IEnabledIt;
    
    public override void Begin()
    {       
        State = StepStyle.blocking;
        ScriptSystemNewUI UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        Parent.UI.ActiveScript = Parent;
        if (UI.UI.activeSelf == false)
        {
            UI.UI.SetActive(true);
            IEnabledIt = true;
        }
        UI.Caption.text = Caption;
        Parent.UI.ReadyButton(true);
    }
    public override void OnUpdate()
    {
        if (Parent.UI.NextPressed)
        {
            Parent.UI.ReadyButton(false);
            Finished();
            if (Scenario.Instance != null)
            {
                // Reports the press to a running scenario, if one exists.
                Scenario.ActionComplete("NextPressed");
            }
        }
    }
    public override void OnFinish()
    {
        ScriptSystemNewUI UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        UI.Next.SetActive(false);
        if (IEnabledIt)
        {
            UI.UI.SetActive(false);
        }
        base.OnFinish();
    }
}
