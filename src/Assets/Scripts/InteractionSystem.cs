using UnityEngine;
using System.Collections.Generic;

//Variable smoothing.
public class setsmooth : ScriptStep
{
	//Properties.
	public string Property = string.Empty;
	public string Amount = "0";
	public string Rate = "100";

	public override void Begin ()
	{
		// float.Parse throws on text that is not a number, so Amount and Rate must hold numbers
		// written for the current culture.
		float A = float.Parse(Amount);
		float R = float.Parse(Rate);

		// Rate is the speed in value units per second, not a duration.
		VariableSmoother.Smooth(Property, A, R);

		// Finishes at once; the value keeps moving afterwards in VariableSmoother.Update.
		Finished();
		
		return;
	}
}

//Variable smooth entry.
internal class VarSmooth
{
	public float From;
	public float To;
	public float StartTime;
	public float EndTime;
	public SharedProperty Prop;
}

//Moves shared properties towards target values over time.
public class VariableSmoother : MonoBehaviour
{
	private static List<VarSmooth> Smoothers = new List<VarSmooth>();	//The variables being smoothed.

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Walks backwards so that RemoveAt(i) does not skip the next entry.
		for (int i = Smoothers.Count - 1; i >= 0; i--)
		{
			VarSmooth V = Smoothers[i];
			float Per;

			// A zero-length run, such as a value already at its target, jumps straight to To and
			// avoids dividing by zero.
			if (V.EndTime <= V.StartTime)
				Per = 1.0f;
			else
				Per = 1.0f - ((V.EndTime - Time.time) / (V.EndTime - V.StartTime));
			// Per is 0 at StartTime and 1 at EndTime, and keeps growing after that; SmoothStep
			// clamps it to 0..1. E.g. start 2 s, end 4 s, now 3 s gives Per 0.5.
			float Smoothed = Mathf.SmoothStep(V.From, V.To, Per);
			V.Prop.Set(Smoothed.ToString(), true);

			if (Per >= 1.0f || Smoothed == V.To)
				Smoothers.RemoveAt(i);
		}
	}

	//Smooth a variable in a current InteractionSystem.
	//InteractionSystem must be active or this won't work.
	public static void Smooth (string Name, float To, float Speed)
	{
		SharedProperty Found = InteractionSystem.GetProp(Name);
		// An entry already running for this property is retargeted, so two smoothers never fight
		// over one value.
		VarSmooth V = (Found == null) ? null : Smoothers.Find(S => S.Prop == Found);

			if (V == null)
			{
				V = new VarSmooth();
				Smoothers.Add(V);
			}

			// If no property has this name, the entry just added is dropped again.
			V.Prop = InteractionSystem.GetProp(Name);
			if (V.Prop == null)
			{
				Smoothers.Remove(V);
				return;
			}

			float CurVal;
			// A value that is not a number is smoothed from 0.
			if (!float.TryParse(V.Prop.Value, out CurVal))
				CurVal = 0.0f;
		
			V.StartTime = Time.time;
			// Duration is distance over speed, e.g. from 20 to 80 at 100 per second takes 0.6 s.
			V.EndTime = Time.time + (Mathf.Abs(CurVal - To) / Speed);
			V.To = To;
			// Starts from the current value, so a retarget carries on without a jump.
			V.From = CurVal;
	}
}

//A property binding that is made as soon as the named property exists.
public class LatePropertyBinding
{
	public GameObject Obj;
	public ISharedPropertyUser User;
	public string Name;
	public SharedProperty Prop;	//Null until bound.
	public bool OK;
}

//Registry of the named shared properties in the scene.
//Properties are found by "Property" (on the asking object or above it, else by name),
//"Object.Property", "/Object.Property" and "/Object/Child.Property" (from the base object).
public class InteractionSystem : MonoBehaviour
{
	/// <summary>
	/// Set by the last instance to wake. Lookups that fall through to the property list need it.
	/// </summary>
	public static InteractionSystem ISys;

