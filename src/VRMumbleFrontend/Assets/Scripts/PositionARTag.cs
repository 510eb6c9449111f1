/*
 * Interacting attaches a DropCamera aimed at this object and sets Running to false.
 */
using UnityEngine;

public class PositionARTag : Interaction {

    public override void Interact(Interactor I)
    {
        DropCamera D = gameObject.AddComponent<DropCamera>();
        D.Target = gameObject;
        Running = false;
    }
}
