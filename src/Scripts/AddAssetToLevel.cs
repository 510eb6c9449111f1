using UnityEngine;
using UnityEngine.UI;
using System;

public class AddAssetToLevel : MonoBehaviour {
    private RelatedTo[] Relationships;
    private GameObject LC;
    private string LN;
    private bool AndChildren = true;

    /// <summary>
    /// Properly add Assets to Levels
    /// </summary>
    /// <param name="LevelControl">The LevelControl object for this instance of LevelUI</param>
    /// <param name="AlsoChildren">Whether to also add the related child items</param>
    public void AddToLevel(string LevelName, GameObject LevelControl, bool AlsoChildren=true, bool StartHidden = false)
    {
        AndChildren = AlsoChildren;
        LC = LevelControl;
        LN = LevelName;
        if (LevelControl.GetComponent<LevelUI>() == null)
        {
            Debug.LogError("Error: LevelUI Instance does not exist");
            return;
        }
        LevelControl.GetComponent<LevelUI>().AddAssetToLevel(gameObject, LevelName, StartHidden);
        if (AndChildren)
        {
            AddRelatedItems(gameObject,LevelControl,LevelName);
        }
    }
    
    public void AddRelatedItems(GameObject Object, GameObject LevelControl, string LevelName)
    {
        LC = LevelControl;
        LN = LevelName;
        LevelUI LU = LevelControl.GetComponent<LevelUI>();
        Relationships = Object.GetComponents<RelatedTo>();
        foreach (RelatedTo t in Relationships)
        {
            if ((t.Relationship=="Location")&&(t.Forwards))
            {
                if ((t.Target.transform.parent != null) && (t.Target.transform.parent.name=="Dynamic Object Base"))     //If the relationship is forwards, 
                {                                                               //and the baseobject is located in a group
                    LU.AddAssetToLevel(t.Target, LevelName, false);      
                    AddRelatedItems(t.Target, LevelControl, LevelName);    //If the target has more children, keep going
                }
            }
        }
        
    }

    public void RemoveRelatedItems(GameObject Object, GameObject LevelControl, string LevelName)
    {
        LC = LevelControl;
        LN = LevelName;
        LevelUI LU = LevelControl.GetComponent<LevelUI>();
        Relationships = Object.GetComponents<RelatedTo>();
        foreach (RelatedTo t in Relationships)
        {
            if ((t.Relationship == "Location") && (t.Forwards))
            {
                if ((t.Target.transform.parent != null) && (t.Target.transform.parent.name == "Dynamic Object Base"))     //If the relationship is forwards, 
                {                                                               //and the baseobject is located in a group
                    LU.RemoveAssetFromLevel(t.Target, LevelName);
                    RemoveRelatedItems(t.Target, LevelControl, LevelName);    //If the target has more children, keep going
                }
            }
        }

    }

    private void OnDestroy()
    {
        if (LC!=null)
        {
            LevelUI LU = LC.GetComponent<LevelUI>();
            LU.RemoveAssetFromLevel(gameObject, LN);
            if (AndChildren)
            {
                RemoveRelatedItems(gameObject, LC, LN);
            }
        }
    }
}
