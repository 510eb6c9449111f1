using UnityEngine;

/// <summary>
/// When the object is selected, hide all of its models
/// </summary>
public class OccludedWhenSelected : SelectedBehaviour
{
    /// <summary>
    /// Relationship names whose backward-related parts are faded while this asset is selected.
    /// </summary>
    public string[] Relationships;

    override public void AssetSelected()
    {

        var R = gameObject.GetComponents<RelatedTo>();

        foreach (RelatedTo r in R)
        {
            if (r.Forwards == false) // Backwards relateds are things that point TO us (models etc)
            {
                // A name listed twice fades the same parts twice.
                for (int i = 0; i < Relationships.Length; i++)
                    if (r.Relationship == Relationships[i])  // filtering on location/models
                    {
                        var P = ShaderHistory.FindParts(r.Target);
                        foreach (GameObject p in P)
                        {
                            // Parts fade to 0.2f; AssetUnselected undoes this with UnFadeItem over
                            // the same relationships.
                            DataCore.GetCore().GetComponent<FaderSystem>().FadeItem(p, 0.2f);
                        }    
                    }
            }
        }

        // Base selection handling runs after the fades.
        base.AssetSelected();

    }

    override public void AssetUnselected()
    {
        var R = gameObject.GetComponents<RelatedTo>();

        foreach (RelatedTo r in R)
        {
            if (r.Forwards == false) // Backwards relateds are things that point TO us (models etc)
            {
                for (int i = 0; i < Relationships.Length; i++)
                    if (r.Relationship == Relationships[i])  // filtering on location/models
                    {
                        var P = ShaderHistory.FindParts(r.Target);
                        foreach (GameObject p in P)
                        {
                            // Mirrors AssetSelected with the same filters, so the parts faded
                            // there are unfaded.
                            DataCore.GetCore().GetComponent<FaderSystem>().UnFadeItem(p);
                        }
                    }
            }
        }
        base.AssetUnselected();
    }
}
