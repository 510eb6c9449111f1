/*
 * Repeats a child template along the longest axis of this object's mesh and keeps the copies sized
 * to that length as the object is scaled. Start picks the axis from the renderer bounds, derives
 * world-per-scale and pivot ratios, fixes start and end points in local space, hides the template
 * and runs Update once. Update acts whenever the local scale differs from the last one laid out:
 * it rescales the template along the axis, computes how many copies fit and places them one step
 * apart from the start point, reusing, adding or destroying entries in Clones.
 */
using UnityEngine;
using System; 
using System.Collections.Generic;

public class InteriorScaler : MonoBehaviour
{

	float ChildWorldSize;
	float ChildLocalSize;
	/// <summary>
	/// World units spanned by the bounds per unit of lossy scale along the axis.
	/// </summary>
	float ScaleToWorld;
	float SizingRatio;
	/// <summary>
	/// Share of the bounds lying beyond the pivot: a pivot on the min edge gives 1, a centred one
	/// gives 0.5.
	/// </summary>
	float OriginOffset;
	Vector3 StartPoint, EndPoint;
	Vector3 Direction = Vector3.zero;
	Vector3 ChildLocalDirection = Vector3.zero;
	Vector3 Offset = Vector3.zero;
	MeshRenderer ThisRenderer;

	/// <summary>
	/// When set, the space left after whole copies is spread into the copies' axial scale.
	/// </summary>
	public bool FudgeScaling= true;

	List<GameObject> Clones = new List<GameObject>();

	public bool UseNaturalScale;

