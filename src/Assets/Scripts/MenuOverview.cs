/*
 * Overview section that replays the introduction and closes the side menu. It also toggles valve
 * alerts by switching the ActivityDisplay on or off together with the InteractionSystem preload
 * value.
 */
using UnityEngine;


public class MenuOverview : MenuModule
{
    public MenuOverview()
        : base()
    {
        Name = "Overview";
        Timer = new LinearTimer(0.5f);
        Timer.Percentage = 1f;
        Timer.State = global::Timer.TimerState.high;

        // Both lookups happen at construction, so the main camera and the data core must exist
        // when SideSlideMenu.Start adds this module.
        AD = Camera.main.GetComponent<ActivityDisplay>();
        IS = DataCore.GetCore().GetComponent<InteractionSystem>();
    }


    ActivityDisplay AD;
    InteractionSystem IS;

    public override float Draw(float width)
    {
        if (GUI.Button(new Rect(0, 0, width, 25), "Show Introduction"))
        {
            IntroDisplay.StartIt();
            // Parent is assigned by SideSlideMenu.AddModule, and Hide starts the slide-out.
            Parent.Hide();
        }

        GUIStyle style = GUI.skin.button;
        if (AD.enabled)
            style = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 30, width, 25), "Valve Alerts", style))
        {
            // The two settings move together: turning alerts on sets Preload to 1, and turning
            // them off sets it to 0.
            if (AD.enabled)
            {
                IS.Preload = 0f;
                AD.enabled = false;
            }
            else
            {
                IS.Preload = 1f;
                AD.enabled = true;
            }
        }

        return 60f;
    }

    public override float GetHeight()
    {
        return 60f;
    }
}
