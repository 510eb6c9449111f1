using UnityEngine;

public static class ScriptStepUtils
{
    //
    // Very simple object lookup algorithm.  There should really be a faster way, such as building an ardiid cache at runtime.
    //
    public static GameObject GetObjectByARDIID(int id)
    {
        var IdentObjects = UnityEngine.Object.FindObjectsOfType<Identity>();

        foreach (Identity I in IdentObjects)
            if (I.ARDIID == id && !I.Secondary) return I.gameObject;

        return null;
    }

    /// <summary>
    /// Any parse failure, including null or out-of-range input, yields Default.
    /// </summary>
    public static int ParseInt(string S, int Default)
    {
        try
        {
            return int.Parse(S);
        }
        catch
        {
            return Default;
        }
    }

    /// <summary>
    /// Empty input becomes opaque black. A '#' string goes through ColorUtility and gives white if
    /// rejected. Otherwise the input is read as three or four comma-separated floats, with alpha 1
    /// when there are three.
    /// </summary>
    public static Color ParseColour(string S, string BindPoint = "", MonoBehaviour MB = null)
    {
        // Check for format 255,255,255
        if (S == string.Empty) S = "0,0,0,1";

        if (S[0] == '#')
        {
            Color HEX;
            if (ColorUtility.TryParseHtmlString(S, out HEX)) return HEX;
            return Color.white;
        }

        string[] parts = S.Split(',');
        try
        {
            if (parts.Length > 3) return new Color(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]), float.Parse(parts[3]));
            return new Color(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]), 1);
        }
        catch
        {
        }
        return Color.white;
    }

    /// <summary>
    /// Catmull-Rom segment from p1 to p2: t = 0 gives p1 and t = 1 gives p2, while p0 and p3 shape
    /// the tangents.
    /// </summary>
    public static Vector3 GetCatmullRomPosition(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // The coefficients of the cubic polynomial (except the 0.5f * which I added later for performance)
        Vector3 a = 2f * p1;
        Vector3 b = p2 - p0;
        Vector3 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
        Vector3 d = -p0 + 3f * p1 - 3f * p2 + p3;

        // The cubic polynomial: a + b * t + c * t^2 + d * t^3
        Vector3 pos = 0.5f * (a + (b * t) + (c * t * t) + (d * t * t * t));

        return pos;
    }

    public static float GetCatmullRomFloat(float t, float p0, float p1, float p2, float p3)
    {
        // The coefficients of the cubic polynomial (except the 0.5f * which I added later for performance)
        float a = 2f * p1;
        float b = p2 - p0;
        float c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
        float d = -p0 + 3f * p1 - 3f * p2 + p3;

        // The cubic polynomial: a + b * t + c * t^2 + d * t^3
        float pos = 0.5f * (a + (b * t) + (c * t * t) + (d * t * t * t));

        return pos;
    }



    /// <summary>
    /// Extra components are ignored; fewer than three, or any bad number, gives Vector3.zero.
    /// </summary>
    public static Vector3 ParseVector3(string S)
    {



        try
        {
            string[] parts = S.Split(',');


            Vector3 Vec = new Vector3(float.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture));

            return Vec;
        }
        catch
        {



            return Vector3.zero;
        }
    }

    public static Vector2 ParseVector2(string S)
    {
        try
        {
            string[] parts = S.Split(',');


            Vector3 Vec = new Vector3(float.Parse(parts[0]), float.Parse(parts[1]));

            return Vec;
        }
        catch
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Swaps the second and third components: "1,2,3" becomes (1, 3, 2).
    /// </summary>
    public static Vector3 ParsePosition(string S)
    {
        try
        {
            string[] parts = S.Split(',');

            Vector3 Vec = new Vector3(float.Parse(parts[0]), float.Parse(parts[2]), float.Parse(parts[1]));

            return Vec;
        }
        catch
        {
            return Vector3.zero;
        }
    }
}
