/*
 * Adds an AlertProperty that watches property and compares it with value. The keywords =, less,
 * more, ge and le take a single reference value, while in and out take a low-high window. Any
 * other keyword sets neither Function nor a reference value.
 */
using UnityEngine;

public class DynamicPropertyAlert : DynamicBehaviour
{
    public string property = string.Empty;
    public string comparison = "ge";
    public string value = "95";

    override public Created Apply()
    {
        AlertProperty AP = gameObject.AddComponent<AlertProperty>();
        AP.Property = property;
    
        // The keywords are case-sensitive. For example, "GE" matches no case.
        switch (comparison)
        {
            case "=":
                AP.Function = AlertProperty.ValueComparison.equal;
                AP.ReferenceValue = ParseFloat(value,"ReferenceValue",AP);
                break;
            case "less":
                AP.Function = AlertProperty.ValueComparison.lower;
                AP.ReferenceValue = ParseFloat(value,"ReferenceValue",AP);
                break;
            case "more":
                AP.Function = AlertProperty.ValueComparison.greater;
                AP.ReferenceValue = ParseFloat(value,"ReferenceValue",AP);
                break;
            case "ge":
                AP.Function = AlertProperty.ValueComparison.ge;
                AP.ReferenceValue = ParseFloat(value,"ReferenceValue",AP);
                break;
            case "le":
                AP.Function = AlertProperty.ValueComparison.le;
                AP.ReferenceValue = ParseFloat(value,"ReferenceValue",AP);
                break;
            
            case "in":
                AP.Function = AlertProperty.ValueComparison.window_in;
                ParseWindow(AP);
                break;
            case "out":
                AP.Function = AlertProperty.ValueComparison.window_out;
                ParseWindow(AP);
                break;
        }

        Internals.Add(AP);

        return new Created(Internals.ToArray());
    }

    /// <summary>
    /// Splits value into the window bounds ReferenceValue and ReferenceValueB.
    /// </summary>
    private void ParseWindow(AlertProperty AP)
    {
        string Text = value.Trim();
        // The search for '-' starts at index 1, so the low bound may be negative. For example,
        // "-5-10" splits at index 2 into -5 and 10, and "10--5" gives 10 and -5.
        int Sep = Text.Length > 1 ? Text.IndexOf('-', 1) : -1;
        // With no separator, both bounds take the whole text. For example, "7" gives a window from
        // 7 to 7.
        string Low = Sep < 0 ? Text : Text.Substring(0, Sep);
        string High = Sep < 0 ? Text : Text.Substring(Sep + 1);
        AP.ReferenceValue = ParseFloat(Low.Trim(), "ReferenceValue", AP);
        AP.ReferenceValueB = ParseFloat(High.Trim(), "ReferenceValueB", AP);
    }
}
