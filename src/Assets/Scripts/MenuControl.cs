/*
 * Side-menu section that switches CameraAndMovement between mouse-click and touchscreen control
 * and highlights the mode in use. It is listed only while the camera reports Convertible.
 */
using UnityEngine;


public class MenuControl : MenuModule
{
    private CameraAndMovement CM;
    public MenuControl()
        : base()
    {
        Name = "Control";
        // Starts fully expanded: with the timer at full percentage in the high state,
        // SideSlideMenu draws the contents at full height from the first frame.
        Timer = new LinearTimer(0.5f);
        Timer.Percentage = 1f;
        Timer.State = global::Timer.TimerState.high;
        Enabled = false;

        // Looked up once here, so Camera.main must already carry a CameraAndMovement when
        // SideSlideMenu.Start builds this module.
        CM = Camera.main.GetComponent<CameraAndMovement>();
    }

    public override float Draw(float width)
    {
        GUIStyle style = GUI.skin.button;
        if (CM.Mode == CameraAndMovement.ControlMethod.MouseClick)
            style = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 0, width, 25), "Mouse Control", style))
            CM.Mode = CameraAndMovement.ControlMethod.MouseClick;
        style = GUI.skin.button;
        if (CM.Mode == CameraAndMovement.ControlMethod.Touchscreen2)
            style = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 30, width, 25), "Touch Control", style))
            CM.Mode = CameraAndMovement.ControlMethod.Touchscreen2;

        // The two 25-pixel buttons at y 0 and 30 end at 55, and 60 matches GetHeight, which
        // SideSlideMenu uses for sizing.
        return 60f;
    }

    public override float GetHeight()
    {
        return 60f;
    }

    public override bool IsActive()
    {
        // When this returns false, SideSlideMenu skips the whole section, header included.
        if (CM.Convertible)
            return true;
        return false;
    }
}
