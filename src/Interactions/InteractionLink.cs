using UnityEngine;

// A condition of an Interaction: the property Variable must hold Value.
[System.Serializable]
public class InteractionLink
{
	public string Variable;
	public string Value;
	public SharedProperty Prop;
}