	void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawSphere(transform.TransformPoint(StartPoint), 1f);
		Gizmos.color = Color.blue;
		Gizmos.DrawSphere(transform.TransformPoint(EndPoint), 1f);
	}

	public Transform Repeat;
	// Use this for initialization
	void Start()
	{

		if (Repeat == null)
		{
			// Defaults to the first child, so the object needs at least one child when no Repeat
			// is assigned.
			Repeat = gameObject.transform.GetChild(0);
		}

		ThisRenderer = gameObject.GetComponent<MeshRenderer>();
		Bounds bounds = ThisRenderer.bounds;
		Vector3 scale = transform.lossyScale;

		// Ties fall through the strict comparisons: bounds (2,2,1) pick y, and (3,3,3) pick z.
		if (bounds.size.x > bounds.size.y)
		{
			if (bounds.size.x > bounds.size.z)
			{
				Direction = new Vector3(1,0,0);
			}
			else
			{
				Direction =  new Vector3(0,0,1);
			}
		}
		else
		{
			if (bounds.size.y > bounds.size.z)
			{
				Direction = new Vector3(0,1,0);
			}
			else
			{
				Direction = new Vector3(0,0,1);
			}
		}
			
		Vector3 localDirection = Direction;
		// localDirection keeps the chosen local axis, while Direction becomes its world-space
		// counterpart.
		Direction = (transform.TransformVector(Direction)).normalized;
		Debug.Log("Selected Direction: "+Direction);

		float distanceToEdge;
		Vector3 scaledSize = Vector3.Scale (((bounds.center - bounds.extents) - transform.position), localDirection);
		distanceToEdge = scaledSize.magnitude;
		float boundsWorldSize;
		Vector3 scaleWorldSize = Vector3.Scale (bounds.size, localDirection);
		boundsWorldSize = scaleWorldSize.magnitude;
		// Example: bounds of length 10 whose min edge lies 0 units from the pivot give 1 - 0/10 =
		// 1.
		OriginOffset = 1 - (distanceToEdge / boundsWorldSize);

		Vector3 localSize = Vector3.Scale(bounds.size,Direction);
		// Example, unrotated: a world length of 10 at lossy scale 5 gives 2 world units per unit
		// of scale.
		ScaleToWorld = (Vector3.Scale(bounds.size,localDirection).magnitude/Vector3.Scale(transform.lossyScale, Direction).magnitude);

		Vector3 sizeDir = new Vector3(1-Mathf.Abs(Direction.x),1-Mathf.Abs(Direction.y),1-Mathf.Abs(Direction.z));
		Vector3 localSizeDirection = new Vector3(1-Mathf.Abs(localDirection.x),1-Mathf.Abs(localDirection.y),1-Mathf.Abs(localDirection.z));

		// Keeps only the components across the axis, so subtracting it later lines the copies up
		// with the bounds' centre sideways.
		Offset = Vector3.Scale(localSizeDirection,bounds.center - Repeat.position);

		Debug.Log("1x unit of local scale = " + ScaleToWorld + " world units");

		if (!UseNaturalScale)
		{
			bounds = Repeat.GetComponent<MeshRenderer>().bounds;
			ChildWorldSize = Vector3.Scale(bounds.size,localDirection).magnitude;
			ChildLocalSize = Vector3.Scale(Repeat.localScale, ChildLocalDirection).magnitude;
			ChildLocalDirection =  transform.InverseTransformVector(localDirection).normalized;
		}
		else
		{
			// Detached while keeping its world transform, so localScale below equals its world
			// scale.
			Repeat.SetParent(null,true);

			ChildLocalDirection = transform.InverseTransformVector(localDirection).normalized;

			float minScale = float.MaxValue;

			Vector3 tempScale = Repeat.localScale;

			if (ChildLocalDirection.x == 0)
				if (tempScale.x < minScale)
					minScale = tempScale.x;
			if (ChildLocalDirection.y == 0)
				if (tempScale.y < minScale)
					minScale = tempScale.y;
			if (ChildLocalDirection.z == 0)
				if (tempScale.z < minScale)
				minScale = tempScale.z;

			Vector3 scaleDir = new Vector3(1-Mathf.Abs(ChildLocalDirection.x),1-Mathf.Abs(ChildLocalDirection.y),1-Mathf.Abs(ChildLocalDirection.z));

		
			Vector3 tempS = transform.localScale;
			// The axial scale becomes the smallest cross-axis scale: axis (1,0,0) and scale
			// (4,2,3) give (2,2,3).
			Repeat.localScale = Vector3.Scale(scaleDir, Repeat.localScale)+Vector3.Scale(ChildLocalDirection,new Vector3(minScale,minScale,minScale));

			Repeat.SetParent(gameObject.transform,true);

			bounds = Repeat.GetComponent<MeshRenderer>().bounds;
			ChildWorldSize = Vector3.Scale(bounds.size,localDirection).magnitude;
			ChildLocalSize = Vector3.Scale(Repeat.localScale, ChildLocalDirection).magnitude;
		}

		StartPoint = transform.position - (localDirection * ScaleToWorld * OriginOffset);
		// Computed in world space, then stored in local space so the gizmos and Update follow the
		// object.
		EndPoint = transform.position - (localDirection * ScaleToWorld * (1 - OriginOffset));

		StartPoint = transform.InverseTransformPoint(StartPoint);
		EndPoint = transform.InverseTransformPoint(EndPoint);


		Debug.Log("The child uses "+ChildWorldSize+" world units");
		SizingRatio = ChildWorldSize / ScaleToWorld;

		// The template stays hidden and only clones show; LastObjectScale starts at zero, so this
		// Update call always lays out.
		Repeat.gameObject.SetActive (false);
		Update();
	}

	Vector3 LastObjectScale = Vector3.zero;

	void Update()
	{
		if (transform.localScale != LastObjectScale)
		{
			Vector3 sizingLocalDirection = new Vector3(1-Mathf.Abs(ChildLocalDirection.x),1-Mathf.Abs(ChildLocalDirection.y),1-Mathf.Abs(ChildLocalDirection.z));

			float wTotalSize;

			Vector3 worldDir = Vector3.Scale(transform.lossyScale, Direction);
			wTotalSize = worldDir.magnitude;

			float totalSize = (wTotalSize * ScaleToWorld);

			// Algebraically this equals 1 / wTotalSize, so an axial lossy scale of 4 gives 0.25.
			float DesiredScale = (ChildWorldSize / totalSize) / SizingRatio;

			Debug.Log("Final Size: "+DesiredScale+" ( "+totalSize+")");

			Vector3 sizingLocal = transform.localScale;
			Repeat.localScale = Vector3.Scale(sizingLocalDirection, Repeat.localScale)+Vector3.Scale(ChildLocalDirection,new Vector3(DesiredScale,DesiredScale,DesiredScale));

			// Example: totalSize 10 and ChildWorldSize 3 fit 3 copies.
			int amount = (int)Mathf.Floor(totalSize / ChildWorldSize);


			float leftoverDistance;

			if (FudgeScaling && amount > 0)
			{
				leftoverDistance = totalSize - (amount * ChildWorldSize);

				// Continuing the example, 10 - 9 leaves 1, so each of the 3 copies grows by 1/3;
				// the amount > 0 check avoids dividing by zero.
				DesiredScale += leftoverDistance / amount;

				Repeat.localScale = Vector3.Scale(sizingLocalDirection, Repeat.localScale)+Vector3.Scale(ChildLocalDirection,new Vector3(DesiredScale,DesiredScale,DesiredScale));
			}

			Vector3 start = StartPoint;
			Vector3 end = EndPoint;

			Debug.Log("Origin Offset: " + OriginOffset);

			start -= Offset;
			end -= Offset;

			start += ChildLocalDirection * ((DesiredScale) / 2);

			Debug.Log("Starting @ "+start+" and going to "+end);


			Vector3 currentPos = start;
			for (int i = 0; i < amount; i++)
			{
				// The step is taken before placing, so the first copy sits one step past the start
				// point.
				currentPos -= ChildLocalDirection*(DesiredScale* ChildWorldSize);



				if (i >= Clones.Count)
				{
					
					GameObject temp = Instantiate(Repeat.gameObject);
					// Parenting with worldPositionStays false makes the local position, rotation
					// and scale below exact.
					temp.transform.SetParent(transform, false);
					temp.transform.localPosition = currentPos;
					temp.transform.localRotation = Repeat.localRotation;
					temp.transform.localScale = Repeat.localScale;
					temp.name = "Extended " + (i+1).ToString();
					temp.SetActive(true);
					Clones.Add(temp);
				}
				else
				{
					Clones[i].transform.localPosition = currentPos;
					Clones[i].transform.localScale = Repeat.localScale;
				}
			}

			// Copies beyond the new count are destroyed from the end, so shrinking the object
			// removes them.
			for (int i = Clones.Count-1; i >= amount; i--) {
				Destroy (Clones [i]);
				Clones.RemoveAt (i);
			}
			LastObjectScale = transform.localScale;
		}
	}
}
