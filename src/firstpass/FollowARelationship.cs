/*
 * Builds a DynamicPath through a chain of assets linked by a named relationship, starting from one
 * asset. Apply first swaps the relationship and property names for the server's canonical names.
 * BuildPath then walks forward links, adds one point per asset, trims points from both ends and
 * spreads Percentage evenly from 0 to 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class FollowARelationship : DynamicBehaviour
{
	// Parameters
	// 0 Asset ARDI Int (int)
	// 1 offset vector (Float, : sep) optional
	// 2 rotational vector (Float, : sep) optional
	// 3 connector A offset
	// 4 connector B offset
	// 5 Relationship
	// 6 Start Offset
	// 7 End Offset

	public int StartingAsset;
	public string Offset;
	public string ROffset;
	public string ConnectorAOffset = "0";
	public string ConnectorBOffset = "0";
	public string Relationship = "Sequence";
	public string BasedOnProperty = string.Empty;
	public float StartOffset;
	public float EndOffset;
	
	List<GameObject> Sequence = new List<GameObject>();

	MonoBehaviour[] BuildPath()
	{
		GameObject Obj = GetObjectByARDIID(StartingAsset);
		Vector3 V = Vector3.zero;

		DynamicPath Link = gameObject.AddComponent<DynamicPath>();
		Link.PropertyName = BasedOnProperty;
		Link.Offset = ParseVector3(Offset);
		Link.ROffset = ParseVector3(ROffset);
		Link.ConnectorAOffset = ParseInt(ConnectorAOffset, 0);
		Link.ConnectorBOffset = ParseInt(ConnectorBOffset, 0);

		if (Obj == null)
		{
			Debug.LogError("Unable To Follow Relationship - Asset Not Found ( " + StartingAsset + " )");
			return null;
		}

		GameObject Last = null;
		GameObject Next = Obj;
		HashSet<GameObject> Visited = new HashSet<GameObject>();
		// Visited.Add returns false on a repeat, so a cyclic chain stops instead of looping
		// forever; for each asset only the first forward link to another object is followed.
		while (Next != null && Visited.Add(Next))
		{
			DynamicPath.Point P = new DynamicPath.Point();
			P.Percentage = 0;
			P.Position = V;
			P.RelativeTo = Next;
			Link.Points.Add(P);

			Last = Next;
			Next = null;

			RelatedTo[] RTs = Last.GetComponents<RelatedTo>();
			foreach (RelatedTo RT in RTs)
			{
				if (RT.Relationship == Relationship && RT.Forwards == true && RT.Target != Last)
				{
					Next = RT.Target;
					break;
				}
			}
		}
		int t = Link.Points.Count;
		// The counters are compared with float offsets, so a fractional offset removes one extra
		// point (1.5 removes two).
		for (int i=0; i < StartOffset; i++)
		{
			Link.Points.RemoveAt(0);
		}
		for (int i=0; i < EndOffset; i++)
		{
			Link.Points.RemoveAt(Link.Points.Count - 1);
		}
		t = Link.Points.Count;
		float Inc = 1f / t;
		for (int i=0; i < t; i++)
		{
			// Points are spaced evenly: with 5 points the percentages are 0, 0.25, 0.5, 0.75 and
			// 1.
			Link.Points[i].Percentage = i / (t - 1f);
		}
		Debug.Log("Loaded A Path On " + gameObject.name + " Following A Relationship Through " + t + " Assets");
		return new MonoBehaviour[]{Link};
	}
	
	public override Created Apply()
	{
		ARDIServer S = DataCore.GetCore().GetComponent<ARDIServer>();
		ARDIServer.Rel R = S.GetRelationshipFromName(Relationship);
		string PropertyWithoutLot = ParseProperty(BasedOnProperty);
		ARDIServer.Prop Prop = S.GetPropertyFromName(PropertyWithoutLot);

		// Matching in BuildPath compares against these canonical names.
		Relationship = R.Name;
		BasedOnProperty = Prop.Name;
		
		return new Created(BuildPath(), null);
	}
}
