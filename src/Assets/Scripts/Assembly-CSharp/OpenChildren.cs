/*
 * Asks the environment builder to reload around this asset, passing ARDIID as a string together
 * with AssetName; isReady returns true at all times.
 */
using UnityEngine;

public class OpenChildren : Interaction
{
	public int ARDIID;

	public string AssetName;

	public OptimisedEnvBuild Builder;

	public override void Interact(Interactor I)
	{
		Debug.Log("Interacting! Moving to open the children of " + ARDIID + " / " + AssetName);
		Builder.ReloadAround(ARDIID.ToString(), AssetName);
	}

	public override bool isReady()
	{
		return true;
	}
}
