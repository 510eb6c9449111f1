/*
 * Builds a vertical UI list of a GameObject's relationships. Each relationship name gets one
 * section. A section has a header, an "Is <upstream>" group for backward links and a downstream
 * group for forward links, and each group lists the target names with pointer IDs. Rows are clones
 * of the Header, SubHeader and Item templates and are placed under the Header's parent at falling
 * y offsets. The templates themselves are hidden. Clear destroys every sibling except the
 * templates, so Prepare can rebuild the list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class RelationshipList : MonoBehaviour
{
	public GameObject Header;
	public GameObject SubHeader;
	public GameObject Item;
	public GameObject Region;

	/// <summary>
	/// Sorts sections by Type and then alphabetically by Name. Prepare assigns Type 0 to physical,
	/// 50 to logical, 100 to any other style, 998 to Integrated and 999 to Location, so Location
	/// always comes last.
	/// </summary>
	class RelationInfo : System.IComparable<RelationInfo>
	{
		public string Name;
		public int Type;

		public int CompareTo(RelationInfo y)
		{
			int Score = Type.CompareTo(y.Type);
			if(Score != 0)
			{
				return Score;
			}
			return Name.CompareTo(y.Name);
		}
	}

	/// <summary>
	/// Searches depth-first, checking Parent itself before its children in order. It returns the
	/// first match, or null when nothing matches.
	/// </summary>
	public static GameObject FindAssetNamed(string Name, GameObject Parent)
    {
        if (Parent.name == Name)
        {
            return Parent;
        }

        for (int i = 0; i < Parent.transform.childCount; i++)
        {
            GameObject Found = FindAssetNamed(Name, Parent.transform.GetChild(i).gameObject);
            if (Found != null)
            {
                return Found;
            }
        }

        return null;
    }

	public void Close()
	{
		// Close and CloseHere differ only in the flag they pass to RelationshipDetails.Close. Both
		// then clear the list.
		RelationshipDetails D = DataCore.GetCore().GetComponent<RelationshipDetails>();
		D.Close(true);

		Clear();
	}
	
	public void CloseHere()
	{
		RelationshipDetails D = DataCore.GetCore().GetComponent<RelationshipDetails>();
		D.Close(false);
		
		Clear();
	}

	public void Clear()
	{
		Transform Parent = Header.transform.parent;

		// Walks backwards so that destroying a child does not shift the indexes still to be
		// visited.
		for (int i = Parent.childCount - 1; i >= 0; i--)
		{
			GameObject Child = Parent.GetChild(i).gameObject;
			
			if (Child == Header) {
				continue;
			}
			if (Child == SubHeader) {
				continue;
			}
			if (Child == Item) {
				continue;
			}
			
			Destroy(Child);
		}
	}

	public void Prepare(GameObject G)
	{
		Clear();

		RelatedTo[] Rs = G.GetComponents<RelatedTo>();

		List<string> Done = new List<string>();

		List<RelationInfo> Order = new List<RelationInfo>();

		ARDIServer AS = DataCore.GetCore().GetComponent<ARDIServer>();
		foreach(RelatedTo R in Rs)
		{
			// Done gives each relationship name a single section, however many RelatedTo
			// components share it.
			if(!Done.Contains(R.Relationship))
			{
				Done.Add(R.Relationship);

				RelationInfo Add = new RelationInfo();

				// Names with no matching ARDIServer relationship are never added to Order, so they
				// get no section.
				foreach(ARDIServer.Rel RR in AS.ARDIRelationships)
				{
					if(RR.Name == R.Relationship)
					{
						Add.Name = R.Relationship;
						Add.Type = 100;
						switch(RR.Style)
						{
						case "physical":
							Add.Type = 0;
							break;
						case "logical":
							Add.Type = 50;
							break;
						}
						if(RR.Name == "Location")
						{
							Add.Type = 999;
						}
						if(RR.Name == "Integrated")
						{
							Add.Type = 998;
						}
						Order.Add(Add);
					}
				}
			}
		}

		Order.Sort();

		// The templates stay in place for cloning but are hidden from the list.
		Header.SetActive(false);
		SubHeader.SetActive(false);
		Item.SetActive(false);

		// Offset falls by 30 for a header and 25 for each subheader or item. It is used for
		// positioning and, at the end, for the Region height.
		float Offset = 0f;

		int ID = 1;

		foreach(RelationInfo RI in Order)
		{
			string C = RI.Name;

			ARDIServer.Rel Relationship = DataCore.GetCore().GetComponent<ARDIServer>().GetRelationshipFromName(C);
			
			GameObject T = GameObject.Instantiate(Header);
			T.SetActive(true);
			GameObject R = FindAssetNamed("PointName", T);
			Text Name = R.GetComponent<Text>();
			Name.text = C;
			T.transform.SetParent(Header.transform.parent, false);
			RectTransform RT = T.GetComponent<RectTransform>();
			RT.anchoredPosition = new Vector2(0f, Offset);
			Offset -= 30f;
			
			bool Up = false;
			bool Down = false;
			
			// Forwards links go under the downstream group. Backward links go under the upstream
			// group.
			foreach(RelatedTo RA in Rs)
			{
				if(RA.Relationship == C)
				{
					if(RA.Forwards)
					{
						Down = true;
					}
					else
					{
						Up = true;
					}
				}
			}

			PointerOverlay IDSystem = Camera.main.GetComponent<PointerOverlay>();

			if(Up)
			{
				T = GameObject.Instantiate(SubHeader);
				T.SetActive(true);
				R = FindAssetNamed("PointName", T);
				Name = R.GetComponent<Text>();
				Name.text = "Is " + Relationship.Upstream;
				T.transform.SetParent(Header.transform.parent, false);
				RT = T.GetComponent<RectTransform>();
				RT.anchoredPosition = new Vector2(0f, Offset);
				Offset -= 25f;
				
				foreach(RelatedTo RA in Rs)
				{
					if(RA.Relationship == C)
					{
						if(RA.Forwards == false)
						{
							T = GameObject.Instantiate(Item);
							T.SetActive(true);
							R = FindAssetNamed("PointName", T);
							Name = R.GetComponent<Text>();
							// Targets that are null are logged and skipped without moving Offset.
							if(RA.Target == null)
							{
								Debug.Log("Asset " + RA.gameObject.name + " Has A Missing Relationship Target - " + RA.Relationship);
								continue;
							}
							// Falls back to the GameObject name when the target has no Identity.
							Identity RAI = RA.Target.GetComponent<Identity>();
							if(RAI == null)
							{
								Debug.LogWarning("Asset " + RA.gameObject.name + " has a " + RA.Relationship + " relationship with a non-identity object, " + RA.Target.name);
								Name.text = RA.Target.name;
							}
							else
							{
								Name.text = RAI.Name;
							}
							T.transform.SetParent(Header.transform.parent, false);
							RT = T.GetComponent<RectTransform>();
							RT.anchoredPosition = new Vector2(0f, Offset);
							Offset -= 25f;

							// Points the item's button at the target of this link.
							RelModeButton E = R.GetComponent<RelModeButton>();
							E.Target = RA.Target;

							R = FindAssetNamed("Text", T);
							Text ID_T = R.GetComponent<Text>();
							// Shows the pointer overlay's ID for the target.
							ID = IDSystem.GetIDFor(RA.Target);
							ID_T.text = ID.ToString();
							ID++;
							// Tints the badge behind the ID in the relationship colour at 85%
							// opacity.
							Image Back = R.transform.parent.gameObject.GetComponent<Image>();
							Back.color = new Color(Relationship.Colour.r, Relationship.Colour.g, Relationship.Colour.b, .85f);
						}
					}
				}
			}

			if(Down)
			{
				T = GameObject.Instantiate(SubHeader);
				T.SetActive(true);
				R = FindAssetNamed("PointName", T);
				Name = R.GetComponent<Text>();
				Name.text = Relationship.Downstream;
				T.transform.SetParent(Header.transform.parent, false);
				RT = T.GetComponent<RectTransform>();
				RT.anchoredPosition = new Vector2(0f, Offset);
				Offset -= 25f;
				
				foreach(RelatedTo RA in Rs)
				{
					if(RA.Relationship == C)
					{
						if(RA.Forwards == true)
						{
							T = GameObject.Instantiate(Item);
							T.SetActive(true);
							R = FindAssetNamed("PointName", T);
							Name = R.GetComponent<Text>();
							if(RA.Target == null)
							{
								Debug.Log("Asset " + RA.gameObject.name + " Has A Missing Relationship Target - " + RA.Relationship);
								continue;
							}
							Identity RAI = RA.Target.GetComponent<Identity>();
							if(RAI == null)
							{
								Debug.LogWarning("Asset " + RA.gameObject.name + " has a " + RA.Relationship + " relationship with a non-identity object, " + RA.Target.name);
								Name.text = RA.Target.name;
							}
							else
							{
								Name.text = RAI.Name;
							}
							T.transform.SetParent(Header.transform.parent, false);
							RT = T.GetComponent<RectTransform>();
							RT.anchoredPosition = new Vector2(0f, Offset);
							Offset -= 25f;
							
							RelModeButton E = R.GetComponent<RelModeButton>();
							E.Target = RA.Target;
							
							R = FindAssetNamed("Text", T);
							Text ID_T = R.GetComponent<Text>();
							ID = IDSystem.GetIDFor(RA.Target);
							ID_T.text = ID.ToString();
							ID++;
							Image Back = R.transform.parent.gameObject.GetComponent<Image>();
							Back.color = new Color(Relationship.Colour.r, Relationship.Colour.g, Relationship.Colour.b, .85f);
						}
					}
				}
			}
			
			RectTransform RTT = Region.GetComponent<RectTransform>();
			// Example: one section with one upstream item gives 30 + 25 + 25, so the Region height
			// is 80.
			RTT.sizeDelta = new Vector2(RTT.sizeDelta.x, -Offset);
		}
	}
}
