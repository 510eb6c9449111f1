/*
 * View section that toggles indicator visibility and picks the DisplayModeBase mode shown on the
 * data core. Each mode button uses the ActiveButton style while its mode name is current. It
 * writes the name only when it differs, so clicking the active mode does nothing.
 */
using UnityEngine;


public class MenuView : MenuModule
{
    public MenuView()
        : base()
    {
        Name = "View";
        Timer = new LinearTimer(0.5f);
        Timer.Percentage = 1f;
        Timer.State = global::Timer.TimerState.high;
    }
    public override float Draw(float width)
    {
        // One button whose label and action follow the current indicator visibility, so it works
        // as a toggle.
        if (IndicatorVis.IsVisible())
        {
            if (GUI.Button(new Rect(0, 0, width, 25), "Hide Indicators"))
            {
                IndicatorVis.Off();
            }
        }
        else
        {
            if (GUI.Button(new Rect(0, 0, width, 25), "Show Indicators"))
            {
                IndicatorVis.On();
            }
        }

        GUIStyle style = GUI.skin.button;

        // Fetched on every draw, so a mode changed elsewhere shows up in the highlighting on the
        // next draw.
        DisplayModeBase dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
        // Both "None" and the empty string count as normal view. The button sets the empty string,
        // and only when neither is already set.
        if (dmb.ModeName == "None" || dmb.ModeName == string.Empty)
            style = GUI.skin.GetStyle("ActiveButton");

        if (GUI.Button(new Rect(0, 30, width, 25), "Normal View", style))
            if (dmb.ModeName != string.Empty && dmb.ModeName != "None")
                dmb.ModeName = string.Empty;

        style = GUI.skin.button;
        if (dmb.ModeName == "Temperature")
            style = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 60, width, 25), "Thermal View", style))
            if (dmb.ModeName != "Temperature")
                dmb.ModeName = "Temperature";

        style = GUI.skin.button;
        if (dmb.ModeName == "Flow Rate")
            style = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 90, width, 25), "Flow View", style))
            if (dmb.ModeName != "Flow Rate")
                dmb.ModeName = "Flow Rate";

        style = GUI.skin.button;
        if (dmb.ModeName == "Valve State")
            style = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 120, width, 25), "Valve State View", style))
            if (dmb.ModeName != "Valve State")
                dmb.ModeName = "Valve State";

        style = GUI.skin.button;
        if (dmb.ModeName == "Alarms")
            style = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 150, width, 25), "Alarm View", style))
            if (dmb.ModeName != "Alarms")
                dmb.ModeName = "Alarms";

        style = GUI.skin.button;
        if (dmb.ModeName == "Contents")
            style = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 180, width, 25), "Pipe Contents", style))
            if (dmb.ModeName != "Contents")
                dmb.ModeName = "Contents";

        // Seven buttons 30 pixels apart, the last at y 180 and 25 high, end at 205. 210 leaves a
        // small gap and matches GetHeight.
        return 210f;
    }

    public override float GetHeight()
    {
        return 210f;
    }
}
