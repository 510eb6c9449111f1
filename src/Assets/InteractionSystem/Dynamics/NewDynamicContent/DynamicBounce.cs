/*
 * Turns this object's string settings into a Bounce component on the same GameObject. It records
 * the component in Internals and returns all internals gathered so far as a Created.
 */
using UnityEngine;

public class DynamicBounce : DynamicBehaviour
{
    public string Amount = "1";
    public string UpperAmount = string.Empty;
    public string LowerAmount = string.Empty;
    public string Speed = "1";
    public string Axis = "0,1,0";
    public string Local = "true";

    public override Created Apply ()
    {
        Bounce Temp = gameObject.AddComponent<Bounce> ();
        // Both bounds must be non-empty to be used; otherwise Amount is the upper bound and 0 the
        // lower, so Amount "2" bounces between 0 and 2.
        if (UpperAmount != string.Empty && LowerAmount != string.Empty) {
            Temp.UpperAmount = ParseFloat (UpperAmount);
            Temp.LowerAmount = ParseFloat (LowerAmount);
        }else{
            Temp.UpperAmount = ParseFloat(Amount);
            Temp.LowerAmount = 0f;
        }
        Temp.Speed = ParseFloat (Speed);
        Temp.Axis = ParseVector3 (Axis);
        Temp.Local = ParseBool (Local);
        
        Internals.Add (Temp);
        return new Created(Internals.ToArray());
    }
}
