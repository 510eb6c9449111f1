/*
 * Toggles a view that highlights what this object is connected to. Turning on, Display backs up
 * the renderer materials of connected objects and of this object or its siblings. It calls
 * SetEverything on the display mode when OtherObjectMaterial is set and registers for escape.
 * Turning off, it clears labels and resets the display mode. Update waits until the display mode
 * finishes transitioning, then applies or removes the highlight materials. While active, OnGUI
 * draws labels for isolation points and lets E or Escape toggle the view.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShowConnected : Interaction, EscapableAction
{
	private class IsolationPointInfo
	{
		public string Name;

		public GameObject Target;

		public IsolationPointInfo(string N, GameObject T)
		{
			this.Name = N;
			this.Target = T;
		}
	}

	/// <summary>
	/// Holds the materials a renderer had before swapping, for Restore to put back.
	/// </summary>
	private class MaterialSwap
	{
		public GameObject GO;

		public Material[] Normal;

		public MaterialSwap(GameObject G)
		{
			this.GO = G;
			this.Normal = G.GetComponent<Renderer>().materials;
		}
	}

	public Material OtherObjectMaterial;

	public bool KeepSiblings;

	public Texture2D KeyboardOverlay;

	public Texture2D TouchOverlay;

	public GUISkin Skin;

	public Texture2D DetailPointer;

	private List<IsolationPointInfo> IPO = new List<IsolationPointInfo>();

	private bool Active;

	private bool DoubleTapAvoid;

	private DisplayModeBase Monitor;

	private List<MaterialSwap> SwapItems = new List<MaterialSwap>();

	public override void Interact(Interactor I)
	{
		Display();
	}

	public override bool isReady()
	{
		if (Monitor != null && Monitor.Transitioning)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Recurses through the hierarchy and records each object that has a renderer.
	/// </summary>
	private void Backup(GameObject G)
	{
		if (G.GetComponent<Renderer>() != null)
		{
			SwapItems.Add(new MaterialSwap(G));
		}
		for (int i = 0; i < G.transform.childCount; i++)
		{
			Backup(G.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Puts back the saved materials for G and for every descendant that has a backup entry;
	/// objects without one are left as they are.
	/// </summary>
	private void Restore(GameObject G)
	{
		for (int i = 0; i < SwapItems.Count; i++)
		{
			if (SwapItems[i].GO == G)
			{
				G.GetComponent<Renderer>().materials = SwapItems[i].Normal;
			}
		}
		for (int j = 0; j < G.transform.childCount; j++)
		{
			Restore(G.transform.GetChild(j).gameObject);
		}
	}

	private void Swap(GameObject G, Material M)
	{
		if (G.GetComponent<Renderer>() != null)
		{
			// Builds a new array of the same length filled with M, so every sub-material of the
			// renderer is replaced.
			Material[] array = new Material[G.GetComponent<Renderer>().materials.Length];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = M;
			}
			G.GetComponent<Renderer>().materials = array;
		}
		for (int j = 0; j < G.transform.childCount; j++)
		{
			Swap(G.transform.GetChild(j).gameObject, M);
		}
	}

	private void Update()
	{
		// Material changes wait until the display mode has finished its transition. Monitor is
		// then cleared so they are applied once per toggle.
		if (Monitor != null && !Monitor.Transitioning)
		{
			if (Active)
			{
				ApplyVision();
			}
			else
			{
				RemoveVision();
			}
			Monitor = null;
		}
	}

	private void OnGUI()
	{
		if (!Active)
		{
			return;
		}
		DoubleTapAvoid = false;
		if ((Input.GetKeyDown(KeyCode.E) && !DoubleTapAvoid) || Input.GetKeyDown(KeyCode.Escape))
		{
			DoubleTapAvoid = true;
			Display();
		}
		if (Skin != null)
		{
			GUI.skin = Skin;
		}
		for (int i = 0; i < IPO.Count; i++)
		{
			Vector3 vector = Camera.main.WorldToScreenPoint(IPO[i].Target.transform.position);
			// The z test drops points behind the camera, which would otherwise still project into
			// the screen rectangle.
			if (vector.x > 0f && vector.x < (float)Screen.width && vector.y > 0f && vector.y < (float)Screen.height && vector.z > 0f)
			{
				GUI.color = Color.black;
				Vector2 vector2 = GUI.skin.GetStyle("IsolationPoint").CalcSize(new GUIContent(IPO[i].Name));
				GUI.Label(new Rect(vector.x - vector2.x / 2f, (float)Screen.height - (vector.y + 20f + vector2.y), vector2.x, vector2.y), IPO[i].Name, GUI.skin.GetStyle("IsolationPoint"));
				// The 30 by 20 pointer fills the gap between the label's bottom edge and the point
				// itself.
				GUI.DrawTexture(new Rect(vector.x - 15f, (float)Screen.height - (vector.y + 20f), 30f, 20f), DetailPointer);
			}
		}
	}

	private void ApplyVision()
	{
		ConnectedTo[] components = base.gameObject.GetComponents<ConnectedTo>();
		// Without KeepSiblings this object's own materials are restored. With it, every child of
		// the parent, this object included, is restored.
		if (!KeepSiblings)
		{
			Restore(base.gameObject);
		}
		else if (base.transform.parent != null)
		{
			for (int i = 0; i < base.transform.parent.childCount; i++)
			{
				Restore(base.transform.parent.GetChild(i).gameObject);
			}
		}
		// Feed and isolation point targets get their ActiveMaterial, and isolation points also get
		// a label. Component targets go back to their backed-up materials.
		foreach (ConnectedTo connectedTo in components)
		{
			if (connectedTo.CType == ConnectedTo.ConnectionType.feed)
			{
				Swap(connectedTo.To, connectedTo.ActiveMaterial);
			}
			if (connectedTo.CType == ConnectedTo.ConnectionType.isolationpoint)
			{
				IPO.Add(new IsolationPointInfo(connectedTo.Name, connectedTo.To));
				Swap(connectedTo.To, connectedTo.ActiveMaterial);
			}
			if (connectedTo.CType == ConnectedTo.ConnectionType.component)
			{
				Restore(connectedTo.To);
			}
		}
	}

	private void RemoveVision()
	{
		// With OtherObjectMaterial set, the display mode resets everything; otherwise only the
		// connected objects are restored.
		if (OtherObjectMaterial != null)
		{
			DisplayModeBase component = DataCore.GetCore().GetComponent<DisplayModeBase>();
			if (component != null)
			{
				component.ResetEverything();
			}
		}
		else
		{
			ConnectedTo[] components = base.gameObject.GetComponents<ConnectedTo>();
			foreach (ConnectedTo connectedTo in components)
			{
				Restore(connectedTo.To);
			}
		}
	}

	private void Display()
	{
		// Monitor is set on each toggle so that Update applies or removes the highlight once the
		// display mode settles.
		Monitor = DataCore.GetCore().GetComponent<DisplayModeBase>();
		// Turning off only clears labels, title and escape registration here; Update does the
		// material removal.
		if (Active)
		{
			Active = false;
			IPO.Clear();
			if (OtherObjectMaterial != null)
			{
				Monitor.ResetEverything();
			}
			Name = "Show Connections";
			Escapable.RemoveEscapable(this);
			return;
		}
		Active = true;
		ConnectedTo[] components = base.gameObject.GetComponents<ConnectedTo>();
		foreach (ConnectedTo connectedTo in components)
		{
			Backup(connectedTo.To);
		}
		// Backs up either this object alone or every child of its parent, matching what
		// ApplyVision later restores.
		if (!KeepSiblings)
		{
			Backup(base.gameObject);
		}
		else if (base.transform.parent != null)
		{
			for (int j = 0; j < base.transform.parent.childCount; j++)
			{
				Backup(base.transform.parent.GetChild(j).gameObject);
			}
		}
		if (OtherObjectMaterial != null)
		{
			string text = base.gameObject.name;
			Identity component = base.gameObject.GetComponent<Identity>();
			if (component != null)
			{
				text = component.Name;
			}
			Monitor.SetEverything("View Connections To " + text);
		}
		Name = "Hide Connections";
		Escapable.AddEscapable(this, true);
	}

	/// <summary>
	/// Called when escape is handled for this action; it toggles the view off only if the view is
	/// on.
	/// </summary>
	public void Escaped()
	{
		if (Active)
		{
			Display();
			Escapable.RemoveEscapable(this);
		}
	}
}
