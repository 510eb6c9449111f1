/*
 * Runs a relationship-walker view around Target. LoadDetail closes any open display mode and
 * registers for escape. For each RelatedTo on Target whose Relationship matches a RelDetail, it
 * adds a PointerObject to the related object and lists it in the camera's PointerOverlay with a
 * cleaned name, colour and direction text. RefocusOn clears those pointers, switches Target and
 * sets Refocusing, and Update waits for the drop camera to stop before FinishRefocusing rebuilds
 * them. Close or Escaped tears everything down.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One relationship type; Name is matched against RelatedTo.Relationship.
/// </summary>
[Serializable]
public class RelDetail
{
		public string Name;
		public string Forwards;
		/// <summary>
		/// Shown as the pointer description when the RelatedTo is Forwards; BackwardsString is used
		/// otherwise.
		/// </summary>
		public string ForwardsString;
		public string Backwards;
		public string BackwardsString;
		public string[] FlowVariables;
		public Color Colour;
		public bool Thin;
		public int ID;
		public bool Energy;
}
public class RelationshipDetails : MonoBehaviour, EscapableAction
{
		/// <summary>
		/// Recognised relationship types; a RelatedTo naming none of them is logged as an error.
		/// </summary>
		public RelDetail[] Relationships;
		
		public GameObject Target;
		public GUISkin Skin;
		
		string[] Bits;
		
	/// <summary>
	/// Substrings removed from every pointer name before trimming.
	/// </summary>
	public string[] Namespaces;
	
	/// <summary>
	/// Added to Target in LoadDetail; Escaped either cancels it or leaves it in place, then clears
	/// it.
	/// </summary>
	private DropCamera DC;
	
	RelationshipVis Vis;
	
		[HideInInspector]
		public bool DropInPlace;
	[HideInInspector]
	public bool DontFade;
	
	/// <summary>
	/// Found on or added to the main camera; destroyed by Escaped.
	/// </summary>
	PointerOverlay Ovl;
	
	string ItemDesc = string.Empty;
	float DescSize;
	
	void Update()
	{
		// Once Vis is set, the visualiser and camera are taken out of the escape list every frame,
		// so escaping reaches this component instead.
		if (Vis != null) {
			Escapable.RemoveEscapable(Vis);		//And this, Escape is unnecessary here, having an Attack log the user out of this view isn't the purpose
		Escapable.RemoveEscapable(DC);		//Don't escape from the camera. 
		}
		
		//Wait until we're finished rotating.....
		if (Refocusing) {
			
			// Any exception, such as DC or its Orbital being null, finishes refocusing at once so
			// the view does not wait forever.
			try {
				if (!DC.Orbital.Moving) {
					FinishRefocusing();
					Refocusing = false;
				}
			} catch {
				FinishRefocusing();
				Refocusing = false;
			}
		}
	}
	
	/// <summary>
	/// Returns the ID of the first RelDetail with that name, or 0 when none matches.
	/// </summary>
	public int GetIDForName(string S)
	{
		foreach (RelDetail D in Relationships) {
			if (D.Name == S) {
				return D.ID;
			}
		}
		
		return 0;
	}
	
	public void LoadDetail()
	{
		//First close the mode if needed
		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		
		// Only closes a display mode when a named one is active.
		if (!(DMB.ModeName == "none" || DMB.ModeName == string.Empty)) {
			DMB.QuickClose();
		}
		
		Escapable.AddEscapable(this, false);
		
		Ovl = Camera.main.GetComponent<PointerOverlay>();
		
		// The skin is set only when the overlay is created here.
		if (Ovl == null) {
			Ovl = Camera.main.gameObject.AddComponent<PointerOverlay>();
			Ovl.Skin = Skin;
		}
		
		// Needs Ovl, so it must come after the overlay lookup.
		LoadDescription();
		
		IndustrialUI UIC = Camera.main.GetComponent<IndustrialUI>();
		// Ignores a missing IndustrialUI on the camera.
		try {
		UIC.CurrentMode = IndustrialUI.SpecialModes.walker;
		} catch {}
		
		VEMouseUI MUI = VEMouseUI.Instance;
		
		
		
		Debug.Log("Starting Relationship Walker");
		RelatedTo[] A = Target.GetComponents<RelatedTo>();
		
		for (int I = 0; I < A.Length; I++) {
			bool Rel = false;
			// A RelatedTo matching several same-named RelDetail entries gets a PointerObject for
			// each.
			foreach (RelDetail D in Relationships) {
				if (D.Name == A[I].Relationship) {
					Rel = true;
					PointerObject P = null;
						
							P = A[I].Target.AddComponent<PointerObject>();
			
						Ovl.Add(P, -1);
						P.Name = A[I].Target.name;
						P.Colour = D.Colour;
						
						P.Offset = A[I].OppositeSide.LinkPoint;
						
						Identity ID = A[I].Target.GetComponent<Identity>();
						if (ID != null) {
							// Name priority runs from object name to Identity name to a non-empty
							// SubComponent; with Namespaces ["NS"], "NS Pump A" becomes "Pump A".
							P.Name = ID.Name;
						}
						
							if (A[I].OppositeSide.SubComponent != string.Empty) {	
							P.Name = A[I].OppositeSide.SubComponent;
						}
						
						foreach (string NS in Namespaces) {
							P.Name = P.Name.Replace(NS, string.Empty);
						}
					
						P.Name = P.Name.Trim();
					
						
						
						if (A[I].Forwards)  {
							P.Desc = D.ForwardsString;
						} else {
							P.Desc = D.BackwardsString;
						}
				}
			}
			
			if (!Rel) {
				Debug.LogError("UNKNOWN RELATIONSHIP: " + A[I].Relationship);
			}
		}
		
		
		
		Vis = DataCore.GetCore().GetComponent<RelationshipVis>();
		Vis.DontFade = DontFade;
		Vis.ShowRelationships(Target);
	
	FS = DataCore.GetCore().GetComponent<FaderSystem>();
		// A new DropCamera is added on each call.
		DC = Target.AddComponent<DropCamera>();
		DC.DropInPlace = true;
		DC.Target = Target;
	}
	
	FaderSystem FS;
	
	private void ClearRelations()
	{
		// Removes pointers from the current Target's related objects, so it must run before Target
		// changes.
		RelatedTo[] A = Target.GetComponents<RelatedTo>();
		foreach (RelatedTo R in A) {
			PointerObject P = R.Target.GetComponent<PointerObject>();
			
			if (P != null) {
				Destroy(P);
			}
		}
		Ovl.Clear();
		//Clear out the PointerObjects.
		
	}
	
	void LoadDescription()
	{
		ItemDesc = string.Empty;
		
		Identity ID = Target.GetComponent<Identity>();
		
		if (ID != null) {
			ItemDesc += ID.Name + "\r\n\r\n";
			ItemDesc += ID.Description + "\r\n\r\n";
		} else {
			ItemDesc += Target.name + "\r\n\r\n";
		}
		
		Tagged T = Target.GetComponent<Tagged>();
		List<string> G = new List<string>();
		
		if (T != null) {
			foreach (string S in T.Tags) {
				// Only the "Operating Floor" tag adds a line.
				if (S == "Operating Floor") {
					G.Add("Located on the Operating Floor");
				}
			}
		}
		
		G.Sort();
		
		foreach (string S in G) {
			ItemDesc += S + "\r\n";
		}
		
		Ovl.SetDescription(ItemDesc);
	}
	
	/// <summary>
	/// Rebuilds the pointers for the new Target the same way LoadDetail does, then refocuses the
	/// visualiser.
	/// </summary>
	public void FinishRefocusing()
	{
		Debug.Log("Refocusing Complete!");
		//Update the display / description with new details.
			
		GameObject T = Target;
		
		LoadDescription();
		
		List<GameObject> ToRestore = new List<GameObject>();
		
		RelatedTo[] A = Target.GetComponents<RelatedTo>();
		
		for (int I = 0; I < A.Length; I++) {
			bool Rel = false;
			foreach (RelDetail D in Relationships) {
				if (D.Name == A[I].Relationship) {
					Rel = true;
					PointerObject P = null;
						
							P = A[I].Target.AddComponent<PointerObject>();
			
						Ovl.Add(P, -1);
						P.Name = A[I].Target.name;
						P.Colour = D.Colour;
						P.Offset = A[I].OppositeSide.LinkPoint;
						
						Identity ID = A[I].Target.GetComponent<Identity>();
						if (ID != null) {
							P.Name = ID.Name;
						}
						
							if (A[I].OppositeSide.SubComponent != string.Empty) {	
							P.Name = A[I].OppositeSide.SubComponent;
						}
						
						foreach (string NS in Namespaces) {
							P.Name = P.Name.Replace(NS, string.Empty);
						}
					
						P.Name = P.Name.Trim();
					
						
						
						if (A[I].Forwards)  {
							P.Desc = D.ForwardsString;
						} else {
							P.Desc = D.BackwardsString;
						}
				}
			}
			
			if (!Rel) {
				Debug.LogError("UNKNOWN RELATIONSHIP: " + A[I].Relationship + " on " + A[I].name);
			}
		}
		
		
		
		
		Vis.Refocus(Target);
	}
	
	GameObject OldTarget;		//Used to set fade off this list until camera has focused
	
	public void RefocusOn(GameObject G, Vector3 Offset = new Vector3())
	{
		// Clears the old pointers and starts the visualiser refocus on the old Target before
		// switching.
		ClearRelations();
		Vis.BeginRefocus(Target);	
		OldTarget = Target;
		Target = G;
		
		Vector3 Pos = G.transform.position + Offset;
		
		Renderer Re = G.GetComponent<Renderer>();
		
		
		if (Re != null) {
			Pos = Re.bounds.center;
		} else {
			Renderer[] Rs = G.GetComponentsInChildren<Renderer>();
			
			Vector3 Min = new Vector3(99999, 99999, 99999);
			Vector3 Max = new Vector3(-99999, -999999, -999999);
			
			
			foreach (Renderer R in Rs) {
				Bounds B = R.bounds;
				if (B.min.x < Min.x) {
					Min.x = B.min.x;
				}
				if (B.max.x > Max.x) {
					Max.x = B.max.x;
				}
				if (B.min.z < Min.z) {
					Min.z = B.min.z;
				}
				if (B.min.z > Max.z) {
					Max.z = B.max.z;
				}
				if (B.min.y < Min.y) {
					Min.y = B.min.y;
				}
				if (B.min.y > Max.y) {
					Max.y = B.max.y;
				}
				
				
			}
			
			Pos = new Vector3((Max.x + Min.x)/2, (Max.y + Min.y)/2, (Max.z + Min.z)/2);
		}
		
		
		scriptperspective.Standalone(G, "auto");
		
		// Makes Update poll the camera until it stops moving.
		Refocusing = true;
		
	}
	
	bool Refocusing = false;
	
	
	
	public void Close(bool ReturnToOriginalPoint = true) {
		
	VEMouseUI.Instance.CurrentMode = VEMouseUI.SpecialModes.none;
		VEMouseUI.Instance.ShowControls();
		
		// Only tears down while registered, so a repeated Close just resets the mouse UI.
		if (Escapable.Contains(this)) {
			
			if (!ReturnToOriginalPoint) {
				BackToStart = false;
				DC.Remain();
			}
			Escaped();
		}
	}
	
	#region EscapableAction implementation
	
	
	/// <summary>
	/// Chooses between DC.Cancel and DC.Remain in Escaped.
	/// </summary>
	bool BackToStart = true;
	
	public void Escaped ()
	{
		IndustrialUI UIC = Camera.main.GetComponent<IndustrialUI>();
		
		if (UIC != null) {
			UIC.CurrentMode = IndustrialUI.SpecialModes.none;
		}
		
		try {
		Vis.Clear();
		} catch (System.Exception S) {
			Debug.LogError(S.Message + " - " + S.StackTrace);
		}
		
		
		if (DC != null) {
			
			if (!BackToStart) {
				DC.Cancel();
			} else {
				DC.Remain();
			}
		}
		
		
		
		
		Escapable.RemoveEscapable(this);
		
		Ovl.enabled = false;
		Destroy(Ovl);
		
			VEMouseUI.Instance.CurrentMode = VEMouseUI.SpecialModes.none;
		VEMouseUI.Instance.ShowControls();
		
		// With Vis null, Update stops removing escapables.
		Vis = null;
		DC = null;
		
	}
	#endregion
}
