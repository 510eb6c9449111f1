using ARDI;
using UnityEngine;

public class HighlightNeighbours : Interaction
{
    public string Relationship;
    public int AssetsEitherSide = 0;

    public override void Interact(Interactor I)
    {
        Debug.LogError("Trying To Highlight!");

        FilterSystem FilterController = DataCore.GetCore().GetComponent<FilterSystem>();

        // try to configure the graph to be modified by the selected relationship..
        FilterController.AddLocalRelationshipFilter(this.gameObject, Relationship, AssetsEitherSide);

    }

}
