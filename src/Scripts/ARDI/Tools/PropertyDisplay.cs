/*
 * Keeps one shared PropertyDisplay that holds per-property display settings and a registry of game
 * objects grouped by vision option. Toggling or disabling an option shows or hides the registered
 * objects, or enables or disables their RingThing, and saves the ring and alarm choices in
 * PlayerPrefs under a key derived from the server's WebURL. RingThing links to shared properties
 * through AddDigital and, on each property update, rebuilds one ring object for every Ring whose
 * condition matches the property's current value, stacked around the object's bounds. Each frame
 * it re-places rings after the object moves, applies textures once their download ends, hides
 * rings while the parent renderer is off or faded, and spins them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

public class PropertyDisplay : MonoBehaviour {
	/// <summary>
	/// Set by Init, or found or added on the DataCore object by RegisterAs if a registration
	/// arrives first.
	/// </summary>
	public static PropertyDisplay Instance;

	public UIToggleVision RingToggle;
	public PointerOverlayUI Overlay;

	/// <summary>
	/// RingThing.AddDigital scans this list for entries whose ID matches a property.
	/// </summary>
	public List<Digital> Digitals = new List<Digital>();

	public List<Analogue> Analogues = new List<Analogue>();

	public class Analogue {
		public string Name;

		public enum AStyle { normal, flow, level };
		
		public AStyle Style;

		public Color Colour;

		public int ID;
	}

	/// <summary>
	/// Display settings for a two-state property: colours and server textures for values 0 and 1,
	/// plus RingMode, which picks the values that get a ring.
	/// </summary>
	public class Digital {
		public Color Zero = new Color(0.9f,0.1f,0.1f,0.8f);
		public Color One = new Color(0.1f,0.9f,0.1f,0.8f);
		
		/// <summary>
		/// Set before the coroutine starts and never cleared, so the getter starts at most one
		/// download per texture, even when it is read every frame while waiting.
		/// </summary>
		private bool WaitingForTextureLoadZero = false;
		private bool WaitingForTextureLoadOne = false;

		private Texture2D m_TextureZero;
		private Texture2D m_TextureOne;
		/// <summary>
		/// Returns null until the download finishes. The first read starts the coroutine on the
		/// PropertyDisplay of the DataCore object, because Digital is not a MonoBehaviour and
		/// cannot run coroutines itself.
		/// </summary>
		public Texture2D TextureZero
		{
			get
			{
				if(m_TextureZero == null && !WaitingForTextureLoadZero)
				{
					WaitingForTextureLoadZero = true;
					PropertyDisplay DL = DataCore.GetCore().GetComponent<PropertyDisplay>();
					DL.StartCoroutine(LoadTextureZero(this));
				}
				return m_TextureZero;
			}
		}
		public Texture2D TextureOne
		{
			get
			{
				if(m_TextureOne == null && !WaitingForTextureLoadOne)
				{
					WaitingForTextureLoadOne = true;
					PropertyDisplay DL = DataCore.GetCore().GetComponent<PropertyDisplay>();
					DL.StartCoroutine(LoadTextureOne(this));
				}
				return m_TextureOne;
			}
		}

		/// <summary>
		/// Read by AddDigital: 0 adds a ring for value "0", 1 adds one for "1", 2 adds both, and
		/// negative values or values above 2 add none.
		/// </summary>
		public int RingMode;

		public int ID;
		
		/// <summary>
		/// Requests the value-0 texture for property T.ID from the server's texture endpoint. On
		/// success it stores the texture in T.m_TextureZero; otherwise it logs the error and the
		/// field stays null.
		/// </summary>
		public System.Collections.IEnumerator LoadTextureZero(Digital T)
		{
			ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
			
			Debug.Log("Fetching http://" + Srv.WebServerURL + "/tools/digitaltexture/gettexture?property=" + T.ID +"&value=0");
			
			WWW www = new WWW("http://" + Srv.WebServerURL + "/tools/digitaltexture/gettexture?property=" + T.ID +"&value=0");
			// Yielding the WWW suspends the coroutine until the request completes.
			yield return www;
			if(string.IsNullOrEmpty(www.error))
			{
				T.m_TextureZero = www.texture;
			}
			else
			{
				Debug.LogError("Texture Load Error: " + www.error);
			}
		}
		/// <summary>
		/// Fetches the value-1 texture the same way and stores it in T.m_TextureOne.
		/// </summary>
		public System.Collections.IEnumerator LoadTextureOne(Digital T)
		{
			ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
			
			WWW www = new WWW("http://" + Srv.WebServerURL + "/tools/digitaltexture/gettexture?property=" + T.ID +"&value=1");
			yield return www;
			T.m_TextureOne = www.texture;
		}
	}

	/// <summary>
	/// Current state of each vision option; Init resets all four to true.
	/// </summary>
	public bool IndicatorsOn = true;
	public bool DecorationsOn = true;
	public bool RingsOn = true;
	public bool AlarmsOn = true;

	/// <summary>
	/// Selects which registered objects ToggleVisionOption and DisableVisionOption act on.
	/// </summary>
	public enum VisionOption { indicators, decorations, rings, alarms };

	[HideInInspector]
	public List<RegisteredAsset> Registrations = new List<RegisteredAsset>();

	/// <summary>
	/// Pairs an object with the option that controls it. For rings the object must carry a
	/// RingThing, because toggling looks that component up.
	/// </summary>
	public class RegisteredAsset {
		public GameObject GO;
		public VisionOption VO;
	}
	
	/// <summary>
	/// Adds GO to the shared instance's registry and creates that component on the DataCore object
	/// if none exists. An object already registered is ignored even if VO differs, so its first
	/// option stays.
	/// </summary>
	public static void RegisterAs(GameObject GO, VisionOption VO)
	{
		if(Instance == null)
		{
			Instance = DataCore.GetCore().GetComponent<PropertyDisplay>();
			if(Instance == null)
			{
				Instance = DataCore.GetCore().AddComponent<PropertyDisplay>();
			}
		}
		
		foreach(RegisteredAsset R in Instance.Registrations)
		{
			if(R.GO == GO)
				return;
		}
		
		RegisteredAsset RA = new RegisteredAsset();
		RA.GO = GO;
		RA.VO = VO;
		Instance.Registrations.Add(RA);
		
	}
	public void Start()
	{
		Init();
	}
	/// <summary>
	/// Makes this the shared instance, turns every option on, then restores the saved rings
	/// setting: a stored 0 turns rings off, and a missing key defaults to 1.
	/// </summary>
	public void Init()
	{
		Instance = this;
		RingsOn = true;
		IndicatorsOn = true;
		DecorationsOn = true;
		AlarmsOn = true;
		
		// Exceptions from SetState are ignored so the saved setting below is still read.
		if(RingToggle != null)
			try
		{
				RingToggle.SetState(1);
		}
			catch
		{
		}
		
		// The key prefix is WebURL with every ".", "\\" and "http" removed. For example,
		// "http:\\a.b" becomes ":ab". The same steps repeat in the toggle and disable methods, so
		// the saved keys match.
		string WebURL = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		WebURL = WebURL.Replace(".", string.Empty);
		WebURL = WebURL.Replace("\\", string.Empty);
		WebURL = WebURL.Replace("http", string.Empty);
		
		int Setting = PlayerPrefs.GetInt(WebURL+"RingsEnabled", 1);
		if(Setting == 0)
		{
			RingsOn = false;
			if(RingToggle != null)
				RingToggle.SetState(0);
		}
		
	}
	/// <summary>
	/// Flips one option, applies it to the registered objects of that option, saves rings and
	/// alarms, and returns the new state as 1 or 0.
	/// </summary>
	public int ToggleVisionOption(VisionOption VO)
	{
		string WebURL = string.Empty;
		switch(VO)
		{
		case VisionOption.alarms:
			WebURL = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
			WebURL = WebURL.Replace(".", string.Empty);
			WebURL = WebURL.Replace("\\", string.Empty);
			WebURL = WebURL.Replace("http", string.Empty);
			// Alarms go from never to normalonly (saved and returned as 2) and from normalonly to
			// never (0); from any other mode they go to always (1).
			if(Overlay.Alarms == PointerOverlayUI.AlarmMode.never)
			{
				Overlay.Alarms = PointerOverlayUI.AlarmMode.normalonly;
				PlayerPrefs.SetInt(WebURL+"AlarmsEnabled", 2);
				return 2;
			}
			else if(Overlay.Alarms == PointerOverlayUI.AlarmMode.normalonly)
			{
				Overlay.Alarms = PointerOverlayUI.AlarmMode.never;
				PlayerPrefs.SetInt(WebURL+"AlarmsEnabled", 0);
				return 0;
			}
			else
			{
				Overlay.Alarms = PointerOverlayUI.AlarmMode.always;
				PlayerPrefs.SetInt(WebURL+"AlarmsEnabled", 1);
				return 1;
			}
		case VisionOption.decorations:
			DecorationsOn = !DecorationsOn;
			
			// Decorations and indicators are shown or hidden by activating or deactivating the
			// registered objects themselves.
			foreach(RegisteredAsset RA in Registrations)
			{
				if(RA.VO == VisionOption.decorations)
				{
					RA.GO.SetActive(DecorationsOn);
				}
			}
			
			if(DecorationsOn)
				return 1;
			return 0;
		case VisionOption.indicators:
			IndicatorsOn = !IndicatorsOn;
			
			foreach(RegisteredAsset RA in Registrations)
			{
				if(RA.VO == VisionOption.indicators)
				{
					RA.GO.SetActive(IndicatorsOn);
				}
			}
			
			if(IndicatorsOn)
				return 1;
			return 0;
		case VisionOption.rings:
			// Ring objects stay active, but their RingThing is enabled or disabled, and its
			// OnEnable and OnDisable rebuild or destroy the rings. Only this state is saved, under
			// the key Init reads.
			RingsOn = !RingsOn;
			
			foreach(RegisteredAsset RA in Registrations)
			{
				if(RA.VO == VisionOption.rings)
				{
					RA.GO.GetComponent<RingThing>().enabled = RingsOn;
				}
			}
			WebURL = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
			WebURL = WebURL.Replace(".", string.Empty);
			WebURL = WebURL.Replace("\\", string.Empty);
			WebURL = WebURL.Replace("http", string.Empty);
			int SI=1;
			if(!RingsOn)
				SI = 0;
			PlayerPrefs.SetInt(WebURL + "RingsEnabled", SI);
			if(RingsOn)
				return 1;
			return 0;
		}
		return 0;
	}
	/// <summary>
	/// Forces an option off with the same side effects as the off branch of ToggleVisionOption. It
	/// returns 0 for every option, since each branch sets the state to off before testing it.
	/// </summary>
	public int DisableVisionOption(VisionOption VO)
	{
		string WebURL = string.Empty;
		switch(VO)
		{
		case VisionOption.alarms:
			WebURL = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
			WebURL = WebURL.Replace(".", string.Empty);
			WebURL = WebURL.Replace("\\", string.Empty);
			WebURL = WebURL.Replace("http", string.Empty);
			// Alarms go straight to never, whatever the current mode.
			Overlay.Alarms = PointerOverlayUI.AlarmMode.never;
			PlayerPrefs.SetInt(WebURL+"AlarmsEnabled", 0);
			return 0;
		case VisionOption.decorations:
			DecorationsOn = false;
			
			foreach(RegisteredAsset RA in Registrations)
			{
				if(RA.VO == VisionOption.decorations)
				{
					RA.GO.SetActive(DecorationsOn);
				}
			}
			
			if(DecorationsOn)
				return 1;
			return 0;
		case VisionOption.indicators:
			IndicatorsOn = false;
			
			foreach(RegisteredAsset RA in Registrations)
			{
				if(RA.VO == VisionOption.indicators)
				{
					RA.GO.SetActive(IndicatorsOn);
				}
			}
			
			if(IndicatorsOn)
				return 1;
			return 0;
		case VisionOption.rings:
			RingsOn = false;
			
			foreach(RegisteredAsset RA in Registrations)
			{
				if(RA.VO == VisionOption.rings)
				{
					RA.GO.GetComponent<RingThing>().enabled = RingsOn;
				}
			}
			WebURL = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
			WebURL = WebURL.Replace(".", string.Empty);
			WebURL = WebURL.Replace("\\", string.Empty);
			WebURL = WebURL.Replace("http", string.Empty);
			int SI=1;
			if(!RingsOn)
				SI = 0;
			PlayerPrefs.SetInt(WebURL + "RingsEnabled", SI);
			if(RingsOn)
				return 1;
			return 0;
		}
		return 0;
	}
}
/// <summary>
/// Shows rotating ring objects around this object, one for each Ring whose Condition equals its
/// shared property's current Value, tinted or textured from that property's Digital settings.
/// </summary>
public class RingThing : MonoBehaviour, ISharedPropertyUser {
	
	/// <summary>
	/// One possible ring: the watched property, the value ("0" or "1") at which it shows, its
	/// colour, its label text and its current ring object, if any.
	/// </summary>
	private class Ring {
		public SharedProperty Prop;
		
		public Color Colour;
		
		public GameObject RingOb;
		
		public PropertyDisplay.Digital Dig;
		
		public string Condition = "0";
		
		public string Text = string.Empty;
		
		/// <summary>
		/// Colour is D.Zero when Val is "0" and D.One for any other value.
		/// </summary>
		public Ring(GameObject G, ISharedPropertyUser U, SharedProperty V, PropertyDisplay.Digital D, string Val, string Txt)
		{
			V.Depend(G, U);
			Prop = V;
			if(Val == "0")
				Colour = D.Zero;
			else
				Colour = D.One;
			Dig = D;
			Condition = Val;
			Text = Txt;
		}
	}

	/// <summary>
	/// Filled by AddDigital and emptied only by Clear; ring objects are rebuilt from it on each
	/// update.
	/// </summary>
	private List<Ring> Rings = new List<Ring>();
	
	public GameObject RingBase;
	
	/// <summary>
	/// Shared Y angle in degrees for all rings, advanced by Update and kept within 0 to 360.
	/// </summary>
	private float Rot = 0;
	/// <summary>
	/// Count of rings whose condition matched at the last UpdateRings; Update uses it for spacing
	/// and to decide whether to spin or hide rings.
	/// </summary>
	private int arings = 0;
	
	private Renderer ParentRen;
	/// <summary>
	/// While true, UpdateRings does nothing, and Update waits for the parent renderer to come back
	/// before rebuilding.
	/// </summary>
	private bool Hidden = false;
	
	/// <summary>
	/// A ring built before its texture had loaded, kept so Update can apply the texture later;
	/// Value chooses texture 0 or 1.
	/// </summary>
	private class WaitingForTexture {
		public PropertyDisplay.Digital Dig;
		public GameObject Ob;
		public int Value;
	}
	private List<WaitingForTexture> WaitQueue;

	private Vector3 TotalOffset = Vector3.zero;

	public void Init()
	{
	}
	/// <summary>
	/// Destroys every existing ring object, then builds one for each matching Ring. It returns
	/// early while hidden or disabled, and logs exceptions instead of passing them on.
	/// </summary>
	private void UpdateRings()
	{
		if(Hidden)
		{
			return;
		}
		if(!enabled)
		{
			return;
		}
		try{
			// Pending entries refer to ring objects about to be destroyed, so they are dropped.
			if(WaitQueue != null)
			{
				WaitQueue.Clear();
				WaitQueue = null;
			}
			
			arings = 0;
			foreach(Ring R in Rings)
			{
				if(R.RingOb != null)
				{
					DestroyRingMaterials(R.RingOb);
					R.RingOb.SetActive(false);
					Destroy(R.RingOb);
					R.RingOb = null;
				}
				
				// Compared as strings, so the property value must be exactly "0" or "1" for a ring
				// to show.
				if(R.Condition == R.Prop.Value)
				{
					arings++;
				}
			}
			
			Bounds B = OptimisedEnvBuild.GetRendererBoundsFor(gameObject);
			
			
			
			float HvStep = (B.extents.y/(arings+1));
			
			// Ring size is 1.2 times the larger horizontal half-extent of the bounds, multiplied
			// by the larger of the object's world X and Z scales.
			float Side = Mathf.Max(B.extents.x, B.extents.z)*1.2f;
			float Paren = Mathf.Max(gameObject.transform.lossyScale.x, gameObject.transform.lossyScale.z);
			Vector3 RingScale = new Vector3(Side, Side, Side) * Paren;
			
			HvStep = Side*Paren*0.5f;
			
			// Spacing is half the scaled ring size, and Base centres the stack. With 3 matching
			// rings and a step of 0.5, Base is 0.5 and the offsets are 0.5, 0 and -0.5.
			float Base = (HvStep*(arings-1))/2;
			int i = 0;
			foreach(Ring R in Rings)
			{
				if(R.Condition == R.Prop.Value)
				{
					
					GameObject GO2 = Instantiate(RingBase);
					GO2.name = R.Prop.Name;

					
					GO2.SetActive(true);
					GO2.transform.localScale = RingScale;
					
					// Parenting first lets the bounds centre be set in this object's local space.
					// The ring then moves under this object's parent while keeping its world
					// position.
					GO2.transform.SetParent(gameObject.transform);
					GO2.transform.localPosition = new Vector3(B.center.x,
					                                          B.center.y,
					                                          B.center.z);
					GO2.transform.SetParent(gameObject.transform.parent, true);
					
					float Hv = Base - (i*HvStep);
					GO2.transform.position = new Vector3(GO2.transform.position.x, GO2.transform.position.y - Hv, GO2.transform.position.z);
					
					// Rotation is reset here; Update then spins the ring about the world Y axis.
					GO2.transform.rotation = Quaternion.identity;
					GO2.layer = 14;
					
					MeshRenderer[] MRens = GO2.GetComponentsInChildren<MeshRenderer>();
					
					// Reading the property starts the download the first time, so T stays null
					// until it finishes.
					Texture2D T = null;
					if(R.Condition == "0")
						T = R.Dig.TextureZero;
					else
						T = R.Dig.TextureOne;
					// Without a texture, the ring is tinted with its Ring colour and queued for
					// Update to texture later.
					if(T == null)
					{
						for(int j = 0; j < MRens.Length; j++)
						{
							
							if(MRens[j].material.HasProperty("_TintColor"))
							{
								
								MRens[j].material.SetColor("_TintColor", R.Colour);
							}
						}
						
						if(WaitQueue == null)
						{
							WaitQueue = new List<WaitingForTexture>();
						}
						
						WaitingForTexture WFT = new WaitingForTexture();
						WFT.Dig = R.Dig;
						WFT.Ob = GO2;
						// AddDigital only creates Rings with "0" or "1", so this parse succeeds.
						WFT.Value = int.Parse(R.Condition);
						
						WaitQueue.Add(WFT);
					}
					else
					{
						for(int j = 0; j < MRens.Length; j++)
						{
							
							if(MRens[j].material.HasProperty("_TintColor"))
							{
								
								// With a texture, the tint is a fixed grey at 0.25 alpha instead
								// of the Ring colour.
								MRens[j].material.SetColor("_TintColor", new Color(0.5f,0.5f,0.5f,0.25f));
							}
							
							if(MRens[j].material.HasProperty("_MainTex"))
							{
								
								MRens[j].material.SetTexture("_MainTex", T);
							}
							
							
							
						}
					}
					
					
					R.RingOb = GO2;
					i++;
				}
			}
		}catch(Exception E)
		{
			Debug.LogError(E.Message);
		}
	}
	/// <summary>
	/// Reading .material gives each renderer its own material instance, and destroying the
	/// GameObject does not remove it, so the materials are destroyed here first.
	/// </summary>
	private void DestroyRingMaterials(GameObject Ob)
	{
		MeshRenderer[] MRens = Ob.GetComponentsInChildren<MeshRenderer>();
		for(int j = 0; j < MRens.Length; j++)
		{
			if(MRens[j].sharedMaterial != null)
				Destroy(MRens[j].sharedMaterial);
		}
	}
	/// <summary>
	/// Destroys the ring objects but keeps the Ring list for a later rebuild; Clear also empties
	/// the list.
	/// </summary>
	public void CloseRings()
	{
		foreach(Ring R in Rings)
		{
			if(R.RingOb != null)
			{
				DestroyRingMaterials(R.RingOb);
				R.RingOb.SetActive(false);
				Destroy(R.RingOb);
				R.RingOb = null;
			}
		}
	}
	/// <summary>
	/// Disabling this component, as the rings vision option does, removes the rings, and enabling
	/// it again rebuilds them.
	/// </summary>
	public void OnDisable()
	{
		CloseRings();
	}
	public void OnEnable()
	{
		UpdateRings();
	}
	
	public void Clear()
	{
		foreach(Ring R in Rings)
		{
			if(R.RingOb != null)
			{
				DestroyRingMaterials(R.RingOb);
				R.RingOb.SetActive(false);
				Destroy(R.RingOb);
				R.RingOb = null;
			}
		}
		Rings.Clear();
	}
	
	/// <summary>
	/// For each Digital whose ID equals PropID, adds a ring for "0" labelled Off, a ring for "1"
	/// labelled On, or both, depending on RingMode. Nothing is drawn until UpdateRings runs next.
	/// </summary>
	public void AddDigital(SharedProperty Prop, int PropID, string Off, string On)
	{
		PropertyDisplay PD = DataCore.GetCore().GetComponent<PropertyDisplay>();
		foreach(PropertyDisplay.Digital D in PD.Digitals)
		{
			if(D.ID == PropID && D.RingMode > -1)
			{
				if(D.RingMode == 0 || D.RingMode == 2)
				{
					Rings.Add(new Ring(gameObject, this, Prop, D, "0", Off));
				}
				if(D.RingMode == 1 || D.RingMode == 2)
				{
					Rings.Add(new Ring(gameObject, this, Prop, D, "1", On));
				}
			}
		}
	}
	/// <summary>
	/// ISharedPropertyUser callback; rebuilds all rings from the current values.
	/// </summary>
	public void PropertyUpdated()
	{
		UpdateRings();
	}
	
	// Use this for initialization
	void Start () {
		
		PropertyDisplay.RegisterAs(gameObject, PropertyDisplay.VisionOption.rings);
		// ParentRen decides hiding. It is this object's own renderer, or else the first child
		// renderer not named Text or Ring.
		if(ParentRen == null)
		{
			ParentRen = gameObject.GetComponent<Renderer>();
			if(ParentRen == null)
			{
				Renderer[] Rens = gameObject.GetComponentsInChildren<Renderer>();
				for(int i = 0; i < Rens.Length; i++)
				{
					if(Rens[i].gameObject.name == "Text")
						continue;
					if(Rens[i].gameObject.name == "Ring")
						continue;
					ParentRen = Rens[i];
					break;
				}
			}
		}
		// Draws the initial rings from the current property values.
		PropertyUpdated();
	}
	Vector3 LastPos;
	Vector3 LastScale;
	// Update is called once per frame
	void Update () {
		
		// Leaves the hidden state once the parent renderer is enabled and its material is not
		// named Faded, then rebuilds the rings.
		if(Hidden && ParentRen.enabled && ParentRen.material.name != "Faded" && ParentRen.material.name != "Faded (Instance)")
		{
			Hidden = false;
			CloseRings();
			UpdateRings();
		}
		
		// After a move or rescale, merges the bounds of all child mesh renderers, then resizes the
		// existing rings and stacks them again around the bounds centre.
		if(transform.lossyScale != LastScale || transform.position != LastPos)
		{
			LastScale = transform.lossyScale;
			
			Bounds B = new Bounds();
			bool First = true;
			MeshRenderer[] MRens = gameObject.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer Rn in MRens)
			{
				if(First)
				{
					// Bounds takes a full size, so the extents are doubled.
					B = new Bounds(Rn.bounds.center, Rn.bounds.extents*2);
					First = false;
				}
				else
				{
					B.Encapsulate(Rn.bounds);
				}
			}
			// Offset of the bounds centre from the pivot, added back when the rings are placed.
			TotalOffset = (new Vector3(B.center.x, B.center.y, B.center.z) - gameObject.transform.position);
			
			float Side = Mathf.Max(B.extents.x, B.extents.z)*1.2f;
			
			foreach(Ring R in Rings)
			{
				if(R.RingOb == null)
					continue;
				R.RingOb.transform.localScale = new Vector3(Side,Side,Side);
			}
			
			LastPos = transform.position;
			
			float HvStep = (B.extents.y/(arings+1));
			
			float Paren = Mathf.Max(gameObject.transform.lossyScale.x, gameObject.transform.lossyScale.z);
			
			HvStep = Side*Paren*0.5f;
			
			// Same stacking as UpdateRings; only Rings that still have an object take a slot.
			float Base = (HvStep*(arings-1))/2;
			int i = 0;
			foreach(Ring R in Rings)
			{
				if(R.RingOb == null)
					continue;
				float Hv = Base - (i*HvStep);
				R.RingOb.transform.position = new Vector3(LastPos.x, LastPos.y + Hv, LastPos.z) + TotalOffset;
				i++;
			}
		}
		
		// Textures each ring whose download has finished and removes its entry. Stepping i back
		// after RemoveAt keeps the next entry from being skipped, and the list is dropped once it
		// is empty.
		if(WaitQueue != null)
		{
			for(int i = 0; i < WaitQueue.Count; i++)
			{
				WaitingForTexture WFT = WaitQueue[i];
				Texture2D T = null;
				if(WFT.Value == 0)
					T = WFT.Dig.TextureZero;
				else
					T = WFT.Dig.TextureOne;

				if(T != null)
				{
					// Any exception is ignored, and the entry is removed anyway.
					try{
						MeshRenderer[] MRens = WFT.Ob.GetComponentsInChildren<MeshRenderer>();
						for(int j = 0; j < MRens.Length; j++)
						{
							
							if(MRens[j].material.HasProperty("_TintColor"))
							{
								
								MRens[j].material.SetColor("_TintColor", new Color(0.5f,0.5f,0.5f,0.25f));
							}
							
							if(MRens[j].material.HasProperty("_MainTex"))
							{
								
								MRens[j].material.SetTexture("_MainTex", T);
							}
						}
					}catch
					{
					}
					WaitQueue.RemoveAt(i);
					i--;
				}
			}
			
			if(WaitQueue.Count == 0)
				WaitQueue = null;
		}
		
		// Only with matching rings: hides them when the parent renderer is disabled or faded, and
		// spins them.
		if(arings > 0)
		{
			if(!Hidden)
			{
				if(!ParentRen.enabled || ParentRen.material.name == "Faded" || ParentRen.material.name == "Faded (Instance)")
				{
					CloseRings();
					Hidden = true;
				}
			}
			// Turns 45 degrees per second, wrapped at 360.
			Rot = (Rot + 45*Time.deltaTime)%(360);
			
			foreach(Ring R in Rings)
			{
				if(R.RingOb == null)
					continue;
				R.RingOb.transform.rotation = Quaternion.Euler(
					new Vector3(
						0,
						Rot,
						0
					)
				);
			}
		}
	}
}
