/*
 * Adds a Hover component whose offset, axis and space flag are parsed from strings, records it in
 * Internals and returns the accumulated internals as a Created.
 */
using UnityEngine;

public class DynamicHoverEffect : DynamicBehaviour
{
    public string Amount = "1";
    public string Axis = "0,1,0";
    public string Local = "true";

    public override Created Apply ()
    {
        Hover Temp = gameObject.AddComponent<Hover> ();
        ParseFloat (Amount, "Amount", Temp);
        Temp.Axis = ParseVector3 (Axis);
        Temp.Local = ParseBool (Local);
        
        Internals.Add (Temp);
        return new Created(Internals.ToArray());
    }
}
