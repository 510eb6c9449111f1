/*
 * A script step that passes every object named in a '|'-separated list to PlayerGuidance as
 * destinations, starts line-follow guidance and finishes immediately.
 */
using System;
using UnityEngine;

[Serializable]
public class guidetoclosest : ScriptStep
{
	public override void Begin()
	{
		PlayerGuidance component = DataCore.GetCore().GetComponent<PlayerGuidance>();
		// "a|b" gives two destinations, and each piece, even an empty one, is looked up by name.
		string[] array = this.targets.Split(new char[]
		{
			'|'
		});
		component.Destinations = new Transform[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			GameObject objectByName = this.Parent.GetObjectByName(array[i]);
			component.Destinations[i] = objectByName.transform;
		}
		component.Escape(PlayerGuidance.NavMethod.LineFollow);
		this.Finished();
	}

	public string targets = string.Empty;
}
