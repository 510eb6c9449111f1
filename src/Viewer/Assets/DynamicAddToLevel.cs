/*
 * Adds an AddAssetToLevel component and asks it to put this object into a level under the parent's
 * LevelControl. Whether children are included and whether the object starts hidden are parsed from
 * text flags.
 */
using UnityEngine;

public class DynamicAddToLevel : DynamicBehaviour
{
    public string AndChildren = "True";
    public string LevelName = string.Empty;
    public string StartHidden = "False";


    override public Created Apply()
    {
        // An empty or null LevelName falls back to the object's name.
        if (string.IsNullOrEmpty(LevelName))
            LevelName = gameObject.name;

        AddAssetToLevel A = gameObject.AddComponent<AddAssetToLevel>();

        bool WithChildren = ParseBool(AndChildren);
        bool Hidden = ParseBool(StartHidden);

        Debug.Log("Adding to level with children = " + WithChildren + " Start Hidden = " + Hidden);

        A.AddToLevel(LevelName, Parent.LevelControl, WithChildren, Hidden);

        Internals.Add(A);

        return new Created(Internals.ToArray());
    }
}
