/*
 * Places numbered marker prefabs above assets along a forward relationship chain. BuildMarkers
 * starts from this object or an override asset, collects the chain into Sequence, sizes every
 * marker from the first asset's renderer bounds, and tints and registers each one. Apply loads a
 * default prefab when none is assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShowSequenceMarkers : DynamicBehaviour
{
	public GameObject Marker;
	public int Frequency = 10;
	public string Relationship = "Sequence";
	public int	UnfadedLayer = 14; // Default Annotations
	public string Asset = "0"; // Override The AssetMarker asset when creating a marker!
	public string Offset = "0,1,0";
	public string Colour = "0.9,0.05,0.55,0.2"; // Keep in mind this is a transparency layer so the base colour is washed out a bit!
	
	List<GameObject> Sequence = new List<GameObject>();
	
	GameObject[] BuildMarkers()
	{
		GameObject G = gameObject;

		if (Asset != string.Empty && Asset != "0")
		{
			// An override asset replaces this object as the chain's start.
			G = GetObjectByARDIID(int.Parse(Asset));
		}
		
		Sequence.Add(G);
		GameObject Next = G;
		List<GameObject> Markers = new List<GameObject>();

		ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
		ARDIServer.Rel RR = ARDI.GetRelationshipFromName(Relationship);
		Relationship = RR.Name;
		
		// Sequence.Contains stops revisits; every unvisited matching target is added, but the walk
		// continues only from the last one found.
		while (Next != null)
		{
			RelatedTo[] RTs = Next.GetComponents<RelatedTo>();
			Next = null;
			foreach (RelatedTo RT in RTs)
			{
				if (RT.Relationship == Relationship && !Sequence.Contains(RT.Target) && RT.Forwards == true)
				{
					Sequence.Add(RT.Target);
					Next = RT.Target;
				}
			}
		}
		
		Vector3 MarkerCanvasScalar = Vector3.one;
		Bounds FirstBounds = OptimisedEnvBuild.GetRendererBoundsFor(Sequence[0]);
		Vector3 Extents = FirstBounds.extents;
		// Markers are scaled from a third of the first asset's extents, then by 2.5 below, so all
		// markers share one size.
		MarkerCanvasScalar = new Vector3(Extents.x / 3, FirstBounds.extents.y / 3, FirstBounds.extents.z / 3);
		Vector3 Offsetter = ParseVector3(Offset);
		Color C = ParseColour(Colour, string.Empty, null);
		for (int i=0; i < Sequence.Count; i++)
		{
			GameObject O = Sequence[i];
			Bounds B = OptimisedEnvBuild.GetRendererBoundsFor(O);
			
			GameObject MarkerHolder;
			MarkerHolder = GameObject.Instantiate(Marker);
			MarkerHolder.transform.SetParent(O.transform, true);
			MarkerHolder.transform.localScale = (MarkerCanvasScalar * 2.5f);
			// Local height is 1.2 times the asset's renderer bounds height.
			MarkerHolder.transform.localPosition = new Vector3(0, B.size.y * 1.2f, 0);
			MarkerHolder.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
			Markers.Add(MarkerHolder);
			
			TextMesh Text = MarkerHolder.GetComponentInChildren<TextMesh>();
			if (Text != null)
			{
				Text.text = (i + 1).ToString();
			}

			// With the loop's own increment, Frequency 10 visits indices 0, 10, 21, 32, labelled
			// 1, 11, 22, 33.
			if (i == 0)
			{
				i += (Frequency - 1);
			} else
			{
				i += Frequency;
			}
			
			MeshRenderer Renderer = MarkerHolder.GetComponent<MeshRenderer>();
			Renderer.material.SetColor("_TintColor", C);
			PropertyDisplay.RegisterAs(MarkerHolder, PropertyDisplay.VisionOption.indicators);
		}

		return Markers.ToArray();
	}
	
	public override Created Apply()
	{
		if (Marker == null)
		{
			Marker = Resources.Load<GameObject>("Prefabs/AssetPointer");
		}
		
		return new Created(null, BuildMarkers());
	}
}
