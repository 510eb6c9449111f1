/*
 * Adds a display format, a numeric range and visibility flags to a shared property, and turns the
 * value into display text through AsString.
 */
using UnityEngine;

public class SharedVariable : SharedProperty
{
	public string Format;

	public float Minimum;

	public float Maximum;

	public bool Secondary;

	public bool Visible = true;

	public string AsString()
	{
		if (Format == null || Format == string.Empty)
		{
			return Value;
		}
		if (Format[0] == '|')
		{
			try
			{
				// Normalises a numeric Value to its float text, e.g. "1.0" becomes "1", so it
				// matches keys like "1=On". This writes Value directly without notifying.
				Value = float.Parse(Value).ToString();
			}
			catch
			{
			}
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
			float num = float.Parse(Value);
			return string.Format(Format, num);
		}
		catch
		{
			return string.Format(Format, Value);
		}
	}
}
