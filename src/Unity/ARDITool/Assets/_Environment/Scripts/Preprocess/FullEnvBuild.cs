/*
 * Builds an interactive 3D scene from a web server. It downloads an environment mesh and a system
 * configuration in parallel, then an asset list whose entries appear first as placeholder cubes
 * and are replaced one at a time by their downloaded models. The ObjectsPresent queue drives this:
 * Update requests details for its head only while Loading is false, and each load path removes the
 * head and clears Loading, so objects are fetched one after another. The fields Location, Facing,
 * Scaling and LoadingDoc carry the current head's details from LoadObjectDetails into LoadObject
 * or LoadBundleObject. Once the queue empties, Update links related objects, refreshes other scene
 * systems, resumes dynamic data and fetches skin textures.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class FullEnvBuild : MonoBehaviour {
	/// <summary>
	/// Interactive adds an alarm response component for each alert in LoadObject; Editing adds only
	/// the trigger property.
	/// </summary>
	public enum BuildMode {
		Interactive,
		Editing
	}

	/// <summary>
	/// Root of the floor mesh; every placeholder and built object is parented to it, so it must
	/// exist before LoadObjectList runs, which the config/environment join ensures.
	/// </summary>
	private GameObject Environment;
	public Material DrawnIn;
	public Material Asset;
	public LayerMask InteractionLayer;
	
	/// <summary>
	/// Given to placeholders, built objects and all their children; EnvironmentLayerNumber goes
	/// only on the floor mesh.
	/// </summary>
	public int LayerNumber;
	public int EnvironmentLayerNumber;

	public Shader DefaultAlarmShader;
	public string DefaultAlarmAnimation;
	
	public BuildMode Mode = BuildMode.Interactive;
	public Texture2D ScaleZeroBased;
	public Texture2D ScaleZeroCenter;
	public Texture2D ScaleDifferential;
	
	/// <summary>
	/// Stays true until AddRelationships has finished, so other scripts can read it to tell when
	/// the scene is complete.
	/// </summary>
	[HideInInspector]
	public bool IsLoading = true;
	
	private string ServerName;
	/// <summary>
	/// Set by Load so the first two requests start once; Update calls Load only while it is false.
	/// </summary>
	private bool Initialised;
	/// <summary>
	/// True while the object queue is being worked; set by LoadObjectList and cleared when the
	/// queue empties.
	/// </summary>
	private bool Loadable;
	/// <summary>
	/// Keeps one object request in flight: set when Update starts a request, cleared by whichever
	/// method finishes handling the queue head.
	/// </summary>
	private bool Loading;
	/// <summary>
	/// Placement of the current queue head, written by LoadObjectDetails and read by LoadObject and
	/// LoadBundleObject when its model arrives.
	/// </summary>
	private Vector3 Location;
	private Vector3 Scaling;
	private Quaternion Facing;
	private int ItemID;
	/// <summary>
	/// ConfigLoaded and EnvLoaded form a join: whichever of LoadSysConfig and LoadEnvironment
	/// finishes second starts the asset list request.
	/// </summary>
	private bool ConfigLoaded;
	private bool EnvLoaded;
	private bool Complete;
	/// <summary>
	/// Largest queue length seen, used as the denominator of the progress bar; it grows when bound
	/// objects are appended to the queue.
	/// </summary>
	private int InitialTotal;
	private float FadeIn = -1;
	public Texture Black;
	public Texture White;
	/// <summary>
	/// Details XML of the current queue head, read by LoadObject and LoadBundleObject for name, id,
	/// properties, relationships, alerts and bindings.
	/// </summary>
	private XmlDocument LoadingDoc;
	private bool RelationshipsAdded;
	private bool TextureLoading;

	/// <summary>
	/// Every built object with its asset ID; AddRelationships looks up both ends of each link here.
	/// </summary>
	private List<ObjectIndex> Created = new List<ObjectIndex>();
	/// <summary>
	/// Relationship types from the configuration, matched by ID; Relations below holds the actual
	/// links between objects.
	/// </summary>
	private List<RelationInfo> Relationships = new List<RelationInfo>();
	/// <summary>
	/// Model ID to a loaded model, so objects sharing a model download it once.
	/// </summary>
	private Dictionary<int, ModelCacheDetail> CachedModels = new Dictionary<int, ModelCacheDetail>();
	
	private class ObjectIndex {
		public int ID;
		public GameObject G;
	}
	
	private class RelationInfo {
		public int ID;
		public string Name;
		public string UpName;
		public string DownName;
		public string Passes;
		public string TypeName;
		public Color Colour = new Color(1,0,0,0);
	}
	
	private class ModelCacheDetail {
		public GameObject Model;
		/// <summary>
		/// Chooses the clone path: true clones through LoadBundleObject, false through LoadObject,
		/// which also reactivates the inactive copy.
		/// </summary>
		public bool WasBundle;
		
		public ModelCacheDetail(GameObject G, bool Bundle) {
			Model = G;
			WasBundle = Bundle;
		}
	}
	
	private class ObjectDetail {
		
		public enum ObjectStyle {
			plain,
			assetbundle,
			/// <summary>
			/// Bound entries refer to an existing child of a built bundle object rather than to a
			/// placeholder, and are handled by LoadBoundDetails.
			/// </summary>
			bound
		}
		
		public string Name;
		public int ID;
		public int ModelID;
		/// <summary>
		/// The placeholder cube, or for bound entries the existing child object.
		/// </summary>
		public GameObject Temporary;
		public ObjectStyle Style;
	}
	
	/// <summary>
	/// Work queue of objects still to load; index 0 is the one being processed, and the load paths
	/// remove it with RemoveAt(0).
	/// </summary>
	private List<ObjectDetail> ObjectsPresent = new List<ObjectDetail>();

	/// <summary>
	/// One directed link between two asset IDs with a relationship type ID, collected from each
	/// object's details without duplicates.
	/// </summary>
	private class RelInfo {
		public int from;
		public int to;
		public int type;
	}

	private List<RelInfo> Relations = new List<RelInfo>();
	
	/// <summary>
	/// Built on first use by GetAnchor and shared by all instances; maps a name word to 0 for an
	/// input-side word or 1 for an output-side word.
	/// </summary>
	private static Dictionary<string, int> AnchorDirectionWords;
	
	/// <summary>
	/// Skin and tint for one object; the entry is created before its model exists, and Ob is filled
	/// in by the next LoadObject or LoadBundleObject call.
	/// </summary>
	private class TextureDetail {
		public GameObject Ob;
		public int SkinNumber;
		public Color Colour;
	}
	
	private List<TextureDetail> TexDetail = new List<TextureDetail>();
	
	// Use this for initialization
	void Start () {
		// ServerName is used as the host part of every request URL; when it is empty here, Update
		// keeps polling for it.
		ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		Debug.Log("Using "+ServerName);
		if (ServerName!=null&&ServerName!=string.Empty) {
			Load();
		}
	}

	void Load() {
		DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
		// Live data stays off during the build and is re-enabled at the end of AddRelationships.
		DSS.enabled=false;

		Debug.Log("Environment Build Starting From '"+ServerName+"'");
		if (!Initialised&&ServerName!=string.Empty) {
			Initialised = true;
			// The environment mesh and the configuration download in parallel; their handlers join
			// through EnvLoaded and ConfigLoaded.
			StartCoroutine(RequestEnvironmentModel(new object[] {3}));
			StartCoroutine(RequestSystemDetail(new object[] {1}));
		}		
	}
	
	IEnumerator RequestEnvironmentModel(object[] para) {
		int ID = (int)para[0];
		
		WWW www=new WWW("http://"+ServerName+"/api/getenvmodel.php?id="+ID);
		yield return www;
			
		LoadEnvironment(www.text);
	}
	
	IEnumerator RequestEnvironmentDetails(object[] para) {
		int ID = (int)para[0];
		
		Debug.Log("Loading Environment Objects...");
		// The reply is an XML list of asset elements, turned into the placeholder queue by
		// LoadObjectList.
		WWW www=new WWW("http://"+ServerName+"/api/getenvdetail.php?rels=no&id="+ID);
		yield return www;
		Debug.Log("Environment Objects Successfully Loaded.");

		LoadObjectList(www.text);
	}
	
	
	IEnumerator RequestSystemDetail(object[] para) {
		Debug.Log ("Loading System Information From http://"+ServerName+"/api/getconfiguration.php");
		
		WWW www=new WWW("http://"+ServerName+"/api/getconfiguration.php");
		yield return www;
		Debug.Log ("System Configuration Successfully Loaded.");
		
		LoadSysConfig(www.text);
	}
	
	/// <summary>
	/// Either clones a cached model synchronously or starts a download; both paths end in
	/// LoadObject or LoadBundleObject, which finish the current queue head.
	/// </summary>
	private void GetObjectModel(int ID) {
		if (CachedModels.ContainsKey(ID)) {
			ModelCacheDetail MCD = CachedModels[ID];
			
			if (!MCD.WasBundle) {
				LoadObject(string.Empty, MCD.Model);
			} else {
				Debug.Log ("Recycling Object Model");
				LoadBundleObject(null, MCD.Model);
			}
		} else {
			StartCoroutine(RequestObjectModel(new object[] {ID.ToString()})); 
		}
	}
	
	IEnumerator RequestObjectModel(object[] para) {
		string ID = (string)para[0];
		int IDn = Int32.Parse(ID);
		
		WWW www=new WWW("http://"+ServerName+"/api/getobjmodel.php?id="+ID);
		yield return www;
		// A text/plain reply is treated as OBJ mesh text; any other content type is read as an
		// asset bundle.
		if (www.responseHeaders["CONTENT-TYPE"]=="text/plain") {
			GameObject G = LoadObject(www.text);
			G = OBJCreator.CreateFromText(www.text, "AssetInfo");	// the bare model for the other assets: the built one carries its components
			G.SetActive(false);
			// Because only one queue head is handled at a time, a later object with the same model
			// finds this entry already cached and never reaches this Add.
			CachedModels.Add(IDn, new ModelCacheDetail(G, false));
		} else {
			GameObject G = LoadBundleObject(www.assetBundle);
			
			// The bundle path caches the placed instance itself, so later clones copy it together
			// with the components LoadBundleObject added to it.
			CachedModels.Add(IDn, new ModelCacheDetail(G, true));
		}
	}
	
	IEnumerator RequestObjectDetails(object[] para) {
		Loading = true;
		int ID = (int)para[0];
		
		WWW www=new WWW("http://"+ServerName+"/api/getall.php?asset="+ID);
		yield return www;
		
		ItemID = ID;
		
		// A second parameter marks a bound entry: the GameObject is the existing child whose
		// properties LoadBoundDetails fills in.
		if (para.Length>1) {
			GameObject G = (GameObject)para[1];
			
			LoadBoundDetails(G, www.text);
		} else {
			LoadObjectDetails(www.text);
		}
	}
	
	private void LoadEnvironment(string S) {
		Debug.Log ("Loading Environment from OBJ Model File...");
		Debug.Log (S);
		Environment = OBJCreator.CreateFromText(S, "Floor 1");
		Environment.GetComponent<Renderer>().material = DrawnIn;
		
		Vector3 Centre = Environment.GetComponent<Renderer>().bounds.center;
		// Moves the floor 10 units along -X and +Z and turns it -90 degrees about X; objects are
		// parented to it, so their local positions follow this transform.
		Environment.transform.position-= new Vector3(10,0,-10);
		Environment.transform.rotation = Quaternion.Euler(new Vector3(-90,0,0));
		Environment.layer = EnvironmentLayerNumber;
		
		EnvLoaded = true;
			
		MeshFilter Filter = Environment.GetComponent<MeshFilter>();
		// Gives the floor a collider matching its mesh, on the environment layer set above.
		MeshCollider C = Environment.AddComponent<MeshCollider>();
		C.sharedMesh = Filter.sharedMesh;
		
		// Second half of the join with LoadSysConfig; the detail request starts here or there,
		// depending on which finishes last.
		if (ConfigLoaded) {
			StartCoroutine(RequestEnvironmentDetails(new object[] {1}));
		}
	}
	
	private void LoadObjectList(string S) {
		XmlDocument Doc = new XmlDocument();
		Doc.LoadXml(S);
		
		XmlNodeList Nodes = Doc.GetElementsByTagName("asset");
		foreach (XmlNode Node in Nodes) {
			ObjectDetail NewOb = new ObjectDetail();
			// Missing name, id or position attributes throw and end the parse of the rest of the
			// list.
			NewOb.Name = Node.Attributes["name"].Value;
			// An unparsable id leaves the ID at 0.
			Int32.TryParse(Node.Attributes["id"].Value, out NewOb.ID);
		
			GameObject NOb = GameObject.CreatePrimitive(PrimitiveType.Cube);
			NOb.name = NewOb.Name;
			
			//Has Model?
			XmlNode ModelNode = Node.Attributes.GetNamedItem("model");
			
			string S1 = Node.Attributes["position"].Value;
			string[] Ss = S1.Split(','); 
			Vector3 Loc = Vector3.zero;
			
			//IF THE POSITIONING HAS ONLY TWO PARAMETERS
			
			if (Ss.Length == 2) {
				float.TryParse(Ss[0], out Loc.x);
				float.TryParse(Ss[1], out Loc.z);
				
				Loc /= 10f;
			} else {
				
			float.TryParse(Ss[0], out Loc.x);
			float.TryParse(Ss[1], out Loc.y);
			float.TryParse(Ss[2], out Loc.z);
			
			}
			
			// Placeholders are half-size cubes in the environment's local space, tagged and
			// layered like built objects.
			NOb.transform.parent = Environment.transform;
			NOb.transform.localScale = new Vector3(0.5f,0.5f,0.5f);
			NOb.transform.localRotation = Quaternion.identity;
			NOb.transform.localPosition = Loc;
			NOb.tag = "Visualisation";
			NOb.layer = LayerNumber;
			
			NOb.AddComponent<BoxCollider>();
			
			NewOb.Temporary = NOb;
			ObjectsPresent.Add(NewOb);
		} 
		// InitialTotal starts at the list length; Loadable lets Update begin working the queue.
		InitialTotal = ObjectsPresent.Count;
		Loadable = true;
		Loading = false;
	}
	
	/// <summary>
	/// Draws a black cover while nothing is queued and a progress bar while objects load; nothing
	/// is drawn once Complete is set and no fade is running.
	/// </summary>
	void OnGUI() {
		if (!Complete||FadeIn != -1) {
			if (FadeIn != -1) {
				// When FadeIn holds a time, the cover's alpha is FadeIn minus the current time,
				// and the fade is cancelled once that exceeds 1.
				float P = FadeIn - Time.time;
				if (P>1) {
					FadeIn = -1;
				}
				GUI.color = new Color(1,1,1,P);
			}
			// The black cover shows only while the queue is empty, that is before the asset list
			// arrives.
			if (ObjectsPresent.Count==0) {
				GUI.DrawTexture(new Rect(0,0,Screen.width+1, Screen.height+1), Black);
			}
			GUI.color = Color.white;
		}
		if (!Complete) {
			
			if (ObjectsPresent.Count>InitialTotal) {
				InitialTotal = ObjectsPresent.Count;
			}
			
			if (!Initialised) {
				GUI.Label(new Rect(40,Screen.height-30, Screen.width-40, 60), "Connecting...");
			} else if (ObjectsPresent.Count == 0) {
				GUI.Label(new Rect(40,Screen.height-30, Screen.width-40, 20), "Downloading Details");
			} else {
				// The count shown is objects remaining, not objects done.
				GUI.Label(new Rect(40,Screen.height-75, Screen.width-40, 20), "Downloading Objects ( "+ObjectsPresent.Count+" / "+InitialTotal+" )");
				
				// F is the fraction done: with InitialTotal 10 and 4 objects left, F = 1 - 4/10 =
				// 0.6, so the white fill covers 60% of the inner bar.
				float F = 1-((float)(ObjectsPresent.Count) / (float)(InitialTotal));
				
				//Quad As Progress Bar
				Rect R = new Rect(40, Screen.height-45, Screen.width-80, 20);
				GUI.DrawTexture(R, White);
				
				Rect R2 = new Rect(R.x+2, R.y+2, R.width-4, R.height-4);
				GUI.DrawTexture(R2, Black);
				
				R2 = new Rect(R2.x, R2.y, R2.width*F, R2.height);
				GUI.DrawTexture(R2, White);
			}
		}

	}
	
	/// <summary>
	/// Any parse failure is logged and the rest skipped, but ConfigLoaded is still set so loading
	/// carries on.
	/// </summary>
	private void LoadSysConfig(string S) {
		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		XmlDocument Doc = new XmlDocument();
		
		try {
			Debug.Log("Loading Configuration: "+S);
			Doc.LoadXml(S);
			
			List<DisplayModeInfo> Infos = new List<DisplayModeInfo>();
			
			XmlNodeList Nodes = Doc.GetElementsByTagName("property");
			foreach (XmlNode Node in Nodes) {
				// Each MEASUREMENT property becomes a display mode with a 0 to 100 default
				// floating range; the resulting list replaces DMB.DisplayModes entirely.
				if (Node.Attributes["type"].Value == "MEASUREMENT") {
					DisplayModeInfo Info = new DisplayModeInfo();
					Info.Name = Node.Attributes["name"].Value;
					Info.Title = Node.Attributes["name"].Value;
					Info.ReplaceOthers = true;
					Info.DefaultRange = new Vector2(0,100);
					Info.ScaleImage = ScaleZeroBased;
					Info.DifferentialScaleImage = ScaleDifferential;
					Info.Style = DisplayModeInfo.ViewStyle.plain;
					Info.Overlay = DisplayModeInfo.OverlayMode.scale;
					Info.RangeStyle = DisplayModeInfo.RangeType.floating;
					Infos.Add (Info);
				}
			}
			
			DMB.DisplayModes = Infos.ToArray();
			
			Nodes = Doc.GetElementsByTagName("relationship");
			foreach (XmlNode Node in Nodes) {
				RelationInfo Relationship = new RelationInfo();
				
				Relationship.ID = Int32.Parse( Node.Attributes["id"].Value );
				Relationship.Name = Node.Attributes["name"].Value;
				Relationship.UpName = Node.Attributes["upname"].Value;
				Relationship.DownName = Node.Attributes["downname"].Value;
				Relationship.Passes = Node.Attributes["passes"].Value;
				Relationship.TypeName = Node.Attributes["type"].Value;

				try {
					Debug.Log("Loading Relationship Colour: "+Node.Attributes["colour"].Value.Substring(1));
					// The colour attribute loses its first character, such as a leading '#', and
					// is upper-cased for HexToRGB; any failure, including a missing attribute,
					// gives white.
					Relationship.Colour = HexToRGB(Node.Attributes["colour"].Value.Substring(1).ToUpper());
				} catch {
					Relationship.Colour = Color.white;
				}
				
				Relationships.Add (Relationship);
			}
		} catch {
			Debug.Log ("Exception!");
		}
		
		ConfigLoaded = true;
		if (EnvLoaded) {
			StartCoroutine(RequestEnvironmentDetails(new object[] {1}));
		}
	}
	
	/// <summary>
	/// Maps 0 to 15 to one upper-case hex digit; other values throw.
	/// </summary>
	private string GetHex(int val) {
		string S = "0123456789ABCDEF";
		return string.Empty + S[val];
	}
	
	/// <summary>
	/// Accepts only '0' to '9' and upper-case 'A' to 'F'; any other character counts as 0, which is
	/// why callers upper-case first.
	/// </summary>
	private int HexToInt(char hex) {
		switch (hex) {
			case '0' : 
				return 0;
			case '1' : 
				return 1;
			case '2' : 
				return 2;
			case '3' : 
				return 3;
			case '4' : 
				return 4;
			case '5' : 
				return 5;
			case '6' : 
				return 6;
			case '7' : 
				return 7;
			case '8' : 
				return 8;
			case '9' : 
				return 9;
			case 'A' : 
				return 10;
			case 'B' : 
				return 11;
			case 'C' : 
				return 12;
			case 'D' : 
				return 13;
			case 'E' : 
				return 14;
			case 'F' : 
				return 15;
		}
		return 0;
	}
	
	/// <summary>
	/// Reads the first six characters as RRGGBB: "FF8000" gives R = (15 + 15*16)/255 = 1, G = (0 +
	/// 8*16)/255 ≈ 0.502, B = 0, alpha 1. Fewer than six characters throws.
	/// </summary>
	private Color HexToRGB(string color)
	{
		//we'll assume its in RRGGBB format no opacity
		
		float R = (HexToInt(color[1])+(HexToInt(color[0])*16))/255f;
		float G = (HexToInt(color[3])+(HexToInt(color[2])*16))/255f;
		float B = (HexToInt(color[5])+(HexToInt(color[4])*16))/255f;

		return new Color {
			r = R,
			g = G,
			b = B,
			a = 1};
	}
	
	/// <summary>
	/// Recurses through the whole hierarchy so every descendant lands on LayerNumber.
	/// </summary>
	private void SetChildLayer(GameObject G) {
		G.layer = LayerNumber;
		for (int i=0;i<G.transform.childCount;i++) {
			SetChildLayer(G.transform.GetChild(i).gameObject);
		}
	}
	
	/// <summary>
	/// Instantiates the bundle's main asset, or clones a cached model when Bundle is null, then
	/// places it with the shared Location, Facing and Scaling and finishes the queue head.
	/// </summary>
	private GameObject LoadBundleObject(AssetBundle Bundle, GameObject CloneFrom = null) {
		GameObject Ob = null;
		
		if (Bundle!=null) {
			Bundle.LoadAllAssets();
			Ob = (GameObject)Instantiate(Bundle.mainAsset);
			// Unload(false) frees the bundle but keeps assets already loaded, so the new instance
			// stays intact.
			Bundle.Unload(false);
		} else {
			Ob = Instantiate(CloneFrom);
		}
		
		float X = Location.x;
		float Y = Location.y;
		float Z = Location.z;
		
		Vector3 V = new Vector3(X,Y,Z);
		
		Ob.transform.parent = Environment.transform;
		Ob.transform.localPosition = V;
		Ob.transform.localRotation = Facing;
		Ob.transform.localScale = Scaling;
		
		string Name = string.Empty;
		// Name and id come from LoadingDoc, the details of the current queue head.
		XmlNode N=LoadingDoc.GetElementsByTagName("name")[0];
		Name = N.InnerText;
		Ob.name = Name;
		
		N=LoadingDoc.GetElementsByTagName("id")[0];
		string ID = N.InnerText;
		int IDi = Int32.Parse(ID);
		
		// Any queued entry carrying this asset ID has its placeholder destroyed now that the real
		// object exists.
		foreach (ObjectDetail Detail in ObjectsPresent) {
			if (Detail.ID==IDi&&Detail.Temporary!=null)
				GameObject.Destroy(Detail.Temporary);
		}
		
		Debug.Log ("Loaded Bundle Object "+ID);
		
		Ob.layer = LayerNumber;
		SetChildLayer(Ob);
		
		//map components to layers
		SharedProperty[] Components = Ob.GetComponentsInChildren<SharedProperty>();
		for (int i=0;i<Components.Length;i++) {
			Components[i].gameObject.layer = LayerNumber;
			Components[i].gameObject.tag = "Visualisation";
			
			Identity Ident = Components[i].gameObject.GetComponent<Identity>();
			if (Ident==null) {
				Ident = Components[i].gameObject.AddComponent<Identity>();
				Ident.Name = Components[i].gameObject.name;
				Ident.Searchable = true;
			}
		}
		
		ObjectIndex New = new ObjectIndex();
		New.G = Ob;
		New.ID = IDi;
		Created.Add(New);
		
		// A texture entry added for this object by LoadObjectDetails still has no Ob; the last one
		// is claimed here, which relies on objects being built one at a time.
		if (TexDetail.Count>0&&TexDetail[TexDetail.Count-1].Ob==null) {
			TexDetail[TexDetail.Count-1].Ob = Ob;
		}
		
		// Only the first binding element is read; bound children it finds are appended to the
		// queue before the head is removed, so Complete waits for them.
		XmlNodeList BindingsList = LoadingDoc.GetElementsByTagName("binding");
		if (BindingsList.Count==0) {
			Debug.Log ("No Bindings Set or None Required");
		} else {
			LoadObjectBindings(Ob, BindingsList[0]);
		}
		
		ObjectsPresent.RemoveAt(0);
		if (ObjectsPresent.Count == 0) {
			Complete = true;
			Loadable = false;
		}
		Loading = false;
		
		InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
		if (IS!=null) {
			IS.UpdateList();
		}
		
		return Ob;
	}
	
	/// <summary>
	/// Fills in an existing child of a bundle object from its asset details: renames its Identity,
	/// hides child identities from search, and creates or reuses SharedVariable components for its
	/// properties.
	/// </summary>
	private void LoadBoundDetails(GameObject G, string S) {
		Debug.Log ("Loading Bound Details for "+G.name);
		XmlDocument Doc = new XmlDocument();
		try {
			Doc.LoadXml(S);
			
			string Name=Doc.GetElementsByTagName("name")[0].InnerText;
			string Description=Doc.GetElementsByTagName("description")[0].InnerText;
		
			Identity ObIdent = G.GetComponent<Identity>();
	    	if (ObIdent!=null) {
				ObIdent.Name = Name;
				ObIdent.Description = Description;
				ObIdent.Searchable = true;
			}
	    	
			// Only the object's own Identity stays searchable; those of its descendants are
			// hidden.
			Identity[] Idents=G.GetComponentsInChildren<Identity>();
			foreach (Identity Ident in Idents) {
				if (Ident==ObIdent)
					continue;
				Ident.Searchable = false;
			}

			DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
			AssetBindingDetail AssetBinder = G.GetComponent<AssetBindingDetail>();
	    	
			SharedProperty[] Properties = G.GetComponents<SharedProperty>();

			XmlNodeList Nodes=Doc.GetElementsByTagName("properties")[0].ChildNodes;
			foreach (XmlNode Node in Nodes) {
				SharedVariable Binding = null;
				try {
					string Type = Node.Attributes["type"].Value;
					int ID=Int32.Parse(Node.Attributes["id"].Value);
					string PropName = Node.Attributes["name"].Value;

					bool Bound = false;
					if (AssetBinder!=null) {
						// A property is matched to the binding list by its numeric id; a binding
						// naming an existing SharedProperty reuses it. A match that is not a
						// SharedVariable leaves Binding null, so a new component is made below.
						foreach (AssetBindingDetail.PropertyBinding Pb in AssetBinder.PropBindings) {
							if (Pb.ARDIPropID == ID) {
								Bound = true;
								foreach (SharedProperty Test in Properties) {
									if (Test.Name == Pb.FromName) {
										Debug.Log ("Reusing existing property "+Pb.FromName+" as "+Pb.ToName);
										Binding = Test as SharedVariable;
									}
								}
								if (Binding == null) continue;
							}
						}
					} else {
						Debug.Log ("Object Does Not Have Binding Details.");
					}
					
					if (Binding==null) {
						Debug.Log ("Unable to find bound property - creating a new one!");
						Binding = G.AddComponent<SharedVariable>();
						Binding.Name = PropName;
					}
	    			
	    			string Format = string.Empty;
	    			
					if (Type=="MEASUREMENT") {
						foreach (XmlNode Node2 in Node.ChildNodes) {
							if (Node2.Name=="units") {
								// Units become a format suffix: "kPa" gives "{0}kPa".
								Binding.Format = "{0}"+Node2.InnerText;
							}
							if (Node2.Name=="measurement") {
								Binding.Set(Node2.InnerText, true);
								
								// With an external attribute, the variable is handed with that
								// attribute's value to the dynamic data source, which stays
								// disabled until AddRelationships finishes.
								XmlNode Ext = Node2.Attributes.GetNamedItem("external");
								if (Ext!=null) {
									DSS.AddData(Binding, Ext.Value, true);
								}
							}
							if (Node2.Name=="min" || Node2.Name=="minimum") {
								Binding.Minimum = float.Parse(Node2.InnerText);
							}
							if (Node2.Name=="max" || Node2.Name=="maximum") {
								Binding.Maximum = float.Parse(Node2.InnerText);
							}
						}
					}
					
					
					if (Type=="STATUS") {
						// Default labels map 0 to Off and 1 to On; when both texts are given they
						// replace them, so off "Stopped" and on "Running" give
						// "|0=Stopped|1=Running". Minimum and maximum are both set to 0.
						string Format3 = "|0=Off|1=On";
						
						string On = string.Empty;
						string Off = string.Empty;
						
						foreach (XmlNode Node2 in Node.ChildNodes) {
							if (Node2.Name=="on") {
								On = Node2.InnerText;
							}
							if (Node2.Name=="off") {
								Off = Node2.InnerText;
							}
							if (Node2.Name=="state") {
								Binding.Set(Node2.InnerText, true);
								
								XmlNode NewExt = Node2.Attributes.GetNamedItem("external");
								if (NewExt!=null) {
									DSS.AddData(Binding, NewExt.Value, true);
								}
							}
						}
						if (On!=string.Empty && Off!=string.Empty)
						{
							Format3 = "|0="+Off+"|1="+On;
						}
						
						Binding.Format = Format3;
						Binding.Minimum = 0;
						Binding.Maximum = 0;
						
					}
				} catch (Exception E) {
					Debug.Log ("EXCEPTION - " + E.Message);
				}
			}
		} catch {
		}

		// Any failure above still falls through to removing the queue head, so one bad reply does
		// not hold up the queue.
		ObjectsPresent.RemoveAt(0);
		if (ObjectsPresent.Count == 0) {
			Complete = true;
			Loadable = false;
		}
		Loading = false;
	}
	
	/// <summary>
	/// Depth-first search for a chain of children whose names match Route from index Depth;
	/// "Pump/Valve" looks for a child named Pump, then its child Valve. A dead end restores Depth
	/// and tries the next sibling; null means no match.
	/// </summary>
	private GameObject FollowPath(GameObject Base, int Depth, ref string[] Route) {
		for (int i=0;i<Base.transform.childCount;i++) {
			if (Base.transform.GetChild(i).name == Route[Depth]) {
				Depth++;
				if (Depth >= Route.Length) {
					return Base.transform.GetChild(i).gameObject;
				} else {
					GameObject Result = FollowPath(Base.transform.GetChild(i).gameObject, Depth, ref Route);
					if (Result!=null) {
						return Result;
					}
					Depth--;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Reads identity entries of a binding element, each a slash path from G to a child plus a
	/// boundto asset ID; each child found gets an AssetBindingDetail and is queued as a bound
	/// entry.
	/// </summary>
	private void LoadObjectBindings(GameObject G, XmlNode N) {
		Debug.Log("Loading Bindings & Connecting to ARDI");

		foreach (XmlNode Node in N.ChildNodes) {
			if (Node.Name=="identity") {
				string[] Route = Node.Attributes["path"].Value.Split('/');
				
				GameObject OJ = FollowPath(G, 0, ref Route);

				if (OJ == null) {
					Debug.Log ("Unable To Find Bound Object "+Node.Attributes["path"].Value);
					continue;
				} else {
					Debug.Log ("Found Bound Object!");
					string Bound = Node.Attributes["boundto"].Value;
					int Bval = 0;
					// A boundto that does not parse or is 0 skips the entry.
					Int32.TryParse(Bound, out Bval);
					if (Bval==0)
						continue;
					
					string From = Node.Attributes["fromname"].Value;
					string To = Node.Attributes["toname"].Value;
					int RealID = Bval;
					
					AssetBindingDetail Detail = OJ.AddComponent<AssetBindingDetail>();
					Detail.NewIdentity = To;
					
					SharedProperty[] Comps = OJ.GetComponents<SharedProperty>();

					foreach (XmlNode Node2 in Node.ChildNodes) {
						if (Node2.Name=="property") {
							Bound = Node2.Attributes["boundto"].Value;
							Bval = 0;
							Int32.TryParse(Bound, out Bval);
							if (Bval == 0)
								continue;
							
							int RealID2 = Bval;
							string PropFrom = Node2.Attributes["fromname"].Value;
							string PropTo = Node2.Attributes["toname"].Value;

							// Each property with a non-zero boundto becomes a PropertyBinding that
							// LoadBoundDetails later matches by that ID.
							AssetBindingDetail.PropertyBinding Pb = new AssetBindingDetail.PropertyBinding(); 
							Pb.FromName = PropFrom;
							Pb.ToName = PropTo;
							Pb.ARDIPropID = RealID2;		
							Detail.PropBindings.Add(Pb);
							
						}
					}

					// The queued entry's Temporary is the real child, not a placeholder; Update
					// passes it to RequestObjectDetails so the reply goes to LoadBoundDetails.
					ObjectDetail Det = new ObjectDetail();
					Det.Style = ObjectDetail.ObjectStyle.bound;
					Det.ID = RealID;
					Det.Temporary = OJ;
					Det.Name = From;
					ObjectsPresent.Add(Det);
				}
			}
		}
		
	}
	
	/// <summary>
	/// Builds an object from OBJ text, or clones a cached inactive model when S is empty, then
	/// places and names it and adds components from the properties, relationships and alerts in
	/// LoadingDoc.
	/// </summary>
	private GameObject LoadObject(string S, GameObject CloneFrom = null) {
		GameObject Ob = null;
		if (S!=string.Empty) {
			Ob = OBJCreator.CreateFromText(S, "AssetInfo");
		} else {
			Ob = Instantiate(CloneFrom);
			Ob.SetActive(true);
		}

		Ob.GetComponent<Renderer>().material = Asset;
		
		float X = Location.x;
		float Y = Location.y;
		float Z = Location.z;
		
		Vector3 V = new Vector3(X,Y,Z);
		
		Ob.transform.parent = Environment.transform;
		Ob.transform.localPosition = V;
		Ob.transform.localRotation = Facing;
		Ob.transform.localScale = Scaling;
		
		string Name = string.Empty;
		XmlNode N=LoadingDoc.GetElementsByTagName("name")[0];
		Name = N.InnerText;
		Ob.name = Name;
		
		N=LoadingDoc.GetElementsByTagName("id")[0];
		string ID = N.InnerText;
		int IDi = Int32.Parse(ID);
		
		foreach (ObjectDetail Detail in ObjectsPresent) {
			if (Detail.ID==IDi&&Detail.Temporary!=null)
				GameObject.Destroy(Detail.Temporary);
		}
		
		Debug.Log ("Building Object "+ID);
		
		Ob.tag = "Visualisation";
		Ob.layer = LayerNumber;
		Ob.AddComponent<BoxCollider>();
		
		Identity I = Ob.AddComponent<Identity>();
		I.Name = Name;
		I.ARDIID = IDi;
		
		N=LoadingDoc.GetElementsByTagName("description")[0];
		I.Description = N.InnerText;

		N=LoadingDoc.GetElementsByTagName("properties")[0];
		foreach (XmlNode Node in N.ChildNodes) {
			// Properties without a type attribute are ignored; one object can gain several
			// components from its property list.
			XmlNode Type = Node.Attributes.GetNamedItem("type");
			if (Type!=null) {
				if (Type.Value == "ARTAG") {
					Debug.Log ("AR TAG DETECTED");
					HasARTag Tag = Ob.AddComponent<HasARTag>();
					Tag.Rotation = Quaternion.identity;
					// AR tag defaults are identity rotation and 0.2 scale, overridden by any scale
					// or rotation child; rotation is read as four raw quaternion components.
					Tag.Scaling = new Vector3(0.2f,0.2f,0.2f);
					
					foreach (XmlNode Node2 in Node.ChildNodes) {
						if (Node2.Name=="tagid") {
							Tag.ID = Int32.Parse(Node2.InnerText);
						}
						if (Node2.Name=="area") {
							Tag.Area = Node2.InnerText;
						}
						if (Node2.Name=="position") {
							string[] Divs = Node2.InnerText.Split(',');
							Tag.Position = new Vector3(float.Parse(Divs[0]), float.Parse(Divs[1]), float.Parse(Divs[2]));
						}
						if (Node2.Name=="scale") {
							string[] Divs = Node2.InnerText.Split(',');
							Tag.Scaling = new Vector3(float.Parse(Divs[0]), float.Parse(Divs[1]), float.Parse(Divs[2]));
						}
						if (Node2.Name=="rotation") {
							string[] Divs = Node2.InnerText.Split(',');
							Tag.Rotation = new Quaternion(float.Parse(Divs[0]), float.Parse(Divs[1]), float.Parse(Divs[2]), float.Parse(Divs[3]));
						}
					}
				}
				if (Type.Value == "MEASUREMENT") {
					SharedVariable Binding = Ob.AddComponent<SharedVariable>();
					Binding.Name = Node.Attributes.GetNamedItem("name").Value;
					
					foreach (XmlNode Node2 in Node.ChildNodes) {
						if (Node2.Name=="units") {
							Binding.Format = "{0}"+Node2.InnerText;
						}
						if (Node2.Name=="measurement") {
							Binding.Value = Node2.InnerText;
						}
						if (Node2.Name=="min" || Node2.Name=="minimum") {
							Binding.Minimum = float.Parse(Node2.InnerText);
						}
						if (Node2.Name=="max" || Node2.Name=="maximum") {
							Binding.Maximum = float.Parse(Node2.InnerText);
						}
					}
				}
				if (Type.Value == "ISOPOINT") {
					IsolationPoint IPoint = Ob.AddComponent<IsolationPoint>();
					IPoint.Relationship = string.Empty;
					IPoint.Status = IsolationPoint.IsoStatus.Unknown;
				}
				if (Type.Value == "STATUS") {
					SharedVariable Binding = Ob.AddComponent<SharedVariable>();
					Binding.Name = Node.Attributes.GetNamedItem("name").Value;
					string Format3 = "|0=Off|1=On";
					
					string On = string.Empty;
					string Off = string.Empty;

					foreach (XmlNode Node2 in Node.ChildNodes) {
						if (Node2.Name=="on") {
							On = Node2.InnerText;
						}
						if (Node2.Name=="off") {
							Off = Node2.InnerText;
						}
						if (Node2.Name=="state") {
							Binding.Value = Node2.InnerText;
						}
					}
					if (On!=string.Empty && Off!=string.Empty)
					{
						Format3 = "|0="+Off+"|1="+On;
					}
					Binding.Format = Format3;
					Binding.Minimum = 0;
					Binding.Maximum = 0;
				}
			}
		}
				
		bool FoundRelationships = false;
		N=LoadingDoc.GetElementsByTagName("relationships")[0];
		foreach (XmlNode Node in N.ChildNodes) {
			FoundRelationships = true;
			try {
				RelInfo Rel = new RelInfo();
				
				// Direction "1" makes the target the source: object 7 listing target 9 with
				// direction 1 and id 2 gives 9 to 7 of type 2, the same link object 9 gives with
				// any other direction, and the check below keeps one copy.
				if (Node.Attributes["direction"].Value=="1") {
					Rel.from = Int32.Parse(Node.Attributes["target"].Value);
					Rel.to = IDi;
					Rel.type = Int32.Parse(Node.Attributes["id"].Value);
				} else {
					Rel.to = Int32.Parse(Node.Attributes["target"].Value);
					Rel.from = IDi;
					Rel.type = Int32.Parse(Node.Attributes["id"].Value);
				}
				
				bool Found = false;
				foreach (RelInfo R in Relations) {
					if (R.from == Rel.from && R.to == Rel.to && Rel.type == R.type) {
						Found = true;
						break;
					}
				}
				if (!Found) {						
					Relations.Add (Rel);
				}
			} catch (Exception E) {
				Debug.LogError (E.Message);
			}
		}
		
		N=LoadingDoc.GetElementsByTagName("alerts")[0];
		foreach (XmlNode Node in N.ChildNodes) {
			try {
				// Each alert adds a SharedProperty named after it plus "_Trigger" holding its
				// status; for object "Pump 3" and alert "HighTemp" the alarm watches "Pump
				// 3.HighTemp_Trigger" with AlarmIf 1.
				SharedProperty Control = Ob.AddComponent<SharedProperty>();
				
				Control.Name = Node.Attributes["name"].Value+"_Trigger";
				Control.Value = Node.Attributes["status"].Value;

				if (Mode == BuildMode.Interactive) {
					DigitalAlarmResponse DAR = Ob.AddComponent<DigitalAlarmResponse>();
					DAR.Property = Ob.name+"."+Control.Name;
					DAR.AlarmName = Node.Attributes["name"].Value;
					DAR.AlarmShader = DefaultAlarmShader;
					DAR.AlarmAnimation = DefaultAlarmAnimation;
					DAR.AlarmIf = 1;
				}
			} catch (Exception E) {
				Debug.LogError (E.Message);
			}
		}

		// ShowRelated is added only when the relationships element has at least one child.
		if (FoundRelationships) {
			ShowRelated Related = Ob.AddComponent<ShowRelated>();
			Related.Name = "Show Related Objects";
		}

		//create hook up to AR Bot Interactive Information sheet
		ShowDashboard Dash = Ob.AddComponent<ShowDashboard>();
		Dash.ItemID = ID;
		Dash.Name = "Show Dashboard";

		ObjectIndex New2 = new ObjectIndex();
		New2.G = Ob;
		New2.ID = IDi;
		Created.Add(New2);


		if (TexDetail.Count>0 && TexDetail[TexDetail.Count-1].Ob==null) {
			TexDetail[TexDetail.Count-1].Ob=Ob;
		}
		
		Debug.Log("Complete!");
		// Finishing the head lets Update start the next request on the following frame.
		ObjectsPresent.RemoveAt(0);
		if (ObjectsPresent.Count == 0) {
			Complete = true;
			Loadable = false;
		}
		Loading = false;
		
		
		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		if (DMB!=null) {
			DMB.ReloadObjectList();
		}
		
		return Ob;
	}
	
	/// <summary>
	/// Parses the head's details, keeps the document in LoadingDoc and the placement in the shared
	/// fields, then asks for the model; without both a model ID and a location the head is dropped
	/// and its placeholder cube stays in the scene.
	/// </summary>
	private void LoadObjectDetails(string S) {
		XmlDocument Doc = new XmlDocument();
		try {
			Doc.LoadXml(S);
			
			string LocDetail = string.Empty;
			string ModelDetail = string.Empty;
			LoadingDoc = Doc;
			
			XmlNodeList IDList=Doc.GetElementsByTagName("id");
			string ID = IDList[0].InnerText;
			
			XmlNodeList Nodes=Doc.GetElementsByTagName("properties");
			foreach (XmlNode Node in Nodes[0].ChildNodes) {
				XmlNode Type = Node.Attributes.GetNamedItem("type");
				if (Type!=null) {
					if (Type.Value=="LOCATION") {
						
						LocDetail = Node.InnerText;
						Debug.Log ("Found Location: "+LocDetail);
						// The detailed form is "x,y,z|sx,sy,sz|qx,qy,qz,qw": position, then scale,
						// then rotation as raw quaternion components.
						string[] Parts = LocDetail.Split('|');
						if (Parts.Length>2) {
							Debug.Log ("Detailed Location Found: "+LocDetail);
							string Loc = Parts[0];
							string Scale = Parts[1];
							string Rotation = Parts[2];
							
							string[] Divs = Loc.Split(',');
							Location = new Vector3(
								float.Parse(Divs[0]),
								float.Parse(Divs[1]),
								float.Parse(Divs[2])
								);
							
							Divs = Rotation.Split(',');
							Facing = new Quaternion(
								float.Parse(Divs[0]),
								float.Parse(Divs[1]),
								float.Parse(Divs[2]),
								float.Parse(Divs[3])
								);
							
							Divs = Scale.Split(',');
							Scaling = new Vector3(
								float.Parse(Divs[0]),
								float.Parse(Divs[1]),
								float.Parse(Divs[2])
								);
							
						} else {
							// Otherwise the value is a plain comma list: fewer than two parts
							// places the object at the origin; else the first two parts, cut to
							// five characters, become x and y with z 0, so "12.34567,8.9" gives
							// (12.34, 8.9, 0).
							string[] Divs = LocDetail.Split(',');
							if (Divs.Length<2) {
								Debug.Log ("Invalid Location "+LocDetail);
								Location = new Vector3 (0,0,0);
								LocDetail = "0,0,0";
							} else {
								//Hack to avoid double->float conversion issues
								if (Divs[0].Length > 5) {
									Divs[0] = Divs[0].Substring(0,5);
								}
								if (Divs[1].Length > 5) {
									Divs[1] = Divs[1].Substring(0,5);
								}
								
								Location = new Vector3(
									float.Parse(Divs[0]),
									float.Parse(Divs[1]),
									0);
							}
							Facing = Quaternion.identity;
							Scaling = new Vector3(1,1,1);
						}
					}
					if (Type.Value == "MODEL") {
						
						TextureDetail Tex = new TextureDetail();
						
						foreach (XmlNode Node2 in Node) {
							if (Node2.Name=="modelid") {
								ModelDetail = Node2.InnerText;
								Debug.Log ("Got A Model ID!");
							}
							
							if (Node2.Name=="skinid") {
								try {
									Tex.SkinNumber = Int32.Parse(Node2.InnerText);
								} catch {
								}
							}
							if (Node2.Name=="colour") {
								try {
									Tex.Colour = HexToRGB(Node2.InnerText.Substring(1).ToUpper());
								} catch {}
							}
						}
						
						// Only a non-zero skin number is kept, and with it the colour; a colour
						// alone is not applied.
						if (Tex.SkinNumber!=0)
							TexDetail.Add(Tex);
					}
				}
			}
			
			if (ModelDetail!=string.Empty && LocDetail!=string.Empty) {
				Debug.Log ("Loading Object Model # "+ModelDetail+" For Object "+ID);
				// A cached model is built synchronously inside this try, so its failures are
				// caught below; a download finishes later in RequestObjectModel.
				GetObjectModel(Int32.Parse(ModelDetail));
			} else {
				ObjectsPresent.RemoveAt(0);
				Loading = false;
			}
			
		} catch (Exception E) {
			Debug.LogError(E.Message);
			ObjectsPresent.RemoveAt(0);
			Loading = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Polls for the server name until it is set, then starts the build once.
		if (ServerName==string.Empty) {
			ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		}
		if (ServerName!=string.Empty&&!Initialised) {
			Load();
		}
		// Starts the request for the queue head only when none is in flight; bound entries pass
		// their existing child along.
		if (Loadable) {
			if (ObjectsPresent.Count == 0) {
				Loadable = false;
				Complete = true;
			} else if (!Loading) {
				Loading = true;
				if (ObjectsPresent[0].Style == ObjectDetail.ObjectStyle.bound) {
					StartCoroutine(RequestObjectDetails(new object[] {ObjectsPresent[0].ID, ObjectsPresent[0].Temporary}));
				} else {
					StartCoroutine(RequestObjectDetails(new object[] {ObjectsPresent[0].ID}));
				}
			}
		}

		// Runs once, after the queue has emptied.
		if (Complete && !RelationshipsAdded) {
			Debug.Log ("Load Complete");			
			RelationshipsAdded = true;
			AddRelationships();
		}
	}
	
	/// <summary>
	/// Publishes relationship types to RelationshipDetails, attaches RelatedTo pairs for each
	/// collected link, then refreshes the other systems, re-enables live data and starts texture
	/// loads.
	/// </summary>
	private void AddRelationships() {
		//Build Relationships

		RelationshipsAdded = true;

		RelationshipDetails Details = DataCore.GetCore().GetComponent<RelationshipDetails>();
		RelDetail[] Dets = new RelDetail[Relationships.Count];
		
		int I = 0;
		foreach (RelationInfo Information in Relationships) {
			RelDetail Det = new RelDetail();
			Det.Name = Information.Name;
			// Forwards uses the down name and Backwards the up name; types other than "physical"
			// are flagged Thin.
			Det.Forwards = Information.DownName;
			Det.ForwardsString = Information.DownName;
			Det.Backwards = Information.UpName;
			Det.BackwardsString = Information.UpName;
			Det.Colour = Information.Colour;
			
			if (Information.TypeName != "physical") {
				Det.Thin = true;
			}
			
			Dets[I] = Det;
			
			I++;
		} 
		
		Details.Relationships = Dets;

        Debug.Log ("There are "+Relations.Count+" Relationships To Be Added Across "+Created.Count+" Objects");
		
		foreach (RelInfo Rel in Relations) {
			GameObject From = null;
			GameObject To = null;
			
			// Both ends are looked up by asset ID in Created; the scan stops once both are found.
			foreach (ObjectIndex O in Created) {
				if (O.ID == Rel.from) {
					From = O.G;
				}
				if (O.ID == Rel.to) {
					To = O.G;
				}
				if (From!=null&&To!=null) {
					break;
				}
			}
			
			RelationInfo AssocRelation = null;
			foreach (RelationInfo Detail in Relationships) {
				if (Detail.ID == Rel.type) {
					AssocRelation = Detail;
					break;
				}
			}
			
			// Links whose type is not in the configuration are logged and skipped.
			if (AssocRelation == null) {
				Debug.Log ("Unknown Relationship Type "+Rel.type+" Between "+Rel.from+" and "+Rel.to);
				continue;
			}
			Debug.Log("Relationship Type: "+AssocRelation.Name);
			if (From!=null&&To!=null) {
				Debug.Log ("Adding "+AssocRelation.Name+" Relationship Between "+Rel.from+" and "+Rel.to);
				// A link from 12 to 40 gives object 12 a RelatedTo targeting 40 with Forwards
				// false and object 40 one targeting 12 with Forwards true.
				RelatedTo RF = From.AddComponent<RelatedTo>();
				RF.Target = To;
				RF.Relationship = AssocRelation.Name;
				RF.Forwards = false;

				RF = To.AddComponent<RelatedTo>();
				RF.Target = From;
				RF.Relationship = AssocRelation.Name;
				RF.Forwards = true;
                                
				//ADDITIONAL OBJECTS
				GameObject FromAnchor = null;
				GameObject ToAnchor = null;
				
				string[] BreakDown = AssocRelation.Name.ToUpper().Split(' ');
				FromAnchor = GetAnchor(To, Forwards: true, Relationship: AssocRelation.Name);
				ToAnchor = GetAnchor(From,  Forwards: false, Relationship: AssocRelation.Name);
			} else {
				Debug.Log ("Coundn't Find GameObjects For A Relationship Between "+Rel.from+" and "+Rel.to);
			}
			
		}
		
		InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
		if (IS!=null) {
			IS.UpdateList();
		}

		SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();
		if (SI!=null) {
			SI.Reload();
		}
		
		DisplayModeBase DM = DataCore.GetCore().GetComponent<DisplayModeBase>();
		if (DM!=null) {
			DM.ReloadObjectList();
		}

		// Resume dynamic data
		DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
		// Live data resumes only now, after all bindings have been registered.
		DSS.enabled = true;
		
		//Do this at the end of load
		SearchIndex.Refresh ();
		
		TextureLoading = true;
		LoadTextures();
		
		IsLoading = false;
	}
	
	/// <summary>
	/// The texture is applied only when the download reports no error; the object's material needs
	/// a _Diffuse property.
	/// </summary>
	IEnumerator RequestSkinDiffuse(object[] para) {
		int ID = (int)para[0];
		GameObject G = (GameObject)para[1];
		Debug.Log ("Loading Object Texture: http://"+ServerName+"/media/models/skins/diffuse/"+ID+".png");
		WWW www=new WWW("http://"+ServerName+"/media/models/skins/diffuse/"+ID+".png");
		yield return www;
		if (string.IsNullOrEmpty(www.error)) {
			G.GetComponent<Renderer>().material.SetTexture("_Diffuse", www.texture);
		}
	}
	
	IEnumerator RequestSkinSurface(object[] para) {
		int ID = (int)para[0];
		GameObject G = (GameObject)para[1];
		Debug.Log ("Loading Object Texture: http://"+ServerName+"/media/models/skins/surface/"+ID+".png");
		WWW www=new WWW("http://"+ServerName+"/media/models/skins/surface/"+ID+".png");
		yield return www;
		
		if (string.IsNullOrEmpty(www.error)) {
			G.GetComponent<Renderer>().material.SetTexture("_Specular", www.texture);
		}
	}
	
	/// <summary>
	/// Each entry tints its object through _Colour and requests diffuse and surface skins by skin
	/// number; an entry whose Ob was never set throws and is skipped by the catch.
	/// </summary>
	private void LoadTextures() {
		foreach (TextureDetail Det in TexDetail) {
			try {
				Det.Ob.GetComponent<Renderer>().material.SetColor("_Colour", Det.Colour);
				StartCoroutine(RequestSkinDiffuse(new object[] {Det.SkinNumber, Det.Ob}));
				StartCoroutine(RequestSkinSurface(new object[] {Det.SkinNumber, Det.Ob}));
			} catch {
				
			}
		}
	}
	
	/// <summary>
	/// Picks a child of To to anchor one end of a relationship. Each child name is split into
	/// upper-case words, and the last direction word found sets Rate to +1 for an input word or -1
	/// for an output word. A child whose name contains the relationship's first word is returned at
	/// once if its Rate suits the direction; otherwise the last suitable child, or To itself, is
	/// returned.
	/// </summary>
	private GameObject GetAnchor(GameObject To, bool Forwards, string Relationship) {
		string GoalContains = Relationship.ToUpper().Split(' ')[0];
		
		GameObject RObject = To;
		
		for (int i=0;i<To.transform.childCount;i++) {
			string Name = To.transform.GetChild(i).name.ToUpper();
			Debug.Log ("  Searching "+Name+" For Correspondence With "+Relationship);
			string[] Breakdown = Name.Split(' ');
			int Rate = 0;
			foreach (string Substring in Breakdown) {
				if (Substring != null) {
					if (AnchorDirectionWords == null) {
						AnchorDirectionWords = new Dictionary<string, int>(11);
						AnchorDirectionWords.Add ("IN",		0);
						AnchorDirectionWords.Add ("INLET",	0);
						AnchorDirectionWords.Add ("ENTRY",	0);
						AnchorDirectionWords.Add ("SOURCE",	0);
						AnchorDirectionWords.Add ("SUPPLY",	0);
						AnchorDirectionWords.Add ("INPUT",	0);
						
						AnchorDirectionWords.Add ("OUT",		1);
						AnchorDirectionWords.Add ("OUTLET",	1);
						AnchorDirectionWords.Add ("EXIT",		1);
						AnchorDirectionWords.Add ("OUTPUT",	1);
						AnchorDirectionWords.Add ("REGULATED",1);
					}
	
					int R = 0;
					if (AnchorDirectionWords.TryGetValue(Substring, out R)) {
						switch (R) {
						case 0:
							Rate = +1;
							break;
						case 1:
							Rate = -1;
							break;
					    }
					}
				}
			}
			
			
			if (Name.IndexOf(GoalContains)!=-1) {
				// && binds tighter than ||, so Forwards accepts Rate 0 or +1 and backwards accepts
				// 0 or -1. With relationship "Feeds", a child "FEEDS OUTLET" has Rate -1 and is
				// taken only when Forwards is false.
				if (Forwards&&Rate!=-1||(!Forwards&&Rate!=1)) {
					return To.transform.GetChild(i).gameObject;
				}
			}

			if (Forwards&&Rate!=-1||(!Forwards&&Rate!=1)) {
				RObject = To.transform.GetChild(i).gameObject;
			}
		}
		return RObject;
	}
}
