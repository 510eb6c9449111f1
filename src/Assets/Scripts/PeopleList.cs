/*
 * Mirrors the person list held by the core object's WebProbePeopleUnifi component as tracker
 * objects in the scene, and draws the names as a coloured list in a menu panel. Each frame, Update
 * moves and recolours the trackers whose instance ID is still reported and destroys the rest. It
 * then spawns a tracker for each reported person not yet tracked. Expanding the menu enables the
 * component, shows the tracker hierarchy and adds the "Floor" tag highlight, while collapsing
 * hides them and removes it. Disabling destroys every tracker, so they are rebuilt on the next
 * enable.
 */
using UnityEngine;
using System.Collections.Generic;

public class PeopleList : MonoBehaviour, AdditionalMenuFunction
{
	public GUISkin Skin;
	WebProbePeopleUnifi Probe;
	public GameObject TrackerPrefab;
	public Transform TrackerParent;
	public Material TargetMaterial;
	public Material FloorMaterial;
	float LastUpdate = -1f;
	/// <summary>
	/// Trackers now in the scene, matched to reported people by instance ID only.
	/// </summary>
	List<TrackTargets> Targets = new List<TrackTargets>();

	class TrackTargets
	{
		public GameObject GO;
		public int Instance;
		public bool Present;
	}

	// Use this for initialization
	void Start()
	{
		Probe = DataCore.GetCore().GetComponent<WebProbePeopleUnifi>();
	}

	// Update is called once per frame
	void Update()
	{
		//Check all people in list (remove any that disappeared or have changed ID)
		for (int i = 0; i < Targets.Count; i++)
		{
			bool IDMatch = false;
			foreach (WebProbePeopleUnifi.PersonLocation PL in Probe.People)
			{
				if (PL.InstanceID == Targets[i].Instance)
				{
					IDMatch = true;
					Targets[i].GO.transform.position = PL.Location;

					// Setting the tint through .material gives this tracker its own material copy,
					// so one person's colour doesn't change the others.
					Targets[i].GO.GetComponent<Renderer>().material.SetColor("_TintColor", PL.Colour);
					break;
				}
			}
			if (!IDMatch)
			{
				Destroy(Targets[i].GO);
				Targets.RemoveAt(i);
				// Step back so the element that RemoveAt shifted into slot i is still checked.
				i--;
			}
		}
		//Check new dudes.
		foreach (WebProbePeopleUnifi.PersonLocation PL in Probe.People)
		{
			bool Match = false;
			for (int i = 0; i < Targets.Count; i++)
			{
				if (Targets[i].Instance == PL.InstanceID)
				{
					Match = true;
					break;
				}
			}
			if (!Match)
			{
				TrackTargets TT = new TrackTargets();
				TT.GO = Instantiate(TrackerPrefab);
				TT.GO.transform.parent = TrackerParent;
				TT.GO.name = PL.Name;

				TT.GO.transform.position = PL.Location;
				// New trackers start on the shared TargetMaterial, and TrackTarget's Start then
				// applies the colour set just below.
				TT.GO.GetComponent<Renderer>().sharedMaterial = TargetMaterial;
				TrackTarget TG = TT.GO.GetComponent<TrackTarget>();
				TG.Colour = PL.Colour;
				TG.Name = PL.Name;
				TT.Instance = PL.InstanceID;
				Targets.Add(TT);
			}
		}
	}

	void OnDisable()
	{
		foreach (TrackTargets TT in Targets)
		{
			Destroy(TT.GO);
		}
		Targets.Clear();
	}

	public void Draw(float Width)
	{
		// The box is 10 taller than GetHeight, so with 3 people it is 3*30+20+10 = 120 high.
		GUI.Box(new Rect(0f, 0f, Width, GetHeight() + 10), string.Empty);

		GUILayout.BeginArea(new Rect(10f, 15f, Width, Probe.People.Count * 30 + 20));
		foreach (WebProbePeopleUnifi.PersonLocation PL in Probe.People)
		{
			GUI.color = PL.Colour;
			GUILayout.Label(PL.Name);
		}
		// With nobody listed, the label tells a failed connection apart from an empty result.
		if (Probe.People.Count == 0)
		{
			if (!Probe.Connected)
			{
				GUILayout.Label("Connection Error");
			}
			else
			{
				GUILayout.Label("Nobody Detected");
			}
		}
		GUILayout.EndArea();
	}

	public float GetHeight()
	{
		if (Probe == null)
		{
			// Draw may ask for the height before Start has fetched the probe.
			Probe = DataCore.GetCore().GetComponent<WebProbePeopleUnifi>();
		}
		if (Probe.People.Count == 0)
		{
			return 50f;
		}
		else
		{
			return Probe.People.Count * 30 + 20;
		}
	}

	public float GetWidth()
	{
		return 250f;
	}

	public void OnExpand()
	{
		enabled = true;
		ShowTagged ST = DataCore.GetCore().GetComponent<ShowTagged>();
		ST.HighlightMaterial = FloorMaterial;
		if (enabled == true)
		{
			Activate(TrackerParent.gameObject, true);
			ST.Add("Floor", TagVis.VisMode.shown);
		}
		else
		{
			Activate(TrackerParent.gameObject, false);
			ST.Remove("Floor");
		}
	}

	public void OnCollapse()
	{
		enabled = false;
		ShowTagged ST = DataCore.GetCore().GetComponent<ShowTagged>();
		ST.HighlightMaterial = FloorMaterial;
		if (enabled == true)
		{
			Activate(TrackerParent.gameObject, true);
			ST.Add("Floor", TagVis.VisMode.shown);
		}
		else
		{
			Activate(TrackerParent.gameObject, false);
			ST.Remove("Floor");
		}
	}

	void Activate(GameObject G, bool Mode)
	{
		// Sets the active flag on the object and, recursively, on every descendant.
		G.active = Mode;
		for (int i = 0; i < G.transform.childCount; i++)
		{
			Activate(G.transform.GetChild(i).gameObject, Mode);
		}
	}
}
