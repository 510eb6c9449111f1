/*
 * Turns a script step into a walk to a named object plus an x,y,z offset. Begin places a marker
 * child at that spot and hands it to PlayerGuidance; the step finishes once guidance stops.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

[Serializable]
public class navigateto : ScriptStep
{
	public override void Begin()
	{
		// The offset must hold three comma-separated numbers.
		string[] array = this.offset.Split(new char[]
		{
			','
		});
		Vector3 vector = new Vector3(float.Parse(array[0]), float.Parse(array[1]), float.Parse(array[2]));
		GameObject objectByName = this.Parent.GetObjectByName(this.target);
		this.Guide = DataCore.GetCore().GetComponent<PlayerGuidance>();
		this.Guide.Destinations = new Transform[1];
		this.Marker = new GameObject(this.target + "_offset");
		this.Marker.transform.position = objectByName.transform.position + vector;
		// Keeping the world position lets the marker follow the target if it moves.
		this.Marker.transform.SetParent(objectByName.transform, true);
		this.Guide.Destinations[0] = this.Marker.transform;
		this.Guide.Escape(PlayerGuidance.NavMethod.Walk);
	}

	public override void OnUpdate()
	{
		if (this.Guide != null && !this.Guide.Guiding)
		{
			this.Finished();
		}
	}

	public override void OnFinish()
	{
		if (this.Marker != null)
		{
			UnityEngine.Object.Destroy(this.Marker);
		}
	}

	public string target = string.Empty;

	public string offset = "0,0,0";

	private PlayerGuidance Guide;

	private GameObject Marker;
}