	public List<SharedProperty> Properties = new List<SharedProperty>();

	public float Preload;	//Above 0, every value set is also kept in the cache.
	public bool Recording;	//While set, live values go to the cache only.

	private static GameObject BaseObject;
	private List<LatePropertyBinding> Late = new List<LatePropertyBinding>();
	private Dictionary<SharedProperty, string> Cache = new Dictionary<SharedProperty, string>();
	private float NextLateCheck;

	void Awake ()
	{
		ISys = this;
	}

	void Update ()
	{
		if (Late.Count > 0 && Time.time > NextLateCheck)
		{
			// Pending bindings are retried at most once a second.
			NextLateCheck = Time.time + 1.0f;
			BindLate();
		}
	}

	//Rescan the scene for properties.
	public void UpdateList ()
	{
		Properties.Clear();
		// Unlike UpdateListUnder, FindObjectsOfType only returns properties on active objects.
		Properties.AddRange(FindObjectsOfType<SharedProperty>());
		BindLate();
	}

	//Add the properties under an object (built or reloaded).
	public void UpdateListUnder (GameObject G)
	{
		foreach (SharedProperty P in G.GetComponentsInChildren<SharedProperty>(true))
		{
			// The Contains check keeps a reloaded object from being listed twice.
			if (!Properties.Contains(P))
				Properties.Add(P);
		}
		BindLate();
	}

	public string CacheGet (SharedProperty P)
	{
		string V;
		// A cached value wins over the live one.
		if (Cache.TryGetValue(P, out V))
			return V;
		return P.Value;
	}

	public void CacheSet (SharedProperty P, string V, bool NewData)
	{
		Cache[P] = V;
	}

	public static void SetBaseObject (GameObject G)
	{
		BaseObject = G;
	}

	//Find a property by name, as seen from an object (null for none).
	private static SharedProperty Find (GameObject G, string Name)
	{
		if (Name == null || Name == string.Empty)
			return null;

		if (Name[0] == '/')
			return FindPath(Name);

		//On the object or its parents..
		for (Transform T = (G == null) ? null : G.transform; T != null; T = T.parent)
		{
			// The nearest object wins: the asking object first, then each parent.
			foreach (SharedProperty P in T.GetComponents<SharedProperty>())
			{
				if (P.Name == Name)
					return P;
			}
		}

		List<SharedProperty> List = ISys.Properties;

		//Object.Property..
		int Dot = Name.LastIndexOf('.');
		// LastIndexOf lets the object name hold dots but not the property name. A leading dot is
		// not split.
		if (Dot > 0)
		{
			string ObjName = Name.Substring(0, Dot);
			string PropName = Name.Substring(Dot + 1);
			for (int i = 0; i < List.Count; i++)
			{
				// Names match case-sensitively here, unlike path lookups. The first match in list
				// order wins.
				if (List[i] != null && List[i].Name == PropName && List[i].gameObject.name == ObjName)
					return List[i];
			}
		}

		//..or a property of that name anywhere.
		for (int i = 0; i < List.Count; i++)
		{
			if (List[i] != null && List[i].Name == Name)
				return List[i];
		}
		return null;
	}

	//"/obj/child.prop" from the base object.
	private static SharedProperty FindPath (string Name)
	{
		int Dot = Name.LastIndexOf('.');
		if (Dot < 0)
			return null;
		string PropName = Name.Substring(Dot + 1);
		// "/Door/Handle.Open" gives path Door, Handle and property Open. "/.Open" looks on the
		// base object itself.
		string[] Path = Name.Substring(1, Dot - 1).Split('/');

		GameObject Current = BaseObject;
		if (Current == null)
			Current = GameObject.Find("Dynamic Object Base");
		if (Current == null)
			return null;

		foreach (string Part in Path)
		{
			// Empty segments, such as from "//", are skipped.
			if (Part == string.Empty)
				continue;
			Transform Next = null;
			// Only direct children are searched. Names are compared without case and the first
			// match wins.
			foreach (Transform T in Current.transform)
			{
				if (T.name.ToLower() == Part.ToLower())
				{
					Next = T;
					break;
				}
			}
			if (Next == null)
				return null;
			Current = Next.gameObject;
		}

		foreach (SharedProperty P in Current.GetComponents<SharedProperty>())
		{
			if (P.Name == PropName)
				return P;
		}
		return null;
	}

