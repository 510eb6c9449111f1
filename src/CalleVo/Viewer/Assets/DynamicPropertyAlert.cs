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
                string[] ArgParts = value.Split('-');
                AP.ReferenceValue = float.Parse(ArgParts[0].Trim());
                AP.ReferenceValueB = float.Parse(ArgParts[1].Trim());
                break;
            case "out":
                AP.Function = AlertProperty.ValueComparison.window_out;
                string[] ArgParts2 = value.Split('-');
                AP.ReferenceValue = float.Parse(ArgParts2[0].Trim());
                AP.ReferenceValueB = float.Parse(ArgParts2[1].Trim());
                break;
        }

        Internals.Add(AP);

        return new Created(Internals.ToArray());
    }
}
