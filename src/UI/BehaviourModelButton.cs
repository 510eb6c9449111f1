/*
 * Sends a click on a list row or its arrow icon to BehaviourModelList: highlight selects object G
 * through Toggle, and treetoggle expands or collapses G's branch through Expand.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BehaviourModelButton : MonoBehaviour
{
    public enum ActionType { highlight, treetoggle };
    public ActionType Action;
    public BehaviourModelList List;
    public GameObject G;
    public float xOffset;
    public void Toggle()
    {
        if (Action == ActionType.highlight)
        {
            List.Toggle(G, this);
        }

        if (Action == ActionType.treetoggle)
        {
            List.Expand(G, this);
        }
    }
}
