/*
 * Mirrors another shared variable by subscribing to a parent variable by name and copying its
 * format, range and value whenever the parent changes. Start and Update keep retrying the
 * subscription until InteractionSystem.Depend returns the parent, and OnDestroy unsubscribes.
 * Trace maps a property name to its parent's name when that property is a DependentVariable.
 */
using UnityEngine;

public class DependentVariable : SharedVariable, ISharedPropertyUser
{
	public string Parent;

	private SharedVariable ParVar;

	/// <summary>
	/// Any failure in the lookup or the cast falls through to returning the given name unchanged.
	/// </summary>
	public static string Trace(string Real)
	{
		try
		{
			SharedProperty prop = InteractionSystem.GetProp(Real);
			DependentVariable dependentVariable = (DependentVariable)prop;
			if (dependentVariable != null)
			{
				return dependentVariable.Parent;
			}
		}
		catch
		{
		}
		return Real;
	}

	private void Update()
	{
		if (ParVar == null)
		{
			ParVar = InteractionSystem.Depend(base.gameObject, this, Parent);
			if (ParVar != null)
			{
				PropertyUpdated();
			}
		}
	}

	private void OnDestroy()
	{
		if (ParVar != null)
		{
			ParVar.Unsubscribe(this);
		}
	}

	private void Start()
	{
		ParVar = InteractionSystem.Depend(base.gameObject, this, Parent);
		if (ParVar != null)
		{
			PropertyUpdated();
		}
	}

	public string AsString()
	{
		if (Format == null || Format == string.Empty)
		{
			return Value;
		}
		// A format starting with '|' is a value lookup: "|0=Off|1=On" splits into "", "0=Off" and
		// "1=On", so value "1" returns "On". No match gives "Unknown".
		if (Format[0] == '|')
		{
			string[] array = Format.Split('|');
			for (int i = 1; i < array.Length; i++)
			{
				string[] array2 = array[i].Split('=');
				if (array2.Length > 1 && Value == array2[0])
				{
					return array2[1];
				}
			}
			return "Unknown";
		}
		try
		{
			// Numeric values are rounded to whole numbers before filling the format, e.g. 3.6
			// becomes "4". Non-numeric values are inserted as they are.
			float num = float.Parse(Value);
			return string.Format(Format, string.Format("{0:0}", num));
		}
		catch
		{
			return string.Format(Format, Value);
		}
	}

	public void PropertyUpdated()
	{
		Format = ParVar.Format;
		Minimum = ParVar.Minimum;
		Maximum = ParVar.Maximum;
		// Set with NewData true goes through SharedProperty.Set, which notifies this variable's
		// own readers.
		Set(ParVar.Value, true);
	}
}
