/*
 * Adds an AnalogueTintResponse and fills in its three colours, its value, its range and its
 * priority from text. It is then tied to this behaviour's enabled state.
 */
using UnityEngine;

public class DynamicAnalogueTint : DynamicBehaviour
{
    public string highcolour = "1,0,0,1";
    public string midcolour = "1,1,1,1";
    public string lowcolour = "0,0,1,1";
    public string minvalue = "0";
    public string midvalue = "50";
    public string maxvalue = "100";
    public string priority = "8";
    public string value = "0";

    override public Created Apply()
    {
        var A = gameObject.AddComponent<AnalogueTintResponse>();

        // The colours and Value go through the ParseFloat and ParseColour overloads that also take
        // a field name and the component; the range and priority use the plain overloads.
        A.ColourAvg = ParseColour(midcolour, "ColourAvg", A);
        A.ColourMax = ParseColour(highcolour, "ColourMax", A);
        A.ColourMin = ParseColour(lowcolour, "ColourMin", A);
        A.Value = ParseFloat(value, "Value", A);
        A.MaxValue = ParseFloat(maxvalue);
        A.MinValue = ParseFloat(minvalue);
        // AvgValue is assigned explicitly here, so the response uses this midpoint rather than
        // computing one halfway between the minimum and maximum.
        A.AvgValue = ParseFloat(midvalue);
        A.Priority = ParseFloat(priority);

        Internals.Add(A);

        OnlyActiveWhenEnabled(A);

        return new Created(Internals.ToArray());
    }
}
