/*
 * Passes a button press to a TreeList, which activates or expands/contracts the stored object
 * depending on the chosen action.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class TreeButton : MonoBehaviour
{
    public enum ActionType { activate = 0, expandcontract = 1 };
    public ActionType Action;
    public TreeList List;
    public object Obj;
    public float xOffset;

    public void Toggle()
    {
        if (Action==ActionType.activate)
        {
            List.Activate(Obj, this);
        }

        // An action holds one value, so at most one of these two branches runs per press.
        if (Action == ActionType.expandcontract)
        {
            List.Expand(Obj, this);
        }
    }
}
