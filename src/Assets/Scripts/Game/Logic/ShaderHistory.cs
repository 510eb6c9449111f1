using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-GameObject stack of render modifications (shader, material, tint, hide, show), each owned by
/// an Origin behaviour. Entries are kept sorted by descending Priority so the top of each list
/// wins. A captured base entry at priority -999 sits at the bottom, so removing every modifier
/// restores the starting look.
/// </summary>
public class ShaderHistory : MonoBehaviour
{
	public bool RenderQueueTweaking = false;
	/// <summary>
	/// The static helpers use Instance directly. It is set in Start, so any call made before this
	/// component has started finds it null.
	/// </summary>
	public static ShaderHistory Instance;

	/// <summary>
	/// The Apply methods add an entry here before checking for a MeshRenderer, so objects without
	/// one still get an empty history.
	/// </summary>
	private Dictionary<GameObject, ObjectShaderHistory> Histories = new Dictionary<GameObject, ObjectShaderHistory>();

	void Start()
	{
		Instance = this;
	}

	/// <summary>
	/// Orders the rendering.
	/// </summary>
	/// <param name="G">The game object containing renderer objects.</param>
	public void OrderRendering(GameObject G)
	{
		// Order the rendering of pieces.
		if (RenderQueueTweaking)
		{
			MeshRenderer[] mrs = G.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer MR in mrs)
			{
				Material[] mats = new Material[MR.materials.Length];
				for(int mi=0;mi<MR.materials.Length;mi++)
				{
					if (RenderQueueTweaking)
					{
						mats[mi] = MR.materials[mi];
						// The queue comes from the first two letters of the object's name (see
						// MaterialHash). Names that share those letters get the same queue.
						mats[mi].renderQueue = ShaderHistoryItem.MaterialHash(MR.gameObject.name);
					}
				}
			}
		}
	}


	public static void ForceReapply()
	{
	}


	/// <summary>
	/// Only objects that already have a history are reapplied.
	/// </summary>
	public static void ForceReapply(GameObject G)
	{
		if (Instance.Histories.ContainsKey(G))
		{
			Instance.ReapplyShader(G);
		}
	}

	public static void RemoveAllHistoryFor(MonoBehaviour Origin)
	{
		foreach (KeyValuePair<GameObject, ObjectShaderHistory> Pair in Instance.Histories)
		{
			bool history = false;
			for(int i=0;i<Pair.Value.History.Count;i++)
			{
				if (Pair.Value.History[i].Origin == Origin)
				{
					Pair.Value.History.RemoveAt(i);
					// RemoveAt shifts the next entry into slot i, and the decrement makes sure it
					// is still checked. Removing entries keeps the rest in sorted order, so no
					// re-sort is needed before reapplying.
					i--;
					history = true;
				}
			}
			if (history)
			{
				Instance.ReapplyShader(Pair.Key);
			}
		}
	}

	/// <summary>
	/// Gets the history.
	/// </summary>
	/// <returns>The history.</returns>
	/// <param name="G">The game object containing Meshes.</param>
	public static ShaderHistoryItem[] GetHistory(GameObject G)
	{
		if (Instance == null)
		{
			return null;
		}
		return Instance.GetShaderHistory(G);
	}

	/// <summary>
	/// Unassigns all modifications owned by the specified Monobehaviour on the game-object and its children.
	/// </summary>
	/// <param name="G">The game-object.</param>
	/// <param name="B">The modifier.</param>
	/// <param name="Children">If set to <c>true</c>, then modifications will be removed from the child species if any.</param>
	public static void Unassign(GameObject G, MonoBehaviour B, bool Children = true)
	{
		GameObject[] cont = null;
		if (Children)
		{
			cont = FindParts(G, false);
		}
		else
		{
			cont = new GameObject[]{G};
		}
		if (cont == null)
		{
			return;
		}
		foreach (GameObject GO in cont)
		{
			Instance.RemoveItem(GO, B);
		}
	}

	/// <summary>
	/// Assigns the shader.
	/// </summary>
	/// <returns>The shader.</returns>
	/// <param name="G">The game object.</param>
	/// <param name="S">The shader to apply.</param>
	/// <param name="Origin">The modifier owner.</param>
	public static GameObject[] AssignShader(GameObject G, Shader S, MonoBehaviour Origin, bool Collidable = true, int Priority = 0, bool Children = true)
	{
		GameObject[] cont = null;
		if (Children)
		{
			cont = FindParts(G, false);
		}
		else
		{
			cont = new GameObject[]{G};
		}
		if (cont == null)
		{
			return null;
		}
		foreach (GameObject GO in cont)
		{
			Instance.ApplyShader(GO, S, Origin, Priority);
		}
		return cont;
	}

	/// <summary>
	/// Assigns the colour of the tint.
	/// </summary>
	/// <returns>The colour.</returns>
	/// <param name="G">The game-object.</param>
	/// <param name="C">The colour.</param>
	/// <param name="Origin">The modifier.</param>
	public static GameObject[] AssignColour(GameObject G, Color C, MonoBehaviour Origin, int Priority = 0, bool Children = true)
	{
		GameObject[] cont = null;

		if (Children)
		{
			cont = FindParts(G, false);
		}
		else
		{
			cont = new GameObject[]{G};
		}
		if (cont == null)
		{
			return null;
		}

		foreach (GameObject GO in cont)
		{
			Instance.ApplyColor(GO, C, Origin, Priority);
		}
		return cont;
	}

	/// <summary>
	/// Hides a game-object and all children until a show is applied.
	/// Hidden game-objects have their colliders disabled and their rigidbodies removed.
	/// Hiding can be accumulative.
	/// </summary>
	/// <returns>The children that were hidden.</returns>
	/// <param name="G">The game-object to hide.</param>
	/// <param name="Origin">The hide modifier.</param>
	/// <param name="Children">If set to <c>true</c> then applies to children.</param>
	/// <param name="Priority">The priority of this instruction.</param>
	public static GameObject[] Hide(GameObject G, MonoBehaviour Origin, bool Children = true, int Priority = 1)
	{
		GameObject[] cont = null;
		if (Children)
		{
			cont = FindParts(G, false);
		}
		else
		{
			cont = new GameObject[]{G};
		}
		if (cont == null)
		{
			return null;
		}

		foreach (GameObject GO in cont)
		{
			Instance.ApplyHide(GO, Origin, Priority);
		}
		return cont;
	}

	/// <summary>
	/// Show the game-object. This will unhide it (if it was hidden).
	/// </summary>
	/// <returns>The show.</returns>
	/// <param name="G">The game-object.</param>
	/// <param name="Children">If set to <c>true</c> then applies to child objects.</param>
	public static GameObject[] Show(GameObject G, MonoBehaviour Origin, bool Children = true, int Priority = 1)
	{
		GameObject[] cont = null;
		if (Children)
		{
			cont = FindParts(G, false);
		}
		else
		{
			cont = new GameObject[]{G};
		}
		if (cont == null)
		{
			return null;
		}

		foreach (GameObject GO in cont)
		{
			Instance.ApplyShow(GO, Origin, Priority);
		}
		return cont;
	}

	/// <summary>
	/// Remove the specified modifications.
	/// </summary>
	/// <param name="G">The game-object.</param>
	/// <param name="Origin">The modifier.</param>
	/// <param name="Children">If set to <c>true</c> then applies to children.</param>
	public static void Remove(GameObject G, MonoBehaviour Origin, bool Children = true)
	{
		if (G == null)
		{
			return;
		}

		GameObject[] cont = null;
		if (Children)
		{
			cont = FindParts(G, false);
		}
		else
		{
			cont = new GameObject[]{G};
		}
		if (cont == null)
		{
			return;
		}

		foreach (GameObject GO in cont)
		{
			Instance.RemoveItem(GO, Origin);
		}
	}

	/// <summary>
	/// Assigns the material.
	/// </summary>
	/// <returns>The game-object this was applied to.</returns>
	/// <param name="G">The game-object.</param>
	/// <param name="S">The material.</param>
	/// <param name="Origin">The modifier.</param>
	public static GameObject[] AssignMaterial(GameObject G, Material S, MonoBehaviour Origin, bool Collidable = true, int Priority = 0, bool Children = true, bool Shared = false)
	{
		GameObject[] cont = null;

		if (Children)
		{
			cont = FindParts(G, false);
		}
		else
		{
			cont = new GameObject[]{G};
		}
		if (cont == null)
		{
			// If no parts are found, the object itself is used as long as it has a MeshRenderer.
			MeshRenderer MR = G.GetComponent<MeshRenderer>();
			if (MR != null)
			{
				cont = new GameObject[]{G};
			}
			else
			{
				return null;
			}
		}

		foreach (GameObject GO in cont)
		{
			Instance.ApplyMaterial(GO, S, Origin, Priority, Shared, Collidable);
		}
		return cont;
	}

	/// <summary>
	/// Finds the parts of a tree. Trees are defined with Identities.
	/// </summary>
	/// <returns>The parts.</returns>
	/// <param name="G">The game-object.</param>
	/// <param name="FindIdentity">If set to <c>true</c> it'll list the parts of a tree; else it will list the children of a game-object.</param>
	public static GameObject[] FindParts(GameObject G, bool FindIdentity = true)
	{
		return Identity.GetObjectsUnder(G, FindIdentity);
	}

	/// <summary>
	/// Unassigns all modifications owned by the specified Monobehaviour on the game-object and its children.
	/// </summary>
	/// <param name="G">The game-object.</param>
	/// <param name="Origin">The modifier.</param>
	/// <param name="Children">If set to <c>true</c>, then modifications will be removed from the child species if any.</param>
	public static GameObject[] UnassignShader(GameObject G, MonoBehaviour Origin, bool Children = true)
	{
		GameObject[] cont = null;
		if (Children)
		{
			// FindIdentity is left at its default of true here, while Unassign and Remove pass
			// false.
			cont = FindParts(G);
		}
		else
		{
			cont = new GameObject[]{G};
		}
		if (cont == null)
		{
			return null;
		}

		foreach (GameObject GO in cont)
		{
			ShaderHistory SH = Instance;
			if (SH != null)
			{
				SH.RemoveItem(GO, Origin);
			}
		}
		return cont;
	}


	/// <summary>
	/// Gets the shader history.
	/// </summary>
	/// <returns>The shader history.</returns>
	/// <param name="G">The game-object.</param>
	public ShaderHistoryItem[] GetShaderHistory(GameObject G)
	{
		ObjectShaderHistory OSH = null;
		if (!Histories.TryGetValue(G, out OSH))
		{
			return null;
		}
		return OSH.History.ToArray();
	}

	/// <summary>
	/// Determines whether this instance is active based on the game-object and the origin.
	/// </summary>
	/// <returns><c>true</c> if this instance is active the specified G Origin Default; otherwise, <c>false</c>.</returns>
	/// <param name="G">The game-object.</param>
	/// <param name="Origin">The modifier.</param>
	/// <param name="Default">If set to <c>true</c> and the game-object never had a history, it'll return the default.</param>
	public bool IsActive(GameObject G, MonoBehaviour Origin, bool Default = true)
	{
		ObjectShaderHistory OSH = null;
		if (!Histories.TryGetValue(G, out OSH))
		{
			return Default;
		}
		// A count of 1 means only the base entry exists, so no modifier is present and Default is
		// returned.
		if (OSH.History.Count <= 1)
		{
			return Default;
		}
		// Active means Origin owns the first entry, which is the highest priority after sorting.
		if (OSH.History != null && OSH.History.Count > 1 && OSH.History[0].Origin == Origin)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Determines whether this instance is in the game-object's history. (NOT IF IT IS ACTIVE.)
	/// </summary>
	/// <returns><c>true</c> if this instance is active the specified G Origin Default; otherwise, <c>false</c>.</returns>
	/// <param name="G">The game-object.</param>
	/// <param name="Origin">The modifier.</param>
	/// <param name="Default">If set to <c>true</c> and the game-object never had a history, it'll return the default.</param>
	public bool IsInHistory(GameObject G, MonoBehaviour Origin, bool Default = true)
	{
		ObjectShaderHistory OSH = null;
		if (!Histories.TryGetValue(G, out OSH))
		{
			return Default;
		}
		if (OSH.History.Count <= 1)
		{
			return Default;
		}
		foreach (ShaderHistoryItem H in OSH.History)
		{
			if (Origin == H.Origin)
			{
				return true;
			}
		}
		return false;
	}

	private class ObjectShaderHistory
	{
		public List<ShaderHistoryItem> History = new List<ShaderHistoryItem>();
	}

	/// <summary>
	/// Applies the shader to the game-object.
	/// </summary>
	/// <param name="G">The game-object.</param>
	/// <param name="S">The shader <see cref="UnityEngine.Shader"/>.</param>
	/// <param name="Origin">The modifier that's applying this change.</param>
	public void ApplyShader(GameObject G, Shader S, MonoBehaviour Origin, int Priority)
	{
		ObjectShaderHistory OSH = null;

		if (!Histories.TryGetValue(G, out OSH))
		{
			OSH = new ObjectShaderHistory();
			Histories.Add(G, OSH);
		}

		MeshRenderer MR = G.GetComponent<MeshRenderer>();

		if (MR == null)
		{
			return; // can't create a history for an object that doesn't need one (no mesh renderer - no material render).
		}

		if (OSH.History.Count == 0) // this is a new object. Save its current shader information as a base for future tests.
		{
			ShaderHistoryItem ItmB = new ShaderHistoryItem(null, MR);
			// -999 keeps the base entry below any modifier after Sort. Shared is true because this
			// entry holds the renderer's shared materials.
			ItmB.Priority = -999;
			ItmB.Shared = true;
			OSH.History.Add(ItmB);
		}

		bool found = false;
		foreach (ShaderHistoryItem SHI in OSH.History)
		{
			// This matches any class owned by Origin, so a shader call updates that origin's first
			// entry even if it is a tint or material entry.
			if (SHI.Origin == Origin)
			{
				SHI.Update(MR, S);
				found = true;
				break;
			}
		}

		if (!found)
		{
			ShaderHistoryItem Itm = new ShaderHistoryItem(Origin, MR, S);
			Itm.Priority = Priority;
			OSH.History.Add(Itm);
		}

		OSH.History.Sort();
		ReapplyShader(G);
	}

	/// <summary>
	/// Applies the colour of the tint to the game-object.
	/// </summary>
	/// <param name="G">The game-object.</param>
	/// <param name="C">The colour <see cref="UnityEngine.Color"/>.</param>
	/// <param name="Origin">The modifier that's applying this change.</param>
	public void ApplyColor(GameObject G, Color C, MonoBehaviour Origin, int Priority)
	{
		ObjectShaderHistory OSH = null;
		
		if (!Histories.TryGetValue(G, out OSH))
		{
			OSH = new ObjectShaderHistory();
			Histories.Add(G, OSH);
		}
		
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		
		if (MR == null)
		{
			return; // can't create a history for an object that doesn't need one (no mesh renderer - no material render).
		}
		
		if (OSH.History.Count == 0) // this is a new object. Save its current shader information as a base for future tests.
		{
			ShaderHistoryItem ItmB = new ShaderHistoryItem(null, MR);
			ItmB.Priority = -999;
			ItmB.Shared = true;
			OSH.History.Add(ItmB);
		}
		
		bool found = false;
		foreach (ShaderHistoryItem SHI in OSH.History)
		{
			// Only this origin's tint entry is reused, so one origin can hold a tint alongside a
			// shader or material entry.
			if (SHI.Origin == Origin && SHI.Class == ShaderHistoryItem.ShaderHistoryType.tint)
			{
				SHI.Tint = C;
				found = true;
				break;
			}
		}
		
		if (!found)
		{
			ShaderHistoryItem Itm = new ShaderHistoryItem(Origin, MR, C);
			Itm.Priority = Priority;
			Itm.Tint = C;
			OSH.History.Add(Itm);
		}
		OSH.History.Sort();
		ReapplyShader(G);
	}

	/// <summary>
	/// Applies the hide to the game-object.
	/// </summary>
	/// <param name="G">The game-object.</param>
	/// <param name="Origin">The modifier.</param>
	public void ApplyHide(GameObject G, MonoBehaviour Origin, int Priority)
	{
		ObjectShaderHistory OSH = null;
		
		if (!Histories.TryGetValue(G, out OSH))
		{
			OSH = new ObjectShaderHistory();
			Histories.Add(G, OSH);
		}
		
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		
		if (MR == null)
		{
			return; // can't create a history for an object that doesn't need one (no mesh renderer - no material render).
		}
		
		if (OSH.History.Count == 0) // this is a new object. Save its current shader information as a base for future tests.
		{
			ShaderHistoryItem ItmB = new ShaderHistoryItem(null, MR);
			ItmB.Priority = -999;
			ItmB.Shared = true;
			OSH.History.Add(ItmB);
		}
		
		bool found = false;
		foreach (ShaderHistoryItem SHI in OSH.History)
		{
			if (SHI.Origin == Origin)
			{
				if (SHI.Class == ShaderHistoryItem.ShaderHistoryType.hide)
				{
					// already hid by this modifier, its already hidden - no need to do it again!
					found = true;
					break;
				}
				else if (SHI.Class == ShaderHistoryItem.ShaderHistoryType.show) // it was show, set it back to hide.
				{
					SHI.Class = ShaderHistoryItem.ShaderHistoryType.hide;
					found = true;
					break;
				}
			}
		}
		
		if (!found)
		{
			ShaderHistoryItem Itm = new ShaderHistoryItem(Origin);
			Itm.Priority = Priority;
			Itm.Class = ShaderHistoryItem.ShaderHistoryType.hide;
			OSH.History.Add(Itm);
		}

		// Disable the object's collider.
		Collider Col = G.GetComponent<Collider>();
		if (Col != null)
		{
			Col.enabled = false;
		}

		// Remove the rigidbody.
		Rigidbody RB = G.GetComponent<Rigidbody>();
		if (RB != null)
		{
			// Destroy takes effect at the end of the frame. ApplyShow adds a kinematic body back
			// only when the first entry's Rigid flag is set.
			UnityEngine.Object.Destroy(RB);
		}
		
		OSH.History.Sort();
		ReapplyShader(G);
	}

	/// <summary>
	/// Applies the show to the game-object.
	/// </summary>
	/// <param name="G">The game-object.</param>
	/// <param name="Origin">The modifier.</param>
	public void ApplyShow(GameObject G, MonoBehaviour Origin, int Priority)
	{
		ObjectShaderHistory OSH = null;
		
		if (!Histories.TryGetValue(G, out OSH))
		{
			// This object was never hidden or added to this History list. There's nothing to do here.
			return;
		}

		Collider Col = G.GetComponent<Collider>();
		if (Col != null)
		{
			Col.enabled = true;
		}

		Rigidbody RB = null;
		if (OSH.History.Count > 0)
		{
			// Restoring the body depends on the Rigid flag of History[0], the highest-priority
			// entry. Entries made by the Origin-only constructor never set Rigid.
			if (OSH.History[0].Rigid)
			{
				// Create a rigidbody if it doesn't exist and the original parts used one.
				RB = G.GetComponent<Rigidbody>();
				if (RB == null)
				{
					RB = G.AddComponent<Rigidbody>();
				}
				// The restored body is always kinematic, gravity-free and massless, whatever the
				// original settings were.
				RB.isKinematic = true;
				RB.useGravity = false;
				RB.mass = 0f;
			}
		}
				
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		
		if (MR == null)
		{
			return; // can't create a history for an object that doesn't need one (no mesh renderer - no material render).
		}
		
		if (OSH.History.Count == 0) // this is a new object. Save its current shader information as a base for future tests.
		{
			ShaderHistoryItem ItmB = new ShaderHistoryItem(null, MR);
			ItmB.Priority = -999;
			ItmB.Shared = true;
			OSH.History.Add(ItmB);
		}
		
		bool found = false;
		int hindex = -1;
		int hindex2 = -1;
		// maxhide tracks the highest Priority among hides from other origins, and -999 means none
		// has been seen. If this origin's hide is reached while maxhide is exactly 0, it becomes
		// -1000, which freezes it and forces the visible branch below.
		int maxhide = -999;

		foreach (ShaderHistoryItem SHI in OSH.History)
		{
			hindex2++;
			if (SHI.Class == ShaderHistoryItem.ShaderHistoryType.hide)
			{
				if (SHI.Origin != Origin)
				{
					found = true;
					if (maxhide > -1000 && SHI.Priority > maxhide)
					{
						maxhide = SHI.Priority;
					}
				}

				if (SHI.Origin == Origin)
				{
					SHI.Class = ShaderHistoryItem.ShaderHistoryType.show;
					if (maxhide == 0)
					{
						maxhide = -1000;
					}
					hindex = hindex2;
				}
			}
		}

		// When no other origin hides the object, this origin's entry (now a show) is dropped
		// altogether.
		if (!found && hindex != -1)
		{
			OSH.History.RemoveAt(hindex);
		}
		
		// This returns before Sort and ReapplyShader, so only the renderer and collider are
		// switched back on.
		if (!found)
		{
                        MR.enabled = true;
			Collider Col2 = MR.gameObject.GetComponent<Collider>();
			if (Col2 != null)
			{
				Col2.enabled = true;
			}
			return;
		}
		
		{
		ShaderHistoryItem ItmR = null;
			// Either this origin's converted entry is reused with the new priority, or a fresh
			// show entry is added.
			if (hindex != -1)
			{
				ItmR = OSH.History[hindex];
				ItmR.Priority = Priority;
			}
			else
			{
				ItmR = new ShaderHistoryItem(Origin);
				ItmR.Priority = Priority;
				ItmR.Class = ShaderHistoryItem.ShaderHistoryType.show;
			
				OSH.History.Add(ItmR);
			}

			OSH.History.Sort();

			// If the source information says that this object is visible (because the max hide is not high enough to hide this object), set it back to visible!
			if (maxhide == -1000 || maxhide < Priority)
			{
				MR.enabled = true;
				
				Collider Col2 = MR.gameObject.GetComponent<Collider>();
				if (Col2 != null)
				{
					Col2.enabled = true;
				}
			}
			else if (maxhide >= Priority)
			{
				MR.enabled = false;

				Collider Col2 = MR.gameObject.GetComponent<Collider>();
				if (Col2 != null)
				{
					Col2.enabled = false;
				}
			}
		}
	}

	public void ApplyMaterial(GameObject G, Material M, MonoBehaviour Origin, int Pri, bool Shared = false, bool Collidable = false)
	{
		ObjectShaderHistory OSH = null;
		
		if (!Histories.TryGetValue(G, out OSH))
		{
			OSH = new ObjectShaderHistory();
			Histories.Add(G, OSH);
		}
		
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		
		if (MR == null)
		{
			return; // can't create a history for an object that doesn't need one (no mesh renderer - no material render).
		}
		
		if (OSH.History.Count == 0) // this is a new object. Save its current shader information as a base for future tests.
		{
			ShaderHistoryItem ItmB = new ShaderHistoryItem(null, MR);
			ItmB.Priority = -999;
			ItmB.Shared = true;
			OSH.History.Add(ItmB);
		}

		// What colour is this meant to be? If the material has a colour, pass that in to the tint.
		// Different colours have different shader properties however, so check what kind of material it is too.
		Color col = Color.white;
		// The stored tint is what ReapplyShader writes back when no tint entry outranks this one.
		// It stays white if the material has neither property.
		if (M.HasProperty("_Color"))
		{
			// Standard shader.
			col = M.color;
		}
		else if (M.HasProperty("_TintColor"))
		{
			// Particle shader
			col = M.GetColor("_TintColor");
		}

		bool found = false;
		foreach (ShaderHistoryItem SHI in OSH.History)
		{
			// Class <= material matches shader and material entries, so a material call replaces
			// this origin's shader entry but never its tint or hide.
			if (SHI.Origin == Origin && SHI.Class <= ShaderHistoryItem.ShaderHistoryType.material)
			{
				SHI.Update(MR, M);
				SHI.Tint = col;
				SHI.Collidable = Collidable;
				found = true;
				break;
			}
		}
		
		if (!found)
		{
			ShaderHistoryItem Itm = new ShaderHistoryItem(Origin, MR, M, Shared);
			Itm.Priority = Pri;
			Itm.Tint = col;
			Itm.Shared = Shared;
			Itm.Collidable = Collidable;
			OSH.History.Add(Itm);
		}
		OSH.History.Sort();
		ReapplyShader(G);
	}

	public void UpdateObjectBaseMaterials(GameObject G)
	{
		ObjectShaderHistory OSH = null;
		if (!Histories.TryGetValue(G, out OSH))
		{
			return;
		}
		if (OSH.History.Count == 0)
		{
			return;
		}
		// The last entry has the lowest priority and is normally the -999 base. Its materials
		// become the renderer's current instances.
		ShaderHistoryItem SHI = OSH.History[OSH.History.Count - 1];
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		SHI.Materials = MR.materials;
	}

	public static void UpdateBaseMaterials(GameObject G, bool Children = false)
	{
		GameObject[] cont = null;
		if (Children)
		{
			cont = FindParts(G);
		}
		else
		{
			cont = new GameObject[]{G};
		}
		if (cont == null)
		{
			return;
		}

		foreach (GameObject GO in cont)
		{
			Instance.UpdateObjectBaseMaterials(GO);
		}
	}

	public void RemoveItem(GameObject G, MonoBehaviour Origin)
	{
		// A null Origin would match the base entry, whose Origin is null.
		if (Origin == null)
		{
			return;
		}
		
		ObjectShaderHistory OSH = null;

		if (!Histories.TryGetValue(G, out OSH))
		{
			return;
		}

		bool found = false;

		List<Material> DeadMats = new List<Material>();

		// Walking backwards keeps RemoveAt from shifting entries that are still to be checked.
		for(int i=OSH.History.Count-1;i>=0;i--)
		{
			if (OSH.History[i].Origin == Origin)
			{
				ShaderHistoryItem SHI = OSH.History[i];
				
				if (SHI.Materials != null)
				{
					for (int x=0;x<SHI.Materials.Length;x++)
					{
						// Shared materials belong to other renderers too, so they are never queued
						// for destruction.
						if (!SHI.Shared)
						{
							DeadMats.Add(SHI.Materials[x]);
						}
						SHI.Materials[x] = null;
					}
				}
				SHI.Materials = null;
				if (SHI.Shaders != null)
				{
					for (int x=0;x<SHI.Shaders.Length;x++)
					{
						SHI.Shaders[x] = null;
					}
					SHI.Shaders = null;
				}
				OSH.History.RemoveAt(i);
				found = true;
			}
		}
		if (found)
		{
			OSH.History.Sort();
			ReapplyShader(G);
		}
		// Only the base entry is left, so it is cleared too. The next Apply call then captures a
		// fresh base from the renderer as it is at that time.
		if (OSH.History.Count == 1)
		{
			ShaderHistoryItem SHI = OSH.History[0];
			
			for (int x=0;x<SHI.Materials.Length;x++)
			{
				SHI.Materials[x] = null;
			}
			SHI.Materials = null;
			for (int x=0;x<SHI.Shaders.Length;x++)
			{
				SHI.Shaders[x] = null;
			}
			SHI.Shaders = null;
			OSH.History.Clear();

			AdvancedLOD.Refresh(G);
		}

		// These are destroyed only after ReapplyShader has moved the renderer to the remaining
		// materials. Only names containing "instance" are destroyed.
		foreach (Material m in DeadMats)
		{
			if (m.name.Contains("instance"))
			{
				DestroyImmediate(m);
			}
		}
	}

	public void ReapplyShader(GameObject G, bool Looping = false)
	{
		ObjectShaderHistory OSH = null;

		if (!Histories.TryGetValue(G, out OSH))
		{
			return;
		}

		MeshRenderer MR = null;
		try
		{
			// GetComponent on a destroyed GameObject throws, and any failure here skips the
			// object.
			MR = G.GetComponent<MeshRenderer>();
		}
		catch (MissingReferenceException)
		{
			return;
		}
		catch
		{
			return;
		}
		
		Color col = Color.white;
		if (OSH.History.Count == 0)
		{
			return;
		}
		// The starting colour is the bottom entry's tint, normally the colour captured by the base
		// entry.
		col = OSH.History[OSH.History.Count - 1].Tint;

		int X = -1;

		ShaderHistoryItem last = null;
		bool foundpermanence = false;
		bool visible = true;
		// The loop walks from the highest priority down. Tint, hide and show entries are overlays:
		// the first tint sets the colour and the first hide or show sets visibility. The first
		// shader or material entry ends the walk and is the one applied. If there is none, the
		// method returns without changing the renderer.
		while(true)
		{
			X++;
			if (X >= OSH.History.Count)
			{
				return;
			}
			// The first tint has priority.
			if (last == null && OSH.History[X].Class == ShaderHistoryItem.ShaderHistoryType.tint)
			{
				last = OSH.History[X];
				col = OSH.History[X].Tint;
			}
			// The first hide or show determines if a game-object is visible or not.
			if (!foundpermanence && OSH.History[X].Class == ShaderHistoryItem.ShaderHistoryType.hide)
			{
				foundpermanence = true;
				visible = false;
			}
			if (!foundpermanence && OSH.History[X].Class == ShaderHistoryItem.ShaderHistoryType.show)
			{
				foundpermanence = true;
			}
			if (OSH.History[X].Class != ShaderHistoryItem.ShaderHistoryType.tint
				&& OSH.History[X].Class != ShaderHistoryItem.ShaderHistoryType.hide
				&& OSH.History[X].Class != ShaderHistoryItem.ShaderHistoryType.show)
			{
				break;
			}
		}

		MR.enabled = visible;

		// With no tint entry above it, the chosen entry's own tint is used.
		if (last == null)
		{
			col = OSH.History[X].Tint;
		}

		ShaderHistoryItem SHI = OSH.History[X];
		if (!SHI.Shared)
		{
			// Only the first material is compared. A mismatch replaces the whole array with the
			// entry's materials, slot by slot.
			if (MR.material != SHI.Materials[0])
			{
				Material[] mats = new Material[MR.materials.Length];
				for(int i=0;i<MR.materials.Length;i++)
				{
					mats[i] = SHI.Materials[i];
				}
				MR.materials = mats;
			}
			
			if (SHI.Shaders != null)
			{
				if (MR.material.shader != SHI.Shaders[0])
				{
					int xp = -1;
					foreach (Material m in MR.materials)
					{
						xp++;
						if (m.shader != SHI.Shaders[xp])
							m.shader = SHI.Shaders[xp];
					}
				}
			}
			
			string PropName = "_Color";
			{
				Color CurrentColour = Color.white;
				bool changecol = true;
				if (!MR.materials[0].HasProperty(PropName))
				{
					PropName = "_TintColor";
					if (!MR.materials[0].HasProperty(PropName))
					{
						changecol = false;
					}
				}
				if (changecol)
				{
					CurrentColour = MR.materials[0].GetColor(PropName);

					if (CurrentColour != col)
					{
						int MAi = 0;
						foreach (Material m in MR.materials)
						{
							m.SetColor(PropName, col);
							// When a live material differs from the stored one, the entry takes
							// the live material. The stored one is destroyed if its name contains
							// "instance".
							if (m != OSH.History[X].Materials[MAi])
							{
								Material orig = OSH.History[X].Materials[MAi];
								OSH.History[X].Materials[MAi] = m;
								if (orig.name.Contains("instance"))
								{
									Destroy(orig);
								}
							}
							MAi++;
						}
					}
				}
			}
		}
		else
		{
			string PropName = "_Color";
			Color CurrentColour = Color.white;
			bool changecol = true;
			
			if (MR.sharedMaterial != SHI.Materials[0])
			{
				Material[] mats = new Material[MR.sharedMaterials.Length];
				for(int i=0;i<MR.sharedMaterials.Length;i++)
				{
					mats[i] = SHI.Materials[i];
				}
				MR.sharedMaterials = mats;
			}
			
			if (SHI.Shaders != null)
			{
				if (MR.sharedMaterial == null)
				{
					MR.sharedMaterial = MR.material;
				}
				if (MR.sharedMaterial.shader != SHI.Shaders[0])
				{
					int xp = -1;
					foreach (Material m in MR.materials)
					{
						xp++;
						if (m.shader != SHI.Shaders[xp])
							m.shader = SHI.Shaders[xp];
					}
				}
			}
			// A null shared material throws here. The entry is then switched to non-shared and
			// reapplied once, and Looping prevents a second retry.
			try
			{
				if (!MR.sharedMaterials[0].HasProperty(PropName))
				{
					PropName = "_TintColor";
					if (!MR.sharedMaterials[0].HasProperty(PropName))
					{
						changecol = false;
					}
				}
			}
			catch // Shared material is null.
			{
				changecol = false;
				SHI.Shared = false;
				if (!Looping)
				{
					ReapplyShader(G, true);
				}
			}
			
			if (changecol)
			{
				CurrentColour = MR.sharedMaterials[0].GetColor(PropName);
				if (CurrentColour != col)
				{
					// Tints are mostly per-object basis, so the original shared wouldn't be modified.
					if (last != null && !Looping)
					{
						int x=-1;
						foreach (ShaderHistoryItem SHIx in OSH.History)
						{
							x++;
							if (SHIx == last)
							{
								break;
							}
						}
						ShaderHistoryItem SHIy = new ShaderHistoryItem(last.Origin, MR);
						SHIy.Priority = last.Priority-1;
						SHIy.Shared = false;
						SHIy.Class = ShaderHistoryItem.ShaderHistoryType.material;
						OSH.History.Insert(x+1, SHIy);
						ReapplyShader(G, true);
						return;
					}
					else
					{
						// This is reached only with no tint entry or on the retry pass. It changes
						// the shared materials for every renderer that uses them.
						foreach (Material m in MR.sharedMaterials)
						{
							m.SetColor(PropName, col);
						}
					}
				}
			}
		}

		// A hidden object always has its collider off. Otherwise the chosen entry's Collidable
		// decides.
		Collider Col = G.GetComponent<Collider>();
		if (Col != null)
		{
			if (!visible)
			{
				Col.enabled = false;
			}
			else if (SHI.Collidable)
			{
				Col.enabled = true;
			}
			else
			{
				Col.enabled = false;
			}
		}
	}

	/// <summary>
	/// One modification on one object. Materials and Shaders are parallel arrays indexed like the
	/// renderer's material slots.
	/// </summary>
	public class ShaderHistoryItem : IComparable<ShaderHistoryItem>
	{
		public MonoBehaviour Origin;
		public Shader[] Shaders;
		public Material[] Materials;

		public ShaderHistoryType Class;	// default is a shader or material for a multi-purpose use. They can be combined without one getting lost.
		public int Priority; 			// highest value is used for the tint. Specially for materials.
		public bool Shared; 			// every instance of this material uses it (changing colours will be permanent).
		public bool Rigid;				// if true, there's a rigidbody on the object.
		public Color Tint = Color.white;
		public bool Collidable = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderHistory+ShaderHistoryItem"/> class for when an object is discovered.
		/// This registers its current shader information for later test comparisons.
		/// </summary>
		/// <param name="O">The modifier.</param>
		/// <param name="MR">The MeshRenderer.</param>
		public ShaderHistoryItem(MonoBehaviour O, MeshRenderer MR)
		{
			// This keeps the renderer's shared materials, so Shared is true. The tint is read from
			// the first material only.
			Class = ShaderHistoryType.material; // Material sync happens.
			Origin = O;
			Materials = MR.sharedMaterials;
			if (MR.materials[0].HasProperty("_Color"))
			{
				// Standard shader.
				Tint = MR.materials[0].color;
			}
			else if (MR.materials[0].HasProperty("_TintColor"))
			{
				// Particle shader
				Tint = MR.materials[0].GetColor("_TintColor");
			}
			Shaders = new Shader[MR.sharedMaterials.Length];
			Shared = true;
			int mi = -1;
			foreach (Material m in MR.sharedMaterials)
			{
				mi++;
				Shaders[mi] = m.shader;
			}
			Rigidbody RB = MR.gameObject.GetComponent<Rigidbody>();
			if (RB != null)
			{
				Rigid = true;
			}
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderHistory+ShaderHistoryItem"/> class for when a shader is applied.
		/// </summary>
		/// <param name="O">The modifier.</param>
		/// <param name="MR">The Mesh Renderer.</param>
		/// <param name="S">The shader to apply.</param>
		public ShaderHistoryItem(MonoBehaviour O, MeshRenderer MR, Shader S)
		{
			Origin = O;
			Class = ShaderHistoryType.shader;
			if (MR.materials[0].HasProperty("_Color"))
			{
				// Standard shader.
				Tint = MR.materials[0].color;
			}
			else if (MR.materials[0].HasProperty("_TintColor"))
			{
				// Particle shader
				Tint = MR.materials[0].GetColor("_TintColor");
			}
			Materials = new Material[MR.materials.Length];
			int i;
			for(i=0;i<Materials.Length;i++)
			{
				Materials[i] = MR.materials[i];
			}
			Shaders = new Shader[MR.materials.Length];
			int X = -1;
			foreach (Material m in MR.materials)
			{
				X++;
				Shaders[X] = S;
			}
			Rigidbody RB = MR.gameObject.GetComponent<Rigidbody>();
			if (RB != null)
			{
				Rigid = true;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderHistory+ShaderHistoryItem"/> class for when materials are applied.
		/// </summary>
		/// <param name="O">The modifier.</param>
		/// <param name="MR">The Mesh Renderer.</param>
		/// <param name="M">The material to apply.</param>
		/// <param name="Share">If true, then will apply to shared materials and as per the type of shader, update Tint or shared colour.</param>
		public ShaderHistoryItem(MonoBehaviour O, MeshRenderer MR, Material M, bool Share = false)
		{
			Origin = O;
			Shared = Share;
			// Every slot gets the same material M. Shaders stays null here, so ReapplyShader skips
			// the shader pass for non-shared entries built this way.
			if (!Shared)
			{
				Materials = new Material[MR.materials.Length];
				int i;
				for(i=0;i<Materials.Length;i++)
				{
					Materials[i] = M;
				}
				if (MR.materials[0].HasProperty("_Color"))
				{
					// Standard shader.
					Tint = MR.materials[0].color;
				}
				else if (MR.materials[0].HasProperty("_TintColor"))
				{
					// Particle shader
					Tint = MR.materials[0].GetColor("_TintColor");
				}
			}
			else
			{
				Materials = new Material[MR.sharedMaterials.Length];
				int i;
				for(i=0;i<Materials.Length;i++)
				{
					Materials[i] = M;
				}
				if (M.HasProperty("_Color"))
				{
					// Standard shader.
					Tint = M.color;
				}
				else if (M.HasProperty("_TintColor"))
				{
					// Particle shader
					Tint = M.GetColor("_TintColor");
				}
				Shaders = new Shader[MR.sharedMaterials.Length];
				for(i=0;i<Shaders.Length;i++)
				{
					Shaders[i] = M.shader;
				}
			}
			Rigidbody RB = MR.gameObject.GetComponent<Rigidbody>();
			if (RB != null)
			{
				Rigid = true;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ShaderHistory+ShaderHistoryItem"/> class for when a tint is applied.
		/// </summary>
		/// <param name="O">The modifier.</param>
		/// <param name="MR">The Mesh Renderer.</param>
		/// <param name="C">Tint Colour.</param>
		public ShaderHistoryItem(MonoBehaviour O, MeshRenderer MR, Color C)
		{
			Origin = O;
			Class = ShaderHistoryType.tint;
			Tint = C;
			Materials = new Material[MR.materials.Length];
			int hi;
			for(hi=0;hi<Materials.Length;hi++)
			{
				Materials[hi] = MR.materials[hi];
			}
			// Writing the copies back makes the renderer and this entry refer to the same material
			// instances.
			MR.materials = Materials;
			Shaders = new Shader[MR.materials.Length];
			int X = -1;
			foreach (Material m in MR.materials)
			{
				X++;
				Shaders[X] = MR.materials[X].shader;
			}
			Rigidbody RB = MR.gameObject.GetComponent<Rigidbody>();
			if (RB != null)
			{
				Rigid = true;
			}
		}

		/// <summary>
		/// Tints or Hides. It's designed to act as a Mask for both hiding and believable translucency.
		/// </summary>
		/// <param name="O">The Modifier.</param>
		public ShaderHistoryItem(MonoBehaviour O)
		{
			// This entry holds no materials or shaders, and callers set Class to hide or show.
			// ReapplyShader never stops at a tint, hide or show entry, so the missing arrays are
			// not read there.
			Origin = O;
			Class = ShaderHistoryType.tint; // Probably a mask or hide.
		}
		/// <summary>
		/// Masks out small material name differences by only using the first two characters of the name.
		/// </summary>
		/// <returns>The hash.</returns>
		/// <param name="S">S.</param>
		public static int MaterialHash(string S)
		{
			// Each of the first two letters maps to 0–25 regardless of case, with the first
			// weighted by 28, so results fall between 0 and 725. "Ab" gives 1 and "cb" gives
			// 2*28+1 = 57. Other characters add 0, and names shorter than two characters give 0.
			int R = 0;
			if (S.Length < 2)
				return 0;
			if (S[0] >= 'a' && S[0] <= 'z')
				R+=(S[0]-97)*28;
			if (S[1] >= 'a' && S[1] <= 'z')
				R+=(S[1]-97);
			if (S[0] >= 'A' && S[0] <= 'Z')
				R+=(S[0]-65)*28;
			if (S[1] >= 'A' && S[1] <= 'Z')
				R+=(S[1]-65);

			return R;
		}

		public void Update(MeshRenderer MR, Shader S)
		{
			Materials = new Material[MR.materials.Length];
			int hi;
			for(hi=0;hi<Materials.Length;hi++)
			{
				Materials[hi] = MR.materials[hi];
			}
			Shaders = new Shader[MR.materials.Length];
			int X = -1;
			foreach (Material m in MR.materials)
			{
				X++;
				Shaders[X] = S;
			}
		}
		public void Update(MeshRenderer MR, Material Mx)
		{
			Materials = new Material[MR.materials.Length];
			int hi;
			for(hi=0;hi<Materials.Length;hi++)
			{
				Materials[hi] = Mx;
			}
			Shaders = new Shader[MR.materials.Length];
			int X = -1;
			foreach (Material m in MR.materials)
			{
				X++;
				Shaders[X] = Mx.shader;
			}
		}
		public void Update(MeshRenderer MR, Color C)
		{
			Tint = C;
		}

		public int CompareTo(ShaderHistoryItem other)
		{
			// The arguments are swapped so the list sorts by descending Priority: 5, 0, -999.
			int C = other.Priority.CompareTo(Priority);
			if (C == 0) // same priority: the hide/show first (List.Sort leaves ties in no set order; ReapplyShader stops at the first shader/material)
				C = (other.Class >= ShaderHistoryType.hide).CompareTo(Class >= ShaderHistoryType.hide);
			return C;
		}

		public enum ShaderHistoryType
		{
			shader,
			material,
			tint,
			hide,
			show
		}
	}
}
