/*
 * Attaches a ShowPropertyInMode component that shows one named SharedVariable of an object looked
 * up by ID.
 */
using UnityEngine;

public class DynamicShowProperty : DynamicBehaviour
{
    public GameObject GO;
    public string asset = string.Empty;
    public string property = string.Empty;

    public override Created Apply()
    {
        GameObject assetGO = GetObjectByARDIID(ParseInt(asset, 0));
        string propName = TranslatePropIDToName(property);

        if (assetGO != null)
        {
            ShowPropertyInMode SP = gameObject.AddComponent<ShowPropertyInMode>();
            SP.Obj = assetGO;

            SharedVariable[] SVs = assetGO.GetComponents<SharedVariable>();
            foreach (SharedVariable SV in SVs)
            {
                // The first SharedVariable with a matching Name wins; if none matches, Property
                // stays unassigned.
                if (SV.Name == propName)
                {
                    SP.Property = SV;
                    break;
                }
            }

            Internals.Add(SP);
            OnlyActiveWhenEnabled(SP);
            return new Created(Internals.ToArray(), null);
        }

        // No component is added when the ID resolves to no object, and null is returned.
        return null;
    }
}
