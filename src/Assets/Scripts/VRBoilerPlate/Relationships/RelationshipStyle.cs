/*
 * Pairs a relationship name with a display colour, red unless set.
 */
using UnityEngine;

[System.Serializable]
public class RelationshipStyle
{
    public string Name;
    public Color Colour = Color.red;
}
