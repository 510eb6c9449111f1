/*
 * Builds parts of a scene from server data. The LoadTags coroutine downloads tag and ref XML for
 * the environment asset and matches each entry by ID against objects in Created, so Created must
 * be filled before it runs. Tags become Tagged components, and refs become DependentVariable
 * components tied to a SharedVariable on another object. GetEnvironmentObjectBounds merges
 * renderer bounds, and the nested classes are records used while the environment is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class OptimisedEnvBuild : MonoBehaviour
{
	[HideInInspector]
	public static bool InvertY;

	public static Vector3 EnvBoundMin = Vector3.zero;
	public static Vector3 EnvBoundSize = Vector3.zero;

	private IEnumerator LoadTags()
	{
		// Before the download starts, display modes whose DefaultRange has equal x and y take the
		// matching IncomingRange value; for example, (0,0) is replaced but (0,10) is kept.
		var DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

		foreach (var DMI in DMB.DisplayModes)
			foreach (var R in IncomingRange)
				if (DMI.Name == R.Key && DMI.DefaultRange.x == DMI.DefaultRange.y)
					DMI.DefaultRange = R.Value;

		// The request URL is built from ServerName and EnvironmentAsset, and the coroutine waits
		// at the yield until the download finishes or fails.
		var www = new WWW("http://" + ServerName + "/api/getenvtags?id=" + EnvironmentAsset);

		yield return www;

		var Any = false;

		var RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();

		// The RelationshipPathCollection is made sure to exist whether or not the request
		// succeeds.
		if (RPC == null) RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("Failed To Get Data");
		}
		else
		{
			var doc = new XmlDocument();
			// Malformed XML makes LoadXml throw, which ends the coroutine before the search index
			// is reloaded.
			doc.LoadXml(www.text);

			// First, process any tags in this file
			var matches = doc.GetElementsByTagName("tag");

			foreach (XmlNode match in matches)
			{
				// A missing or non-numeric asset attribute throws here and stops all remaining
				// processing.
				var aid = int.Parse(match.Attributes["asset"].Value);
				GameObject FouA = null;
				// This is a linear search of Created by ID where the first match wins; tags for
				// IDs not found are dropped without a warning.
				foreach (var Od in Created)
					if (Od.ID == aid)
					{
						FouA = Od.G;
						break;
					}

				if (FouA != null)
				{
					var T = FouA.GetComponent<Tagged>();
					// The first tag on an object creates a one-element array.
					if (T == null)
					{
						T = FouA.AddComponent<Tagged>();
						T.Tags = new string[1];
						T.Tags[0] = match.Attributes["name"].Value;
					}
					else
					{
						// append tag
						var NTag = match.Attributes["name"].Value;

						// Check If Already Exist
						var fou = false;
						foreach (var EtTag in T.Tags)
							if (EtTag == NTag)
							{
								fou = true;
								break;
							}

						// The array grows by one through copying, so a name is stored once per
						// object; for example, {"A"} plus "B" gives {"A","B"}, and adding "A"
						// again leaves it unchanged.
						if (!fou)
						{
							var NTA = new string[T.Tags.Length + 1];
							for (var i = 0; i < T.Tags.Length; i++) NTA[i] = T.Tags[i];
							NTA[T.Tags.Length] = match.Attributes["name"].Value;
							T.Tags = NTA;
						}
					}
				}
			}

			// Now locate refs

			var ADISE = DataCore.GetCore().GetComponent<ARDIServer>();

			// In the second pass, each ref links a property of the childasset object to a new
			// DependentVariable on the asset object.
			matches = doc.GetElementsByTagName("ref");

			foreach (XmlNode match in matches)
			{
				var aid = int.Parse(match.Attributes["asset"].Value);
				GameObject FouA = null;
				foreach (var Od in Created)
					if (Od.ID == aid)
					{
						FouA = Od.G;
						break;
					}

				var R_aid = int.Parse(match.Attributes["childasset"].Value);
				GameObject FouB = null;
				foreach (var Od in Created)
					if (Od.ID == R_aid)
					{
						FouB = Od.G;
						break;
					}

				// A missing child object is logged and skipped, while a missing parent object is
				// only checked later and skipped silently.
				if (FouB == null)
				{
					Debug.LogWarning("Unable to locate referenced asset!");
					continue;
				}

				SharedVariable FouP = null;

				// The property attribute is turned into a name through ARDIServer, and that name
				// is matched against SharedVariable names on the object itself first, then in its
				// hierarchy.
				var REPP = ADISE.GetPropertyFromName(match.Attributes["property"].Value);

				var ARCs = FouB.GetComponents<SharedVariable>();
				foreach (var SV in ARCs)
					if (SV.Name == REPP.Name)
					{
						FouP = SV;
						break;
					}

				if (FouP == null)
				{
					ARCs = FouB.GetComponentsInChildren<SharedVariable>();
					foreach (var SV in ARCs)
						if (SV.Name == REPP.Name)
						{
							FouP = SV;
							break;
						}
				}

				if (FouP == null)
				{
					Debug.LogWarning("Located Asset, But Could Not Find Property " + REPP.Name + " on " + FouB.name);
					continue;
				}

				if (FouA != null)
				{
					var DPV = FouA.AddComponent<DependentVariable>();
					DPV.Name = match.Attributes["name"].Value;
					// Parent is formed as "objectname.propertyname", and the range and format are
					// copied from the source variable.
					DPV.Parent = FouB.name + "." + FouP.Name;
					DPV.Minimum = FouP.Minimum;
					DPV.Maximum = FouP.Maximum;
					DPV.Format = FouP.Format;
				}
			}
		}

		// The search index is reloaded after both passes, and also when the request failed.
		var FoundIndex = DataCore.GetCore().GetComponent<SearchIndex>();
		if (FoundIndex != null) FoundIndex.Reload();
	}


	public Bounds GetEnvironmentObjectBounds()
	{
		// With no usable first object, a default box centred at (0.5,0.5,0.5) with size 100 is
		// returned.
		if (EnvironmentObjects == null || EnvironmentObjects.Count == 0 || EnvironmentObjects[0] == null)
			return new Bounds(new Vector3(.5f, .5f, .5f), Vector3.one * 100);

		// The first entry must carry a MeshRenderer; later entries that are null or lack one are
		// skipped rather than breaking the union.
		var Bsf = EnvironmentObjects[0].GetComponent<MeshRenderer>().bounds;

		var B = new Bounds(Bsf.center, EnvironmentObjects[0].GetComponent<MeshRenderer>().bounds.size);

		for (var i = 1; i < EnvironmentObjects.Count; i++)
		{
			var MR = EnvironmentObjects[i] != null ? EnvironmentObjects[i].GetComponent<MeshRenderer>() : null;
			if (MR != null) B.Encapsulate(MR.bounds);
		}

		return B;
	}

	/// <summary>
	/// Climbs to the root of the hierarchy and returns t itself when it has no parent.
	/// </summary>
	public static Transform GetBaseTransform(Transform t)
	{
		while (t.parent != null) t = t.parent;
		return t;
	}

	#region Internal

	#region Internal Classes

	private class PhysicalBinding
	{
		public string Position;
		public string Rotation;
		public string Scale;
	}

	/// <summary>
	/// A two-argument call binds to the first constructor, because C# prefers an overload that
	/// needs no omitted optional argument. The first two constructors record the world position at
	/// creation, while the bool constructor leaves OriginalPosition at zero.
	/// </summary>
	private class ObjectIndex
	{
		public bool Bound;
		public List<DynamicBehaviour.Created> BehaviourChildren = null;
		public List<DynamicBehaviour> Behaviours;
		public GameObject G;
		public int ID;
		public Vector3 OriginalPosition = Vector3.zero;

		public ObjectIndex(int IDn, GameObject GO)
		{
			ID = IDn;
			G = GO;
			OriginalPosition = GO.transform.position;
		}

		public ObjectIndex(int IDn, GameObject GO, Vector3 Scl)
		{
			ID = IDn;
			G = GO;
			OriginalPosition = GO.transform.position;
		}

		public ObjectIndex(int IDn, GameObject GO, bool IsBound = false)
		{
			ID = IDn;
			G = GO;
			Bound = IsBound;
		}
	}

	private class RelationInfo
	{
		public Color Colour = new Color(1, 0, 0, 0);
		public bool Energy;
		public string DownName;
		public int ID;
		public string Name;
		public string Passes;
		public string TypeName;
		public string UpName;
	}

	private class ModelCacheDetail
	{
		public GameObject Model;
		public bool WasBundle;
		/// <summary>
		/// The default of one leaves scale unchanged unless it is set otherwise.
		/// </summary>
		public Vector3 CompensatingScale = Vector3.one;

		public ModelCacheDetail(GameObject G, bool Bundle)
		{
			Model = G;
			WasBundle = Bundle;
		}
	}

	private class RescaleInfo
	{
		public GameObject G;
		public Vector3 NewScale;

		public RescaleInfo(GameObject A, Vector3 V)
		{
			G = A;
			NewScale = V;
		}
	}

	[Serializable]
	public class MaterialMapping
	{
		public Material Mat;
		public string Name;
	}

	private class ObjectDetail
	{
		public XmlNode Data;
		public string ERN;
		public int ID;
		public int ModelID;
		public string Name;
		public ObjectStyle Style;
		public GameObject Temporary;

		public enum ObjectStyle
		{
			plain,
			assetbundle,
			bound
		}
	}

	private class BindingAssetProperty
	{
		public string Format;
		public int ID;
		public string Reference;
		public bool Secondary;
		public Vector2 Range;
		public string Value;
	}

	private class BindingAssetDetail
	{
		public string ERN;
		public int ID;
		public string Name;

		public List<BindingAssetProperty> Properties =
			new List<BindingAssetProperty>();
	}

	private class BindingProperty
	{
		public int ARDIAsset;
		public int ARDIProperty;
		public string Format;
		public float Max;
		public float Min;
		public string ModelProperty;
	}

	private class BindingInstructions : IComparable<BindingInstructions>
	{
		public List<BindingProperty> BP;
		public int AssetID;
		public int BoundTo;
		public string SubComponent;

		public bool CopyIdentity;

		/// <summary>
		/// Sorts by AssetID, then by SubComponent length with shorter first, then by BoundTo; for
		/// example, asset 5 with "" comes before asset 5 with "Arm", which comes before asset 6.
		/// </summary>
		public int CompareTo(BindingInstructions other)
		{
			var V = AssetID.CompareTo(other.AssetID);
			if (V != 0) return V;
			V = SubComponent.Length.CompareTo(other.SubComponent.Length);
			if (V != 0) return V;
			return BoundTo.CompareTo(other.BoundTo);
		}
	}

	private class ChildObjectInfo
	{
		public GameObject G;
		public Vector3 Pos;
		public Vector3 Scale;
		public int Parent;
		public Quaternion Rot;
	}

	private class BehaviourDetails
	{
		public XmlNodeList ChildNodes;
		public string Name;
		public Dictionary<string, string> Properties = new Dictionary<string, string>();
		public int TargetAsset;
	}

	private class PropertyInfo
	{
		public int ID;
		public string Name;
		public string TypeName;
	}


	private class LoadingIcon
	{
		public DisplayModeInfo DMI;

		public int Index;
		public TextureHub.Request Req;

		/// <summary>
		/// The ref parameters are only read, and their values are stored in the fields.
		/// </summary>
		public LoadingIcon(ref DisplayModeInfo D, int i, ref TextureHub.Request R)
		{
			Req = R;
			Index = i;
			DMI = D;
		}
	}

	[Serializable]
	public class ImageLookup
	{
		public Texture2D Image;
		public string Lookup;
	}

	private class RelInfo
	{
		public int from;
		public int to;
		public int type;
	}
	
	private class TextureDetail
	{
		public Color Colour;
		public GameObject Ob;
	}

	#endregion

	#region Internal - BURelationships

	private class BURel
	{
		public string Name = string.Empty;
		public GameObject Obj;
		public bool Upstream;
	}

	#endregion

	#region Internal - Queue Items

	private class UpdateQueueItem
	{
		public GameObject Asset;
		public int AssetID;

		/// <summary>
		/// Pairs a server asset ID with the scene object that represents it.
		/// </summary>
		public UpdateQueueItem(int aid, GameObject Obj)
		{
			AssetID = aid;
			Asset = Obj;
		}
	}

	#endregion

	#endregion
}
