/*
 * Builds a 3D environment at run time from XML fetched from a web server. Load requests the system
 * configuration first; LoadSysConfig fills PropertyList, the display modes and the relationship
 * types, then requests the asset list. StartConstruction turns that list into placeholder spheres
 * queued in ObjectsPresent, and Update works through the queue one entry at a time, swapping each
 * placeholder for a cached, downloaded or bundle model and recording it in Created. Once the queue
 * is empty, paths, cameras, relationships, tags, alerts and textures are attached to the objects
 * found through Created, and the DynamicServerSource that Load disabled is enabled again. OnGUI
 * shows the download progress and fades out a black overlay once loading is complete.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class DynamicEnvBuild : MonoBehaviour {
	
	/// <summary>
	/// Interactive subscribes values marked with '@' to the DynamicServerSource and loads alerts.
	/// Editing does neither, and in LoadTextures it gives skin -1 objects EditorInvisibleMaterial.
	/// </summary>
	public enum BuildMode { Interactive, Editing };
	
	/// <summary>
	/// ID of the asset the environment is built around. It is sent with the environment detail
	/// request, and StartFade and AddRelationships use it to pick the object to focus on.
	/// </summary>
	public int AroundAsset = 1;
	
	
	/// <summary>
	/// Stays true until AddRelationships finishes its synchronous setup; the texture and alert
	/// downloads it starts may still be running after this turns false.
	/// </summary>
	[HideInInspector]
	public bool IsLoading = true;
	
	
	GameObject Environment;
	
	/// <summary>
	/// One relationship instance read by FetchRelationships: source asset ID, target asset ID and
	/// the relationship type ID that is matched against RelationInfo.ID.
	/// </summary>
	class RelInfo {	public int from, to, type; }
	/// <summary>
	/// Pairs an object with the tint to set on its material. Entries are grouped by skin ID in
	/// TextureList so each skin's images are downloaded once per group.
	/// </summary>
	class TextureDetail { public GameObject Ob; public Color Colour; }
	/// <summary>
	/// Template for one model ID. Model is the object built from the first download of that model,
	/// and every later asset using the same model is cloned from it.
	/// </summary>
	class ModelCacheDetail { public GameObject Model; public bool WasBundle; public ModelCacheDetail(GameObject G, bool Bundle) { Model = G; WasBundle = Bundle; } }
	
	
	public Material DrawnIn, Asset;
	
	public LayerMask InteractionLayer;
	/// <summary>
	/// Layer given to loaded models and, through SetChildLayer, to all of their children.
	/// </summary>
	public int LayerNumber;
	public int EnvironmentLayerNumber;
	
	public GameObject Lightbulb;
	
	public Shader DefaultAlarmShader;
	public string DefaultAlarmAnimation;
	
	public Material EditorInvisibleMaterial;
	
	public BuildMode Mode = BuildMode.Interactive;
	
	public Texture2D ScaleZeroBased, ScaleZeroCenter, ScaleDifferential;
	
	/// <summary>
	/// Assigned in Start; if several instances run Start, the last one to do so is held here.
	/// </summary>
	public static DynamicEnvBuild Bob;

	/// <summary>
	/// One queued asset: the XML element it came from, its model ID (0 means the placeholder is
	/// kept as the final object) and the placeholder object that a loaded model replaces.
	/// </summary>
	class ObjectDetail
	{
		public enum ObjectStyle { plain, assetbundle, bound };
		public string Name;
		public int ID, ModelID;
		public GameObject Temporary;
		public ObjectStyle Style;
		public XmlNode Data;
	}
	
	class BindingAssetProperty
	{
		public int ID;
		public string Value;
		public Vector2 Range;
		public string Format;
	}
	
	class BindingAssetDetail
	{
		public string Name;
		public int ID;
		public List<BindingAssetProperty> Properties = new List<BindingAssetProperty>();
	}
	
	class BindingProperty
	{
		public string ModelProperty;
		public int ARDIProperty;
		public string Format;
		public float Min, Max;
	}
	
	/// <summary>
	/// Parsed from a binding element in StartConstruction: the sub-object of asset AssetID at the
	/// slash-separated path SubComponent is bound to asset BoundTo, and BP maps model property
	/// names to property IDs.
	/// </summary>
	class BindingInstructions
	{
		public int AssetID, BoundTo;
		public string SubComponent;
		public List<BindingProperty> BP;
	}
	
	class ChildObjectInfo
	{
		public GameObject G;
		public Vector3 Pos;
		public Quaternion Rot;
		public Vector3 Scale;
		public int Parent;
	}
	
	class PropertyInfo
	{
		public int ID;
		public string Name;
		public string TypeName;
	}
	
	string ServerName;
	string AutoScript = string.Empty;
	bool Initialised;
	GameObject ObjectBase;
	
	/// <summary>
	/// Loadable is true while Update should work through ObjectsPresent; Loading is true while an
	/// entry is being fetched, so Update starts at most one model load at a time.
	/// </summary>
	bool Loadable = false;
	bool Loading = false;
	
	/// <summary>
	/// Work queue of assets still to load. Update handles and removes the front entry, and
	/// RequestObjectModel removes later entries that share the model it has just fetched.
	/// </summary>
	List<ObjectDetail> ObjectsPresent = new List<ObjectDetail>();
	List<BindingAssetDetail> Assets = new List<BindingAssetDetail>();
	
	/// <summary>
	/// Binding instructions from StartConstruction. LoadDetails reads them to name path properties,
	/// and ShowObjects applies them once every object exists.
	/// </summary>
	List<BindingInstructions> ToBind = new List<BindingInstructions>();
	
	Vector3 Location = new Vector3();
	Vector3 Scaling = new Vector3();
	Quaternion Facing = new Quaternion();
	int ItemID;
	
	bool ConfigLoaded = false, EnvLoaded = false;
	bool Complete = false;
	
	/// <summary>
	/// Denominator of the progress bar. It is set to the queue length after construction, and OnGUI
	/// raises it if the queue grows past that.
	/// </summary>
	int InitialTotal = 0;
	
	public Texture Black, White;
	
	/// <summary>
	/// Property definitions from the configuration. Value elements and relationship flow lists are
	/// resolved by ID against this list.
	/// </summary>
	List<PropertyInfo> PropertyList = new List<PropertyInfo>();
	
	List<RelInfo> Relations = new List<RelInfo>();
	
	
	
	public class ObjectIndex { public int ID; public GameObject G; public ObjectIndex(int IDn, GameObject GO) { ID = IDn; G = GO; } }
	/// <summary>
	/// Every built object with its asset ID. Lookups scan it in order and take the first match, so
	/// an object added later under an ID already present is never returned by them.
	/// </summary>
	public List<ObjectIndex> Created = new List<ObjectIndex>();
	
	
	/// <summary>
	/// Objects grouped by skin ID and filled while models are built; LoadTextures walks it once at
	/// the end.
	/// </summary>
	Dictionary<int, List<TextureDetail>> TextureList = new Dictionary<int, List<TextureDetail>>();
	
	/// <summary>
	/// 0 means the fade has not started, a positive value is the Time.time at which it began, and
	/// -1 means it has finished.
	/// </summary>
	float FadeIn = 0;
	int EnvironmentAsset = -1;
	
	bool AnySubscriptions = false;
	
	XmlDocument LoadingDoc;
	bool RelationshipsAdded;
	bool ObjectsShown;
	DynamicServerSource DSS;
	bool TextureLoading;
	
	/// <summary>
	/// Keyed by model ID. Add throws on a duplicate key and the callers swallow that exception, so
	/// the first stored object for an ID is kept.
	/// </summary>
	Dictionary<int, ModelCacheDetail> CachedModels = new Dictionary<int, ModelCacheDetail>();
	
	
	/// <summary>
	/// Relationship type from the configuration. Colour stays transparent red until the colour
	/// attribute is read, and Energy marks types whose objects get isolation tools.
	/// </summary>
	class RelationInfo
	{
		public int ID;
		public string Name, UpName, DownName, Passes, TypeName;
		public bool Energy = false;
		public Color Colour = new Color(1, 0, 0, 0);
	}
	
	
	public GameObject Instantiate(int AssetID)
	{
		return null;
	}
	
	/// <summary>
	/// Builds an asset at run time outside the load queue. With a cached model it clones it at the
	/// origin at half scale, fills it through CopyProperties and registers it in Created. Otherwise
	/// it returns a cube that carries only an Identity; the cube is neither added to Created nor
	/// queued for download.
	/// </summary>
	public GameObject Instantiate(int AssetID, string Name, int ModelID, int SkinID)
	{
		ObjectDetail OD = new ObjectDetail();
		
		OD.ID = AssetID;
		OD.ModelID = ModelID;
		OD.Name = Name;
		OD.Temporary = null;
		OD.Data = null;
		
		if(CachedModels.ContainsKey(ModelID))
		{
			Debug.Log("Runtime Instantiate Using Cached Model");
			ModelCacheDetail C = CachedModels[ModelID];
			
			GameObject G = Instantiate<GameObject>(C.Model);
			G.transform.parent = null;
			G.transform.position = Vector3.zero;
			G.transform.rotation = Quaternion.identity;
			G.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			G.name = Name;
			G.tag = "Visualisation";
			
			CopyProperties(G, OD);
			
			
			
			Created.Add(new ObjectIndex(AssetID, G));
			
			return G;
		}
		
		
		Debug.Log("We're going to need to download this model before we can begin!");
		
		GameObject PLACEHOLDER = GameObject.CreatePrimitive(PrimitiveType.Cube);
		
		Identity I = PLACEHOLDER.AddComponent<Identity>();
		I.Name = Name;
		I.Description = "Created At Runtime!";
		I.ARDIID = AssetID;
		
		return PLACEHOLDER;
		
	}
	
	
	void Start()
	{
		Bob = this;
		// When the address is still empty here, Update keeps reading it each frame and calls Load
		// once it is set.
		ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		
		if(ServerName != null && ServerName != string.Empty)
			Load();
	}
	
	/// <summary>
	/// Starts the load chain once, guarded by Initialised because both Start and Update call it. It
	/// disables the DynamicServerSource, which stays off until AddRelationships enables it again,
	/// and then requests the system configuration.
	/// </summary>
	void Load()
	{
		
		DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
		if(DSS != null)
			DSS.enabled = false;
		Debug.Log("Environment Build Starting From '" + ServerName + "'");
		
		if(!Initialised)
		{
			Debug.Log("Construction Starting");
			
			
			if(ServerName == string.Empty)
			{
				ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
				
				if(DSS != null)
				if(ARDI.Connected)
				{
					Debug.Log("Is Connected. Using Server Name " + ARDI.WebURL);
					ServerName = ARDI.WebURL;
				}
			}
			
			if(ServerName != string.Empty)
			{
			
				Initialised = true;
				
				Debug.Log("Loading Data From Server " + ServerName);
				
				// EnvironmentAsset names the environment in the later detail, relationship, alert
				// and tag requests; the configuration request itself ignores para.
				EnvironmentAsset = AroundAsset;
				object[] para = { EnvironmentAsset };
				StartCoroutine(RequestSystemDetail(para));
			}
			else
			{
				Debug.Log("Server Name Not Set!");
			}
			
		}
		else
		{
			Debug.Log("Already Initialised!");
		}
	}
	
	/// <summary>
	/// Started by Update after the queue is empty. LoadDetails skips any asset ID it cannot find in
	/// Created, so it relies on every model already being registered.
	/// </summary>
	IEnumerator RequestDetails(object[] para)
	{
		
		Debug.Log("Requesting Details from http://" + ServerName + "/api/getdetails.php?id=" + EnvironmentAsset);
		
		WWW www = new WWW("http://" + ServerName + "/api/getdetails.php?id=" + EnvironmentAsset);
		yield return www;
		
		LoadDetails(www.text);
	}
	
	/// <summary>
	/// Downloads a gradient image for one display mode. para holds the mode name and the stops
	/// string; every mode with that name gets the texture as its scale image and as its variable
	/// material's texture, and clamped wrapping stops sampling at one end from picking up the
	/// colour at the other end.
	/// </summary>
	IEnumerator RequestScaleTexture(object[] para)
	{
		string ModeName = (string)para[0];
		string TextureName = (string)para[1];
		
		WWW www = new WWW("http://" + ServerName + "/media/display/responses/gradient_" + TextureName + ".png");
		yield return www;
		
		www.texture.wrapMode = TextureWrapMode.Clamp;
		
		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		foreach(DisplayModeInfo DMI in DMB.DisplayModes)
		{
			if(DMI.Name == ModeName)
			{
				DMI.ScaleImage = www.texture;
				DMI.ScaleImage.wrapMode = TextureWrapMode.Clamp;
				
				DMI.VariableMaterial.mainTexture = DMI.ScaleImage;
			}
		}
	}
	
	
	
	/// <summary>
	/// Fetches the asset list of the environment. The q tick value makes every URL unique, so a
	/// cached reply is not reused.
	/// </summary>
	IEnumerator RequestEnvironmentDetails(object[] para)
	{
		int ID = (int)para[0];
		
		Debug.Log("Loading Environment Objects...");
		Debug.Log("http://" + ServerName + "/api/getdedetail.php?rels=no&val=yes&id=" + ID + "&q=" + System.DateTime.Now.Ticks);
		WWW www = new WWW("http://" + ServerName + "/api/getdedetail.php?rels=no&val=yes&id=" + ID + "&q=" + System.DateTime.Now.Ticks);
		yield return www;
		
		EnvironmentAsset = ID;
		
		Debug.Log("Environment Objects Successfully Loaded.");
		StartConstruction(www.text);
	}
	
	
	/// <summary>
	/// LoadSysConfig, called here, is what starts the environment request, so the configuration is
	/// always parsed before any asset XML arrives.
	/// </summary>
	IEnumerator RequestSystemDetail(object[] para)
	{
		
		Debug.Log("Loading System Information From http://" + ServerName + "/api/getconfiguration.php");
		WWW www = new WWW("http://" + ServerName + "/api/getconfiguration.php");
		yield return www;
		
		LoadSysConfig(www.text);
		
		Debug.Log("System Configuration Successfully Loaded.");
	}
	
	
	/// <summary>
	/// Replaces one queued placeholder with its model. Model ID 0 keeps the sphere, scaled to 2, as
	/// the final object; a cached model is cloned straight away; otherwise a download coroutine is
	/// started. The first two paths clear Loading before they return, so Update takes the next
	/// entry on the following frame, while the download path leaves Loading set until the coroutine
	/// ends.
	/// </summary>
	void GetObjectModel(ObjectDetail OB)
	{
		if(OB.ModelID == 0)
		{
			Identity I =  OB.Temporary.AddComponent<Identity>();
			I.ARDIID = OB.ID;
			I.Name = OB.Name;
			I.Description = string.Empty;
			
			Created.Add(new ObjectIndex(OB.ID, OB.Temporary));
			
			
			OB.Temporary.transform.localScale = new Vector3(2, 2, 2);
			FocusOnDynamic FOD = OB.Temporary.AddComponent<FocusOnDynamic>();
			FOD.Name = "Focus";
			
			Loading = false;
			return;
		}
		
		Loading = true;
		
		
		Debug.Log("Getting Object Model " + OB.ModelID + " For Asset " + OB.ID);	
		
		
		
		
		if(CachedModels.ContainsKey(OB.ModelID))
		{
			Debug.Log("Using Cached Model");
			ModelCacheDetail C = CachedModels[OB.ModelID];
			
			GameObject G = Instantiate<GameObject>(C.Model);
			
			G.transform.parent = OB.Temporary.transform.parent;
			G.transform.position = OB.Temporary.transform.position;
			G.transform.rotation = OB.Temporary.transform.rotation;
			G.transform.localScale = OB.Temporary.transform.localScale;
			G.name = OB.Name;
			int ChildNumber;
			// Children are moved from the last index down: each move detaches a child from the
			// placeholder, and counting up would shift the later ones into slots already passed.
			for(ChildNumber = OB.Temporary.transform.childCount-1; ChildNumber >= 0; ChildNumber--)
			{
				OB.Temporary.transform.GetChild(ChildNumber).transform.parent = G.transform;
			}
			// Destroy takes effect at the end of the frame, after the children have been moved to
			// the clone.
			Destroy(OB.Temporary);
			OB.Temporary = G;
			OB.Temporary.tag = "Visualisation";
			// Loaded objects stay inactive until ShowObjects activates everything in Created at
			// once.
			G.SetActive(false);
			
			Loading = false;
			
			CopyProperties(G, OB);
			
			Created.Add(new ObjectIndex(OB.ID, G));
			
			return;
			
		}
		
		
		Debug.Log("Fetching Remote Model");
		
		object[] para = { OB };
		
		StartCoroutine(RequestObjectModel(para));
	}
	
	
	
	/// <summary>
	/// Downloads one model, builds it from OBJ text or from an asset bundle, caches it and puts it
	/// in place of the placeholder. It then reuses the result for other queued assets that share
	/// the model ID, so each model is downloaded only once while it is still needed in the queue.
	/// </summary>
	IEnumerator RequestObjectModel(object[] para)
	{
		ObjectDetail OB = (ObjectDetail)para[0];
		int IDn = OB.ModelID;
		string ID = OB.ModelID.ToString();
		XmlNode N = OB.Data;
		
		Loading = true;
		
		string url = "http://" + ServerName + "/api/getobjmodel.php?id=" + ID + "&ts=" + System.DateTime.Now.Ticks;

		
		
		WWW www = new WWW(url);
		yield return www;
		
		
		
		string ContentType;
		// A missing Content-Type header becomes an empty string, which sends the reply down the
		// asset bundle branch.
		if(www.responseHeaders == null || !www.responseHeaders.TryGetValue("CONTENT-TYPE", out ContentType) || ContentType == null)
			ContentType = string.Empty;
		
			Debug.Log("Fetched " + "http://" + ServerName + "/api/getobjmodel.php?id=" + ID + "&ts=" + System.DateTime.Now.Ticks + " - " + ContentType);
		
		
		GameObject G = null;
		
		// A text/plain reply is parsed as an OBJ-style mesh by LoadObject; any other content type
		// is read as an asset bundle.
		if(ContentType.ToLower().IndexOf("text/plain") != -1)
		{
			Debug.Log("Loading Object...");
			G = LoadObject(www.text, N);
			try
			{
				// The cached object is this same G, which is placed in the scene below. Later
				// cache hits clone the live object as it is at that moment, including the
				// components added to it by then.
				CachedModels.Add(IDn, new ModelCacheDetail(G, false));
			}
			catch
			{
			}
		}
		else
		{
			Debug.Log("Loading Bundle Object");
			G = LoadBundleObject(www.assetBundle);
			try
			{
				CachedModels.Add(IDn, new ModelCacheDetail(G, true));
			}
			catch
			{
			}
		}
		
		Debug.Log ("Finishing Model Load");
		// A failed build (null from either loader) still gives the asset a cube at the
		// placeholder's pose.
		if(G == null)
		{
			G = GameObject.CreatePrimitive(PrimitiveType.Cube);
		}
		
		if(G != null)
		{
			G.transform.parent = OB.Temporary.transform.parent;
			G.transform.position = OB.Temporary.transform.position;
			G.transform.rotation = OB.Temporary.transform.rotation;
			G.transform.localScale = OB.Temporary.transform.localScale;
			G.name = OB.Name;
			G.layer = LayerNumber;
			G.tag = "Visualisation";
			
			Identity aI = G.GetComponent<Identity>();
			if(aI == null)
				aI = G.AddComponent<Identity>();
			
			aI.Name = OB.Name;
			aI.ARDIID = OB.ID;
			aI.Searchable = true;
			
			G.SetActive(false);
			
			Created.Add(new ObjectIndex(OB.ID, G));
			
			int ChildNumber;
			for(ChildNumber = OB.Temporary.transform.childCount-1; ChildNumber >= 0; ChildNumber--)
			{
				Debug.LogError("Doing something here to " + OB.Temporary.name + " that could be throwing things...");
				OB.Temporary.transform.GetChild(ChildNumber).transform.parent = G.transform;
			}
			
			Destroy(OB.Temporary);
			
			Debug.Log("Model Load Complete - " + Created.Count + " Items In Queue");
		
		}
		
		
		// Queue entries from index 1 onward with the same nonzero model ID and a different asset
		// ID get a clone of G instead of their own download. Each match is removed from
		// ObjectsPresent, and OtherOB is stepped back so the entry that slides into its slot is
		// still checked. An exception while cloning one entry is swallowed, and that entry stays
		// in the queue.
		Debug.Log("Scanning For Other Objects Using Model # " + OB.ModelID);
		//Lets see if anyone else is going to use this one.....
		for(int OtherOB = 1; OtherOB < ObjectsPresent.Count; OtherOB++)
		{
			if(ObjectsPresent[OtherOB].ModelID == 0)
				continue;
			if(ObjectsPresent[OtherOB].ID == OB.ID)
				continue;
			
			if(OB.ModelID == ObjectsPresent[OtherOB].ModelID)
			{
				try
				{
					ObjectDetail OD = ObjectsPresent[OtherOB];
					GameObject C = Instantiate(G);
					C.transform.parent = OD.Temporary.transform.parent;
					C.transform.position = OD.Temporary.transform.position;
					C.transform.rotation = OD.Temporary.transform.rotation;
					C.transform.localScale = OD.Temporary.transform.localScale;
					C.layer = LayerNumber;
					C.tag = "Visualisation";
					C.name = OD.Name;
					
					int ChildNumber;
					for(ChildNumber = OD.Temporary.transform.childCount-1; ChildNumber >= 0; ChildNumber--)
					{
						Debug.LogError("Doing something here to " + OB.Temporary.name + " that could be throwing things...");
						OD.Temporary.transform.GetChild(ChildNumber).transform.parent = C.transform;
					}
			
					Destroy(OD.Temporary);
					OD.Temporary = C;
			
					Identity I = C.GetComponent<Identity>();
					if(I == null)
						I = C.AddComponent<Identity>();
					
					I.Name = OD.Name;
					I.ARDIID = OD.ID;
					I.Searchable = true;
			
					// The clone carries G's components, so CopyProperties rebuilds the variables
					// and interaction components from this entry's own XML.
					CopyProperties(C, OD);
					
					C.SetActive(false);
					
					
					ObjectsPresent.RemoveAt(OtherOB);
					OtherOB--;
					Created.Add(new ObjectIndex(OD.ID, C));
				}
				catch
				{
				}				
			}
			
			
		}
		
		
		// Clearing Loading lets Update take the next queue entry on its next frame.
		Loading = false;
	}
	
	/// <summary>
	/// Fetches all data for one asset. When para has a GameObject as its second element, the reply
	/// is applied to that object by LoadBoundDetails; otherwise it goes to LoadObjectDetails.
	/// </summary>
	IEnumerator RequestObjectDetails(object[] para)
	{
		Loading = true;
		int ID = (int)para[0];
		
		WWW www = new WWW("http://" + ServerName + "/api/getall.php?asset=" + ID);
		yield return www;
		
		ItemID = ID;
		
		if(para.Length > 1)
		{
			GameObject G = (GameObject)para[1];
			
			LoadBoundDetails(G, www.text);
		}
		else
		LoadObjectDetails(www.text);
		
	}
	
	/// <summary>
	/// Parses "x,y,z" with float.Parse in the current culture: "1.5,0,-2" gives (1.5, 0, -2). Fewer
	/// than three parts throws IndexOutOfRangeException, and any parts after the third are ignored.
	/// </summary>
	public static Vector3 StrToVector(string S)
	{
		string[] bits = S.Split(new char[] { ',' });
		
		return new Vector3(float.Parse(bits[0]), float.Parse(bits[1]), float.Parse(bits[2]));
	}
	
	/// <summary>
	/// Returns the first object registered under this ID, or null when there is none.
	/// </summary>
	GameObject GetObjectByARDIID(int id)
	{
		foreach(ObjectIndex O in Created)
		{
			if(O.ID == id)
				return O.G;
		}
		
		return null;
	}
	
	/// <summary>
	/// Attaches movement paths and point-of-interest cameras to objects that already exist. Each
	/// child of an asset element carries a source attribute, and only children with a nonempty
	/// source have their path and camera elements processed.
	/// </summary>
	void LoadDetails(string S)
	{
		Debug.Log("Loading Final Details...");
		
		XmlDocument input = new XmlDocument();
		input.LoadXml(S);
		
		XmlNodeList AssetList = input.GetElementsByTagName("asset");
		
		foreach(XmlNode A in AssetList)
		{
			int ID = System.Int32.Parse(A.Attributes["id"].Value);
			
			Debug.Log("  Processing Asset " + ID);
				
			GameObject G = null;
			
			foreach(ObjectIndex OBL in Created)
			{
				if(OBL.ID == ID)
				{
					G = OBL.G;
					break;
				}
			}
			
			if(G == null)
			{
				Debug.LogError("Unable to locate asset ID " + ID);
				continue;
			}
			
			foreach(XmlNode N in A.ChildNodes)
			{
				string P = N.Attributes["source"].Value;
				
				Debug.Log("    Located " + P);
				
				if(P != string.Empty)
				{
					foreach(XmlNode Child in N.ChildNodes)
					{
						if(Child.Name == "path")
						{
							Debug.Log("Adding Dynamic Path");
							// A path needs the name of the property that drives it. Names come
							// first from the object's variables (Location or Position, or a
							// variable matching the source property ID), and the ToBind loop below
							// runs afterwards, so a bound ModelProperty for the same source ID
							// overrides them.
							DynamicPath DP = G.AddComponent<DynamicPath>();
							
							Debug.Log("Searching Variables...");
							SharedVariable[] VARS = G.GetComponents<SharedVariable>();
							
							foreach(SharedVariable SV in VARS)
							{
								if(SV.Name == "Location" || SV.Name == "Position")
								if(DP.PropertyName == null)
								{
									DP.PropertyName = SV.Name;
								}
								
								foreach(PropertyInfo PI in PropertyList)
								{
									if(PI.Name == SV.Name && PI.ID.ToString() == P)
									{
										DP.PropertyName = PI.Name;
									}
								}
								
								if(DP.PropertyName != string.Empty)
									break;
							}
							
							foreach(BindingInstructions BI in ToBind)
							{
								if(BI.AssetID == ID && BI.BP != null)
								{
									foreach(BindingProperty BP in BI.BP)
									{
										if(BP.ARDIProperty.ToString() == P)
										{
											DP.PropertyName = BP.ModelProperty;
											break;
										}
									}
								}
							}
							
							if(DP.PropertyName != string.Empty)
							{
							
								foreach(XmlNode PO in Child.ChildNodes)
								{
									DynamicPath.Point P1 = new DynamicPath.Point();
									
									if(PO.Attributes["type"].Value == "relative")
									{
										// perc is a percentage stored as a fraction, so "25"
										// becomes 0.25. A relative point stores an offset and the
										// object it is measured from; that object is null if no
										// asset with the target ID was built.
										P1.Percentage = float.Parse(PO.Attributes["perc"].Value)/100.0f;
										P1.Position = StrToVector(PO.Attributes["offset"].Value);
										P1.RelativeTo = GetObjectByARDIID(int.Parse(PO.Attributes["target"].Value));
										
										DP.Points.Add(P1);
										
									}
									else
									{
										P1.Percentage = float.Parse(PO.Attributes["perc"].Value)/100.0f;
										P1.Position = StrToVector(PO.Attributes["position"].Value);
										
										DP.Points.Add(P1);
									}
								}
							}
							else
							{
								// Without a property name the path has nothing to follow, so the
								// component is removed again.
								Destroy(DP);
							}
						}
						
						// Creates a child marker on the asset and registers it with MapUI as a
						// point of interest. The new entry goes first, followed by the existing
						// UI.POI entries, and the array is then rebuilt from this combined list.
						if(Child.Name == "camera")
						{
							Debug.Log("Found a POI camera attached to this asset!");
							
							GameObject G1 = new GameObject();
							G1.transform.parent = G.transform;
							G1.transform.localPosition = Vector3.zero;
							G1.transform.localRotation = Quaternion.identity;
							G1.transform.localScale = new Vector3(1f, 1f, 1f);
							
							string O = Child.Attributes["name"].Value;
							G1.name = O;
							
							MapUI UI = Camera.main.GetComponent<MapUI>();
							
							List<PointsOfInterest> POI = new List<PointsOfInterest>();
							
							PointsOfInterest POIS = new PointsOfInterest();
								POIS.Location = new Transform[1] { G1.transform };
								POIS.Name = O;
							
							POI.Add(POIS);
							
							string[] bits1 = Child.Attributes["position"].Value.Split(new char[] { ',' });
							
							// position and direction are applied on top of an identity local pose,
							// so they act as offsets from the asset's own transform.
							G1.transform.localPosition += new Vector3(
									float.Parse(bits1[0]),
									float.Parse(bits1[1]),
									float.Parse(bits1[2])
								);
								
							bits1 = Child.Attributes["direction"].Value.Split(new char[] { ',' });
							
							G1.transform.localRotation *= Quaternion.Euler(
									float.Parse(bits1[0]),
									float.Parse(bits1[1]),
									float.Parse(bits1[2])
								);
							
							for(int i = 0; i < UI.POI.Length; i++)
							{
								POI.Add(UI.POI[i]);
							}
							
							float fDistance = 0;
					
							try
							{
								// A missing or malformed distance attribute leaves fDistance at 0
								// instead of abandoning the camera.
								fDistance = float.Parse(Child.Attributes["distance"].Value);
							}
							catch
							{
							}
							
							UI.POI = POI.ToArray();
							
							PointOfInterest POI1 = G1.AddComponent<PointOfInterest>();
							
							POI1.FixedView = true;
							POI1.Distance = 2f;
						}
					}
				}
			}
		}
		Debug.Log("Detail Load Complete!");
	}
	
	/// <summary>
	/// Turns the environment asset list into the load queue. Each asset gets a placeholder sphere
	/// under the shared Dynamic Object Base at the base's origin, its model ID when it has one, and
	/// any binding instructions. Nothing is downloaded here; Update works through the queue
	/// afterwards.
	/// </summary>
	void StartConstruction(string S)
	{
		Debug.Log(S);
		
		XmlDocument input = new XmlDocument();
		input.LoadXml(S);
		
		List<ChildObjectInfo> Childs = new List<ChildObjectInfo>();
		
		XmlNodeList AssetList = input.GetElementsByTagName("asset");
		
		foreach(XmlNode A in AssetList)
		{
			Debug.Log("Asset Load....");
			
			ObjectDetail OB = new ObjectDetail();
			
			OB.Name = A.Attributes["name"].Value;
			OB.Data = A;
			// A non-numeric id leaves OB.ID at 0 instead of throwing.
			int.TryParse(A.Attributes["id"].Value, out OB.ID);
			
			XmlNode ModelDetail = A.Attributes.GetNamedItem("model");
			
			Debug.Log("Working On Object: " + OB.Name);
			
			GameObject G = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			G.name = OB.Name;
			
			G.transform.parent = null;
			
			Vector3 OBJScale = new Vector3(1, 1, 1);
			Vector3 OBJPos = new Vector3(0, 0, 0);
			Quaternion OBJRot = Quaternion.identity;
			
			if(Environment == null)
			{
				Environment = new GameObject();
				Environment.transform.position = Vector3.zero;
				Environment.transform.rotation = Quaternion.identity;
				Environment.transform.localScale = new Vector3(1, 1, 1);
				Environment.name = "Dynamic Objects";
			}
			
			G.transform.localScale = OBJScale;
			G.transform.localRotation = OBJRot;
			G.transform.localPosition = OBJPos;
			
			int RelativeID = 0;
			
			try
			{
				RelativeID = int.Parse(A.Attributes["relativeto"].Value);
			}
			catch
			{
			}
			
			if(ObjectBase == null)
			{
				ObjectBase = new GameObject();
				ObjectBase.transform.position = Vector3.zero;
				ObjectBase.transform.localScale = new Vector3(1, 1, 1);
				ObjectBase.transform.rotation = Quaternion.identity;
				ObjectBase.transform.name = "Dynamic Object Base";
			}
			
			G.transform.parent = ObjectBase.transform;
			
			
			
			G.tag = "Visualisation";
			G.layer = LayerNumber;

			
			
			// Assets without a model attribute keep ModelID 0, and GetObjectModel then keeps the
			// sphere as the final object.
			if(A.Attributes.GetNamedItem("model") != null)
				OB.ModelID = int.Parse(A.Attributes.GetNamedItem("model").Value);
			
			OB.Temporary = G;
			
			
			ObjectsPresent.Add(OB);
			
			foreach(XmlNode N in A.ChildNodes)
			{
				if(N.Name == "binding")
				{
					foreach(XmlNode B in N.ChildNodes)
					{
						// Each child of a binding element is one bound sub-object. Its own
						// children map model property names (fromname) to property IDs (boundto),
						// and BP stays null when there are none, which ApplyBinding and
						// LoadDetails both check.
						BindingInstructions BI = new BindingInstructions();
						BI.AssetID = OB.ID;
						BI.BoundTo = int.Parse(B.Attributes["boundto"].Value);
						BI.SubComponent = B.Attributes["path"].Value;
						
						foreach(XmlNode P in B.ChildNodes)
						{
							BindingProperty PB = new BindingProperty();
							PB.ARDIProperty = int.Parse(P.Attributes["boundto"].Value);
							PB.ModelProperty = P.Attributes["fromname"].Value;
							
							if(BI.BP == null)
								BI.BP = new List<BindingProperty>();
							
							BI.BP.Add(PB);
						}
						
						
						ToBind.Add(BI);
					}
				}
			}
		}
		
		foreach(ChildObjectInfo C in Childs)
		{
			ObjectDetail P = null;
			
			foreach(ObjectDetail OBJ in ObjectsPresent)
			{
				if(OBJ.ID == C.Parent)
				{
					P = OBJ;
					break;
				}
			}
			
			if(P != null)
			{
				
				C.G.transform.parent = P.Temporary.transform;
				C.G.transform.localPosition = C.Pos;
				C.G.transform.localRotation = C.Rot;
				C.G.transform.localScale = C.Scale;
				Debug.Log("Attaching Child Object " + C.G.name + " to " + P.Temporary.name);
			}
		}
		
		
		
		
		// The queue length at this point becomes the progress total, and setting Loadable hands
		// the queue to Update.
		InitialTotal = ObjectsPresent.Count;

		Loadable = true;
		Loading = false;
		
		Debug.Log("Triggering Object Loads!");
	}
	
	/// <summary>
	/// Frames the focus asset, or the whole scene when that asset was not built, then starts the
	/// overlay fade and the tag download.
	/// </summary>
	void StartFade()
	{
		GameObject Focus = null;
		
		foreach(ObjectIndex OBL in Created)
		{
			if(OBL.ID == AroundAsset)
			{
				Focus = OBL.G;
				break;
			}
		}
			
			
		if(Focus != null)
		{
			Debug.Log("Applying Focus to Asset " + Focus.name);
			try
			{
				// Frames the focus object by name with a '*' prefix. An exception here is caught,
				// so the fade and the tag load still start.
				scriptperspective.Apply("*" + Focus.name, "auto");
			}
			catch
			{
				Debug.Log("Failed To Set Position");
			}
		}
		else
		{
			scriptperspective.Apply("everything", "45deg");
		}
		Debug.Log("Starting Fade Timer!");
		FadeIn = Time.time;
		StartCoroutine(LoadTags());
	}
	
	/// <summary>
	/// Draws the black overlay and the progress bar while loading, then fades the overlay out.
	/// StartFade is called from here, so the fade always starts on a GUI pass.
	/// </summary>
	void OnGUI()
	{
		if(!Complete || FadeIn > 0)
		{
			if(FadeIn > 0)
			{
				// Alpha falls linearly over one second: 0.25 s after the start T is 0.25 and the
				// overlay is drawn at alpha 0.75. Once T passes 1, FadeIn becomes -1 and the
				// overlay branch is no longer entered.
				float T = Time.time-FadeIn;
				
				if(T > 1.0f)
				{
					FadeIn = -1;
				}
				
				GUI.color = new Color(1, 1, 1, 1f-T);
			}
			
			if(Black != null)
			{
				GUI.DrawTexture(new Rect(0, 0, Screen.width+1, Screen.height+1), Black);
				GUI.color = Color.white;
			}
		}
		else
		{
			// FadeIn is 0 only before the first fade, so StartFade runs once, on the first GUI
			// pass after Complete is set.
			if(FadeIn == 0)
				StartFade();
		}
		
		if(!Complete)
		{
			// Entries added after construction, such as the bound objects queued by
			// LoadObjectBindings, raise the total so the fraction below stays between 0 and 1.
			if(ObjectsPresent.Count > InitialTotal)
			{
				InitialTotal = ObjectsPresent.Count;
			}
			if(Initialised == false)
			{
				GUI.Label( new Rect( 40, Screen.height - 30, Screen.width - 40, 60 ), "Connecting...");
			}
			else
			if(ObjectsPresent.Count == 0)
			{
				GUI.Label( new Rect( 40, Screen.height - 30, Screen.width - 40, 20 ), "Downloading Details" );
			}
			else
			{
				GUI.Label( new Rect( 40, Screen.height - 75, Screen.width - 40, 20 ), "Downloading Objects ( " + ObjectsPresent.Count + " / " + InitialTotal + " )" );
				// Pc is the finished fraction: with InitialTotal 10 and 4 entries left, Pc is 0.6
				// and the white fill covers 60% of the inner bar.
				float Pc = 1-((float)ObjectsPresent.Count/(float)InitialTotal);
				
				Rect R = new Rect( 40, Screen.height - 45, Screen.width - 80, 20 );
				
				GUI.DrawTexture(R, White);
				
				Rect R2 = new Rect(R.x + 2, R.y + 2, R.width - 4, R.height - 4);
				if(Black != null)
					GUI.DrawTexture(R2, Black);
								
				R2 = new Rect(R2.x, R2.y, R2.width * Pc, R2.height);
				
				GUI.DrawTexture(R2, White);
			}
		}
	}
	
	
	/// <summary>
	/// Parses the configuration into PropertyList, display modes and relationship types. An
	/// exception anywhere is logged and ends the parsing, but the environment request at the end is
	/// still started, so construction goes ahead with whatever was read.
	/// </summary>
	void LoadSysConfig(string S)
	{
		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		
		try
		{
			XmlDocument Config = new XmlDocument();
			Config.LoadXml(S);
			
			
			List<DisplayModeInfo> DMI = new List<DisplayModeInfo>();
			
			XmlNodeList Props = Config.GetElementsByTagName("property");
			foreach(XmlNode N in Props)
			{
				PropertyInfo PI = new PropertyInfo();
				PI.Name = N.Attributes["name"].Value;
				PI.TypeName = N.Attributes["type"].Value;
				PI.ID = int.Parse(N.Attributes["id"].Value);
				
				PropertyList.Add(PI);
				
				// Each MEASUREMENT property becomes a display mode with defaults: range 0 to 100,
				// floating range style, the zero-based scale image and its own copy of the default
				// variable material. The option, gradient and range children can then override
				// these.
				if(N.Attributes["type"].Value == "MEASUREMENT")
				{
					DisplayModeInfo D = new DisplayModeInfo();
					D.Name = N.Attributes["name"].Value;
					D.Title = N.Attributes["name"].Value;
					D.ReplaceOthers = true;
					D.DefaultRange = new Vector2(0,100);
					D.ScaleImage = ScaleZeroBased;
					D.DifferentialScaleImage = ScaleDifferential;
					D.Style = DisplayModeInfo.ViewStyle.plain;
					D.Overlay = DisplayModeInfo.OverlayMode.scale;
					D.RangeStyle = DisplayModeInfo.RangeType.floating;
					D.VariableMaterial = Instantiate( DMB.DefaultVariableMaterial );
					
					
					foreach(XmlNode DD in N.ChildNodes)
					{
						if(DD.Name == "display")
						{
							foreach(XmlNode OP in DD.ChildNodes)
							{
								if(OP.Name == "option")
								{
									switch(OP.Attributes["name"].Value)
									{
									case "fadeother":
										if(OP.Attributes["value"].Value == "false")
											D.ReplaceOthers = false;
										break;	
									}
								}
								
								if(OP.Name == "gradient")
								{
									// The gradient arrives later, so the mode shows ScaleZeroBased
									// until RequestScaleTexture replaces it.
									object[] para = { D.Name, OP.Attributes["stops"].Value };
									
									try
									{
										StartCoroutine(RequestScaleTexture(para));
									}
									catch(System.Exception e)
									{
										Debug.Log(e.Message);
									}
								}
								
								if(OP.Name == "range")
								{
									string S1 = OP.Attributes["type"].Value;
									// fixed takes min and max from the element; zerobased and
									// zerocenter only change the style and keep the 0 to 100
									// default range.
									if(S1 == "fixed")
									{
										D.DefaultRange = new Vector2(float.Parse(OP.Attributes["min"].Value), float.Parse(OP.Attributes["max"].Value));
										D.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
									}
									
									if(S1 == "zerobased")
									{
										D.RangeStyle = DisplayModeInfo.RangeType.zeroup;
									}
									
									if(S1 == "zerocenter")
									{
										D.RangeStyle = DisplayModeInfo.RangeType.zerocenter;
									}
									
								}
							}
						}
					}
					
					DMI.Add(D);
				}
			}
			
			DMI.Sort();
			
			// The whole DisplayModes array is replaced. This runs before any gradient download can
			// finish, and RequestScaleTexture finds its modes by name in this array.
			DMB.DisplayModes = DMI.ToArray();
		
	
			Debug.Log("Display Modes Added - Now Fetching Relationships");
		
			Props = Config.GetElementsByTagName("relationship");
			foreach(XmlNode N in Props)
			{
				RelationInfo RIn = new RelationInfo();
				
				RIn.ID = int.Parse(N.Attributes["id"].Value);
				RIn.Name = N.Attributes["name"].Value;
				
				RIn.UpName = N.Attributes["upname"].Value;
				RIn.DownName = N.Attributes["downname"].Value;
				
				RIn.Passes = N.Attributes["passes"].Value;
				
				RIn.TypeName = N.Attributes["type"].Value;
				
				RIn.Energy = false;
				
				
				
				
				try
				{
					// The colour is expected as "#RRGGBB": Substring(1) drops the first character,
					// and ToUpper is needed because HexToInt only recognises uppercase digits. Any
					// exception falls back to white.
					RIn.Colour = HexToRGB(N.Attributes["colour"].Value.Substring(1).ToUpper());
				}
				catch
				{
					RIn.Colour = Color.white;
				}
				
				try
				{
					// The presence of the energy attribute alone sets Energy; its value is not
					// read.
					XmlNode NN = N.Attributes.GetNamedItem("energy");
					
					if(NN != null)
					{
						RIn.Energy = true;
					}
				}
				catch
				{
					Debug.LogError("Something Here Didn't Work");
				}
				
				Relationships.Add(RIn);
				
				Debug.Log("Added A Relationship Type: " + RIn.Name);
			}
		}
		catch(System.Exception e)
		{
			Debug.Log("Exception - " + e.Message + " / " + e.StackTrace);
		}
		
		ConfigLoaded = true;
		
		
		object[] envPara = { AroundAsset };
		
		StartCoroutine(RequestEnvironmentDetails(envPara));
	}
	
	List<RelationInfo> Relationships = new List<RelationInfo>();
	
	/// <summary>
	/// Maps 0 to 15 to one uppercase hex digit; any other value throws IndexOutOfRangeException.
	/// </summary>
	string GetHex(int val)
	{
		string[] Hexes = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };
		
		return string.Empty + Hexes[val];
	}
	
	
	/// <summary>
	/// Any character outside 0-9 and A-F, lowercase letters included, maps to 0.
	/// </summary>
	int HexToInt(char hex)
	{
		switch(hex)
		{
		case '0': return 0;
		case '1': return 1;
		case '2': return 2;
		case '3': return 3;
		case '4': return 4;
		case '5': return 5;
		case '6': return 6;
		case '7': return 7;
		case '8': return 8;
		case '9': return 9;
		case 'A': return 10;
		case 'B': return 11;
		case 'C': return 12;
		case 'D': return 13;
		case 'E': return 14;
		case 'F': return 15;
		
		}
		return 0;
	}
	
	/// <summary>
	/// Reads the first six characters as RRGGBB pairs: "FF8000" gives R = (15*16+15)/255 = 1, G =
	/// (8*16+0)/255 ≈ 0.502 and B = 0, with alpha 1. An empty string gives white; a non-empty
	/// string shorter than six characters throws IndexOutOfRangeException.
	/// </summary>
	Color HexToRGB(string color)
	{
		if(color == string.Empty)
			color = "FFFFFF";
		
		float R = ((float)HexToInt(color[1]) + (float)HexToInt(color[0]) * 16.0f)/255.0f;
		float G = ((float)HexToInt(color[3]) + (float)HexToInt(color[2]) * 16.0f)/255.0f;
		float B = ((float)HexToInt(color[5]) + (float)HexToInt(color[4]) * 16.0f)/255.0f;
		
		Color c = new Color();
		c.r = R;
		c.g = G;
		c.b = B;
		c.a = 1;
		
		return c;
	}
	
	/// <summary>
	/// Recursive walk that puts the object and its whole subtree on LayerNumber.
	/// </summary>
	void SetChildLayer(GameObject G)
	{
		G.layer = LayerNumber;
		
		for(int i = 0; i < G.transform.childCount;i++)
		{
			SetChildLayer(G.transform.GetChild(i).gameObject);
		}
	}
	
	/// <summary>
	/// Instantiates the bundle's main asset, or clones CloneFrom when there is no bundle, and
	/// returns null when there is neither. Unload(false) releases the bundle but keeps the loaded
	/// assets the instance uses. Every object holding a SharedProperty is tagged, put on the layer
	/// and given an Identity named after itself if it has none; the whole tree is then moved to
	/// LayerNumber.
	/// </summary>
	GameObject LoadBundleObject(AssetBundle Bundle, GameObject CloneFrom = null)
	{
		GameObject G = null;
		
		if(Bundle != null)
		{
			Bundle.LoadAllAssets();
		
			G = (GameObject)Instantiate(Bundle.mainAsset);
			
			Bundle.Unload(false);
		}
		else
		{
			if(CloneFrom == null)
			{
				Debug.Log("Loading Bundle Object With No Bundle or Clone!");
				return null;
			}
			
			G = Instantiate<GameObject>(CloneFrom);
		}
		
		SharedProperty[] SP = G.GetComponentsInChildren<SharedProperty>();
		
		foreach(SharedProperty S in SP)
		{
			S.gameObject.layer = LayerNumber;
			
			S.gameObject.tag = "Visualisation";
			
			Identity ID = S.gameObject.GetComponent<Identity>();
			if(ID == null)
			{
				ID = S.gameObject.AddComponent<Identity>();
				ID.Name = S.gameObject.name;
			}
		}
		
		G.layer = LayerNumber;
		
		SetChildLayer(G);
		
		Debug.LogError("Playing With Bindable Objects Here!");
		
		return G;
		
		
	}
	
	/// <summary>
	/// Applies an asset's detail reply to a bound sub-object. Name and description go to its
	/// Identity, and each property element either reuses the SharedProperty that the object's
	/// AssetBindingDetail maps to its ID (matched on FromName) or adds a new SharedVariable named
	/// after the property. An exception on one property is logged and the next property is tried.
	/// </summary>
	void LoadBoundDetails(GameObject G, string S)
	{
		Debug.Log("Loading Bound Details for " + G.name);
		
		XmlDocument Doc = new XmlDocument();
		
		try
		{
			Doc.LoadXml(S);
			
			
			
			string Name = Doc.GetElementsByTagName("name")[0].InnerText;
			string Description = Doc.GetElementsByTagName("description")[0].InnerText;
		
			Identity ID1 = G.GetComponent<Identity>();
			if(ID1 != null)
			{
				ID1.Name = Name;
				ID1.Description = Description;
			}
			
			DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
		
			
			AssetBindingDetail ABD = G.GetComponent<AssetBindingDetail>();

			SharedProperty[] SPC = G.GetComponents<SharedProperty>();
			
			XmlNodeList Properties = Doc.GetElementsByTagName("properties")[0].ChildNodes;
			
			foreach(XmlNode n in Properties)
			{

				
				
				SharedVariable SP = null;
				
				try
				{
					string name = n.Attributes["type"].Value;
				
				
					int IDn = int.Parse(n.Attributes["id"].Value);
					string PName = n.Attributes["name"].Value;
					
					
					bool Replaced = false;
					if(ABD != null)
					{
						foreach(AssetBindingDetail.PropertyBinding PB in ABD.PropBindings)
						{
							if(PB.ARDIPropID == IDn)
							{
								Replaced = true;
								
								foreach(SharedProperty PP in SPC)
								{
									if(PP.Name == PB.FromName)
									{
										Debug.Log("Reusing existing property " + PB.FromName + " as " + PB.ToName);
										SP = (SharedVariable)PP;
									}
								}
								
								if(SP == null)
									continue;
							}
						}
					}
					else
					{
						Debug.Log("Object Does Not Have Binding Details.");
					}

					if(SP == null)
					{
						Debug.Log("Unable to find bound property - creating a new one!");
						SP = G.AddComponent<SharedVariable>();
						SP.Name = PName;
					}
				
					
					
					{
						string Format = string.Empty;
						
						
						if(name == "MEASUREMENT")
						{
							foreach(XmlNode o in n.ChildNodes)
							{
								if(o.Name == "units")
								{
									SP.Format = "{0}" + o.InnerText;
								}
							
								// A value starting with '@' is live: "@a:b:c:v" subscribes the
								// variable under "a:b:c" and sets v as its initial value, so
								// "@12:7:x:42" subscribes "12:7:x" and starts at 42. Fewer than
								// four parts throws, and that is logged for this property only.
								if(o.Name == "measurement")
								{
									if(o.InnerText[0] == '@')
									{
										string[] bits = o.InnerText.Split(new char[] { ':' } );
										
										string S3 = bits[0].Substring(1) + ":" + bits[1] + ":" + bits[2];
										
										SP.Set(bits[3], true);
										
										DSS.AddData(SP, S3, true);
									}
									else
										SP.Set(o.InnerText, true);
								}
						
								if(o.Name == "min" || o.Name == "minimum")
								{
									SP.Minimum = float.Parse(o.InnerText);
								}
						
								if(o.Name == "max" || o.Name == "maximum")
								{
									SP.Maximum = float.Parse(o.InnerText);
								}
							
							}
						}
						
						// The status format maps 0 and 1 to labels, "|0=Off|1=On" by default. With
						// on "Running" and off "Stopped" it becomes "|0=Stopped|1=Running"; the
						// range is left at 0 to 0.
						if(name == "STATUS")
						{
							Format = "|0=Off|1=On";
							
							string on = string.Empty;
							string off = string.Empty;
							
							foreach(XmlNode o in n.ChildNodes)
							{
								if(o.Name == "on")
								{
									on = o.InnerText;
								}
							
								if(o.Name == "off")
								{
									off = o.InnerText;
								}
						
								if(o.Name == "state")
								{
									if(o.InnerText[0] == '@')
									{
										string[] bits = o.InnerText.Split(new char[] { ':' } );
										
										string S3 = bits[0].Substring(1) + ":" + bits[1] + ":" + bits[2];
										
										SP.Set(bits[3], true);
										
										DSS.AddData(SP, S3, true);
									}
									else
										SP.Set(o.InnerText, true);
								}
							}
							
							if(on != string.Empty && off != string.Empty)
								Format = "|0="+off+"|1="+on;
							
							SP.Format = Format;
							SP.Minimum = 0;
							SP.Maximum = 0;
							
						}
					}
				}
				catch(System.Exception e)
				{
					Debug.Log("EXCEPTION - " + e.Message);
				}
				
			}
		}
		catch
		{
		}
		
		
		// The front queue entry is removed even when parsing failed, and an empty queue marks the
		// load as complete.
		ObjectsPresent.RemoveAt(0);
		
		if(ObjectsPresent.Count == 0)
		{
			Complete = true;
			Loadable = false;
		}
		
		Loading = false;
	}
	
	/// <summary>
	/// Depth-first search for the child path Route starting at Base. With Route ["Pump","Motor"] it
	/// finds a child named Pump, recurses with Depth 1 and returns Pump's child Motor. If a
	/// matching child has no match further down, Depth is restored and later siblings with the same
	/// name are tried.
	/// </summary>
	GameObject FollowPath(GameObject Base, int Depth, ref string[] Route)
	{
		for(int ChildIndex = 0; ChildIndex < Base.transform.childCount; ChildIndex++)
		{
			if(Base.transform.GetChild(ChildIndex).name == Route[Depth])
			{
			
				Depth += 1;
				
				if(Depth >= Route.Length)
				{
					return Base.transform.GetChild(ChildIndex).gameObject;
				}
				
				GameObject G = FollowPath(Base.transform.GetChild(ChildIndex).gameObject, Depth, ref Route);
				
				if(G != null)
				{
					return G;
				}
				Depth -= 1;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// For each identity element, finds the sub-object at its slash-separated path, records its
	/// property bindings on a new AssetBindingDetail and appends it to the queue as a bound
	/// ObjectDetail. A boundto value of 0 or a non-number skips that identity or property.
	/// </summary>
	void LoadObjectBindings(GameObject G, XmlNode N)
	{
		Debug.Log("Loading Bindings & Connecting to ARDI");
		
		
		foreach(XmlNode B in N.ChildNodes)
		{
			if(B.Name == "identity")
			{
				string[] bits = B.Attributes["path"].Value.Split(new char[] {'/'});
				
				GameObject BoundObject = FollowPath(G, 0, ref bits);
				
				
				if(BoundObject == null)
				{
					Debug.Log("Unable To Find Bound Object " + B.Attributes["path"].Value);
					continue;
				}
				
				Debug.Log("Found Bound Object!");
				
				string id = B.Attributes["boundto"].Value;
				int i = 0;
				int.TryParse(id, out i);
				
				if(i == 0)
					continue;
			
				string Name = B.Attributes["fromname"].Value;
				string NewName = B.Attributes["toname"].Value;
				int Number = i;
			
				
				AssetBindingDetail A = BoundObject.AddComponent<AssetBindingDetail>();
				A.NewIdentity = NewName;
				
				SharedProperty[] SPC = BoundObject.GetComponents<SharedProperty>();
				
				foreach(XmlNode P in B.ChildNodes)
				{
					if(P.Name == "property")
					{
						id = P.Attributes["boundto"].Value;
						i = 0;
						int.TryParse(id, out i);
						if(i == 0)
							continue;
						
						int Number1 = i;
						string Name1 = P.Attributes["fromname"].Value;
						string NewName1 = P.Attributes["toname"].Value;
						
						
						AssetBindingDetail.PropertyBinding PB = new AssetBindingDetail.PropertyBinding();
						PB.FromName = Name1;
						PB.ToName = NewName1;
						PB.ARDIPropID = Number1;
						
						A.PropBindings.Add(PB);
						
						
						
					}
				}
				
				ObjectDetail OD = new ObjectDetail();
				OD.Style = ObjectDetail.ObjectStyle.bound;
				OD.ID = Number;
				OD.Temporary = BoundObject;
				OD.Name = Name;
			
				ObjectsPresent.Add(OD);
			}
		}
		
		
	}
	
	/// <summary>
	/// Builds a model from OBJ text and decorates it from the asset's XML element: material,
	/// collider, focus and dashboard interactions, its skin group and a SharedVariable for each
	/// MEASUREMENT value.
	/// </summary>
	GameObject LoadObject(string S, XmlNode Data, GameObject CloneFrom = null)
	{
		GameObject G = null;
		
		if(S != string.Empty)
		{
			G = OBJCreator.CreateFromText(S, "AssetInfo", false);
		}
		else
		{
			// An empty text clones CloneFrom instead of parsing anything.
			G = Instantiate<GameObject>(CloneFrom);
			Debug.Log("Cloning!");
		}
		
		G.GetComponent<Renderer>().material = Asset;
		
		string ColourStr = Data.Attributes["colour"].Value;
		
		
		G.AddComponent<BoxCollider>();
		
		FocusOnDynamic FOD = G.AddComponent<FocusOnDynamic>();
		FOD.Name = "Focus";
		
		ShowDashboard SD = G.AddComponent<ShowDashboard>();
		SD.ItemID = Data.Attributes["id"].Value;
		SD.Name = "Show Dashboard";
		
		Debug.Log("Loading Object " + Data.Attributes["name"].Value + " from OBJ Model File...");
		
		
		TextureDetail D = new TextureDetail();
		D.Colour = HexToRGB(ColourStr);
		D.Ob = G;
		
		
		
		// Every object joins the group for its skin ID; LoadTextures later tints and textures each
		// group in one pass, skipping skin 0.
		int SkinID = int.Parse(Data.Attributes["skin"].Value);
		
		if(TextureList.ContainsKey(SkinID))
		{
			TextureList[SkinID].Add(D);
		}
		else
		{
			TextureList.Add(SkinID, new List<TextureDetail>());
			TextureList[SkinID].Add(D);
		}
		
		
		foreach(XmlNode N in Data.ChildNodes)
		{
			if(N.Name == "value")
			{
				int ValueID = int.Parse(N.Attributes["id"].Value);
				
				
				foreach(PropertyInfo PI in PropertyList)
				{
					if(PI.ID == ValueID)
					{
						if(PI.TypeName == "MEASUREMENT")
						{
							SharedVariable V = G.AddComponent<SharedVariable>();
							V.Name = PI.Name;
							
							
							string Val = N.Attributes["measurement"].Value;
							
							if(Val.Length > 0)
							{
							// For a measurement "@x:y:feed:5" in Interactive mode, the variable
							// subscribes under "<asset id>:<value id>:feed" and starts at 5; the
							// IDs from the XML take the place of the first two parts. In Editing
							// mode it stays at "0".
							if(Val[0] == '@')
							{
								V.Value = "0";
								
								if(DSS == null)
								{
									DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
								}
								
								if(Mode == BuildMode.Interactive)
									{
								string[] bits = Val.Split(new char[] {':'});
								
								DSS.AddData(V, Data.Attributes["id"].Value + ":" + N.Attributes["id"].Value + ":" + bits[2], true);
								
									
								if(bits.Length > 3)
									V.Value = bits[3];
							
								}
							}
							else
								V.Value = Val;
							}
							
							
							
							V.Minimum = float.Parse(N.Attributes["min"].Value);
							V.Maximum = float.Parse(N.Attributes["max"].Value);
							
							// Builds a format string from the decimal places and units: places "2"
							// and units "kW" give "{0:f2}kW", which shows 3.14159 as 3.14kW.
							V.Format = "{0:f" + N.Attributes["places"].Value + "}" + N.Attributes["units"].Value;
							
						}
						
						// The first definition with this ID ends the search; types other than
						// MEASUREMENT add nothing.
						break;
					}
				}
			}
		}
		
		return G;
	}
	
	
	
	/// <summary>
	/// Reads one asset's full detail reply: its MODEL property gives the model ID, and the skin ID
	/// and colour are added to TextureList when the skin ID is nonzero. Parse failures are logged
	/// and otherwise ignored.
	/// </summary>
	void LoadObjectDetails(string S)
	{
		XmlDocument Doc = new XmlDocument();
		try
		{
		
			Debug.Log("Loading Details...");
		
			Doc.LoadXml(S);
			
			string LocStr = string.Empty;
			string ModStr = string.Empty;
		
			LoadingDoc = Doc;
		
			XmlNodeList ID1 = Doc.GetElementsByTagName("id");
			
			string Name = ID1[0].InnerText;
			
			XmlNodeList Properties = Doc.GetElementsByTagName("properties");
			
			foreach(XmlNode n in Properties[0].ChildNodes)
			{
				XmlNode atr = n.Attributes.GetNamedItem("type");
				if(atr != null)
				if(atr.Value == "MODEL")
				{
					int tID = 0;
					
					TextureDetail TEX = new TextureDetail();
					
					foreach(XmlNode o in n)
					{
						if(o.Name == "modelid")
						{
							ModStr = o.InnerText;
							Debug.Log("Got A Model ID!");
						}
						
						if(o.Name == "skinid")
						{
							try
							{
							tID = int.Parse(o.InnerText);
							}
							catch
							{
							}
						}
						
						if(o.Name == "colour")
						{
							try
							{
							TEX.Colour = HexToRGB(o.InnerText.Substring(1).ToUpper());
							}
							catch
							{
							}
						}
						
					}
					
					if(tID != 0)
					{
						if(TextureList.ContainsKey(tID))
						{
							TextureList[tID].Add(TEX);
						}
						else
						{
							TextureList.Add(tID, new List<TextureDetail>());
							TextureList[tID].Add(TEX);
						}
					}
					
					
				}
			}
			
			if(ModStr != string.Empty && LocStr != string.Empty)
			{
			Debug.Log("Loading Object Model # " + ModStr + " For Object " + Name);
			}
			else
			{
				Debug.Log("Object " + Name + " Has No Model or Location Info");
			}
			
			return;
		}
		
		
		catch(System.Exception ex)
		{
			Debug.LogError("Object Load Failed:" + ex.Message);
		}
	}
	
	/// <summary>
	/// Connects a bound sub-object to another asset's data. It locates the asset in Created,
	/// follows SubComponent to the sub-object, takes the asset's name for its Identity (hidden from
	/// search), and for each binding property copies format and range into the SharedVariable whose
	/// name matches, subscribing it when the value is live.
	/// </summary>
	void ApplyBinding(BindingInstructions BI)
	{
		GameObject G = null;
		
		foreach(ObjectIndex OBL in Created)
		{
			if(OBL.ID == BI.AssetID)
			{
				G = OBL.G;
				break;
			}
		}
		
		if(G == null)
			return;
		
		string[] bits = BI.SubComponent.Split(new char[] { '/' });
		
		GameObject B = FollowPath(G, 0, ref bits);
		
		if(B == null)
		{
			Debug.Log("Unable To Find Bound Object " + BI.SubComponent + " On Asset " + BI.AssetID + " / " + G.name);
			return;
		}
		
		
		
		BindingAssetDetail AB = null;
		
		foreach(BindingAssetDetail AS in Assets)
		{
			if(AS.ID == BI.BoundTo)
			{
				AB = AS;
				break;
			}
		}
		
		if(AB == null)
		{
			Debug.LogError("Bound Object Information Not Loaded!");
			return;
		}
		
		Identity I = B.GetComponent<Identity>();
		if(I != null)
		{
			I.Name = AB.Name;
			I.Searchable = false;
		}
		
		SharedVariable[] SVs = B.GetComponents<SharedVariable>();
		
		if(BI.BP != null)
		foreach(BindingProperty BP in BI.BP)
		{
			foreach(SharedVariable SV in SVs)
			{
				if(SV.Name == BP.ModelProperty)
				{
					foreach(BindingAssetProperty BAP in AB.Properties)
					{
						if(BAP.ID == BP.ARDIProperty)
						{
							// A live value "@tag" on asset 40, property 3 is subscribed under
							// "40:3:tag". An empty value throws IndexOutOfRangeException here.
							if(BAP.Value[0] == '@')
							{
								DSS.AddData(SV, AB.ID + ":" + BAP.ID + ":" + BAP.Value.Substring(1), true);
							}
							
							SV.Format = BAP.Format;
							SV.Minimum = BAP.Range.x;
							SV.Maximum = BAP.Range.y;
						}
					}
					
					
				}
			}
		}
		
		
		
	}
	
	
	/// <summary>
	/// Runs at most once, guarded by ObjectsShown. It activates every built object, refreshes the
	/// interaction list, applies all bindings and refreshes the search index.
	/// </summary>
	void ShowObjects()
	{
		if(ObjectsShown == false)
		{
		ObjectsShown = true;
		
		DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
		
		
		foreach(ObjectIndex OBL in Created)
		{
			OBL.G.SetActive(true);
		}
		
		
			Debug.Log("Refreshing Interaction System Properties & Binding");
			
			InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
			if(IS != null)
				IS.UpdateList();
			
			string Full = string.Empty;
			
			foreach(ObjectIndex OEO in Created)
			{
				Full += ", " + OEO.ID +"=" + OEO.G.name;
			}
			
			
			// DSS is fetched above before this loop, because ApplyBinding subscribes live values
			// through it.
			foreach(BindingInstructions BI in ToBind)
			{
				ApplyBinding(BI);
			}
			
			SearchIndex.Refresh();
			}
	}
	/// <summary>
	/// Drives the load: it starts Load once a server address exists, takes one queue entry at a
	/// time while no load is running, and marks completion when the queue is empty and idle.
	/// </summary>
	void Update()
	{
		if(ServerName == string.Empty)
			ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		
		
		if(ServerName != string.Empty)
			if(Initialised == false)
				Load();
		
		if(Loadable == true)
		{
			if(Loading != true && ObjectsPresent.Count == 0)
			{
				Loadable = false;
				Complete = true;
				
				Debug.Log("Load Complete!");
				
				ShowObjects();
			}
			else
				if(Loading != true)
			{
				Loading = true;
				
				// The front entry is removed after this call even when GetObjectModel started a
				// download, because the coroutine keeps its own reference to the entry. An entry
				// without a placeholder is removed without being loaded.
				if(ObjectsPresent[0].Temporary != null)
				{
					Debug.Log("Not Loading - Loading Set!");
				
					GetObjectModel(ObjectsPresent[0]);
				}
				
				ObjectsPresent.RemoveAt(0);
			}
		}
		
		
		// Runs once after completion. It starts the path and camera details and, separately, the
		// relationship fetch whose end calls AddRelationships; ShowObjects does nothing here if
		// the branch above already ran it.
		if(Complete == true)
			if(RelationshipsAdded == false)
		{
			StartCoroutine(RequestDetails(null));
			
			RelationshipsAdded = true;

			LoadRelationships();
			
			ShowObjects();
		}
		
	}
	
	/// <summary>
	/// Final setup stage, called when FetchRelationships ends. It publishes the relationship types
	/// to RelationshipDetails, links related objects, refreshes the interaction, search, layout,
	/// display mode and flow systems, re-enables live data, and starts the texture and alert loads.
	/// </summary>
	void AddRelationships()
	{
		RelationshipsAdded = true;
		
		RelationshipDetails RL = DataCore.GetCore().GetComponent<RelationshipDetails>();
		RelDetail[] l = new RelDetail[Relationships.Count];
		int ik = 0;
		foreach(RelationInfo RE1 in Relationships)
		{
			RelDetail RE = new RelDetail();
			RE.Name = RE1.Name;
			RE.Forwards = RE1.DownName;
			RE.ForwardsString = RE1.DownName;
			RE.Backwards = RE1.UpName;
			RE.BackwardsString = RE1.UpName;
			RE.Colour = RE1.Colour;
			RE.ID = RE1.ID;
			
			
			// Passes is a comma list of property IDs turned into names: with property 3 named
			// "Flow", "3,,9" gives ["Flow", null, null], since an empty or unknown ID leaves its
			// slot null. A non-numeric ID throws, and the catch keeps whatever was assigned before
			// it.
			if(RE1.Passes != string.Empty)
			{
			try
			{
				string[] IDs2 = RE1.Passes.Split(new char[] { ',' });
				
				string[] VARS = new string[IDs2.Length];
				
				int iii = -1;
				
				foreach(string s in IDs2)
				{
					iii++;
					if(s != string.Empty)
					{
						string M = string.Empty;
						
						int ID_Parsed = int.Parse(s);
						foreach(PropertyInfo II in PropertyList)           
						{   
							if(II.ID == ID_Parsed)
							{
								M = II.Name;
								break;
							}
						}
					
						if(M != string.Empty)
							VARS[iii] = M;
						
						RE.FlowVariables = VARS;
					}
				}
			}
			catch
			{
			}
			}
			
			// Every type other than "physical" is drawn thin.
			if(RE1.TypeName != "physical")
			{
				RE.Thin = true;
			}
			
			l[ik] = RE;
			ik++;
		}
		
		RL.Relationships = l;
		
		Debug.Log("There are " + Relations.Count + " Relationships To Be Added Across " + Created.Count + " Objects");
		
		
		

		
		// For each instance the source object gets a RelatedTo aimed at the target with Forwards
		// false, and the target gets one aimed back with Forwards true. Instances with an unknown
		// type are skipped silently, while missing objects are logged.
		foreach(RelInfo RI in Relations)
		{
			GameObject G = null;
			GameObject G2 = null;
			
			foreach(ObjectIndex OEO in Created)
			{
				if(OEO.ID == RI.from)
				{
					G = OEO.G;
				}
				
				if(OEO.ID == RI.to)
				{
					G2 = OEO.G;
				}
				
				if(G != null && G2 != null)
					break;
			}
			
			RelationInfo RE1 = null;
			
			foreach(RelationInfo RInf in Relationships)
			{
				if(RInf.ID == RI.type)
				{
					RE1 = RInf;
					break;
				}
			}
			
			if(RE1 == null)
				continue;
			
			
			if(G != null && G2 != null)
			{
				RelatedTo RT = G.AddComponent<RelatedTo>();
				RT.Target = G2;
				RT.Relationship = RE1.Name;
				RT.Forwards = false;
				
				RT = G2.AddComponent<RelatedTo>();
				RT.Target = G;
				RT.Relationship = RE1.Name;
				RT.Forwards = true;
				
				
				GameObject G3 = null;
				GameObject G4 = null;
				
				
				string[] S = RE1.Name.ToUpper().Split(new char[] { ' ' });
				
				G3 = GetAnchor(G2, true, RE1.Name);
				
				G4 = GetAnchor(G, false, RE1.Name);
			}
			else
			{
				Debug.Log("Coundn't Find GameObjects For A Relationship Between " + RI.from + " and " +  RI.to);
			}
			
		}
		
		
		
		InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
		
		if(IS != null)
			IS.UpdateList();
		
		
		
		SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();
		if(SI != null)
		SI.Reload();
		
		
		DynamicLayoutManager DLM = DataCore.GetCore().GetComponent<DynamicLayoutManager>();
		
		// Focuses on the first relationship type, other than Location, whose colour is not white;
		// if there is none, the Location view is used.
		string View = "Location";
		
		foreach(RelDetail RE in RL.Relationships)
		{
			if(RE.Name == "Location")
				continue;
			
			if(RE.Colour != Color.white)
			{
				View = RE.Name;
				break;
			}
		}
		DLM.FocusOn(AroundAsset, View);
		
		
		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		if(DMB != null)
		{
			DMB.ReloadObjectList();
			DMB.ProcessSubModes();
		}
		
		
		// DSS was set by ShowObjects, which has run by now; this turns live data back on after
		// Load disabled it.
		if(DSS != null)
		{
			Debug.Log("Enabling Dynamic Server Data");
			DSS.enabled = true;
			
		}
		
		
		
		PropertyFlowManager PFM = DataCore.GetCore().GetComponent<PropertyFlowManager>();
		if(PFM != null)
			PFM.Apply();

		TextureLoading = true;
		LoadTextures();
		
		IsLoading = false;

		if(AutoScript != null && AutoScript != string.Empty)
		{

		DisplayUI DUI = Camera.main.GetComponent<DisplayUI>();
		DUI.RunWebScript(AutoScript);
		}
		
		// Alerts are loaded only in Interactive mode, and only once the objects and interaction
		// list are in place.
		if(Mode == BuildMode.Interactive)
		StartCoroutine(LoadAlerts());
	}
	
	/// <summary>
	/// Adds an alarm to each built asset named in the alert feed, then refreshes the interaction
	/// list. A failed request is logged and no alarms are added.
	/// </summary>
	IEnumerator LoadAlerts()
	{
		
		Debug.LogWarning("Querying... " + "http://" + ServerName + "/api/getenvalerts.php?id=" + EnvironmentAsset);
		
		WWW www = new WWW("http://" + ServerName + "/api/getenvalerts.php?id=" + EnvironmentAsset);
		yield return www;
		
		bool Any = false;
		
		RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
		
		if(RPC == null)
		{
			RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
		}
		
		
		if(!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("Failed To Get Alert Data");
		}
		else
		{
			XmlDocument Doc = new XmlDocument();
			Doc.LoadXml(www.text);
			
			XmlNodeList alerts = Doc.GetElementsByTagName("alert");
			
			foreach(XmlNode n in alerts)
			{
				int asset = int.Parse(n.Attributes["asset"].Value);
				GameObject G1 = null;
				
				foreach(ObjectIndex OEO in Created)
					if(OEO.ID == asset)
					{
						G1 = OEO.G;
						break;
					}
				
				if(G1 != null)
				{
					
					// An alert named "HighTemp" on object "Pump 1" adds the property
					// "HighTemp_Trigger" holding the alert state, and the alarm watches "Pump
					// 1.HighTemp_Trigger", firing at 1.
					SharedProperty SP = G1.AddComponent<SharedProperty>();
					SP.Name = n.Attributes["name"].Value + "_Trigger";
					SP.Value = n.Attributes["state"].Value;
					
					DigitalAlarmResponse DAR = G1.AddComponent<DigitalAlarmResponse>();
					DAR.Property = G1.name + "." + SP.Name;
					DAR.AlarmName = n.Attributes["name"].Value;
					DAR.AlarmShader = DefaultAlarmShader;
					DAR.AlarmAnimation = DefaultAlarmAnimation;
					DAR.AlarmIf = 1.0f;
					
					Any = true;
				}
			}
		}
		
		
		
		InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
		
		if(IS != null)
			IS.UpdateList();
		
		
	}
	
	/// <summary>
	/// Downloads the diffuse image for one skin ID and sets it as _Diffuse on every object in the
	/// group passed in para. A failed download leaves the materials unchanged.
	/// </summary>
	IEnumerator RequestSkinDiffuse(object[] para)
	{
		int ID = (int)para[0];
		List<TextureDetail> G = (List<TextureDetail>)para[1];
		
		Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
		
		WWW www = new WWW("http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
		yield return www;
		
		if(string.IsNullOrEmpty(www.error))
		{
			foreach(TextureDetail S in G)
			{
				S.Ob.GetComponent<Renderer>().material.SetTexture("_Diffuse", www.texture);
			}
		}
	}
	
	/// <summary>
	/// Same as RequestSkinDiffuse for the surface image, which is set as _Specular.
	/// </summary>
	IEnumerator RequestSkinSurface(object[] para)
	{
		int ID = (int)para[0];
		List<TextureDetail> G = (List<TextureDetail>)para[1];
		
		Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/surface/" + ID + ".png");
		
		WWW www = new WWW("http://" + ServerName + "/media/models/skins/surface/" + ID + ".png");
		yield return www;
		
		if(string.IsNullOrEmpty(www.error))
		{
			foreach(TextureDetail S in G)
			{
				S.Ob.GetComponent<Renderer>().material.SetTexture("_Specular", www.texture);
			}
		}
	}
	
	
	
	/// <summary>
	/// For each skin group except 0, tints every object's material with its colour and starts the
	/// diffuse and surface downloads for the group. An exception in a group is logged and the next
	/// group is tried.
	/// </summary>
	void LoadTextures()
	{
		Debug.Log("Loading Textures for Objects");
		
		foreach(KeyValuePair<int, List<TextureDetail>> KVP in TextureList)
		{
			
			if(KVP.Key == 0)
				continue;
			
			// In Editing mode skin -1 objects get EditorInvisibleMaterial. The continue only skips
			// within the inner loop, so the -1 group then goes on to the tint and download steps
			// below like any other group.
			if(KVP.Key == -1)
			{
				foreach(TextureDetail TD in KVP.Value)
				{
					if(Mode == BuildMode.Editing)
					{
						TD.Ob.GetComponent<Renderer>().material = EditorInvisibleMaterial;
					}
					else
						continue;
				}
				
			}
			
			try
			{
				foreach(TextureDetail TD in KVP.Value)
				{
					// Reading Renderer.material gives each renderer its own material instance, so
					// objects that share a skin can still carry different tints.
					TD.Ob.GetComponent<Renderer>().material.SetColor("_Colour", TD.Colour);
				}
				
				object[] para = { KVP.Key, KVP.Value };
				
				StartCoroutine(RequestSkinDiffuse(para));
				
				
				
					para = new object[] { KVP.Key, KVP.Value };
				
				StartCoroutine(RequestSkinSurface(para));
						
			}
			catch
			{
				Debug.Log("Unable To Load Texture for Item");
			}
			
		}
		
		
	}
	
	/// <summary>
	/// Picks the child of To where a relationship attaches. R1 is the first word of the
	/// relationship name, and each child is classed by its last direction word (inlet words give 1,
	/// outlet words give -1). Forwards rejects outlets and !Forwards rejects inlets. For "Water
	/// Supply" with children "Water Outlet" and "Water Inlet" and Forwards true, R1 is WATER, the
	/// outlet is rejected and "Water Inlet" is returned.
	/// </summary>
	GameObject GetAnchor(GameObject To, bool Forwards, string Relationship)
	{
		string R1 = Relationship.ToUpper().Split(new char[] { ' ' } )[0];
		
		GameObject F = To;
		
		for(int i = 0; i < To.transform.childCount; i++)
		{
			string OB = To.transform.GetChild(i).name.ToUpper();
			
			string[] words = OB.Split(new char[] { ' ' } );
			
			int LastResult = 0;
			
			foreach(string B in words)
			{
				if(B != null)
				{
					if(B == "IN" || B == "INLET" || B == "ENTRY" || B == "SOURCE" || B == "SUPPLY" || B == "INPUT")
					{
						LastResult = 1;
					}
					else
					if(B == "OUT" || B == "OUTLET" || B == "EXIT" || B == "OUTPUT" || B == "REGULATED")
					LastResult = -1;
				}
			}
		
		
			
			// The name test is a substring match, so R1 "AIR" also matches a child named "CHAIR".
			if(OB.IndexOf(R1) != -1)
			{
				if(!(Forwards == true && LastResult == -1))
				if(!(Forwards == false && LastResult == 1))
				{
					return To.transform.GetChild(i).gameObject;
				}
			}
			
			
			// F ends as the last compatible child, so with no name match the anchor is the last
			// child whose direction does not conflict, or To itself when every child conflicts or
			// there are none.
			if(!(Forwards == true && LastResult == -1))
				if(!(Forwards == false && LastResult == 1))
			{
				F = To.transform.GetChild(i).gameObject;
				}
		}
		
		return F;
	}
	
	void LoadRelationships()
	{
		Debug.Log("Loading All Relationships...");
		StartCoroutine(FetchRelationships());
	}
	
	
	/// <summary>
	/// Reads the relationship feed: each built asset gets a Show Related interaction, incoming
	/// relationships are stored in Relations, chain links become path points in the
	/// RelationshipPathCollection, and isolation points are attached. An invalid XML reply ends the
	/// coroutine without calling AddRelationships, while a failed request still calls it.
	/// </summary>
	IEnumerator FetchRelationships()
	{
			Debug.Log("Querying... " + "http://" + ServerName + "/api/getderelationships.php?id=" + EnvironmentAsset);
		
		WWW www = new WWW("http://" + ServerName + "/api/getderelationships.php?id=" + EnvironmentAsset);
		yield return www;
		
		RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
		
		if(RPC == null)
		{
			RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
		}
		
		
		if(!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("Failed To Get Data");
		}
		else
		{
			XmlDocument Doc = new XmlDocument();
			
			try
			{
				Doc.LoadXml(www.text);
			}
			catch
			{
				Debug.LogError("Failed To Read XML Feed: " + www.text);
				yield break;
			}
			
			XmlNodeList Assets = Doc.GetElementsByTagName("asset");
			
			foreach(XmlNode A in Assets)
			{
				GameObject G = null;
				int ID = int.Parse(A.Attributes["id"].Value);
			
				foreach(ObjectIndex OEO in Created)
					if(OEO.ID == ID)
					{
						G = OEO.G;
						break;
					}
				
				if(G == null)
					continue;
					
				
				ShowRelated SR = G.GetComponent<ShowRelated>();
				if(SR == null)
					SR = G.AddComponent<ShowRelated>();
				
				SR.Name = "Show Related Objects";
				
				bool HasEnergy = false;
				
				foreach(XmlNode N in A)
				{
					if(N.Name == "relationship")
					{
						RelInfo RI = new RelInfo();
						
						// Only elements without a to attribute carry from and rel values; the
						// current asset is the target.
						XmlAttribute XA = N.Attributes["to"];
					
						if(XA == null)
						{
							RI.from = int.Parse(N.Attributes["from"].Value);
							RI.to = ID;
							RI.type = int.Parse(N.Attributes["rel"].Value);
						
							if(N.ChildNodes.Count > 0)
							{
								foreach(XmlNode X in N.ChildNodes)
								{
									if(X.Name == "chain")
									{
										// Each chain link becomes one point, wired to the ID of
										// the next link. For links 101, 102 and 103, 101 is added
										// as an output leading to 102, 102 as a point leading to
										// 103, and 103 as an input to its anchor object, or as a
										// point leading to 0 when it has none.
										int Count = -1;
										
										foreach(XmlNode X1 in X.ChildNodes)
										{
											Count++;
											
											string AnchorType = X1.Attributes["anchor"].Value;
												
											GameObject Parent = null;
											
											int ParentID = -1;
											
											Vector3 Position = new Vector3(0, 0, 0);
											
											int PlaceID = int.Parse(X1.Attributes["id"].Value);
											
											if(AnchorType.Trim() == string.Empty)
											{
												Position = StrToVector(X1.Attributes["pos"].Value);
											}
											else
											{
											
											string[] Anchor = AnchorType.Split(new char[] { ':' } );
											
											if(Anchor[0] == "A")
											{
												GameObject G1 = null;
												
												ParentID = int.Parse(Anchor[1]);
												
												if(ParentID != ID)
												{
													foreach(ObjectIndex OEO in Created)
														if(OEO.ID == ParentID)
													{
														G1 = OEO.G;
														break;
													}
												}
												else
													G1 = G;
												
												if(G1 != null)
												{
												// An "A:<id>" anchor gives a position local to that
												// asset, turned into world space by its transform;
												// an empty anchor leaves pos as an absolute
												// position.
												Position = G1.transform.TransformPoint(StrToVector(X1.Attributes["pos"].Value));
												}
												else
												{
													Debug.LogError("ERROR - Unable To Add Relative Chain Link - Parent Object ( " + Anchor[1] + " ) Not Found");
												}
												
												Parent = G1;
											}
											
											}
											
											// With a single link, index 1 does not exist, so the
											// lookup throws and the catch logs it instead of
											// adding a point.
											if(Count == 0)
											{
												try
												{
													int NextID = int.Parse(X.ChildNodes[Count+1].Attributes["id"].Value);
													RPC.AddOutput(PlaceID, RI.type, Position, NextID, G);
												}
												catch(System.Exception E)
												{
													Debug.LogError("Cound Not Add First Point - " + E.Message + " / " + E.StackTrace);
													Debug.Log(X.InnerXml);
												}
											}
											else
											
											if(Count == X.ChildNodes.Count-1)
											{
												if(Parent != null)
													RPC.AddInput(PlaceID, RI.type, Position, ParentID, Parent);
												else
													RPC.AddPoint(PlaceID, RI.type, Position, 0);
											}
											else
											{
												
												int NextID = int.Parse(X.ChildNodes[Count+1].Attributes["id"].Value);
												
													RPC.AddPoint(PlaceID, RI.type, Position, NextID);
												
											}
										}
									}
								}
								
								
							}
						}
						
						Relations.Add(RI);
						
						// HasEnergy limits the Show Isolation Points interaction to the first
						// energy relationship found on each asset.
						if(!HasEnergy)
						foreach(RelationInfo RInf in Relationships)
						{
							if(RInf.ID == RI.type && RInf.Energy)
							{
								ShowIsolation SI = G.AddComponent<ShowIsolation>();
								SI.Name = "Show Isolation Points";
								HasEnergy = true;
							}
						}
					}
					
					// Each child of an isolationpoint element holds a relationship type ID; its
					// IsolationPoint takes that type's name, or an empty string when the ID is
					// unknown.
					if(N.Name == "isolationpoint")
					{
						
						foreach(XmlNode IP in N)
						{
						IsolationPoint II = G.AddComponent<IsolationPoint>();
						II.Relationship = string.Empty;
						
						int BoundID = int.Parse(IP.InnerText);
						
							
							foreach(RelationInfo RInf in Relationships)
							{
								if(RInf.ID == BoundID)
								{
									II.Relationship = RInf.Name;
									break;
								}
							}
						}
					}
				}
			}
			
		}
		
		AddRelationships();
	}
	
	
	
	/// <summary>
	/// Rebuilds a cloned model's asset-specific components from the entry's XML element: Identity,
	/// focus and dashboard interactions, skin group and MEASUREMENT variables, using the same rules
	/// as LoadObject.
	/// </summary>
	void CopyProperties(GameObject G, ObjectDetail OD)
	{
		XmlNode Data = OD.Data;
		
		SharedVariable[] D1 = G.GetComponents<SharedVariable>();
		
		foreach(SharedVariable S in D1)
		{
			// The old variables and interactions are removed so only the rebuilt ones stay;
			// Destroy takes effect at the end of the frame.
			Destroy(S);
		}
		
		Interaction[] D2 = G.GetComponents<Interaction>();
		foreach(Interaction I in D2)
		{
			Destroy(I);
		}
		
		string ColourStr = Data.Attributes["colour"].Value;
		
		
		Identity ID1 = G.GetComponent<Identity>();
		if(ID1 == null)
			ID1 = G.AddComponent<Identity>();
		
		
		Debug.Log("Copying Properties Into Object " + G.name + " from " + ID1.Name);
		
		ID1.ARDIID = OD.ID;
		ID1.Name = OD.Name;
		
		FocusOnDynamic FOD = G.AddComponent<FocusOnDynamic>();
		FOD.Name = "Focus";
		
		ShowDashboard SD = G.AddComponent<ShowDashboard>();
		SD.ItemID = Data.Attributes["id"].Value;
		SD.Name = "Show Dashboard";
		
		TextureDetail D = new TextureDetail();
		D.Colour = HexToRGB(ColourStr);
		D.Ob = G;
		
		
		
		int SkinID = int.Parse(Data.Attributes["skin"].Value);
		
		if(TextureList.ContainsKey(SkinID))
		{
			TextureList[SkinID].Add(D);
		}
		else
		{
			TextureList.Add(SkinID, new List<TextureDetail>());
			TextureList[SkinID].Add(D);
		}
		
		
		foreach(XmlNode N in Data.ChildNodes)
		{
			if(N.Name == "value")
			{
				int ValueID = int.Parse(N.Attributes["id"].Value);
				
				
				foreach(PropertyInfo PI in PropertyList)
				{
					if(PI.ID == ValueID)
					{
						if(PI.TypeName == "MEASUREMENT")
						{
							SharedVariable V = G.AddComponent<SharedVariable>();
							V.Name = PI.Name;
							
							string Val = N.Attributes["measurement"].Value;
							
							if(Val.Length > 0)
							{
								if(Val[0] == '@')
								{
								
								V.Value = "0";
								
								if(DSS == null)
								{
									DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
								}
								
								if(Mode == BuildMode.Interactive)
								{
								string[] bits = Val.Split(new char[] {':'});
								
								DSS.AddData(V, Data.Attributes["id"].Value + ":" + N.Attributes["id"].Value + ":" + bits[2], true);
								
								if(bits.Length > 3)
									V.Value = bits[3];
								}
								}
									
								else
									V.Value = Val;
							}
							
							
							V.Minimum = float.Parse(N.Attributes["min"].Value);
							V.Maximum = float.Parse(N.Attributes["max"].Value);
							
							V.Format = "{0:f" + N.Attributes["places"].Value + "}" + N.Attributes["units"].Value;
							
						}
						
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds the tag names from the tag feed to each built asset's Tagged component, then reloads
	/// the search index so the tags can be searched. A failed request is logged and no tags are
	/// added.
	/// </summary>
	IEnumerator LoadTags()
	{
		
		Debug.LogWarning("Querying... " + "http://" + ServerName + "/api/getenvtags.php?id=" + EnvironmentAsset);
		
		WWW www = new WWW("http://" + ServerName + "/api/getenvtags.php?id=" + EnvironmentAsset);
		yield return www;
		
		bool Any = false;
		
		RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
		
		if(RPC == null)
		{
			RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
		}
		
		
		if(!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("Failed To Get Data");
		}
		else
		{
			XmlDocument Doc = new XmlDocument();
			Doc.LoadXml(www.text);
			
			XmlNodeList Tags = Doc.GetElementsByTagName("tag");
			
			foreach(XmlNode n in Tags)
			{
				int asset = int.Parse(n.Attributes["asset"].Value);
				GameObject G1 = null;
				
				foreach(ObjectIndex OEO in Created)
					if(OEO.ID == asset)
					{
						G1 = OEO.G;
						break;
					}
				
				if(G1 != null)
				{
					
					Tagged T = G1.GetComponent<Tagged>();
					
					if(T == null)
					{
						T = G1.AddComponent<Tagged>();
						T.Tags = new string[] { n.Attributes["name"].Value };
					}
					else
					{
						// The tag array is grown by one on each tag: ["a","b"] plus "c" is copied
						// into a new array ["a","b","c"].
						string[] A = new string[T.Tags.Length + 1];
						
						for(int i = 0; i < T.Tags.Length; i++)
						{
							A[i] = T.Tags[i];
						}
						
						A[T.Tags.Length] = n.Attributes["name"].Value;
						
						T.Tags = A;
					}
					
					
				}
			}
		}
		
		
		SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();
		
		if(SI != null)
			SI.Reload();
	}
	
	
}
