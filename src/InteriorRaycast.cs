/*
 * Picks one selectable object along a ray from every physics hit, keeping only hits with an
 * Identity on the collider or an ancestor, an enabled renderer (or none) and DisplayModeBase
 * approval. Each Cast overload gathers hits with Physics.RaycastAll and passes them to
 * ProcessHits, which scores candidates, may swap in a smaller overlapping collider, and climbs to
 * the Identity-bearing ancestor. The result and the Time.time it was computed at are kept in
 * static fields, so later casts in the same frame reuse the first answer.
 */
using UnityEngine;

public class InteriorRaycast : MonoBehaviour
{
	/// <summary>
	/// Per-frame cache shared by all overloads: the Identity-bearing object last returned, or null.
	/// </summary>
	static GameObject LastHit;
	/// <summary>
	/// Starts at -1 so the first cast of a run never matches Time.time.
	/// </summary>
	static float CastTime = -1.0f;
	static DisplayModeBase DMB;

	public static GameObject Cast(Ray R, float Dist, LayerMask Mask)
	{
		if (LastHit == null) 
		{
			DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		}
		// This overload returns the cached value even when it is null, so a miss earlier in the
		// frame is repeated without casting again.
		if (CastTime == Time.time)
		{
			return LastHit;
		}
		RaycastHit[] Hits = Physics.RaycastAll(R, Dist, Mask);
		return ProcessHits(Hits, R);
	}

	static Identity GetAssetIdentity(GameObject G)
	{
		Identity I = null;
		while(G!= null)
		{
			I = G.GetComponent<Identity>();
			if(I!= null)
			{
				return I;
			}
			if(G.transform.parent == null)
			{
				return null;
			}
			G = G.transform.parent.gameObject;
		}
		return null;
	}

	static GameObject ProcessHits(RaycastHit[] Hits, Ray R)
	{
		// Reset before any early return, so a frame with no usable hits caches null.
		LastHit = null;
		CastTime = Time.time;
		if (DMB == null)
		{
			DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		}
		if(Hits == null)
		{
			return null;
		}
		if(Hits.Length == 0)
		{
			return null;
		}
		float SmallestDistance = float.MaxValue;
		RaycastHit SDHit = new RaycastHit();
		Vector3 CentralHitpos = Vector3.zero;
		SmallestDistance = float.MaxValue;
		// First pass keeps the lowest score: squared distance from the ray origin to the
		// collider's estimated centre plus distance from the hit point to a reference point; e.g.
		// centre 3 units away and hit 0.5 from the reference scores 9 + 0.5 = 9.5.
		foreach(RaycastHit RH in Hits)
		{
			Identity TargetIdentity = GetAssetIdentity(RH.collider.gameObject);
			if(TargetIdentity!= null)
			{
				MeshRenderer MR = RH.collider.gameObject.GetComponent<MeshRenderer>();
				if(MR != null)
				{
					if(MR.enabled == false)
					{
						continue;
					}
				}
				Vector3 TargetHitTo = GetNearestCenter(RH.collider, R, RH.point);
				if(DMB.IsSelectionValid(RH.collider.gameObject)==false)
				{
					continue;
				}
				float DistanceToMidpoint = 0.0f;
				// StretchModel objects measure to the midpoint of the ray's path through the
				// collider; others measure to the transform position.
				if(RH.collider.gameObject.GetComponent<StretchModel>()!= null)
				{
					DistanceToMidpoint = Vector3.Distance(RH.point, TargetHitTo);
				}
				else
				{
					DistanceToMidpoint = Vector3.Distance(RH.point, RH.collider.transform.position);
				}
				Vector3 DistanceToOrigin = (R.origin - TargetHitTo);
				float DistanceAdjusted = DistanceToOrigin.sqrMagnitude + DistanceToMidpoint;
				if(DistanceAdjusted < SmallestDistance)
				{
					SmallestDistance = DistanceAdjusted;
					SDHit = RH;
				}
			}
		}
		if(SDHit.collider == null)
		{
			return null;
		}
		// Refinement runs only with more than one hit and a first-pass score below fifty times the
		// winner's bounds diagonal; from here scores are squared distances from the ray origin to
		// bounds centres.
		if((SmallestDistance < (SDHit.collider.bounds.size.magnitude * 50)) && Hits.Length > 1)
		{
			Bounds MasterBounds = SDHit.collider.bounds;
			Vector3 HitDistance = MasterBounds.center - R.origin;
			SmallestDistance = HitDistance.sqrMagnitude;
			foreach(RaycastHit RH in Hits)
			{
				if(RH.collider == SDHit.collider)
				{
					continue;
				}
				Identity TargetIdentity = GetAssetIdentity(RH.collider.gameObject);
				if(TargetIdentity == null)
				{
					continue;
				}
				MeshRenderer MR = RH.collider.gameObject.GetComponent<MeshRenderer>();
				if(MR != null && MR.enabled == false)
				{
					continue;
				}
				if(DMB.IsSelectionValid(RH.collider.gameObject)==false)
				{
					continue;
				}
				// Uses the current winner, so after a swap later hits are tested against the new,
				// smaller collider.
				Bounds CurrentBounds = SDHit.collider.bounds;
				if(CurrentBounds.Intersects(RH.collider.bounds))
				{
					if(RH.collider.bounds.size.magnitude < SDHit.collider.bounds.size.magnitude)
					{
						float NewDist = (RH.collider.bounds.center - R.origin).sqrMagnitude;
						if(NewDist < SmallestDistance)
						{
							SDHit = RH;
							SmallestDistance = NewDist;
						}
					}
				}
			}
		}
		if(SDHit.collider == null)
		{
			return null;
		}
		LastHit = SDHit.collider.gameObject;
		// Climb from the chosen collider to the object carrying Identity; null if no ancestor has
		// one.
		Identity ID = LastHit.GetComponent<Identity>();
		while(ID == null)
		{
			if(LastHit.transform.parent != null)
			{
				LastHit = LastHit.transform.parent.gameObject;
				ID = LastHit.GetComponent<Identity>();
			}
			else
			{
				return null;
			}
		}
		return LastHit;
	}

	public static Vector3 GetNearestCenter(Collider Target, Ray Original, Vector3 FirstHit)
	{
		Vector3 Centre = Vector3.zero;
		Ray InsideRay = new Ray();
		InsideRay.origin = Original.origin + (Original.direction * (Vector3.Distance(Original.origin, FirstHit) * 2.0f));
		InsideRay.direction = -Original.direction;
		RaycastHit Hit;
		if(Target.Raycast(InsideRay, out Hit, Mathf.Infinity))
		{
			Centre = (Hit.point + FirstHit) / 2.0f;
			return Centre;
		}
		else
		{
			return FirstHit;
		}
	}
	public static GameObject Cast(Ray R, float Dist)
	{
		// These overloads reuse the cache only when it is non-null; a null result this frame
		// triggers a fresh cast.
		if(CastTime == Time.time)
		{
			if(LastHit!= null)
			{
				return LastHit;
			}
		}
		RaycastHit[] Hits = Physics.RaycastAll(R, Dist);
		return ProcessHits(Hits, R);
	}

	public static GameObject Cast(Ray R)
	{
		if(CastTime == Time.time)
		{
			if(LastHit!= null)
			{
				return LastHit;
			}
		}
		RaycastHit[] Hits = Physics.RaycastAll(R);
		return ProcessHits(Hits, R);
	}
}
