/*
 * Turns screen DPI and a user zoom read from PlayerPrefs into a GUI scale factor, and reports the
 * screen size in scaled units. Scale also sets GUI.matrix, ScaleDetail only computes the values,
 * and SliderBarPercentage maps a pointer onto a scaled bar.
 */
using UnityEngine;

public class ScaleDetails
{
    public float Scaling = 1;
    public float ScreenWidth = Screen.width;
    public float ScreenHeight = Screen.height;

    public float Offset(float Off)
    {
        return Off / Scaling;
    }
}


public class UIScaling 
{
    public static float ZoomLevel;
    
    static UIScaling()
    {
        ZoomLevel = 1;
        if (PlayerPrefs.HasKey("ZoomLevel"))
            ZoomLevel = PlayerPrefs.GetFloat("ZoomLevel");
    }
    public static ScaleDetails Scale(float xbase, float ybase)
    {
        ScaleDetails SD = new ScaleDetails();
        float Scale = Screen.dpi / 96.0f;
        if (Screen.dpi == 0) 
            Scale = 1;

        Scale *= ZoomLevel;

        // Translate, scale, then translate back, so the scaling pivots on (xbase, ybase). At dpi
        // 192 and zoom 1, Scale is 2 and a 1920-pixel screen reports a ScreenWidth of 960.
        GUI.matrix = Matrix4x4.TRS(new Vector3(xbase, ybase, 0), Quaternion.identity, new Vector3(1, 1, 1));
        GUI.matrix *= Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Scale, Scale, 1));
        GUI.matrix *= Matrix4x4.TRS(new Vector3(-xbase, -ybase, 0), Quaternion.identity, new Vector3(1, 1, 1));

        SD.Scaling = Scale;
        SD.ScreenWidth = Screen.width / Scale;
        SD.ScreenHeight = Screen.height / Scale;
        
        return SD;
    }

    public static ScaleDetails ScaleDetail()
    {
        ScaleDetails SD = new ScaleDetails();
        float Scale = Screen.dpi / 160.0f;
        if (Screen.dpi == 0)
            Scale = 1;

        Scale *= ZoomLevel;

        SD.Scaling = Scale;
        SD.ScreenWidth = Screen.width / Scale;
        SD.ScreenHeight = Screen.height / Scale;

        return SD;
    }

    public static float SliderBarPercentage(ScaleDetails SD, float xoffset, float width, float pointer)
    {
        // Example: xoffset 10, width 100, Scaling 2 and pointer 120 give (120-20)/200 = 0.5. The
        // result is not clamped to 0–1.
        return (pointer - (xoffset * SD.Scaling)) / (width * SD.Scaling);
    }
}
