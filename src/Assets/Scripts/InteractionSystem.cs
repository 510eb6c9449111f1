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
		float A = float.Parse(Amount);
		float R = float.Parse(Rate);

		VariableSmoother.Smooth(Property, A, R);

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
		for (int i = Smoothers.Count - 1; i >= 0; i--)
		{
			VarSmooth V = Smoothers[i];
			float Per;

			if (V.EndTime <= V.StartTime)
				Per = 1.0f;
			else
				Per = 1.0f - ((V.EndTime - Time.time) / (V.EndTime - V.StartTime));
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
		VarSmooth V = null;

			if (V == null)
			{
				V = new VarSmooth();
				Smoothers.Add(V);
			}

			V.Prop = InteractionSystem.GetProp(Name);
			if (V.Prop == null)
			{
				Smoothers.Remove(V);
				return;
			}

			float CurVal = float.Parse(V.Prop.Value);
		
			V.StartTime = Time.time;
			V.EndTime = Time.time + (Mathf.Abs(CurVal - To) / Speed);
			V.To = To;
			V.From = CurVal;
	}
}
