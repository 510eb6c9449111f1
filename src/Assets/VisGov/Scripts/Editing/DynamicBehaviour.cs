/*
 * Turns string settings into typed values for behaviours that a subclass sets up on gameObject. A
 * setting wrapped in square brackets is not read as a literal: the parser instead adds a binding
 * component (BindingResponse, BooleanBindingResponse or BehaviourEnabledResponse) that supplies
 * the value from a named property, and returns a placeholder. Every such component is collected in
 * Internals, which the base Apply hands back inside a Created. Numeric property and relationship
 * ids are turned into names through the ARDIServer component on DataCore.GetCore().
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DynamicBehaviour : IComparable<DynamicBehaviour>
{
	public int AssetID;
	/// <summary>
	/// Only a value starting with '[' makes OnlyActiveWhenEnabled add a component, so the default
	/// "1" adds none.
	/// </summary>
	public string EnabledValue = "1";
	public GameObject gameObject;

	public OptimisedEnvBuild Parent;
	public int Priority;

	/// <summary>
	/// Filled by the Parse methods and OnlyActiveWhenEnabled as they add components; the base Apply
	/// returns a copy of it as an array.
	/// </summary>
	protected List<MonoBehaviour> Internals = new List<MonoBehaviour>();

	public Dictionary<string, string> other = new Dictionary<string, string>();

	public int CompareTo(DynamicBehaviour other)
	{
		// The operands are swapped so higher Priority sorts first; ties fall back to ascending
		// AssetID, e.g. (5,id 9) before (2,id 1), and (3,id 1) before (3,id 4).
		var R = other.Priority.CompareTo(Priority);
		if (R == 0)
			return AssetID.CompareTo(other.AssetID);
		return R;
	}

	public virtual void Unapply()
	{
	}

	public virtual Created Apply()
	{
		return new Created(Internals.ToArray());
	}

	public static GameObject GetObjectByARDIID(int id)
	{
		// Scans every Identity found on each call and returns the first one that is not Secondary,
		// or null when none match.
		var Ids = UnityEngine.Object.FindObjectsOfType<Identity>();

		foreach (var I in Ids)
			if (I.ARDIID == id && !I.Secondary)
				return I.gameObject;

		return null;
	}

	public int ParseInt(string S, int Default)
	{
		try
		{
			return int.Parse(S);
		}
		catch
		{
			return Default;
		}
	}

	/// <summary>
	/// Returns the relationship name for a positive numeric id; text that is not a number, zero, a
	/// negative id or an unknown id come back unchanged.
	/// </summary>
	public string ParseRelationship(string S)
	{
		try
		{
			var id = int.Parse(S);
			if (id > 0)
			{
				var DC = DataCore.GetCore().GetComponent<ARDIServer>();
				foreach (var R in DC.ARDIRelationships)
					if (R.ID == id)
						return R.Name;
			}
		}
		catch
		{
		}

		return S;
	}

	public string ParseProperty(string S)
	{
		// Drops the first and last characters when the text starts with '[', then keeps only the
		// part before '|': "[12|3]" becomes "12" and then the name of property 12.
		if (S[0] == '[') S = S.Substring(1, S.Length - 2);
		var Bits = S.Split('|');
		if (Bits.Length > 1) S = Bits[0];

		try
		{
			var id = int.Parse(S);
			if (id > 0)
			{
				var DC = DataCore.GetCore().GetComponent<ARDIServer>();
				foreach (var P in DC.ARDIProperties)
					if (P.ID == id)
						return P.Name;
			}
		}
		catch
		{
		}

		return S;
	}

	public float ParseFloat(string S, string BindPoint = "", MonoBehaviour MB = null, string Path = "")
	{
		if (S == string.Empty)
			return 0;

		// Bracketed text becomes a binding and 0 is returned as a placeholder. "[12:*:0:10]" gives
		// direct mode with Alpha 0 and Beta 10; any other second field gives range mode; with no
		// colon the mode stays copy with Alpha 0 and Beta 1.
		if (S[0] == '[')
		{
			var BR = MB.gameObject.AddComponent<BindingResponse>();
			BR.ComponentProperty = BindPoint;
			BR.Comp = MB;
			BR.IncomingProperty = S.Substring(1, S.Length - 2);

			BR.Mode = BindingResponse.BindingMode.copy;
			BR.Alpha = 0;
			BR.Beta = 1;

			var Bits = BR.IncomingProperty.Split(':');
			if (Bits.Length > 1)
				if (Bits[1] == "*")
				{
					BR.Mode = BindingResponse.BindingMode.direct;
					float.TryParse(Bits[2], out BR.Alpha);
					float.TryParse(Bits[3], out BR.Beta);
				}
				else
				{
					BR.Mode = BindingResponse.BindingMode.range;
					float.TryParse(Bits[2], out BR.Alpha);
					float.TryParse(Bits[3], out BR.Beta);
				}

			BR.IncomingProperty = Bits[0];

			// The bound property is Path followed by the name resolved from the id, or the text
			// itself when it is not an id.
			BR.IncomingProperty = Path + TranslatePropIDToName(BR.IncomingProperty);

			Internals.Add(BR);

			return 0;
		}

		try
		{
			return float.Parse(S);
		}
		catch
		{
			return 0;
		}
	}

	/// <summary>
	/// Unlike ParseProperty this also looks up zero and negative ids; anything unparsable or not
	/// found is returned as given.
	/// </summary>
	public string TranslatePropIDToName(string S)
	{
		try
		{
			var id = int.Parse(S);
			var DC = DataCore.GetCore().GetComponent<ARDIServer>();
			foreach (var P in DC.ARDIProperties)
				if (P.ID == id)
					return P.Name;

			return S;
		}
		catch
		{
		}

		return S;
	}

	public string ParseString(string S, string BindPoint = "", MonoBehaviour MB = null, string Path = "")
	{
		// A bracketed value becomes a formatted copy binding on MB's object and an empty string is
		// returned; empty or plain text is returned unchanged.
		if (S != string.Empty && S[0] == '[')
		{
			var BR = MB.gameObject.AddComponent<BindingResponse>();
			BR.ComponentProperty = BindPoint;
			BR.Comp = MB;
			var prop = S.Substring(1, S.Length - 2);

			try
			{
				var id = int.Parse(prop);
				prop = TranslatePropIDToName(prop);
			}
			catch
			{
			}

			BR.IncomingProperty = Path +
			                      prop;

			BR.Mode = BindingResponse.BindingMode.copy;

			BR.Formatted = true;

			Internals.Add(BR);
			return string.Empty;
		}

		return S;
	}

	public Color ParseColour(string S, string BindPoint = "", MonoBehaviour MB = null)
	{
		// Empty input becomes opaque black; otherwise three or four comma-separated floats are
		// read, alpha defaulting to 1, and any parse failure yields white.
		if (S == string.Empty) S = "0,0,0,1";

		if (S[0] == '#')
		{
			var col = Convert.ToInt32(S.Substring(1, 2), 16) / 255f;
		}

		var Bits = S.Split(',');
		try
		{
			if (Bits.Length > 3)
				return new Color(float.Parse(Bits[0]),
					float.Parse(Bits[1]),
					float.Parse(Bits[2]),
					float.Parse(Bits[3]));

			return new Color(float.Parse(Bits[0]),
				float.Parse(Bits[1]),
				float.Parse(Bits[2]), 1);
		}
		catch
		{
		}

		return Color.white;
	}

	public void OnlyActiveWhenEnabled(MonoBehaviour GO)
	{
		// Syntax is "[!prop op value|extra|extra]": a leading '!' sets Invert, the first operator
		// found splits property from value, and each '|' part adds an accepted value. "[7>=3]"
		// gives the name of property 7, geq and values {"3"}.
		if (EnabledValue[0] == '[')
		{
			var BER = GO.gameObject.AddComponent<BehaviourEnabledResponse>();
			BER.ToEnable = GO;

			var Bits = EnabledValue.Substring(1, EnabledValue.Length - 2).Split('|');
			var Value = "1";
			var PropertyName = string.Empty;
			var Op = string.Empty;

			if (Bits[0] != string.Empty)
			{
				// parse property value as if it's a unity variable expression

				if (Bits[0][0] == '!')
				{
					BER.Invert = true;
					Bits[0] = Bits[0].Substring(1);
				}

				for (var i = 0; i < Bits[0].Length; i++)
				{
					if (Bits[0][i] == '>')
					{
						if (Bits[0][i + 1] == '=')
						{
							PropertyName = Bits[0].Substring(0, i);
							Value = Bits[0].Substring(i + 2);
							Op = ">=";
						}
						else
						{
							PropertyName = Bits[0].Substring(0, i);
							Value = Bits[0].Substring(i + 1);
							Op = ">";
						}

						break;
					}

					if (Bits[0][i] == '<')
					{
						if (Bits[0][i + 1] == '=')
						{
							PropertyName = Bits[0].Substring(0, i);
							Value = Bits[0].Substring(i + 2);
							Op = "<=";
						}
						else
						{
							PropertyName = Bits[0].Substring(0, i);
							Value = Bits[0].Substring(i + 1);
							Op = "<";
						}

						break;
					}

					if (Bits[0][i] == '!' && Bits[0][i + 1] == '=')
					{
						PropertyName = Bits[0].Substring(0, i);
						Value = Bits[0].Substring(i + 2);
						Op = "!=";

						break;
					}

					// This case does not break, so scanning continues and a later '=' replaces the
					// split made by an earlier one.
					if (Bits[0][i] == '=')
					{
						PropertyName = Bits[0].Substring(0, i);
						Value = Bits[0].Substring(i + 1);
						Op = "=";
					}
				}
			}


			// With no operator the whole first part is the property: "[5]" expects "1", while
			// "[5|2|3]" accepts only "2" and "3".
			if (Op == string.Empty)
			{
				PropertyName = Bits[0];
				Op = "=";
				if (Bits.Length == 1)
					Value = "1";
				else
					Value = string.Empty;
			}

			BER.Property = PropertyName;
			if (Value != string.Empty)
				BER.EnableValues.Add(Value);
			for (var i = 1; i < Bits.Length; i++)
				BER.EnableValues.Add(Bits[i]);


			if (Op != null)
				switch (Op)
				{
					case "=":
						BER.Compare = BehaviourEnabledResponse.ComparisonType.equal;
						break;
					case "!=":
						BER.Compare = BehaviourEnabledResponse.ComparisonType.notequal;
						break;
					case ">":
						BER.Compare = BehaviourEnabledResponse.ComparisonType.greater;
						break;
					case ">=":
						BER.Compare = BehaviourEnabledResponse.ComparisonType.geq;
						break;
					case "<":
						BER.Compare = BehaviourEnabledResponse.ComparisonType.less;
						break;
					case "<=":
						BER.Compare = BehaviourEnabledResponse.ComparisonType.leq;
						break;
				}


			BER.Property = TranslatePropIDToName(BER.Property);

			Internals.Add(BER);
		}
	}

	public Vector3 ParseVector3(string S)
	{
		try
		{
			var Bits = S.Split(',');
			// Falls back to spaces when there are no commas; fewer than three numbers gives
			// Vector3.zero.
			if (Bits.Length == 1)
				Bits = S.Split(' ');
			return new Vector3(float.Parse(Bits[0]), float.Parse(Bits[1]), float.Parse(Bits[2]));
		}
		catch
		{
			return Vector3.zero;
		}
	}


	public Vector2 ParseVector2(string S)
	{
		try
		{
			var Bits = S.Split(',');
			// The Vector3 is converted implicitly to Vector2, dropping the zero z.
			Vector2 V = new Vector3(float.Parse(Bits[0]), float.Parse(Bits[1]));

			return V;
		}
		catch
		{
			return Vector2.zero;
		}
	}

	public Vector3 ParsePosition(string S)
	{
		try
		{
			// Comma-separated only, unlike ParseVector3.
			var Bits = S.Split(',');
			return new Vector3(float.Parse(Bits[0]), float.Parse(Bits[1]), float.Parse(Bits[2]));
		}
		catch
		{
			return Vector3.zero;
		}
	}

	public bool ParseBool(string S, string BindPoint = "", MonoBehaviour MB = null)
	{
		if (S == string.Empty) return false;

		if (S[0] == '[')
		{
			// This binding is added to the behaviour's own gameObject, not MB's. "[9|1|3]" binds
			// property "9" accepting 1 and 3, "[9]" accepts 1, and parts that are not integers are
			// skipped.
			var BoR = gameObject.AddComponent<BooleanBindingResponse>();
			BoR.ComponentProperty = BindPoint;
			BoR.IncomingProperty = S.Substring(1, S.Length - 2);
			BoR.Comp = MB;

			var av = BoR.IncomingProperty.Split('|');
			var ind = new List<int>();

			if (av.Length > 1)
			{
				BoR.IncomingProperty = av[0];

				for (var x = 1; x < av.Length; ++x)
					try
					{
						ind.Add(int.Parse(av[x]));
					}
					catch
					{
					}
			}
			else
			{
				ind.Add(1);
			}

			BoR.AcceptedValues = ind.ToArray();

			Internals.Add(BoR);

			return false;
		}

		// Literal text is true only for "1", "yes" or "true", ignoring case.
		var Val = S.ToLower();

		if (Val == "1") return true;
		if (Val == "yes") return true;
		if (Val == "true") return true;

		return false;
	}

	#region Nested type: Created

	/// <summary>
	/// Result of Apply: the behaviours that were created, plus the objects, which stay null when no
	/// array is passed.
	/// </summary>
	public class Created
	{
		public UnityEngine.MonoBehaviour[] Behaviours;

		public GameObject[] Objects;

		public Created(MonoBehaviour[] B, GameObject[] G = null)
		{
			Objects = G;
			Behaviours = B;
		}
	}

	#endregion
}
