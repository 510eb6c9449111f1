/*
 * Fills the longest axis of a base mesh with repeated copies of a template mesh. Start takes the
 * template (the first child if none is set), hides it, zeroes the base's rotation and calls
 * Generate. Generate picks the axis from the base's renderer bounds, rescales the template, puts
 * begin and end markers on the bound's extremes, lays out the first copies and restores the
 * rotation. Update then watches the base's renderer bounds, and when they change UpdateObjects
 * re-spaces the copies between the markers and resizes any box collider. Both methods reuse, add
 * or destroy entries of Objects, and OnDisable destroys every copy held there.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FillStretched : MonoBehaviour
{
	public List<GameObject> objects;

	public GameObject FillObject, BaseObject;

	/// <summary>
	/// Direction is the unit axis the copies run along; Generate overwrites it, but only when one
	/// bound axis is strictly the longest, otherwise it keeps its previous value.
	/// </summary>
	public Vector3 Direction, OffsetPosition = Vector3.zero;
	/// <summary>
	/// The template's world scale with its long-axis component replaced in Generate; UpdateObjects
	/// reads only that component through LocalDirection.
	/// </summary>
	Vector3 FillObjectScale = Vector3.zero;
	Vector3 PrevScale;
	float ObjectWidth;

	/// <summary>
	/// Copies in placement order along the line; the list is created in Start, so OnDisable and
	/// Update rely on Start having run first.
	/// </summary>
	List<GameObject> Objects;
	public GameObject BeginMarker, EndMarker;
	public float OffsetDistance;
	public bool AdjustToFill;
	/// <summary>
	/// Number of copies the AdjustToFill layout tries to fit into the line.
	/// </summary>
	public int ForceAmount = 10;
	public float GroupingThreshold = 0.5f;
	public bool EvenlyDistribute;

	/// <summary>
	/// Last renderer bounds seen on the base, compared every frame to detect that it moved, scaled
	/// or rotated.
	/// </summary>
	Bounds RendererSize;
	GameObject ObjectContainer;

	Vector3 start, end, FillObjectUp = Vector3.up;
	Quaternion StartingRotation;

	/// <summary>
	/// Axis masks set by Generate: ParentScale has 1 on the two axes across Direction and 0 along
	/// it, and LocalDirection has 1 only along it.
	/// </summary>
	Vector3 ParentScale = Vector3.zero, LocalDirection = Vector3.zero;
	Vector3 FillObjectLocalScale = Vector3.one;

	/// <summary>
	/// Copies are destroyed from the front until the list is empty; resetting RendererSize to empty
	/// bounds makes the first Update after re-enabling see a mismatch and rebuild.
	/// </summary>
	void OnDisable () {
		if (Objects.Count > 0)
		{
			while (Objects.Count > 0)
			{
				GameObject go = Objects[0];
				Objects.Remove(go);
				Destroy(go);
			}
		}
		RendererSize = new Bounds();
	}

	// Use this for initialization
	void Start()
	{

		Objects = new List<GameObject>();
		if (BaseObject == null)
		{
			BaseObject = this.gameObject;
		}
		if (FillObject == null)
		{
			// GetChild(0) needs the base to have at least one child; the template is deactivated
			// so only its copies render.
			FillObject = BaseObject.transform.GetChild (0).gameObject;
			FillObject.SetActive (false);
		}

		StartingRotation = BaseObject.transform.rotation;
		// Zero rotation makes the renderer bounds Generate reads line up with the base's own axes;
		// Generate puts StartingRotation back at its end.
		BaseObject.transform.rotation = Quaternion.Euler (Vector3.zero);
		if (EndMarker == null)
		{
			EndMarker = new GameObject();
			EndMarker.name = "End Marker";
		}
		if (BeginMarker == null)
		{
			BeginMarker = new GameObject();
			BeginMarker.name = "Begin Marker";
		}
		if (ObjectContainer == null)
		{
			ObjectContainer = new GameObject();
		}
		ObjectContainer.transform.position = Vector3.zero;
		Generate();
	}

	void Update()
	{
		// Any change to the base's world-space renderer bounds triggers a rebuild; the base must
		// carry a MeshRenderer.
		if (BaseObject != null && FillObject != null && RendererSize != BaseObject.GetComponent<MeshRenderer>().bounds)
		{
			UpdateObjects();
		}
	}

	public void UpdateObjects()
	{

		// Only positive components count, and each maps to a base axis: y along forward, z along
		// up, x along right, so OffsetPosition (0,2,0) shifts every copy 2 units along forward.
		Vector3 localOffset = Vector3.zero;
		if (OffsetPosition.y > 0)
		{
			localOffset += BaseObject.transform.forward * OffsetPosition.y;
		}
		if (OffsetPosition.z > 0)
		{
			localOffset += BaseObject.transform.up * OffsetPosition.z;
		}
		if (OffsetPosition.x > 0)
		{
			localOffset += BaseObject.transform.right * OffsetPosition.x;
		}

		RendererSize = BaseObject.GetComponent<MeshRenderer>().bounds;

		Vector3 lineDirection;
		Vector3 min = BaseObject.GetComponent<MeshRenderer>().bounds.min, max = BaseObject.GetComponent<MeshRenderer>().bounds.max;
		// The markers were parented to the base in Generate, so this line stretches with the
		// base's scale.
		Vector3 line = EndMarker.transform.position - BeginMarker.transform.position;
		lineDirection = line.normalized;
		Vector3 start = BeginMarker.transform.position;

		Vector3 testMin = FillObject.GetComponent<MeshRenderer> ().bounds.min;
		Vector3 testMax = FillObject.GetComponent<MeshRenderer> ().bounds.max;
		// Width is the template's bounds projected onto Direction, e.g. Direction (1,0,0) and
		// template bounds from x -1 to x 1 give 2.
		testMin = Vector3.Scale(testMin,Direction);
		testMax = Vector3.Scale(testMax,Direction);
		ObjectWidth = Vector3.Distance(testMin,testMax);
		float distance = Vector3.Distance(BeginMarker.transform.position,EndMarker.transform.position);

		// Caps the layout at about 1000 copies; a zero width with a nonzero distance divides to
		// infinity and also stops here.
		if (distance / ObjectWidth > 1000)
		{
			Debug.LogError("Unable to stretch object - distance too large");
			return;
		}

		float travel = 0;

		Vector3 locDir = BaseObject.transform.InverseTransformVector(Direction*ObjectWidth);

		// With AdjustToFill set, the copies are left as Generate placed them and only the collider
		// below is updated.
		if (!AdjustToFill)
		{
			int index = 0;
			// A copy is placed only if it ends before the far marker: distance 10, width 2,
			// OffsetDistance 1 places copies at travel 0, 3 and 6, then 9 + 2 is not below 10.
			while (travel + ObjectWidth < distance)
			{
				GameObject temp = null;
				if (index < Objects.Count)
				{
					temp = Objects[index];
					// Unparenting first makes the localScale below act as world scale; SetParent
					// then keeps that world scale when the copy rejoins the base.
					temp.transform.SetParent(null);
					temp.transform.position = start + lineDirection * travel + localOffset;
					// The base's scale is kept across the axis and the template's along it:
					// Direction (1,0,0), base scale (5,2,3) and FillObjectScale (2,2,1) give
					// (0,2,3) + (2,0,0) = (2,2,3).
					Vector3 totalScale = Vector3.Scale(ParentScale, BaseObject.transform.localScale) + Vector3.Scale(LocalDirection, FillObjectScale);
					temp.transform.localScale = totalScale;
					temp.transform.SetParent(BaseObject.transform);
				}
				else
				{
					temp = Instantiate(FillObject);
					temp.transform.position = start + lineDirection * travel + localOffset;
					temp.transform.SetParent(null);
					temp.transform.rotation = BaseObject.transform.rotation;
					Vector3 totalScale = Vector3.Scale(ParentScale, BaseObject.transform.localScale) + Vector3.Scale(LocalDirection, FillObjectScale);
					temp.transform.localScale = totalScale;
					temp.transform.SetParent(BaseObject.transform);
					Objects.Add(temp);
				}

				temp.SetActive(true);

				index++;
				travel += ObjectWidth + OffsetDistance;
			}


			// Copies beyond the count just placed are destroyed from the end, so shrinking the
			// base removes the surplus.
			for (int i = Objects.Count - 1; i >= index; i--)
			{
				GameObject go = Objects[i];
				Objects.RemoveAt(i);
				Destroy(go);
			}
		}


		// The collider becomes the union of this object's mesh bounds and the template's mesh
		// bounds, both in mesh space; this object then also needs a MeshFilter.
		BoxCollider bc = this.gameObject.GetComponent<BoxCollider>();

		if (bc != null)
		{	
			MeshFilter mesh = this.gameObject.GetComponent<MeshFilter>();
			Bounds sizeBounds = new Bounds(mesh.sharedMesh.bounds.center,mesh.sharedMesh.bounds.size);
			sizeBounds.Encapsulate(FillObject.GetComponent<MeshFilter>().sharedMesh.bounds);
			bc.center = sizeBounds.center;
			bc.size = sizeBounds.size;
		}
	}

	public void Generate()
	{
		if (BaseObject == null || FillObject == null)
		{
			Debug.Log("Error: Base Object or Fill Object Not Found");
			return;
		}

		RendererSize = BaseObject.GetComponent<MeshRenderer>().bounds;

		Bounds bounds = BaseObject.GetComponent<MeshRenderer>().bounds;


		Debug.Log("Test: Mesh Bounds"+FillObject.GetComponent<MeshFilter>().mesh.bounds.size+"Render Bounds"+FillObject.GetComponent<MeshRenderer>().bounds.size+"Local Scale"+FillObject.transform.localScale+"lossy Scale"+FillObject.transform.lossyScale);
		Quaternion fRot = FillObject.transform.rotation;

		FillObject.transform.rotation = Quaternion.Euler (Vector3.zero);
		FillObjectScale = Vector3.zero;

		float biggestDifference = 0;

		// Comparisons are strict, so bounds sized (4,2,1) pick x, while a tie for longest picks no
		// axis at all.
		if (bounds.size.x > bounds.size.y && bounds.size.x > bounds.size.z)
		{
			Direction.x = 1;
			Direction.y = 0;
			Direction.z = 0;

			FillObjectScale = FillObject.transform.lossyScale;

			// The expression reduces to the y component, so a lossy scale of (4,2,1) becomes
			// (2,2,1).
			biggestDifference = FillObjectScale.x-(FillObjectScale.x-FillObjectScale.y);
			FillObjectScale.x = biggestDifference;

			Debug.Log("Correcting along X");
		}
		else if (bounds.size.y > bounds.size.x && bounds.size.y > bounds.size.z)
		{
			Direction.x = 0;
			Direction.y = 1;	
			Direction.z = 0;

			FillObjectScale = FillObject.transform.lossyScale;

			// Reduces to the z component, replacing the y scale.
			biggestDifference = FillObjectScale.y-(FillObjectScale.y-FillObjectScale.z);
			FillObjectScale.y = biggestDifference;

			Debug.Log("Correcting along Y");
		}
		else if (bounds.size.z > bounds.size.y && bounds.size.z > bounds.size.x)
		{
			Direction.x = 0;
			Direction.y = 0;
			Direction.z = 1;

			FillObjectScale = FillObject.transform.lossyScale;

			// Reduces to the x component, replacing the z scale.
			biggestDifference = FillObjectScale.z-(FillObjectScale.z-FillObjectScale.x);
			FillObjectScale.z = FillObjectScale.z-(FillObjectScale.z-FillObjectScale.x);



			Debug.Log("Correcting along Z");
		}


		// For Direction (0,1,0) this gives (1,0,1).
		ParentScale = new Vector3(1-Mathf.Abs(Direction.x),1-Mathf.Abs(Direction.y),1-Mathf.Abs(Direction.z));
		LocalDirection = Direction;

		Debug.Log("FillObject Scale: "+FillObjectScale+" Biggest Difference = "+biggestDifference);

		Debug.Log("Test: Mesh Bounds "+FillObject.GetComponent<MeshFilter>().mesh.bounds.size+" Render Bounds "+FillObject.GetComponent<MeshRenderer>().bounds.size+"Local Scale"+FillObject.transform.localScale+"lossy Scale"+FillObject.transform.lossyScale);

		FillObject.transform.rotation = fRot;

		// Unparented first so the scale below becomes the template's world scale.
		FillObject.transform.SetParent(null);

		FillObject.transform.localScale = FillObjectScale;

		Vector3 min = bounds.min, max = bounds.max;
		Vector3 ogMin = min;
		// Projection keeps only the axis coordinate; the zeroed ones are replaced below by the
		// base's position, which also replaces an axis bound lying exactly at 0.
		min = Vector3.Scale(min, Direction);
		max = Vector3.Scale(max, Direction);

		Vector3 localMin = min, localMax = max;

		if (localMin.x == 0)
			localMin.x = BaseObject.transform.position.x;
		if (localMin.y == 0)
			localMin.y = BaseObject.transform.position.y;
		if (localMin.z == 0)
			localMin.z = BaseObject.transform.position.z;

		if (localMax.x == 0)
			localMax.x = BaseObject.transform.position.x;
		if (localMax.y == 0)
			localMax.y = BaseObject.transform.position.y;
		if (localMax.z == 0)
			localMax.z = BaseObject.transform.position.z;

		BeginMarker.transform.position = localMin;
		EndMarker.transform.position = localMax;
		ogMin = localMin;
		// Parenting the markers to the base lets later moves and scales carry them along;
		// UpdateObjects reads their world positions.
		BeginMarker.transform.SetParent(BaseObject.transform);
		EndMarker.transform.SetParent(BaseObject.transform);


		Bounds fillBounds = FillObject.GetComponent<MeshRenderer>().bounds;
		Vector3 testMin = Vector3.Scale(fillBounds.min,Direction);
		Vector3 testMax = Vector3.Scale(fillBounds.max,Direction);
		ObjectWidth =Vector3.Distance(testMin,testMax);
		float distance = Vector3.Distance(BeginMarker.transform.position,EndMarker.transform.position);
		Debug.Log("Bounds length: "+ObjectWidth + "base length: "+distance);

		float traveled = 0;

		// Because both ends were projected onto the chosen axis, this normalizes back to that same
		// unit axis.
		Direction = (max - min).normalized;


		int index = 0;

		if (!AdjustToFill)
		{
			// Copies start at the begin marker and take OffsetPosition as a plain world offset,
			// unlike the axis mapping in UpdateObjects.
			while (traveled < distance)
			{
				if (traveled + ObjectWidth < distance)
				{



					GameObject temp = null;
					if (index < Objects.Count)
					{
						temp = Objects[index];
					}
					else
					{
						temp = Instantiate(FillObject);
					}
					index++;

					temp.transform.position = ogMin + Direction * traveled + OffsetPosition;
					temp.transform.SetParent(BaseObject.transform);
					temp.SetActive(true);
					Objects.Add(temp);
				}

				traveled += ObjectWidth + OffsetDistance;
			}

			for (;index < Objects.Count; index++)
			{
				
				Objects.Remove(Objects[index]);
			}
		}
		else
		{

			//Ok we need to fill this distance with x amout or actual scale of the object as this is getting difficult!
			if ((ObjectWidth * ForceAmount) > distance)
			{
				//Cannot possibly fit the amount of objects in this distance, if objects don't overlap
				Debug.Log("Error: Cannot possibly allocate " + ForceAmount+" number of objects along this plane");
			}
			else
			{
				// Reached only when ForceAmount copies fit end to end; otherwise only an error is
				// logged and nothing is placed.
				float space = ObjectWidth * ForceAmount;
				float excessSpace = distance - space;
				float individualDistance = 0;
				//Actual RealSpace is ExcessSpace/ForceAmount = real amount per object

				if (EvenlyDistribute)
				{
					// Spare length is split evenly: distance 10, width 1 and ForceAmount 5 give
					// gap 1 and a pitch of 2, so five copies start at 0, 2, 4, 6 and 8.
					individualDistance = excessSpace / ForceAmount;
					while (traveled < distance)
					{


						if (traveled + ObjectWidth < distance)
						{



							GameObject temp = Instantiate(FillObject);


							// Unlike the other layouts, each copy is positioned by its centre,
							// half a width past the travel point.
							temp.transform.position = ogMin + Direction * (traveled + ObjectWidth/2) + OffsetPosition;
							Objects.Add(temp);
							temp.SetActive(true);
						}


						traveled += ObjectWidth + individualDistance;
					}
				}
				else
				{
					float movementDistance = ObjectWidth + OffsetDistance;

					space = movementDistance * ForceAmount;
					excessSpace = space - distance;
					float realAmount = distance - (excessSpace + movementDistance); 
					int excessAmount = ForceAmount - (int)Mathf.Floor(realAmount / movementDistance);
					individualDistance = excessAmount / (distance - realAmount);
					traveled = 0;

					Debug.Log("Grouping Point: "+ realAmount + " Adjusted Offset: " + individualDistance + " ExcessDistance: " + excessSpace + " ExcessAmount: " + excessAmount);
					bool adjustment = false;
					realAmount = distance;
					int adjustedForce = ForceAmount;
					// Drops one width and one copy at a time until the remaining copies fit at
					// full pitch: distance 10, width 1, OffsetDistance 1, ForceAmount 6 go 12 vs
					// 10, 10 vs 9, 8 vs 8, then 6 < 7, leaving realAmount 7 and adjustedForce 3.
					while (!adjustment)
					{
						if (adjustedForce * movementDistance < realAmount)
						{
							adjustment = true;
							individualDistance = OffsetDistance;
						}
						else
						{
							realAmount -= ObjectWidth;
							adjustedForce -= 1;
						}
						if (!(realAmount > 0))
						{
							break;
						}
					}
					// Continuing the example: 3 adjusted, 7 / 2 gives 3 unadjusted, 3 × 2 + 3 × 1
					// uses 9, so excessSpace and the first shrinking gap are 1.
					int amountAdjusted = ForceAmount - adjustedForce;
					int amountUnadjusted = (int)(realAmount / (ObjectWidth + OffsetDistance));
					float firstAdjusted = (amountUnadjusted * (ObjectWidth + OffsetDistance)) + (amountAdjusted * ObjectWidth);
					excessSpace = distance - firstAdjusted;

					individualDistance = excessSpace;

					Debug.Log("Max Distance: " + distance + " UsedDistance: " + firstAdjusted + " Excess Distance: " + excessSpace);
					Debug.Log("ObjectsAdjusted: " + amountAdjusted + " DistanceAdjusted: " + (amountAdjusted * ObjectWidth));
					if (adjustment)
					{
						int count = 0;
						// In the example copies land at 0, 2, 4 and 6 at full pitch, then the gaps
						// shrink to 0.5 and 0.25, adding copies at 7.5 and 8.75: six in all.
						while (traveled+ObjectWidth < distance)
						{
							count++;
							Debug.Log(count+": Duplicating - travel: "+traveled);

							if (traveled+ObjectWidth < distance)
							{
								GameObject temp = Instantiate(FillObject);
								// Copies made in this mode are added to Objects but left
								// unparented, and a later Generate makes new ones instead of
								// reusing them.
								temp.transform.position = ogMin + Direction * traveled + OffsetPosition;
								Objects.Add(temp);
								temp.SetActive(true);
							}
							if ((traveled + ObjectWidth + OffsetDistance < realAmount))
							{
								traveled += ObjectWidth + OffsetDistance;
								if (traveled > realAmount)
								{
									traveled = realAmount;
								}
							}
							else
							{
								// Each step removes a smaller fraction of excessSpace from the
								// gap; once the gap is no longer positive it is set to 0 and the
								// remaining copies touch.
								if (individualDistance > 0)
								{
									if (individualDistance > 0.5f * excessSpace)
									{
										individualDistance -= 0.5f * excessSpace;
									}
									else if (individualDistance > 0.25 * excessSpace)
									{
										individualDistance -= 0.25f * excessSpace;
									}
									else if (individualDistance > 0.125 * excessSpace)
									{
										individualDistance -= 0.125f * excessSpace;
									}
									else if (individualDistance > 0.06 * excessSpace)
									{
										individualDistance -= 0.06f * excessSpace;
									}
									else if (individualDistance > 0.03 * excessSpace)
									{
										individualDistance -= 0.03f * excessSpace;
									}
									else
									{
										individualDistance -= 0.01f * excessSpace;
									}
								}
								else
								{
									individualDistance = 0;
								}
								traveled += ObjectWidth + individualDistance;
							}
						}
					}

				}
			}
		}

		// Puts back the rotation Start cleared, so the copies parented to the base turn with it.
		BaseObject.transform.rotation = StartingRotation;
	}
}
