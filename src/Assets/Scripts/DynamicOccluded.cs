using UnityEngine;

/// <summary>
/// Fade the related models of an object while it is selected
/// </summary>
public class DynamicOccluded : DynamicBehaviour
{
    public string relationships = "Model;Location";

    override public Created Apply()
    {
        var script = gameObject.GetComponent<OccludedWhenSelected>();
        if (script == null)
        {
            script = gameObject.AddComponent<OccludedWhenSelected>();
            Internals.Add(script);
        }

        script.Relationships = relationships.Split(';');

        return new Created(Internals.ToArray());
    }
}