	//Bind the late bindings whose property has appeared.
	private void BindLate ()
	{
		for (int i = Late.Count - 1; i >= 0; i--)
		{
			LatePropertyBinding LP = Late[i];
			// The cast to a Unity Object makes destroyed users test as null. Users that are not
			// Unity objects also test as null, so they are dropped.
			if ((LP.User as Object) == null)
			{
				Late.RemoveAt(i);
				continue;
			}
			SharedProperty P = Find(LP.Obj, LP.Name);
			if (P == null)
				continue;
			Late.RemoveAt(i);
			P.Depend(LP.Obj, LP.User);
			LP.Prop = P;
			LP.OK = true;
			// Tells the user the property now exists so it can read the value.
			LP.User.PropertyUpdated();
		}
	}

	public static SharedProperty GetProp (string Name)
	{
		return Find(null, Name);
	}

	public static string GetValue (string Name)
	{
		SharedProperty P = Find(null, Name);
		if (P == null)
			return null;
		return P.Value;
	}

	public static void SetValue (string Name, string Value)
	{
		SharedProperty P = Find(null, Name);
		if (P != null)
			P.Set(Value, true);
	}

	//Subscribe a user to a property: its PropertyUpdated runs on each change (while it is active).
	public static SharedVariable Depend (GameObject G, ISharedPropertyUser User, string Name)
	{
		SharedProperty P = Find(G, Name);
		if (P == null)
			return null;
		P.Depend(G, User);
		// Null when the property is not a SharedVariable, even though the subscription was made.
		return P as SharedVariable;
	}

	//As Depend, but notified even while disabled.
	public static SharedProperty DependAlways (GameObject G, ISharedPropertyUser User, string Name)
	{
		SharedProperty P = Find(G, Name);
		if (P != null)
			P.DependAlways(G, User);
		return P;
	}

	//As Depend, but waits for the property to appear.
	public static LatePropertyBinding DependLate (GameObject G, ISharedPropertyUser User, string Name)
	{
		LatePropertyBinding LP = new LatePropertyBinding();
		LP.Obj = G;
		LP.User = User;
		LP.Name = Name;
		SharedProperty P = Find(G, Name);
		if (P != null)
		{
			// An immediate bind does not call PropertyUpdated, unlike BindLate.
			P.Depend(G, User);
			LP.Prop = P;
			LP.OK = true;
		}
		else
			ISys.Late.Add(LP);
		return LP;
	}

	//A writer of a property; the property is made on the object if it does not exist.
	public static SharedProperty Connect (GameObject G, string Name)
	{
		SharedProperty P = FindOrCreate(G, Name);
		P.Connect(G);
		return P;
	}

	//A condition on a property; the property is made on the object if it does not exist.
	public static SharedProperty Link (GameObject G, string Name)
	{
		SharedProperty P = FindOrCreate(G, Name);
		P.Link(G);
		return P;
	}

	private static SharedProperty FindOrCreate (GameObject G, string Name)
	{
		SharedProperty P = Find(G, Name);
		if (P == null)
		{
			// G must not be null. The new property starts empty and is listed so later lookups by
			// name find it.
			P = G.AddComponent<SharedVariable>();
			P.Name = Name;
			P.Value = string.Empty;
			ISys.Properties.Add(P);
		}
		return P;
	}
}
