/*
 * Builds a navmesh route from the main camera to Destination, or uses a path handed in through
 * SetPath, and draws it as a LineMarking mesh lifted by Offset. A trigger sphere at the last
 * corner carries FadeObjectWhenTriggered, so reaching the end fades out and removes the line. The
 * route registers with Escapable, and Escaped destroys the line. Update scrolls the line's
 * texture.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class NavRoute : MonoBehaviour, EscapableAction
{
	public void SetPath(NavMeshPath P)
	{
		this.PathToFollow = P;
	}

	private void Start()
	{
		// Start builds a route only when SetPath was not called first.
		if (this.PathToFollow == null)
		{
			this.CreatePath(this.Destination);
		}
	}

	private void Update()
	{
		if (this.Tmr != null)
		{
			this.Tmr.Update();
			if (this.Tmr.HasFinished)
			{
				this.Tmr = null;
			}
		}
		if (this.Obj != null)
		{
			// The offset -(time % 1) sweeps from 0 to -1 every second and then wraps, which
			// scrolls the texture along the line.
			this.Obj.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0f, -(Time.time % 1f)));
		}
	}

	/// <summary>
	/// Tries a direct path to go's position. If that fails, it retries from go's parent through
	/// GetPathTo and marks the route approximate. These two methods recurse up the hierarchy and
	/// return false at the root.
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
		if (NavMesh.SamplePosition(go.transform.position, out navMeshHit, 8f, 1))
		{
			Debug.Log("Found An Edge @ " + navMeshHit.position);
			if (NavMesh.CalculatePath(Camera.main.transform.position, navMeshHit.position, 1, NMP))
			{
				// The sampled point lies hit.distance from go, so if it is 3 units away, the
				// trigger radius becomes 4.
				this.Distance = navMeshHit.distance + 1f;
				return true;
			}
		}
		return this.GetNearestPath(NMP, go);
	}

	public void Cancel()
	{
		UnityEngine.Object.Destroy(this.Obj);
	}

	public void CreatePath(GameObject Destination)
	{
		this.Approx = false;
		if (this.PathToFollow == null)
		{
			this.PathToFollow = new NavMeshPath();
			if (!this.GetPathTo(this.PathToFollow, Destination))
			{
				Debug.LogError("Unable To Find Route!");
				return;
			}
		}
		Debug.Log("Found Path - " + this.PathToFollow.corners.Length + " Corners!");
		this.Obj = new GameObject("Navigation Line Renderer");
		LineMarking lineMarking = this.Obj.AddComponent<LineMarking>();
		MeshRenderer meshRenderer = this.Obj.AddComponent<MeshRenderer>();
		meshRenderer.material = this.Indicator;
		meshRenderer.receiveShadows = false;
		meshRenderer.castShadows = false;
		// Keeping the object at the origin lets the collider centre and the line points use world
		// coordinates directly.
		this.Obj.transform.position = Vector3.zero;
		SphereCollider sphereCollider = this.Obj.AddComponent<SphereCollider>();
		sphereCollider.isTrigger = true;
		sphereCollider.radius = this.Distance;
		// Distance stays 0 when the path came from SetPath or from GetNearestPath. Then the radius
		// is twice the Target's largest bounds side, so bounds of 1×3×2 give 6. Without a Renderer
		// the radius stays 0 and is raised to 1 below.
		if (this.Distance == 0f)
		{
			if (Destination.GetComponent<Renderer>() != null)
			{
				Vector3 size = Destination.GetComponent<Renderer>().bounds.size;
				float num = size.x;
				if (size.y > num)
				{
					num = size.y;
				}
				if (size.z > num)
				{
					num = size.z;
				}
				sphereCollider.radius = num * 2f;
			}
			else
			{
				this.Distance = this.TargetSize;
			}
		}
		if (sphereCollider.radius < 1f)
		{
			sphereCollider.radius = 1f;
		}
		// Approximate routes end at an ancestor, so they get a wider trigger.
		if (this.Approx)
		{
			sphereCollider.radius *= 2f;
		}
		sphereCollider.center = this.PathToFollow.corners[this.PathToFollow.corners.Length - 1];
		FadeObjectWhenTriggered fadeObjectWhenTriggered = this.Obj.AddComponent<FadeObjectWhenTriggered>();
		fadeObjectWhenTriggered.Target = this.Obj;
		Vector3[] array = new Vector3[this.PathToFollow.corners.Length];
		for (int i = 0; i < this.PathToFollow.corners.Length; i++)
		{
			array[i] = new Vector3(this.PathToFollow.corners[i].x, this.PathToFollow.corners[i].y + this.Offset, this.PathToFollow.corners[i].z);
		}
		lineMarking.Points = array;
		lineMarking.EndFacing = new Vector3(1f, 0f, 0f);
		this.Tmr = new LinearTimer(0.8f);
		this.Tmr.Start();
		this.Tmr.Upwards();
		// Computes the rotation that faces the first leg, then puts the camera back, keeping only
		// ToRotation. This step needs at least two corners.
		this.FromRotation = Camera.main.transform.rotation;
		Camera.main.transform.LookAt(this.PathToFollow.corners[1]);
		this.ToRotation = Camera.main.transform.rotation;
		Camera.main.transform.rotation = this.FromRotation;
		this.Line = this.Obj;
		Escapable.AddEscapable(this, true);
	}

	public void Escaped()
	{
		if (this.Obj != null)
		{
			UnityEngine.Object.Destroy(this.Obj);
			Escapable.RemoveEscapable(this);
		}
	}

	private LinearTimer Tmr;

	private GameObject Obj;

	public GameObject Target;

	public float Offset = 0.01f;

	private Quaternion FromRotation;

	private Quaternion ToRotation;

	public GameObject Destination;

	public bool Approx;

	private float Distance;

	public Material Indicator;

	public float TargetSize = 2f;

	public GameObject Line;

	private NavMeshPath PathToFollow;
}
