using UnityEngine;

/// <summary>
/// The site frame of the built environment (on DataCore), set by the builders from the environment bounds.
/// ARDI positions are x, y across the site and z up; Unity has y up.
/// </summary>
public class EnvironmentConstraints : MonoBehaviour
{
    public static double OffsetX;   // Site minimum (ARDI x)
    public static double OffsetY;   // Site minimum (ARDI y)
    public static double OffsetZ;   // Site minimum (ARDI z, height)
    public static float Width;      // Site size along x
    public static float Height;     // Site size along y
    public static bool YUp = true;  // False when the site's y axis points down (Unity z is flipped)

    /// <summary>
    /// ARDI site position to Unity world position, as the builders place assets.
    /// </summary>
    public static Vector3 ARDIToUnity(Vector3 P)
    {
        double Z = P.y - OffsetY;
        if (!YUp)
            Z = -Z;
        return new Vector3((float)(P.x - OffsetX), (float)(P.z - OffsetZ), (float)Z);
    }
}
