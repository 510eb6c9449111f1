/*
 * Tree button type that inherits all its behaviour from TreeButton unchanged.
 */
using UnityEngine;

public class BehaviourTreeButton : TreeButton
{
}
