/*
 * A script step that makes the named object the only PlayerGuidance destination, starts
 * line-follow guidance and finishes at once, without waiting for arrival.
 */
using System;
using UnityEngine;

[Serializable]
public class guideto : ScriptStep
{
	public override void Begin()
	{
		GameObject objectByName = this.Parent.GetObjectByName(this.target);
		PlayerGuidance component = DataCore.GetCore().GetComponent<PlayerGuidance>();
		component.Destinations = new Transform[1];
		component.Destinations[0] = objectByName.transform;
		component.Escape(PlayerGuidance.NavMethod.LineFollow);
		this.Finished();
	}

	public string target = string.Empty;
}
