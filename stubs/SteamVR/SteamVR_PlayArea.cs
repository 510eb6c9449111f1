// Stand-in for SteamVR 1.x SteamVR_PlayArea.cs: play-area rectangle (calibrated from the host, or a fixed size).
using UnityEngine;
using Valve.VR;

public class SteamVR_PlayArea : MonoBehaviour
{
    public enum Size { Calibrated, _400x300, _300x225, _200x150 }

    public Size size;

    static bool s_Calibrated;
    static float s_Width, s_Length;

    // Corners of the play area on the floor, centred on the tracking origin (metres), in SteamVR's order.
    public static bool GetBounds(Size size, ref HmdQuad_t pRect)
    {
        float x, z;
        if (size == Size.Calibrated)
        {
            if (SteamVR.instance == null || !s_Calibrated)
            {
                Debug.LogWarning("Failed to get Calibrated Play Area bounds!  Make sure you have tracking first, and that your space is calibrated.");
                return false;
            }
            x = s_Width * 0.5f; z = s_Length * 0.5f;
        }
        else
        {
            string[] wl = size.ToString().Substring(1).Split('x');
            x = float.Parse(wl[0]) / 200f; z = float.Parse(wl[1]) / 200f;   // cm to half-extent in m
        }
        pRect.vCorners0.v0 = x; pRect.vCorners0.v1 = 0; pRect.vCorners0.v2 = -z;
        pRect.vCorners1.v0 = -x; pRect.vCorners1.v1 = 0; pRect.vCorners1.v2 = -z;
        pRect.vCorners2.v0 = -x; pRect.vCorners2.v1 = 0; pRect.vCorners2.v2 = z;
        pRect.vCorners3.v0 = x; pRect.vCorners3.v1 = 0; pRect.vCorners3.v2 = z;
        return true;
    }

    // ---- host feed ----
    // The calibrated (chaperone) play area, width (x) by length (z) in metres.
    public static void HostSetCalibratedArea(float width, float length) { s_Calibrated = true; s_Width = width; s_Length = length; }
}
