/*
 * Registers this object as a mesh layer level in the LevelUI on LevelControl. It then adds, depth
 * first, every object reached through forward Location relationships to that level.
 */
using UnityEngine;

/// <summary>
/// Notify the level manager that this gameobject is a level.
/// </summary>

public class CreateLevel : MonoBehaviour
{

    public void AddAsLevel(string LevelName, GameObject LevelControl)
    {

        // Without a LevelUI, an error is logged and neither the level nor its related items are
        // added.
        if (LevelControl.GetComponent<LevelUI>() == null)
        {
            Debug.LogError("Error: LevelUI Instance does not exist");
            return;
        }


        LevelControl.GetComponent<LevelUI>().AddLevel(gameObject, LevelName, LevelUI.LevelDetail.LayerType.mesh);

        AddRelatedItems(gameObject, LevelControl, LevelName);

    }

    // Recursively add items that are related 
    public void AddRelatedItems(GameObject Object,GameObject LevelControl, string LevelName)
    {
        LevelUI UI = LevelControl.GetComponent<LevelUI>();

        RelatedTo[] Relationships = Object.GetComponents<RelatedTo>();

        foreach (RelatedTo Relationship in Relationships)
        {
            // Only forward Location links are followed, so each target is added and then searched
            // for its own Location targets.
            if (Relationship.Relationship == "Location")
            {
                if (Relationship.Forwards == true)
                {
                    UI.AddAssetToLevel(Relationship.Target, LevelName, false);

                    AddRelatedItems(Relationship.Target, LevelControl, LevelName);
                }
            }
        }
    }
}
