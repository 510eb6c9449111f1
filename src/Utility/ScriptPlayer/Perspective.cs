/*
 * Frames a chosen object or group of objects in the main camera by moving the camera's parent rig,
 * rotating it and setting the camera's local distance, then animating the change over two seconds.
 * Begin resolves the target string or object, gathers renderer bounds into min and max corners,
 * fits a distance from the field of view and ZoomFactor, and picks an orientation. OnUpdate then
 * blends from the saved original pose with SmoothStep, follows the target if it moves, and snaps
 * and calls Finished at the end. Begin must run first, because it sets ObjectToMove and
 * CameraToMove; without them OnUpdate returns at once. Apply does the whole move in one frame,
 * while Standalone hands the step to StandaloneScriptPoint.
 */
using UnityEngine;
using UnityEngine.XR;

public class scriptperspective : ScriptStep
{
	/// <summary>
	/// Keywords handled in Begin are "given", "selected", "everything", "all", "fadeexcepted" and
	/// "first". A leading '*' selects by Identity name and a leading '#' by ARDIID. Any other value
	/// is looked up through VEAssetHierarchy, then the search index.
	/// </summary>
	public string target = "Everything";
	public string angle = "auto";
	/// <summary>
	/// "-1" keeps the fitted distance. Only a parsed value above zero overrides it.
	/// </summary>
	public string Distance = "-1";
	public string Lock = "0";
	public string WholeObject = "0";
	public string lroffset = "default";
	public string udoffset = "default";
	public string children = "1";
	/// <summary>
	/// Multiplies the fitted distance, so 1.75 leaves margin around the bounds.
	/// </summary>
	public string ZoomFactor = "1.75";
	private Vector3 TargetPosition;
	private Vector3 OriginalPosition;
	private float OriginalDistance;
	private float TargetDistance;
	private Transform TrackChanges;
	/// <summary>
	/// Last seen position of the target, used by OnUpdate to carry TargetPosition along when the
	/// target moves during the transition.
	/// </summary>
	private Vector3 TrackLastPos = Vector3.zero;
	private Quaternion TargetOrientation;
	private Quaternion OriginalOrientation;
	/// <summary>
	/// Start time of the transition. OnUpdate measures progress from here over two seconds.
	/// </summary>
	private float Timing = -1f;
	public GameObject specifictarget;
	private Transform ObjectToMove;
	private Transform CameraToMove;

	public static void Apply(string Target, string Angle = "auto")
	{
		scriptperspective scriptPerspective = new scriptperspective();
		scriptPerspective.target = Target;
		scriptPerspective.angle = Angle;
		scriptPerspective.Begin();
		// Shifts the start back two seconds so OnUpdate computes progress (2/2)=1 and snaps
		// straight to the end pose in this same call.
		scriptPerspective.Timing = Time.time - 2f;
		scriptPerspective.OnUpdate();
		scriptPerspective.WholeObject = "1";
		ControlSystem.Tare();
		scriptPerspective = null;
	}

	public static void Apply(GameObject Target, string Angle = "auto")
	{
		scriptperspective scriptPerspective = new scriptperspective();
		scriptPerspective.specifictarget = Target;
		scriptPerspective.angle = Angle;
		scriptPerspective.target = "given";
		scriptPerspective.Begin();
		scriptPerspective.Timing = Time.time - 2f;
		scriptPerspective.WholeObject = "1";
		scriptPerspective.OnUpdate();
		ControlSystem.Tare();
		scriptPerspective = null;
	}

	public static void Standalone(GameObject Target, string Angle = "auto")
	{
		// Does nothing while the mouse UI holds its interaction lock. WholeObject "0" frames the
		// given object itself rather than its top-level ancestor.
		if (!VEMouseUI.GetInteractLock())
		{
			scriptperspective scriptPerspective = new scriptperspective();
			scriptPerspective.specifictarget = Target;
			scriptPerspective.angle = Angle;
			scriptPerspective.target = "given";
			scriptPerspective.WholeObject = "0";
			StandaloneScriptPoint.RunScriptStep(scriptPerspective);
		}
	}

