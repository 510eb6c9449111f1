/*
 * Moves the main camera, or the object it is parented to, along a NavMesh path toward a
 * destination while steering where it looks. Start takes or builds the path, and Update then
 * advances along one corner-to-corner segment at a time, lerping position. Rotation is blended by
 * a timed head turn at the start and on entering the last segment, and by a smooth turn toward the
 * next point near each segment's end. Reaching the last corner, or Escaped, unlocks control,
 * unregisters the escapable and destroys the component.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class FlyRoute : MonoBehaviour, EscapableAction
{
	/// <summary>
	/// Unlike CreatePath, this neither locks control nor registers with Escapable. Trimming needs
	/// at least two corners and shifts only the last corner, by 0.5 units.
	/// </summary>
	public void SetPath(NavMeshPath P, bool Trim = true)
	{
		this.PathToFollow = P;
		if (Trim && this.PathToFollow.corners.Length > 1)
		{
			this.PathToFollow.corners[this.PathToFollow.corners.Length - 1] -= (this.PathToFollow.corners[this.PathToFollow.corners.Length - 2] + this.PathToFollow.corners[this.PathToFollow.corners.Length - 1]).normalized * 0.5f;
		}
		else
		{
			Debug.Log("No Trimming Involved");
		}
	}

	private void Start()
	{
		if (this.PathToFollow == null)
		{
			this.CreatePath(this.Destination);
		}
		if (this.PathToFollow == null || this.PathToFollow.corners.Length < 2)
		{
			return;
		}
		this.CameraHeight = Camera.main.transform.position.y;
		this.GuidingObject = Camera.main.transform;
		// If the camera has a parent, the parent is moved instead, and the height above the path
		// corners becomes a fixed 1 unit rather than the camera's world height.
		if (this.GuidingObject.parent != null)
		{
			this.GuidingObject = this.GuidingObject.transform.parent;
			this.CameraHeight = 1f;
		}
		// Opening 1.2-second turn from the current facing; while it runs, Update skips the
		// end-of-segment blend.
		this.HeadTurn = new LinearTimer(1.2f);
		this.HeadTurn.Start();
		this.Segment = 0;
		this.SegmentDistance = (this.PathToFollow.corners[1] - this.PathToFollow.corners[0]).magnitude;
		this.FromRotation = this.GuidingObject.rotation;
		this.StartPos = new Vector3(this.PathToFollow.corners[0].x, this.PathToFollow.corners[0].y + this.CameraHeight, this.PathToFollow.corners[0].z);
		this.EndPos = new Vector3(this.PathToFollow.corners[1].x, this.PathToFollow.corners[1].y + this.CameraHeight, this.PathToFollow.corners[1].z);
		// NextPos is the point to face near the segment's end: the corner after EndPos, or the
		// Destination object on the last segment.
		if (this.PathToFollow.corners.Length > this.Segment + 2)
		{
			this.NextPos = new Vector3(this.PathToFollow.corners[this.Segment + 2].x, this.PathToFollow.corners[this.Segment + 2].y + this.CameraHeight, this.PathToFollow.corners[this.Segment + 2].z);
		}
		else
		{
			this.NextPos = this.Destination.transform.position;
		}
		// Fraction of the segment after which the turn toward NextPos begins. With Speed 0.2 and a
		// 4-unit segment, it is 1 - 0.05 * 2 = 0.9, so the last 10% blends. Segments under 0.4
		// units would go negative, so they clamp to 0 and turn over the whole segment.
		this.InterDistance = 1f - this.Speed / this.SegmentDistance * 2f;
		if (this.InterDistance < 0f)
		{
			this.InterDistance = 0f;
		}
		this.Routing = true;
	}

	private void Update()
	{
		this.Distance += this.Speed * Time.deltaTime;
		float num = this.Distance / this.SegmentDistance;
		// Any overshoot past the corner is dropped: the new segment restarts at Distance 0.
		if (num >= 1f)
		{
			this.Segment++;
			// There is no corner left to move toward, so the route ends here.
			if (this.PathToFollow.corners.Length <= this.Segment + 1)
			{
				ControlSystem.UnlockControl(base.gameObject);
				Escapable.RemoveEscapable(this);
				UnityEngine.Object.Destroy(this);
				return;
			}
			this.StartPos = new Vector3(this.PathToFollow.corners[this.Segment].x, this.PathToFollow.corners[this.Segment].y + this.CameraHeight, this.PathToFollow.corners[this.Segment].z);
			this.EndPos = new Vector3(this.PathToFollow.corners[this.Segment + 1].x, this.PathToFollow.corners[this.Segment + 1].y + this.CameraHeight, this.PathToFollow.corners[this.Segment + 1].z);
			this.Distance = 0f;
			this.SegmentDistance = (this.EndPos - this.StartPos).magnitude;
			num = 0f;
			this.FromRotation = this.GuidingObject.rotation;
			if (this.PathToFollow.corners.Length > this.Segment + 2)
			{
				this.NextPos = new Vector3(this.PathToFollow.corners[this.Segment + 2].x, this.PathToFollow.corners[this.Segment + 2].y + this.CameraHeight, this.PathToFollow.corners[this.Segment + 2].z);
			}
			else
			{
				this.NextPos = this.Destination.transform.position;
				this.FromRotation = this.GuidingObject.rotation;
				this.HeadTurn = new LinearTimer(1f);
				this.HeadTurn.Start();
			}
			this.Ending = false;
			this.InterDistance = 1f - this.Speed / this.SegmentDistance * 2f;
			if (this.InterDistance < 0f)
			{
				this.InterDistance = 0f;
			}
		}
		Vector3 vector = Vector3.Lerp(this.StartPos, this.EndPos, num);
		this.GuidingObject.position = vector;
		if (this.HeadTurn != null)
		{
			this.HeadTurn.Update();
			if (this.HeadTurn.State == Timer.TimerState.high)
			{
				this.HeadTurn = null;
			}
		}
		// On the last segment, it looks at the Destination object. Otherwise it looks at the
		// segment's end corner, raised by CameraHeight.
		if (this.Segment + 2 == this.PathToFollow.corners.Length)
		{
			this.GuidingObject.LookAt(this.Destination.transform, Camera.main.transform.up);
		}
		else
		{
			Vector3 vector2 = this.PathToFollow.corners[this.Segment + 1];
			this.GuidingObject.LookAt(new Vector3(vector2.x, vector2.y + this.CameraHeight, vector2.z), Camera.main.transform.up);
		}
		if (this.HeadTurn != null)
		{
			// Blends from the rotation captured at the timer's start to the look rotation computed
			// above.
			this.GuidingObject.rotation = Quaternion.Slerp(this.FromRotation, this.GuidingObject.rotation, Mathf.SmoothStep(0f, 1f, this.HeadTurn.Percentage));
		}
		else if (num > this.InterDistance)
		{
			// FromRotation is captured only once per segment, so the blend has a fixed start.
			// Routing turns false here, before the route actually ends.
			if (!this.Ending)
			{
				this.FromRotation = this.GuidingObject.rotation;
				this.Ending = true;
				this.Routing = false;
			}
			// Remaps the rest of the segment to 0..1. With InterDistance 0.9 and num 0.95, it
			// gives 0.05 * 10 = 0.5.
			float num2 = (num - this.InterDistance) * (1f / (1f - this.InterDistance));
			this.GuidingObject.LookAt(this.NextPos, Camera.main.transform.up);
			this.GuidingObject.rotation = Quaternion.Slerp(this.FromRotation, this.GuidingObject.rotation, Mathf.SmoothStep(0f, 1f, num2));
		}
		// Zeroes roll so the view stays level after LookAt and Slerp.
		Vector3 eulerAngles = this.GuidingObject.rotation.eulerAngles;
		this.GuidingObject.rotation = Quaternion.Euler(eulerAngles.x, eulerAngles.y, 0f);
	}

	/// <summary>
	/// Cubic Hermite curve from A (s=0) to B (s=1), with tangents along the x axis scaled by AS and
	/// BS.
	/// </summary>
	private Vector3 SplineSolver(Vector3 A, float AS, Vector3 B, float BS, float s)
	{
		float num = 2f * (s * s * s) - 3f * (s * s) + 1f;
		float num2 = -(2f * (s * s * s)) + 3f * (s * s);
		float num3 = s * s * s - 2f * (s * s) + s;
		float num4 = s * s * s - s * s;
		Vector3 vector = A;
		Vector3 vector2 = B;
		Vector3 vector3 = new Vector3(1f, 0f, 0f) * AS;
		Vector3 vector4 = new Vector3(1f, 0f, 0f) * BS;
		return num * vector + num2 * vector2 + num3 * vector3 + num4 * vector4;
	}

	/// <summary>
	/// Tries the object's exact position. If that fails, it retries through GetPathTo on each
	/// parent up the hierarchy, setting Approx, and returns false at the root.
	/// </summary>
	private bool GetNearestPath(NavMeshPath NMP, GameObject go)
	{
		if (NavMesh.CalculatePath(Camera.main.transform.position, go.transform.position, 1, NMP))
		{
			return true;
		}
		if (go.transform.parent != null)
		{
			this.Approx = true;
			return this.GetPathTo(NMP, go.transform.parent.gameObject);
		}
		return false;
	}

	public bool GetPathTo(NavMeshPath NMP, GameObject go)
	{
		this.Distance = 0f;
		NavMeshHit navMeshHit;
		// Snaps the target to the NavMesh within 8 units before pathing from the camera's
		// position.
		if (NavMesh.SamplePosition(go.transform.position, out navMeshHit, 8f, 1))
		{
			if (NavMesh.CalculatePath(Camera.main.transform.position, navMeshHit.position, 1, NMP))
			{
				this.Distance = 0f;
				return true;
			}
		}
		return this.GetNearestPath(NMP, go);
	}

	public void Cancel()
	{
		ControlSystem.UnlockControl(base.gameObject);
		this.Routing = false;
	}

	public void CreatePath(GameObject Destination)
	{
		this.Approx = false;
		this.PathToFollow = new NavMeshPath();
		// On failure, control stays unlocked and the path stays unusable.
		if (!this.GetPathTo(this.PathToFollow, Destination))
		{
			Debug.LogError("Unable To Find Route!");
			return;
		}
		ControlSystem.LockControl(base.gameObject);
		Escapable.AddEscapable(this, true);
		this.Routing = true;
	}

	public void Escaped()
	{
		ControlSystem.UnlockControl(base.gameObject);
		Escapable.RemoveEscapable(this);
		UnityEngine.Object.Destroy(this);
	}

	/// <summary>
	/// While this is non-null, Update rotates by the timer instead of the end-of-segment blend.
	/// </summary>
	private LinearTimer HeadTurn;

	private GameObject Obj;

	public GameObject Target;

	private Quaternion FromRotation;

	private Vector3 StartPos;

	private Vector3 EndPos;

	private Vector3 NextPos;

	public GameObject Destination;

	public float Speed = 0.2f;

	public bool Approx;

	private float Distance;

	private float InterDistance = 0.8f;

	private int Segment;

	[HideInInspector]
	public bool Routing;

	private float CameraHeight;

	public Transform GuidingObject;

	private float SegmentDistance;

	private bool Ending;

	private NavMeshPath PathToFollow;
}
