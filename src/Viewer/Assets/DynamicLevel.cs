/*
 * Registers this object as a level named LevelName, or the object's name if LevelName is empty. It
 * does this through a CreateLevel component and the parent's LevelControl.
 */
using UnityEngine;

public class DynamicLevel : DynamicBehaviour
{
    public string LevelName = string.Empty;

    override public Created Apply()
    {
        if (string.IsNullOrEmpty(LevelName))
            LevelName = gameObject.name;

        CreateLevel A = gameObject.AddComponent<CreateLevel>();
        A.AddAsLevel(LevelName, Parent.LevelControl);


        Internals.Add(A);

        return new Created(Internals.ToArray());
    }
}