	public static void Standalone(string Target, string Angle = "auto")
	{
		if (!VEMouseUI.GetInteractLock())
		{
			scriptperspective scriptPerspective = new scriptperspective();
			scriptPerspective.target = Target;
			scriptPerspective.angle = Angle;
			scriptPerspective.WholeObject = "0";
			StandaloneScriptPoint.RunScriptStep(scriptPerspective);
		}
	}

	/// <summary>
	/// Rejects objects that are inactive or on layer 14. The loop climbs to the ancestor just below
	/// the scene root: for Root/A/B/G it stops at A. If that ancestor carries IgnorePosition, the
	/// object is rejected, as is any object whose grandparent has an Identity. An object with no
	/// parent is tested against itself.
	/// </summary>
	public static bool FilterObject(GameObject G)
	{
		if (!G.activeInHierarchy)
		{
			return false;
		}
		if (!G.activeSelf)
		{
			return false;
		}
		if (G.layer == 14)
		{
			return false;
		}
		Transform transform = G.transform;
		if (transform.parent != null)
		{
			while (transform.parent.parent != null)
			{
				transform = transform.parent;
			}
		}
		if (transform.gameObject.GetComponent<IgnorePosition>() != null)
		{
			return false;
		}
		if (G.transform.parent != null && G.transform.parent.parent != null && G.transform.parent.parent.GetComponent<Identity>() != null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Scans every scene object, or only the AutoFocusRegister list when the core has one.
	/// Root-level objects and the Environment, Untagged and MainCamera tags are skipped. Renderers
	/// whose bounds diagonal is under 0.1 are ignored. The first accepted bounds seed the result,
	/// so the zero-size default at the origin is not merged in. With nothing accepted, the method
	/// returns a zero-size box at the origin.
	/// </summary>
	public static Bounds GetAssetBounds()
	{
		Bounds result = default(Bounds);
		GameObject[] array = Object.FindObjectsOfType<GameObject>();
		AutoFocusRegister component = DataCore.GetCore().GetComponent<AutoFocusRegister>();
		if (component != null)
		{
			array = component.Objects.ToArray();
		}
		foreach (GameObject gameObject in array)
		{
			if (FilterObject(gameObject))
			{
				if (gameObject.tag == "Environment")
				{
					continue;
				}
				if (gameObject.tag == "Untagged")
				{
					continue;
				}
				if (gameObject.tag == "MainCamera")
				{
					continue;
				}
				if (gameObject.layer == 14)
				{
					continue;
				}
				if (gameObject.transform.parent == null)
				{
					continue;
				}
				Renderer[] componentsInChildren = gameObject.GetComponentsInChildren<Renderer>();
				foreach (Renderer renderer in componentsInChildren)
				{
					Bounds bounds = renderer.bounds;
					if (renderer.gameObject.name == "Main Camera")
					{
						continue;
					}
					Vector3 size = bounds.size;
					if (size.sqrMagnitude < 0.01f)
					{
						continue;
					}
					if (result.size.magnitude == 0f)
					{
						result = new Bounds(bounds.center, bounds.size);
					}
					else
					{
						result.Encapsulate(bounds.min);
						result.Encapsulate(bounds.max);
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Same union as the scene-wide overload but over one hierarchy with no filtering. An empty
	/// hierarchy yields a zero-size box at the origin.
	/// </summary>
	public static Bounds GetAssetBounds(GameObject parent)
	{
		Bounds result = default(Bounds);
		Renderer[] componentsInChildren = parent.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in componentsInChildren)
		{
			Bounds bounds = renderer.bounds;
			Vector3 size = bounds.size;
			if (!(size.sqrMagnitude < 0.01f))
			{
				if (result.size.magnitude == 0f)
				{
					result = new Bounds(bounds.center, bounds.size);
				}
				else
				{
					result.Encapsulate(bounds.min);
					result.Encapsulate(bounds.max);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Flattens G's forward onto the horizontal plane with the mask (1,0,1). The double cross
	/// product then yields world up, so TargetOrientation looks back along the flattened facing
	/// with the camera kept level. Only that field changes, and the returned string is always
	/// empty.
	/// </summary>
	public string ReverseEngineer(GameObject G)
	{
		Vector3 vector = new Vector3(1f - Vector3.up.x, 1f - Vector3.up.y, 1f - Vector3.up.z);
		Vector3 vector2 = Vector3.Scale(G.transform.forward, vector);
		Vector3 vector3 = Vector3.Cross(vector2.normalized, Vector3.up);
		Vector3 forward = Vector3.Cross((0f - vector2).normalized, vector3);
		TargetOrientation = Quaternion.LookRotation((0f - vector2).normalized, forward);
		return string.Empty;
	}

	public override void Begin()
	{
		// Camera unlock happens before resolving, so a previous asset lock never survives into
		// this step.
		Timing = Time.time;
		if (PerspectiveUI.Instance != null)
		{
			PerspectiveUI.Instance.UnlockCameraFromAsset();
		}
		GameObject gameObject = null;
		bool flag = false;
		if (target == "given")
		{
			gameObject = specifictarget;
			try
			{
				// Exceptions are swallowed, so a missing PerspectiveUI instance does not stop a
				// given target from being framed.
				PerspectiveUI.Instance.LockCameraToAsset(gameObject);
			}
			catch
			{
			}
			flag = true;
		}
		if (target == "selected")
		{
			angle = "45deg";
			VEMouseUI instance = VEMouseUI.Instance;
			if (instance != null)
			{
				gameObject = instance.GetSelection();
			}
			if (gameObject != null)
			{
				flag = true;
				PerspectiveUI.Instance.LockCameraToAsset(gameObject);
			}
		}
		if (!flag)
		{
			// Reading target[0] means target must be non-empty here. The '*' prefix is stripped
			// before the '#' check, so "*#5" falls through to the ARDIID lookup as "#5".
			if (target[0] == '*')
			{
				flag = true;
				target = target.Substring(1);
				Identity[] array = Object.FindObjectsOfType<Identity>();
				foreach (Identity identity in array)
				{
					if (identity.Name == target)
					{
						gameObject = identity.gameObject;
						break;
					}
				}
			}
			if (target[0] == '#')
			{
				flag = true;
				int id = int.Parse(target.Substring(1));
				Identity[] array2 = Object.FindObjectsOfType<Identity>();
				foreach (Identity identity2 in array2)
				{
					if (identity2.ARDIID == id && !identity2.Secondary)
					{
						gameObject = identity2.gameObject;
						break;
					}
				}
			}
			if (!flag)
			{
				gameObject = VEAssetHierarchy.Find(target);
			}
			if (gameObject != null)
			{
				flag = true;
			}
		}
		// The search-index match leaves flag false, so it skips both the not-found error and the
		// whole-object climb.
		if (!flag)
		{
			SearchIndex component = DataCore.GetCore().GetComponent<SearchIndex>();
			if (component != null)
			{
				SearchIndex.SearchResult[] array3 = component.SearchFor(target, false, true);
				if (array3.Length > 0)
				{
					gameObject = array3[0].GO;
				}
			}
		}
		if (flag)
		{
			if (gameObject == null)
			{
				Finished();
				Debug.LogError("Unable To Find Specified Object");
				AlarmManager.AddError("Unable To Find Specified Object: " + target, Color.red, false, AlarmDetail.AlarmPriority.ErrorMinor);
				return;
			}
			// Replaces the target with its ancestor just below the scene root, using the same
			// climb as FilterObject.
			if (ScriptStep.BoolActive(WholeObject) && gameObject.transform.parent != null)
			{
				while (gameObject.transform.parent.parent != null)
				{
					gameObject = gameObject.transform.parent.gameObject;
				}
			}
		}
		if (gameObject == null)
		{
			gameObject = VEAssetHierarchy.Find(target);
		}
		if (XRSettings.enabled && XRDevice.isPresent)
		{
			angle = "front";
		}
		if (ScriptStep.BoolActive(Lock))
		{
			PerspectiveUI.Instance.LockCameraToAsset(gameObject);
		}
		// Pose that OnUpdate blends from: rig position, camera world rotation and the camera's
		// distance from its parent.
		OriginalPosition = Camera.main.transform.parent.position;
		OriginalOrientation = Camera.main.transform.rotation;
		OriginalDistance = Camera.main.transform.localPosition.magnitude;
		// An unlisted angle leaves TargetOrientation as it was. The chosen preset is later
		// discarded on the "auto" path, and applied last, in the target's frame, on the other
		// path.
		switch (angle.ToLower())
		{
		case "45deg":
			TargetOrientation = Quaternion.Euler(new Vector3(45f, 45f, 0f));
			break;
		case "auto":
			TargetOrientation = Quaternion.Euler(new Vector3(45f, 45f, 0f));
			break;
		case "top":
		case "above":
			TargetOrientation = Quaternion.Euler(90f, 0f, 0f);
			break;
		case "below":
		case "under":
			TargetOrientation = Quaternion.Euler(-90f, 0f, 0f);
			break;
		case "right":
			TargetOrientation = Quaternion.Euler(0f, 90f, 0f);
			break;
		case "left":
			TargetOrientation = Quaternion.Euler(0f, -90f, 0f);
			break;
		case "front":
			TargetOrientation = Quaternion.Euler(0f, 0f, 0f);
			break;
		case "rear":
			TargetOrientation = Quaternion.Euler(0f, 180f, 0f);
			break;
		}
		string text = target.ToLower();
		TargetPosition = OriginalPosition;
		TargetDistance = OriginalDistance;
		// Sentinel corners. If no renderer contributes, maxCorner.x stays -99999 and the rig keeps
		// its original position and distance.
		Vector3 minCorner = new Vector3(99999f, 99999f, 99999f);
		Vector3 maxCorner = new Vector3(-99999f, -999999f, -999999f);
		if (gameObject != null)
		{
			GameObject gameObject2 = gameObject;
			if (gameObject2.GetComponent<Renderer>() != null)
			{
				Bounds bounds = gameObject2.GetComponent<Renderer>().bounds;
				Vector3 size = bounds.size;
				if (size.magnitude > 0.01f)
				{
					if (bounds.min.x < minCorner.x)
					{
						minCorner.x = bounds.min.x;
					}
					if (bounds.max.x > maxCorner.x)
					{
						maxCorner.x = bounds.max.x;
					}
					if (bounds.min.z < minCorner.z)
					{
						minCorner.z = bounds.min.z;
					}
					if (bounds.max.z > maxCorner.z)
					{
						maxCorner.z = bounds.max.z;
					}
					if (bounds.min.y < minCorner.y)
					{
						minCorner.y = bounds.min.y;
					}
					if (bounds.max.y > maxCorner.y)
					{
						maxCorner.y = bounds.max.y;
					}
				}
			}
			if (ScriptStep.ParseBool(children))
			{
				Renderer[] componentsInChildren = gameObject2.GetComponentsInChildren<Renderer>();
				foreach (Renderer renderer in componentsInChildren)
				{
					// Only child renderers on the target's own layer widen the box.
					// GetComponentsInChildren also returns the target's own renderer, which merges
					// again harmlessly.
					if (renderer.gameObject.layer != gameObject.layer)
					{
						continue;
					}
					Bounds bounds2 = renderer.bounds;
					Vector3 size2 = bounds2.size;
					if (size2.magnitude < 0.01f)
					{
						continue;
					}
					if (bounds2.min.x < minCorner.x)
					{
						minCorner.x = bounds2.min.x;
					}
					if (bounds2.max.x > maxCorner.x)
					{
						maxCorner.x = bounds2.max.x;
					}
					if (bounds2.min.z < minCorner.z)
					{
						minCorner.z = bounds2.min.z;
					}
					if (bounds2.max.z > maxCorner.z)
					{
						maxCorner.z = bounds2.max.z;
					}
					if (bounds2.min.y < minCorner.y)
					{
						minCorner.y = bounds2.min.y;
					}
					if (bounds2.max.y > maxCorner.y)
					{
						maxCorner.y = bounds2.max.y;
					}
				}
			}
			// This fallback catches only bounds that collapse in both x and y. A target with no
			// qualifying renderer keeps the sentinels and is not moved.
			if (minCorner.x == maxCorner.x && minCorner.y == maxCorner.y)
			{
				minCorner = gameObject2.transform.position;
				maxCorner = gameObject2.transform.position;
				Debug.LogError("Asset Has No Bounds - Center on it's specific position.");
			}
		}
		// The keyword branches force angle to "45deg" after the switch has run. The switch has
		// already used the incoming angle, but later these targets skip the auto refinement and
		// get zero default offsets.
		if (text == "everything")
		{
			angle = "45deg";
			foreach (GameObject gameObject3 in Object.FindObjectsOfType<GameObject>())
			{
				if (!FilterObject(gameObject3) || !(gameObject3.GetComponent<Renderer>() != null))
				{
					continue;
				}
				Bounds bounds3 = gameObject3.GetComponent<Renderer>().bounds;
				Vector3 size3 = bounds3.size;
				if (!(size3.magnitude < 0.01f))
				{
					if (bounds3.min.x < minCorner.x)
					{
						minCorner.x = bounds3.min.x;
					}
					if (bounds3.max.x > maxCorner.x)
					{
						maxCorner.x = bounds3.max.x;
					}
					if (bounds3.min.z < minCorner.z)
					{
						minCorner.z = bounds3.min.z;
					}
					if (bounds3.max.z > maxCorner.z)
					{
						maxCorner.z = bounds3.max.z;
					}
					if (bounds3.min.y < minCorner.y)
					{
						minCorner.y = bounds3.min.y;
					}
					if (bounds3.max.y > maxCorner.y)
					{
						maxCorner.y = bounds3.max.y;
					}
				}
			}
		}
		if (text == "all")
		{
			angle = "45deg";
			// With nothing found, the box is zero-size at the origin. The fit then gives distance
			// 0, which becomes 15, centred on the origin. Clearing gameObject turns off tracking,
			// the identity lookup and pointing.
			Bounds assetBounds = GetAssetBounds();
			maxCorner = assetBounds.max;
			minCorner = assetBounds.min;
			gameObject = null;
		}
		if (text == "fadeexcepted")
		{
			angle = "45deg";
			// Expects a FaderSystem on the core, and reads its Exceptions list.
			FaderSystem component2 = DataCore.GetCore().GetComponent<FaderSystem>();
			foreach (GameObject gameObject6 in component2.Exceptions.ToArray())
			{
				if (!FilterObject(gameObject6))
				{
					continue;
				}
				if (gameObject6.tag == "Environment")
				{
					continue;
				}
				if (gameObject6.GetComponent<Renderer>() != null)
				{
					Bounds bounds4 = gameObject6.GetComponent<Renderer>().bounds;
					Vector3 size4 = bounds4.size;
					if (size4.magnitude < 0.01f)
					{
						continue;
					}
					if (bounds4.min.x < minCorner.x)
					{
						minCorner.x = bounds4.min.x;
					}
					if (bounds4.max.x > maxCorner.x)
					{
						maxCorner.x = bounds4.max.x;
					}
					if (bounds4.min.z < minCorner.z)
					{
						minCorner.z = bounds4.min.z;
					}
					if (bounds4.max.z > maxCorner.z)
					{
						maxCorner.z = bounds4.max.z;
					}
					if (bounds4.min.y < minCorner.y)
					{
						minCorner.y = bounds4.min.y;
					}
					if (bounds4.max.y > maxCorner.y)
					{
						maxCorner.y = bounds4.max.y;
					}
				}
			}
		}
		if (lroffset == "default")
		{
			if (angle == "auto")
			{
				lroffset = "20";
			}
			else
			{
				lroffset = "0";
			}
		}
		if (udoffset == "default")
		{
			if (angle == "auto")
			{
				udoffset = "20";
			}
			else
			{
				udoffset = "0";
			}
		}
		if (maxCorner.x != -99999f)
		{
			Vector3 vector = maxCorner - minCorner;
			// Fits each half extent into the half view angle. With fieldOfView 60 and extent x 10,
			// 5/tan(30°)=8.66. At aspect 16:9 the y angle is 60/1.778=33.75°, so a y extent of 2
			// gives 1/tan(16.9°)=3.30. A z extent of 4 gives 2/tan(30°)=3.46. The largest, 8.66,
			// times 1.75 is 15.16.
			float num = vector.x * 0.5f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float num2 = vector.y * 0.5f / Mathf.Tan(Camera.main.fieldOfView / Camera.main.aspect * 0.5f * Mathf.Deg2Rad);
			float num3 = vector.z * 0.5f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float d = ScriptStep.ParseFloat(ZoomFactor);
			TargetDistance = Mathf.Max(num, Mathf.Max(num3, num2)) * d;
			if (TargetDistance == 0f)
			{
				TargetDistance = 15f;
			}
			TargetPosition = new Vector3(minCorner.x + vector.x / 2f, minCorner.y + vector.y / 2f, minCorner.z + vector.z / 2f);
		}
		// "first" puts the camera on the rig pivot at the original position.
		if (text == "first")
		{
			TargetDistance = 0f;
			TargetPosition = OriginalPosition;
		}
		GameObject gameObject7 = gameObject;
		if (gameObject != null)
		{
			Identity identity3 = gameObject.GetComponent<Identity>();
			if (identity3 == null)
			{
				Debug.LogError("Target Asset Does Not Have An Identity!");
			}
			else if (identity3.Secondary)
			{
				Debug.LogError("Target Is Secondary!");
				// The walk starts at the secondary object itself and stops at the first
				// non-secondary Identity above it. That ancestor supplies the facing, and the
				// distance grows by a quarter. If none exists, the target's own transform is kept.
				for (Transform transform = gameObject.transform; transform != null; transform = transform.parent)
				{
					identity3 = transform.gameObject.GetComponent<Identity>();
					if (identity3 != null && !identity3.Secondary)
					{
						break;
					}
				}
				if (identity3 != null && !identity3.Secondary)
				{
					gameObject7 = identity3.gameObject;
					TargetDistance *= 1.25f;
				}
			}
		}
		if (Distance != "-1")
		{
			// A non-numeric Distance throws FormatException here. "0" or negative values keep the
			// computed distance.
			float num4 = float.Parse(Distance);
			if (num4 > 0f)
			{
				TargetDistance = num4;
			}
		}
		if (gameObject != null)
		{
			// Tracking follows the resolved target, not the non-secondary ancestor used for
			// facing.
			TrackChanges = gameObject.transform;
			TrackLastPos = TrackChanges.transform.position;
		}
		if (gameObject != null && angle.ToLower() == "auto")
		{
			Debug.Log("Refining Automatic Position and Orientation...");
			Vector3 vector2 = new Vector3(1f - Vector3.up.x, 1f - Vector3.up.y, 1f - Vector3.up.z);
			Vector3 vector3 = Vector3.Scale(gameObject7.transform.forward, vector2);
			Vector3 vector4 = Vector3.Cross(vector3.normalized, Vector3.up);
			Vector3 forward = Vector3.Cross((0f - vector3).normalized, vector4);
			Bounds bounds5 = default(Bounds);
			MeshFilter[] components = gameObject.GetComponents<MeshFilter>();
			if (components.Length > 0)
			{
				Mesh sharedMesh = components[0].sharedMesh;
				if (sharedMesh != null)
				{
					bounds5 = components[0].sharedMesh.bounds;
					// Uses the mesh's local bounds. A centre below -0.02 flips the up/down offset,
					// so "20" becomes "-20".
					if ((double)bounds5.center.y < -0.02)
					{
						udoffset = (0f - float.Parse(udoffset)).ToString();
					}
				}
			}
			FlipFrontVector component3 = gameObject.GetComponent<FlipFrontVector>();
			if (component3 != null)
			{
				// Reversing the facing after forward is built is harmless, since that up vector
				// comes out as world up either way.
				vector3 = -vector3;
			}
			Debug.Log("Orienting On Vector " + (0f - vector3).normalized + " / " + forward);
			// The rig looks back along the flattened facing, so the camera sits in front of the
			// object. The offsets then tilt it by udoffset and turn it by lroffset in the rig's
			// own frame.
			TargetOrientation = Quaternion.LookRotation((0f - vector3).normalized, forward) * Quaternion.Euler(float.Parse(udoffset), float.Parse(lroffset), 0f);
		}
		else
		{
			Quaternion targetOrientation = TargetOrientation;
			if (gameObject7 == null)
			{
				// The base faces the object's front, or world -Z when no target. Offsets come
				// next, then the angle preset. For "rear", the 180° turn puts the camera behind
				// the object.
				TargetOrientation = Quaternion.LookRotation(-Vector3.forward, Vector3.up);
			}
			else
			{
				TargetOrientation = Quaternion.LookRotation(-gameObject7.transform.forward, gameObject7.transform.up);
			}
			TargetOrientation *= Quaternion.Euler(float.Parse(udoffset), float.Parse(lroffset), 0f);
			TargetOrientation *= targetOrientation;
		}
		CameraToMove = Camera.main.transform;
		ObjectToMove = CameraToMove.parent;
		if (TrixBehaviour.Instance != null && gameObject != null)
		{
			TrixBehaviour.Instance.ArmsAway();
			TrixBehaviour.Instance.PointRightAngled(gameObject, 30f, 50f);
			TrixBehaviour.Instance.PointLaserAt(gameObject);
			TrixBehaviour.Instance.LookAtCam();
		}
	}

	public override void OnUpdate()
	{
		if (ObjectToMove == null || CameraToMove == null)
		{
			return;
		}
		// Progress covers two seconds. After one second, 0.5 maps to 0.5. After half a second,
		// 0.25 maps to 3t²−2t³=0.156.
		float num = (Time.time - Timing) / 2f;
		num = Mathf.SmoothStep(0f, 1f, num);
		if (TrackChanges != null && TrackChanges.position != TrackLastPos)
		{
			// TargetPosition moves by the target's displacement each frame, while OriginalPosition
			// stays fixed, so the blend ends on the moved target.
			TargetPosition += TrackChanges.position - TrackLastPos;
			TrackLastPos = TrackChanges.position;
		}
		// Writes the exact end pose instead of a blended one, then tares the controls and reports
		// the step finished.
		if (num >= 1f)
		{
			num = 1f;
			Timing = -1f;
			ObjectToMove.position = TargetPosition;
			ObjectToMove.rotation = TargetOrientation;
			CameraToMove.localPosition = new Vector3(0f, 0f, 0f - TargetDistance);
			ControlSystem.Tare();
			Debug.Log("Transition Finished");
			Debug.Log("Rotation: " + ObjectToMove.rotation.eulerAngles);
			Finished();
			return;
		}
		if (ObjectToMove != null)
		{
			ObjectToMove.position = Vector3.Lerp(OriginalPosition, TargetPosition, num);
			ObjectToMove.rotation = Quaternion.Slerp(OriginalOrientation, TargetOrientation, num);
		}
		if (CameraToMove != null)
		{
			// The camera sits on the rig's local -Z axis, so its distance from the pivot blends
			// from OriginalDistance to TargetDistance.
			CameraToMove.localPosition = new Vector3(0f, 0f, 0f - Mathf.Lerp(OriginalDistance, TargetDistance, num));
		}
		base.OnUpdate();
	}
}
