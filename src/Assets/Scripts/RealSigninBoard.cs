/*
 * Keeps a stacked list of name labels in step with the people reported by the WebProbePeopleUnifi
 * component on the DataCore object. Start caches that component and hides the TextLine template.
 * Update runs only while the main camera is within 10 units, at most once a second. Each pass
 * removes labels whose InstanceID has vanished, clones the template for new IDs, then restacks
 * every label downward.
 */
using UnityEngine;
using System.Collections.Generic;

public class RealSigninBoard : MonoBehaviour
{
	public GameObject TextLine;
	PeopleList List;
	WebProbePeopleUnifi Probe;
	/// <summary>
	/// Starting at 2 means the first refresh waits until Time.time passes 3 seconds.
	/// </summary>
	float LastUpdate = 2f;
	/// <summary>
	/// One entry per label shown, matched to people by InstanceID; list order sets each label's
	/// height.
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
		List = DataCore.GetCore().GetComponent<PeopleList>();
		Probe = DataCore.GetCore().GetComponent<WebProbePeopleUnifi>();
		TextLine.active = false;
	}

	// Update is called once per frame
	void Update()
	{
		Vector3 Dist = Camera.main.transform.position - transform.position;
		if ((Dist.magnitude < 10f) && (Time.time - LastUpdate > 1f))
		{
			LastUpdate = Time.time;
			//Check all people in list (remove any that disappeared or have changed ID)
			for (int i = 0; i < Targets.Count; i++)
			{
				bool IDMatch = false;
				foreach (WebProbePeopleUnifi.PersonLocation PL in Probe.People)
				{
					if (PL.InstanceID == Targets[i].Instance)
					{
						IDMatch = true;
						break;
					}
				}
				if (!IDMatch)
				{
					Destroy(Targets[i].GO);
					Targets.RemoveAt(i);
					// Step back so the entry shifted into slot i by RemoveAt is still checked.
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
					TT.GO = Instantiate(TextLine);
					TT.GO.name = PL.Name;
					TT.Instance = PL.InstanceID;
					TT.GO.transform.position = new Vector3(TT.GO.transform.position.x, TT.GO.transform.position.y, TT.GO.transform.position.z);
					TT.GO.active = true;
					TT.GO.transform.parent = transform;
					TT.GO.GetComponent<Renderer>().enabled = true;
					TT.GO.transform.position = TextLine.transform.position;
					TT.GO.transform.rotation = TextLine.transform.rotation;
					// The clone is parented to the board and shown at the template's place, at 0.8
					// of its scale.
					TT.GO.transform.localScale = TextLine.transform.localScale * 0.8f;
					TextMesh TM = TT.GO.GetComponent<TextMesh>();
					TM.text = PL.Name;
					Targets.Add(TT);
				}
			}
			for (int i = 0; i < Targets.Count; i++)
			{
				// Entry i sits 0.06 below the template, so the third label (i = 2) is 0.12 lower;
				// removals close gaps on this same pass.
				Targets[i].GO.transform.position = new Vector3(TextLine.transform.position.x, TextLine.transform.position.y - (i * 0.06f), TextLine.transform.position.z);
			}
		}
	}
}
