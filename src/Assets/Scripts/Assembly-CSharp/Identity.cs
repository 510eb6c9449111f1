using System.Collections.Generic;
using UnityEngine;

//Marks a built object as an ARDI asset.
//Secondary identities mark parts of an asset; Redirect is the object to act on instead.
public class Identity : MonoBehaviour
{
	public int ARDIID;

	public string Name;

	public string Description;

	public string TagName;

	public bool Searchable;

	public bool Secondary;

	public GameObject Redirect;

	public Vector3 ViewOffset;

	//The identity to act on: follows the redirects.
	public Identity Follow()
	{
		Identity I = this;
		while (I.Redirect != null && I.Redirect != I.gameObject)
		{
			Identity Next = I.Redirect.GetComponent<Identity>();
			if (Next == null)
			{
				break;
			}
			I = Next;
		}
		return I;
	}

	//The object and all objects under it. With FindIdentity, only the parts of its asset:
	//branches belonging to another (primary) identity are left out.
	public static GameObject[] GetObjectsUnder(GameObject G, bool FindIdentity = true)
	{
		List<GameObject> Parts = new List<GameObject>();
		Parts.Add(G);
		for (int i = 0; i < Parts.Count; i++)
		{
			foreach (Transform T in Parts[i].transform)
			{
				if (FindIdentity)
				{
					Identity I = T.GetComponent<Identity>();
					if (I != null && !I.Secondary)
					{
						continue;
					}
				}
				Parts.Add(T.gameObject);
			}
		}
		return Parts.ToArray();
	}
}
