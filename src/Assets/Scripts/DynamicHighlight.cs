/*
 * Adds a HighlightNeighbours interaction named "Show Nearby", configured from the relationship and
 * amount strings, records it in Internals and ties its activity to this behaviour being enabled.
 */
using UnityEngine;

public class DynamicHighlight : DynamicBehaviour
{
    public string amount = "1";
    public string relationship = string.Empty;

    // Use this for initialization
    public override Created Apply()
    {
        HighlightNeighbours hn = gameObject.AddComponent<HighlightNeighbours>();
        hn.Name = "Show Nearby";
        hn.Relationship = ParseRelationship(relationship);
        hn.AssetsEitherSide = ParseInt(amount, 1);
        Internals.Add(hn);

		OnlyActiveWhenEnabled (hn);

        return new Created(Internals.ToArray());
    }
}
