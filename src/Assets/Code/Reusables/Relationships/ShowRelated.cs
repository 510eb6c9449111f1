using UnityEngine;

/// <summary>
/// Display Relationships for a gameObject
/// </summary>
public class ShowRelated : Interaction
{
    /// <summary>
    /// Interact with the component
    /// </summary>
    /// <param name="I">The Interactor that wants to display relationships</param>
    public override void Interact(Interactor I)
    {
        RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
        RD.Target = gameObject;
        RD.LoadDetail();
        Running = false;
    }
}
