/*
 * Adds a DisplayGradient to its object and sets its axis from the Axis text. It registers each
 * comma-separated entry of Properties as both a property and an available property, activates the
 * gradient and returns it wrapped in a Created result.
 */
using UnityEngine;
using System;
public class DynamicGradient : DynamicBehaviour
{
    public string Axis = "0,1,0";
    public string Properties = String.Empty;
    public override Created Apply()
    {
        string[] P = Properties.Split(',');
        if (P.Length == 0)
            return null;

        DisplayGradient dg = gameObject.AddComponent<DisplayGradient>();
        // Axis text such as the default "0,1,0" is parsed by ParseVector3 into the Vector3 stored
        // as the gradient's axis.
        dg.Axis = ParseVector3(Axis);
        foreach (string Pe in P)
        {
            dg.Properties.Add(Pe);
            dg.PropertiesAvailable.Add(Pe);   // DisplayModeBase activates and updates it in the modes of these
        }

        dg.Activate();

        dg.UpdateRequired();

        Internals.Add(dg);
        return new Created(Internals.ToArray());
    }
}
