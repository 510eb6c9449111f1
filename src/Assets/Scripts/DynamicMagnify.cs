/*
 * Adds a Magnification component whose Value is parsed from the Amount text (default 1.5), records
 * it in Internals and lets the base Apply build the result.
 */
using UnityEngine;
using System;
public class DynamicMagnify : DynamicBehaviour
{
    public string Amount = "1.5";
    public override Created Apply()
    {
        Magnification m = gameObject.AddComponent<Magnification>();
        m.Value = ParseFloat(Amount, String.Empty, null, String.Empty);
        Internals.Add(m);
        return base.Apply();
    }
}
