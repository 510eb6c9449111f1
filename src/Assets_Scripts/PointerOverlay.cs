using UnityEngine;
using System.Collections.Generic;

//put this script on the main camera

public class PointerOverlay : MonoBehaviour
{	
	
	
	public GUISkin Skin;
	
	public List<GameObject> ActiveItems = new List<GameObject>();
	
	class ItemInfo
	{
		public PointerObject Pointer;
		public string ID = string.Empty;
		public GameObject Obj;
		public float Location;
		public bool Active;
	}
	
	List<ItemInfo> Items = new List<ItemInfo>();
	
	/// <summary>
	/// A PointerOverlay is added to the main camera if it is missing. An object already listed only
	/// has its ID refreshed, so it never gets a second entry.
	/// </summary>
	public static void Register(PointerObject P) {
		
		PointerOverlay PO = Camera.main.gameObject.GetComponent<PointerOverlay>();
		
		if (PO == null) {		//Create if not there
			PO = Camera.main.gameObject.AddComponent<PointerOverlay>();
		}
		
		foreach (ItemInfo I in PO.Items) {				//Update ID if it's already there.
			if (I.Obj == P.gameObject) {
				I.ID = P.ID;
				return;
			}
		}
		
		PO.Add(P, -1);
		
		
		PO.RecalcList();
	}
	
	public static void SetPointerID(GameObject G, string PID) {
		PointerOverlay PO = Camera.main.gameObject.GetComponent<PointerOverlay>();
		
		if (PO == null) {		//Create if not there
			PO = Camera.main.gameObject.AddComponent<PointerOverlay>();
		}
		
		foreach (ItemInfo I in PO.Items) {				//Update ID if it's already there.
			if (I.Obj == G) {
				I.ID = PID;
				return;
			}
		}
	}
	
	public int GetIDFor(GameObject G) {
		
		int ID = 0;
		// This returns the 1-based index of G's first entry, or -1 if G is absent. Any later
		// entries for G have their ID rewritten to that index.
		int R = -1;		//Doesn't exist yet. This fixes a small bug where re-registering things that are already registered will cause their ID to reset to one for whatever reason causing stuff to not update (in LAB) properly
		
		foreach (ItemInfo I in Items) {					//Search the list to find any objects with an ID in the same position. Then return that ID. Current offset ~40px
			if (I.Obj == G) {
				
				if (R <= 0) {
					R = ID+1;
				} else {
					I.ID = R.ToString();
				}
			
				
				
			}
			ID ++;
		}
		
		return R;
		
		
	}
	
	public static void UnRegister(PointerObject P) {
		try {
		PointerOverlay PO = Camera.main.GetComponent<PointerOverlay>();
		
		if (PO == null) {
			return;
		}
		
		PO.Remove(P);
		PO.RecalcList();
		} catch {}
	}
	
	public void Clear()
	{
		Items.Clear();
	}
	
	public void Add(PointerObject P, int ID = -1)
	{
		ItemInfo I = new ItemInfo();
		I.Obj = P.gameObject;
		I.Active = false;
		I.Pointer = P;
		if (ID == -1) {
			// The default ID is the list position at insertion, so a third item gets "3".
			I.ID = (Items.Count + 1).ToString();
		} else {
			I.ID = ID.ToString();
		}
		Items.Add(I);
		
	}
	
	public void Remove(PointerObject P)
	{
		for (int I = 0;I < Items.Count; I++) {
			if (P.gameObject == Items[I].Obj) {
				Items.RemoveAt(I);
				return;
			}
		}
	}
	
	
	void RecalcList() {
		float D = 0;
		for (int I = 0; I <Items.Count; I++) {
			Items[I].Location = D;
			
			D += 40;
		}
	}
	
	private float DescSize;			//Desc size in pixels
	
	private string ItemDesc = string.Empty;
	
	public void SetDescription(string D) {
		ItemDesc = D;
		
		GUIStyle Styl = Skin.GetStyle("Desc");
		DescSize = Styl.CalcHeight(new GUIContent(ItemDesc), 190);
	}
	
	void OnGUI()
	{

		bool Recalc = false;
		
		Camera Cam = Camera.main;
		
		Matrix4x4 OM = GUI.matrix;
		
		ScaleDetails SD = UIScaling.Scale(0,0);
		
		GUI.skin = Skin;
		for (int I = 0; I < Items.Count; I++) {
			Vector3 Pos = Cam.WorldToScreenPoint(Items[I].Obj.transform.position + Items[I].Pointer.Offset);
			if (Pos.z >= 0) {
				Renderer R = Items[I].Obj.GetComponent<Renderer>();
				if (R != null) {
					// An item is active only when it is in front of the camera and its renderer is
					// visible. Objects without a Renderer never change state.
					if ((Pos.z > 0) && R.isVisible) {
						if (!Items[I].Active) {
							Recalc = true;
							Items[I].Active = true;
						}
					} else {
						
						if (Items[I].Active) {
							Recalc = true;
							Items[I].Active = false;
						}
					}
				}
			}
		}
		
		if (Recalc) {
			RecalcList();
		}
		
		
		float W = 150;
		GUIStyle HeadingStyle =  GUI.skin.GetStyle("Heading");
		
		float Y = 25.0f;			//Start down a bit;
		
		Vector3 C = Cam.transform.forward;
		
		int ID = 0;
		
		foreach (ItemInfo I in Items) {
			ID ++;
			
			I.Location = 0;
			
			if (!I.Active) {
				GUI.color = new Color(1,1,1, 0.5f);
			}
			
			
			Vector3 CamForward = Cam.transform.forward;
			Vector3 D = I.Obj.transform.position - Cam.transform.position;
			float AngleTo = Vector3.Dot(CamForward, D.normalized);
			
			// A negative dot product means the object is behind the camera, so nothing is drawn
			// for it.
			if (AngleTo < 0) {
				continue;
			}
		
			GUI.Label(new Rect(0, Y + I.Location, W, 40), string.Empty);
			GUI.color = new Color(1,1,1, 1.0f);
			
			float StoreY = Y;
			
			GUI.color = I.Pointer.Colour;
		
			Vector3 Pos = Cam.WorldToScreenPoint(I.Obj.transform.position + I.Pointer.Offset);
			// WorldToScreenPoint counts y up from the bottom, while GUI counts down from the top.
			Pos.y = Screen.height - Pos.y;
			Pos -= new Vector3(10,10,0);				//Center circle on widget
			
			Matrix4x4 OldMatrix = GUI.matrix;
			
			ScaleDetails Sc = UIScaling.Scale(Pos.x, Pos.y);
			
			// Together with the 10px shift above, the label's corner lands 27px up and left of the
			// projected point.
			GUI.Label(new Rect(Pos.x - 17, Pos.y -17, 20, 20), I.ID, GUI.skin.GetStyle("NumberPoint"));
			
			// The saved matrix is restored so each item starts from the same GUI.matrix.
			GUI.matrix = OldMatrix;
			
			GUI.color = new Color(1,1,1, 1.0f);
			
			
			Y += 10;			//Y+= 25 is the old desired effect
		}
		
	}
}
