/*
 * Marks one spot in the scene with a tracker object under TrackerParent, given a GameObject, a
 * world position, or a position local to TrackerParent. Each Show call records the mode and the
 * target, then Init replaces any existing marker. Init also flags the target's Tagged component
 * Immune and turns on the floor view through ShowTagged. Escaping unregisters the component, then
 * EndVision hides the tracker hierarchy, removes the "Floor" tag, clears Immune and destroys the
 * marker.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowLocation : MonoBehaviour, EscapableAction
{
	public Material FloorMaterial;
	public GameObject TrackerParent;
	public GameObject TrackerPrefab;
	public Material TargetMaterial;

	GameObject TrackerPoint;
	GameObject Target = null;
	/// <summary>
	/// Selects how Init places the marker: at the target object, at a world point, or at a local
	/// point.
	/// </summary>
	ActiveMode AM = ActiveMode.Pos;
	Vector3 ShowLoc = Vector3.zero;
	enum ActiveMode
	{
		Obj, Pos, LocalPos
	}

	public void Show(GameObject G)
	{
		AM = ActiveMode.Obj;
		ShowLoc = Vector3.zero;
		Target = G;
		Init();
	}

	public void Show(Vector3 V)
	{
		AM = ActiveMode.Pos;
		ShowLoc = V;
		Target = null;
		Init();
	}

	public void ShowLocal(Vector3 V)
	{
		AM = ActiveMode.LocalPos;
		ShowLoc = V;
		Target = null;
		Init();
	}

	/// <summary>
	/// Converts a world point into TrackerParent's local space, the form ShowLocal expects.
	/// </summary>
	public Vector3 LocalLocation(Vector3 V)
	{
		return TrackerParent.transform.InverseTransformPoint(V);
	}

	void Init()
	{
		// An existing marker means the component is already registered with Escapable, so only the
		// first Show registers, and later calls just swap the marker.
		if (TrackerPoint != null)
		{
			Destroy(TrackerPoint);
		}
		else
		{
			Escapable.AddEscapable(this, true);
		}
		if (Target != null)
		{
			Tagged T = Target.GetComponent<Tagged>();
			if (T == null)
			{
				// A Tagged component is added if missing so the target can be flagged Immune, and
				// EndVision destroys it again if it holds no tags.
				T = Target.AddComponent<Tagged>();
			}
			T.Immune = true;
		}

		BeginVision();
		GameObject G = GameObject.Instantiate(TrackerPrefab);
		G.transform.parent = TrackerParent.transform;
		if (AM == ActiveMode.Pos)
		{
			G.transform.position = ShowLoc;
		}
		if (AM == ActiveMode.LocalPos)
		{
			G.transform.localPosition = ShowLoc;
		}
		if (AM == ActiveMode.Obj)
		{
			G.transform.position = Target.transform.position;
		}

		if (TrackerParent.transform.parent != null)
		{
			// The marker copies the scale of TrackerParent's parent, or unit scale when there is
			// none.
			G.transform.localScale = TrackerParent.transform.parent.localScale;
		}
		else
		{
			G.transform.localScale = new Vector3(1f, 1f, 1f);
		}

		TrackerPoint = G;
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.O))
		{
			// The O key marks the world origin.
			Show(new Vector3(0f, 0f, 0f));
		}

		if (TrackerPoint != null)
		{
			TrackerPoint.GetComponent<Renderer>().material = TargetMaterial;
		}
	}

	void BeginVision()
	{
		enabled = true;
		ShowTagged ST = DataCore.GetCore().GetComponent<ShowTagged>();
		ST.HighlightMaterial = FloorMaterial;
		if (enabled == true)
		{
			Activate(TrackerParent.gameObject, true);
			ST.Add("Floor", TagVis.VisMode.shown);
		}
		else
		{
			Activate(TrackerParent.gameObject, false);
			ST.Remove("Floor");
		}
	}

	void EndVision()
	{
		enabled = false;
		ShowTagged ST = DataCore.GetCore().GetComponent<ShowTagged>();
		ST.HighlightMaterial = FloorMaterial;
		if (enabled == true)
		{
			Activate(TrackerParent.gameObject, true);
			ST.Add("Floor", TagVis.VisMode.shown);
		}
		else
		{
			Activate(TrackerParent.gameObject, false);
			ST.Remove("Floor");
		}

		if (Target != null)
		{
			Tagged T = Target.GetComponent<Tagged>();
			if (T != null)
			{
				T.Immune = false;
			}

			if (T.Tags.Length == 0)
			{
				Destroy(T);
			}
		}

		Destroy(TrackerPoint);
		// Cleared so the next Init registers with Escapable again.
		TrackerPoint = null;
	}

	public void Escaped()
	{
		Escapable.RemoveEscapable(this);
		Escapable.Escape();
		EndVision();
	}

	void Activate(GameObject G, bool Mode)
	{
		G.active = Mode;
		for (int i = 0; i < G.transform.childCount; i++)
		{
			Activate(G.transform.GetChild(i).gameObject, Mode);
		}
	}
}
