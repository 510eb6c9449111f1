/*
 * Sets a shared property to ValueIfTrue when every condition variable equals its expected string,
 * and otherwise to ValueIfFalse unless SetIfFalse is off; Start wires up the output and the
 * subscriptions.
 */
using UnityEngine;

public class CalculatedSharedProperty: MonoBehaviour, ISharedPropertyUser
{
	public string VariableName = string.Empty;
	public string ValueIfTrue = string.Empty;
	public string ValueIfFalse = string.Empty;
	public bool SetIfFalse = true;
	public BasicCondition[] Conditions;
	SharedProperty Prop;

    // Use this for initialization
    void Start ()
	{
		Prop = InteractionSystem.Connect(gameObject, VariableName);

		for (int i = 0; i < Conditions.Length; i++)
		{
			Conditions[i].Property = InteractionSystem.Depend(gameObject, this as ISharedPropertyUser, Conditions[i].Variable);
		}
	}

	
	public void PropertyUpdated()
	{
		if (Conditions != null)
		{
			bool And = true;

			foreach (BasicCondition BC in Conditions)
			{
				if (BC.Property.Value != BC.Value)
				{
					And = false;
					// The first mismatch decides the result, so later conditions are skipped, and
					// an empty array counts as true.
					break;
				}
			}

			if (And)
			{
				Prop.Set(ValueIfTrue, true);
			}
			else if (SetIfFalse)
			{
				Prop.Set(ValueIfFalse, true);
			}
		}
	}


}
