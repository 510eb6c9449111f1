/*
 * Computes one shared property from string conditions: Start connects the output variable and
 * subscribes to each condition variable, then every PropertyUpdated call rechecks all conditions,
 * combines them by Comparison and writes ValueIfTrue or ValueIfFalse.
 */
using UnityEngine;
using System;

[System.Serializable]
public class BasicCondition
{
    public string Variable;
    public string Value;
	public SharedProperty Property;
}

public class BasicLogic : MonoBehaviour, ISharedPropertyUser
{
	public string VariableName = string.Empty;
	public string ValueIfTrue = string.Empty;
	public string ValueIfFalse = string.Empty;
	public bool SetIfFalse = true;
    public BasicCondition[] Conditions;
	public Expression Comparison;
	SharedProperty Prop;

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
			bool Or = false;
			bool And = true;
			bool Nor = true;

			// Every condition is visited: And stays true only if all match, Or turns true if any
			// matches, Nor stays true if none does; with no conditions both and and nor give true.
			foreach (BasicCondition BC in Conditions)
			{
				if (BC.Property.Value != BC.Value)
				{
					And = false;
				}
				else
				{
					Or = true;
					Nor = false;
				}
			}

			bool Result = false;

			switch (Comparison)
			{
				case Expression.and:
					if (And)
						Result = true;
					break;
				case Expression.or:
					if (Or)
						Result = true;
					break;
				case Expression.nor:
					if (Nor)
						Result = true;
					break;
				case Expression.xor:
					// True when some but not all match: with three conditions and two matching, Or
					// is true and And false, so the result is true.
					if (Or && !And)
						Result = true;
					break;
				default:
					Result = false;
					break;
			}

			// When SetIfFalse is off, a false result leaves the output unchanged.
			if (Result)
			{
				Prop.Set(ValueIfTrue, true);
			}
			else if (SetIfFalse)
			{
				Prop.Set(ValueIfFalse, true);
			}
		}
	}

	public enum Expression
	{
		and,		// And
		or,			// Or
		nor,		// Nor
		xor			// Xor
	};
}
