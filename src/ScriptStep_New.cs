/*
 * Defines the base class for script steps, which holds a StepStyle state and virtual lifecycle
 * hooks for subclasses to override, plus static helpers that turn script parameter strings into
 * bools, numbers, colours, vectors and quaternions. Most of the parsers catch every exception and
 * return a fixed fallback instead of throwing. The relationship and property helpers turn numeric
 * IDs into names by reading the ARDIServer component on the DataCore object.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class ScriptStep
{
    /// <summary>
    /// Only stopped and running are assigned within this class; the other values are never set
    /// here.
    /// </summary>
    public enum StepStyle { running, stopped, blocking, persistent, finished };

    public ScriptSystem2 Parent = null;

    public StepStyle State = StepStyle.stopped;

    /// <summary>
    /// Only a stopped step moves to running, so calling Begin on a step in any other state leaves
    /// that state unchanged.
    /// </summary>
    public virtual void Begin()
    {
        if (State == StepStyle.stopped) State = StepStyle.running;
    }

    public virtual bool AllowChildren()
    {
        return true;
    }

    public virtual void OnFinish()
    {

    }

    public virtual void Skip()
    {

    }

    public virtual void Cleanup()
    {

    }

    public virtual void OnUpdate()
    {

    }

    /// <summary>
    /// The state is set to stopped before OnFinish runs, so an override sees the step already
    /// stopped, and a later Begin can start it again.
    /// </summary>
    protected void Finished()
    {
        State = StepStyle.stopped;
        OnFinish();
    }

    /// <summary>
    /// The match ignores case, so "YES" and "On" count as true; any other text, including an empty
    /// string, gives false, and a null string throws from ToLower.
    /// </summary>
    public static bool BoolActive( string S )
    {
        switch (S.ToLower() )
        {
            case "y": return true;
            case "1": return true;
            case "yes": return true;
            case "true": return true;
            case "on": return true;
        }
        return false;
    }

    //
    // Very simple object lookup algorithm.  There should really be a faster way, such as building an ardiid cache at runtime.
    //
    public static GameObject GetObjectByARDIID( int id )
    {
        // FindObjectsOfType scans the scene's Identity components on every call, so the cost grows
        // with the scene; the first match that is not Secondary wins, and null is returned when
        // none match.
        var IdentObjects = UnityEngine.Object.FindObjectsOfType<Identity>();

        foreach (Identity I in IdentObjects)
            if (I.ARDIID == id && !I.Secondary) return I.gameObject;

        return null;
    }

    /// <summary>
    /// Any failure to parse, such as empty, non-numeric ("12a") or overflowing text, returns
    /// Default.
    /// </summary>
    public static int ParseInt( string S, int Default )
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
    /// "7" returns the name of the relationship with ID 7 if one is listed; non-numeric text, IDs
    /// of zero or below, unmatched IDs and any exception during the lookup all return S unchanged.
    /// </summary>
    public static string ParseRelationship(string S)
    {
        try
        {
            int ID = int.Parse(S);

            if (ID > 0)
            {
                ARDIServer AS = DataCore.GetCore().GetComponent<ARDIServer>();
                foreach (ARDIServer.Rel R in AS.ARDIRelationships)
                    if (R.ID == ID) return R.Name;
            }
        }
        catch
        {
           
        }
        return S;
    }

    /// <summary>
    /// Works like ParseRelationship, but searches the property list.
    /// </summary>
    public static string ParseProperty(string S)
    {
        try
        {
            int ID = int.Parse(S);

            if (ID > 0)
            {
                ARDIServer AS = DataCore.GetCore().GetComponent<ARDIServer>();
                foreach (ARDIServer.Prop P in AS.ARDIProperties)
                    if (P.ID == ID) return P.Name;
            }
        }
        catch
        {
        }
        return S;
    }

    /// <summary>
    /// An empty string returns 0 without reaching the parse; float.Parse here uses the current
    /// culture.
    /// </summary>
    public static float ParseFloat(string S, string BindPoint = "", MonoBehaviour MB = null, string Path="")
    {
        if (S == string.Empty) return 0;
        try
        {
            return float.Parse(S);
        }
        catch
        {
            return 0;
        }
    }


    /// <summary>
    /// Unlike ParseProperty, there is no positive-ID check, so "0" or a negative number is still
    /// searched for before S is returned.
    /// </summary>
    public static string TranslatePropIDToName(string S)
    {
        try
        {
            int ID = int.Parse(S);

            ARDIServer AS = DataCore.GetCore().GetComponent<ARDIServer>();
            foreach (ARDIServer.Prop P in AS.ARDIProperties)
                if (P.ID == ID) return P.Name;

            return S;
        }
        catch
        {
            return S;
        }
    }


    public static string ParseString(string S)
    {
        // This is a weird function.  It exists to provide a human readable list of what strings are candidates for binding
        return S;
    }


    /// <summary>
    /// An empty string becomes opaque black. Components are passed to Color exactly as parsed, and
    /// alpha is 1 when only three are given, so "0.5,0,1" gives (0.5, 0, 1, 1).
    /// </summary>
    public static Color ParseColour(string S, string BindPoint = "", MonoBehaviour MB = null)
    {
        // Check for format 255,255,255
        if (S == string.Empty) S = "0,0,0,1";

        if (S[0] == '#')
        {
            Color HexColour;
            if (ColorUtility.TryParseHtmlString(S, out HexColour)) return HexColour;
            string HEX = ( Convert.ToInt32( S.Substring ( 1, 2 ), 16) / 255.0f).ToString();
        }

        // A '#' string that TryParseHtmlString rejects also ends up here; its single part fails to
        // index, so the result is white, as it is for fewer than three parts or any bad number.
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
    /// Expects four values in x, y, z, w order, split on commas, or on spaces when the text has no
    /// comma; on failure it returns the all-zero quaternion, not identity.
    /// </summary>
    public static Quaternion ParseQuaternion(string S)
    {


        try
        {
            string[] parts = S.Split( new char[] { ',' } );

            if (parts.Length == 1)
                parts = S.Split(new char[] { ' ' });


            Quaternion Vec = new Quaternion(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]), float.Parse(parts[3]));

            return Vec;
        }
        catch
        {
            

            return new Quaternion();
        }
    }
    /// <summary>
    /// Uses the same comma-then-space splitting and invariant culture, so "1.5,2,3" parses the same
    /// in any locale; any parts after the third are ignored, and a failure gives Vector3.zero.
    /// </summary>
    public static Vector3 ParseVector3(string S)
    {



        try
        {
            string[] parts = S.Split(new char[] { ',' } );

            if (parts.Length == 1)
                parts = S.Split(new char[] { ' ' });


            Vector3 Vec = new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));

            return Vec;
        }
        catch
        {



            return Vector3.zero;
        }
    }

    /// <summary>
    /// Only the first two parts are read, and the result is returned as a Vector2.
    /// </summary>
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
    /// The parts are read in x, y, z order; a failure gives Vector3.zero.
    /// </summary>
    public static Vector3 ParsePosition(string S)
    {
        try
        {
            string[] parts = S.Split(',');

            Vector3 Vec = new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));

            return Vec;
        }
        catch
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Accepts fewer true words than BoolActive: "y" and "on" give false here.
    /// </summary>
    public static bool ParseBool(string S)
    {
        S = S.ToLower();
        if (S == "1") return true;
        if (S == "yes") return true;
        if (S == "true") return true;

        return false;
    }
}
