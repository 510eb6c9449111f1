/*
 * Builds a named computed value from two operands. Apply adds a SharedVariable that holds the
 * value under that name, plus a PropertyMath that combines the two parsed operands with the chosen
 * operator and writes the result into that property. The PropertyMath goes into Internals and is
 * returned through Created. Unapply removes only the SharedVariable.
 */
using System;
using UnityEngine;

public class DynamicMath : DynamicBehaviour
{
    public String name="Difference";
    public String pointa=String.Empty;
    public String pointb=String.Empty;
    public String units = "m";
    public String dp = "1";
    public String function = "-";

    SharedVariable SV = null;

    public override void Unapply()
    {
        UnityEngine.Object.Destroy(SV);
    }

    public override Created Apply()
    {
        GameObject Root = gameObject;
        if (pointa != String.Empty)
        {
            Root = VEAssetHierarchy.Find(pointa, null);
        }
        GameObject Target = VEAssetHierarchy.Find(pointb, null);

        DisplayModeBase DBase = DataCore.GetCore().GetComponent<DisplayModeBase>();
        bool Exists=false;
        foreach(DisplayModeInfo DI in DBase.DisplayModes)
        {
            if(DI.Name==name)
            {
                Exists=true;break;
            }
        }
        // The name is added to PropertiesPresent only when no display mode already uses it, and
        // only once, so repeated Apply calls add no duplicates.
        if(!Exists)
        if (!OptimisedEnvBuild.Bob.PropertiesPresent.Contains(name))
        {
            OptimisedEnvBuild.Bob.PropertiesPresent.Add(name);
        }
        SV = gameObject.AddComponent<SharedVariable>();
        SV.Name=name;
        SV.Minimum=0;
        SV.Maximum=0;
        // With units "m" the format is "{0}m", so a value of 2.5 shows as 2.5m.
        SV.Format="{0}"+units;
        SV.Animatable=true;
        PropertyMath PM = gameObject.AddComponent<PropertyMath>();
        PM.A = ParseFloat(pointa, "A", PM, String.Empty);
        PM.B = ParseFloat(pointb, "B", PM, String.Empty);
        // Each symbol is tested on its own; any symbol other than -, +, / or x leaves Function at
        // whatever PropertyMath starts with.
        if (function == "-")
        {
            PM.Function = PropertyMath.FunctionType.minus;
        }
        if (function == "+")
        {
	        PM.Function = PropertyMath.FunctionType.plus;
        }
        if (function == "/")
        {
	        PM.Function = PropertyMath.FunctionType.divide;
        }
        if (function == "x")
        {
            PM.Function = PropertyMath.FunctionType.mult;
        }
        PM.Property=name;

        Internals.Add(PM);
       


        return new Created(Internals.ToArray(), null);	   
    }

}
