/*
 * Makes this object follow an asset found by its integer id, with parsed position and rotation
 * offsets, and adds IgnorePosition to the followed asset.
 */
using UnityEngine;

public class FollowAsset : DynamicBehaviour
{
	public string Asset = string.Empty;
	public string Offset = "1,1,1";
	public string ROffset = "0,0,0";
	public string MatchRotation = "0";
	
	// Parameters
	// 0 Asset ARDI Int (int)
	// 1 offset vector (Float, : sep) optional
	// 2 rotational vector (Float, : sep) optional

	public override Created Apply()
	{
		GameObject Obj = GetObjectByARDIID(int.Parse(Asset));
		if (Obj == null)
		{
			// An unknown asset yields an empty result rather than an error.
			return new Created(new MonoBehaviour[0], null);
		}
		Vector3 V = ParseVector3(Offset);
		Vector3 ROV = ParseVector3(ROffset);

		FollowPosition FP = null;
		MonoBehaviour[] Arry = new MonoBehaviour[1];
		FP = gameObject.AddComponent<FollowPosition>();
		Arry[0] = FP;
		FP.ROffset = ROV;
		FP.Offset = V;
		FP.ToFollow = Obj.transform;
		
		if (MatchRotation == "1")
		{
			FP.Rotation = true;
		}
		
		Internals.Add(Obj.AddComponent<IgnorePosition>());
		
		// Positions the object now rather than waiting for the next frame.
		FP.Apply();

		return new Created(Arry, null);
	}
}
