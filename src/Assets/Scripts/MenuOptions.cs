/*
 * Options section that toggles flight and fullscreen, cycles the UI zoom and quits the
 * application. It leaves Timer unset, so the section starts collapsed.
 */
using UnityEngine;


public class MenuOptions : MenuModule
{
    private CameraAndMovement Cam;
    private IndustrialUI UI;

    public MenuOptions()
        : base()
    {
        Name = "Options";
    }

    public override float Draw(float width)
    {
        // Components are fetched on the first draw rather than in the constructor.
        if (Cam == null)
            Cam = Camera.main.GetComponent<CameraAndMovement>();
        if (UI == null)
            UI = Camera.main.GetComponent<IndustrialUI>();

        if (GUI.Button(new Rect(0, 0, width, 25), "Toggle Flight"))
            Cam.ToggleFlight();

        if (GUI.Button(new Rect(0, 30, width, 25), "UI Zoom: " + UI.ZoomLevel * 100f + "%"))
        {
            // Each click steps from 1 to 1.15 to 1.25 to 1.5, and from 1.5 or more back to 1. The
            // checks run from the largest value down so one click moves only one step; checking 1
            // first would carry it straight through to 1.5. A value below 1.5 that matches none of
            // these exact floats is left unchanged.
            if (UI.ZoomLevel >= 1.5f)
                UI.ZoomLevel = 1f;
            else
            {
                if (UI.ZoomLevel == 1.25f)
                    UI.ZoomLevel = 1.5f;
                if (UI.ZoomLevel == 1.15f)
                    UI.ZoomLevel = 1.25f;
                if (UI.ZoomLevel == 1f)
                    UI.ZoomLevel = 1.15f;
            }
        }

        if (GUI.Button(new Rect(0, 60, width, 25), "Toggle Fullscreen"))
            Screen.fullScreen = !Screen.fullScreen;

        if (GUI.Button(new Rect(0, 90, width, 25), "Quit"))
            Application.Quit();

        // Four buttons 30 pixels apart end at 115, and 120 equals GetHeight.
        return 120f;
    }

    public override float GetHeight()
    {
        return 120f;
    }
}
