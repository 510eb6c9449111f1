/*
 * Reparents the scene object named "Point light" under this object and places it at the offset
 * with y and z swapped. For example, 1,2,3 becomes local 1,3,2. It also sets the light's colour
 * and, when Range is given, its range.
 */
using UnityEngine;

/// <summary>
/// Lights offset from an object.
/// </summary>
public class DynamicLightingFollow : DynamicBehaviour
{
    public string Offset = "0,0,0";
    public string Colour = "1,1,1,1";
    public string Range = string.Empty;

    override public Created Apply()
    {
        var Pointlight = GameObject.Find("Point light");
        var L = Pointlight.GetComponent<Light>();

        L.gameObject.transform.SetParent(gameObject.transform);

        var pos = ParseVector3(Offset);
        L.transform.localPosition = new Vector3(pos.x, pos.z, pos.y);
        L.color = ParseColour(Colour);

        if (Range != string.Empty)
            L.range = ParseFloat(Range);

        return new Created(Internals.ToArray());
    }
}
