/*
 * Builds a 3D scene around one focused asset using XML from a web server, and keeps the objects it
 * spawned in step with live change messages. Start picks the asset, registers this instance as the
 * static Bob and calls Load, which hooks ARDIMessage onto the DynamicServerSource and starts the
 * GetObjectEnvironment coroutine. That coroutine reads the asset's home environment, its name and
 * its scripts, then starts RequestEnvironmentModels and RequestSystemDetail.
 * RequestEnvironmentModels reads extents, bounds, axis direction and VR height, publishes them to
 * EnvironmentConstraints, and starts one loader coroutine per level. The Created list ties asset
 * IDs to spawned objects, so ARDIMessage can only update objects that were registered there.
 */
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Security;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Runtime.InteropServices;

public partial class TrainingEnvBuild : MonoBehaviour
{

    /// <summary>
    /// Destroyed by Load when the server name changes after a previous load.
    /// </summary>
    private GameObject Environment;

    public Material DrawnIn;
    public Material BackFacingMaterial;
    public Material Asset;
    public LayerMask InteractionLayer;
    public int LayerNumber = 0;
    public int EnvironmentLayerNumber = 0;

    /// <summary>
    /// Asset whose home environment is requested from getassethome. Start overwrites it from
    /// InterScene, and -1 makes Load show the asset chooser instead of loading.
    /// </summary>
    public int AroundAsset = 1;

    // Object Indicator
    public GameObject Lightbulb;

    public Material EditorInvisibleMaterial;

    // Sort Of Material For Lines
    public Material VectorMapMaterial;
    public Material RasterMapMaterial;
    public Material PhotoMapMaterial;
    public Material HoloBuildingMaterial;
    // Texture For Vertical Scale Bar
    public Texture2D ScaleZeroBased;
    public Texture2D ScaleZeroCenter;
    public Texture2D ScaleDifferential;
    public PlayUI UIPlayList;
    public PerspectiveUI UIPersp;

    // Level Control
    public GameObject LevelControl;
    public Material Translucent;
    public Material Holographic;

    /// <summary>
    /// Static handle set to this instance in Start, before Load runs.
    /// </summary>
    public static TrainingEnvBuild Bob;

    public Color GroundColour = Color.grey;

    public bool EnableEffects = true;

    /// <summary>
    /// Compared with ServerName in Load. A change from one non-empty name to another destroys the
    /// current Environment.
    /// </summary>
    private string LastServerName = "";
    private string ServerName = "";

    /// <summary>
    /// Set true just before GetObjectEnvironment starts and reset to false when the connection
    /// fails. While it is true, Load reloads the scene instead of fetching data.
    /// </summary>
    private bool Initialised = false;
    /// <summary>
    /// Makes sure the asset chooser is opened only once, however often Load is called while
    /// AroundAsset is -1.
    /// </summary>
    private bool ChooseAsset=false;
    public AssetBrowser ChooseAssetUI;
    private ARDIServer Srv;

    [HideInInspector]
    public bool IsLoading = true;

    public string SkipLoading = "";

    public GameObject PlaceIndicator;
    public GameObject NameBar;
    private bool NativeScaling = false;

    /// <summary>
    /// Set to the number of child nodes under the levels element, or to 0 when the asset has no
    /// environment.
    /// </summary>
    private int EnvironmentsToLoad;
    private Dictionary<string, List<GameObject>> PhotoMapTextures = new Dictionary<string, List<GameObject>>();

    /// <summary>
    /// Pairs of asset ID and GameObject. ARDIMessage scans it linearly and acts on the first match,
    /// so only objects added here can receive live updates.
    /// </summary>
    private List<ObjectIndex> Created = new List<ObjectIndex>();
    private List<RelationInfo> Relationships = new List<RelationInfo>();
    private Dictionary<int, PhysicalBinding> PhysicalBindings = new Dictionary<int, PhysicalBinding>();

    public int UnfadedLayer;
    /// <summary>
    /// Stays "down" when the environment XML has no yaxis element, and "down" turns InvertY on.
    /// </summary>
    private string YAxis = "down";

    public LevelUI LevelUIObject;

    public GameObject RingPrefab;

    private GameObject ObjectBase;

    [HideInInspector]
    public string AutoScript = "";
    public Material SVGMaterial;
    public GameObject VEUI;
    public Text VEText;
    public GameObject[] EnableWhenDone;

    /// <summary>
    /// -1 means not yet known. RequestEnvironmentModels polls every 0.1 s until it holds a real ID.
    /// </summary>
    int EnvironmentAsset = -1;
    public string EnvironmentName = "";
    /// <summary>
    /// Parsed from physicalextents. If parsing fails it falls back to (1,1,1) and NativeScaling is
    /// set.
    /// </summary>
    Vector3 EnvironmentScaling = new Vector3(1, 1, 1);
    List<GameObject> EnvironmentObjects = new List<GameObject>();

    /// <summary>
    /// Viewer height from vrheight (1.8 when absent or unparsable). It divides the SteamVR
    /// navigation speed.
    /// </summary>
    private float HumanScaling = 1.8f;

    public bool IgnoreNoLive = false;

    bool Loadable = false;
    bool Loading = false;
    bool Reloaded = false;
    PropertyDisplay PDisp;
    private Vector3 Location;
    private Vector3 Scaling;
    private Quaternion Facing;
    private int ItemID;

	string VEDetails = "";
	
	/// <summary>
	/// Checked at the end of RequestEnvironmentModels. Only when it is already true does that
	/// method go on to request the environment details.
	/// </summary>
	bool ConfigLoaded = false;
    bool EnvLoaded = false;
    bool Complete = false;
	
	int InitialTotal = 0;
	
	/// <summary>
	/// Keyed by model ID. Instantiate clones from here; a miss yields a placeholder cube.
	/// </summary>
	private Dictionary<int,ModelCacheDetail> CachedModels = new Dictionary<int,ModelCacheDetail>();
	
	private List<RescaleInfo> RS = new List<RescaleInfo>();

    // Fade In Effects...
    public Texture Black;
    public Texture White;
    float FadeIn = -1.0f;

    private bool EnvironmentsLoaded;

	private float VEFade=-1.0f;

    private GameObject FocusTarget;

    /// <summary>
    /// Inner text of every level whose hidden attribute is exactly "true".
    /// </summary>
    List<string> HiddenLevels = new List<string>();

    private bool AnySubscriptions = false;

    bool Faded = false;
    bool AwaitingFade = false;

    List<ObjectDetail> ObjectsPresent = new List<ObjectDetail>();
    List<BindingAssetDetail> Assets = new List<BindingAssetDetail>();

    List<BindingInstructions> ToBind = new List<BindingInstructions>();
    List<BehaviourDetails> Behaviours = new List<BehaviourDetails>();

    bool PlacementCorrected = false;

    bool Established = false;

    XmlDocument LoadingDoc;

    bool RelationshipsAdded = false;

    List<int> Occluders = new List<int>();

    bool ObjectsShown = false;

    DynamicServerSource DSS;

    bool ConstructionStarted = false;

    private bool WaitingForLiveData = false;
    private float LoadWaitTimeout=-1.0f;

    public float SideToSideTiming = 30.0f;

    private bool DynamicPositions=false;

    private bool PassOne = true;
    private bool TextureLoading=false;
    private bool AllDone;

    private List<LoadingIcon> LoadingIcons=new List<LoadingIcon>();
    bool AlertsAdded;
    int InPlaceLoading = 0;

    public Material LevelMaterial;
    public Material LevelMaterialUV2;

    private bool Updating;

    private List<PropertyInfo> PropertyList = new List<PropertyInfo>();
    private Dictionary<string, Vector2> IncomingRange = new Dictionary<string, Vector2>();
    public List<ImageLookup> Images = new List<ImageLookup>();
    private Dictionary<string, List<GameObject>> SimpleTextures = new Dictionary<string, List<GameObject>>();
    private List<RelInfo> Relations = new List<RelInfo>();
    private string LastSrvName = "";
    private float DelayTimer = -1.0f;
    public List<string> PropertiesPresent = new List<string>();
    private Dictionary<int, List<TextureDetail>> TextureList = new Dictionary<int, List<TextureDetail>>();
    private List<UpdateQueueItem> UpdateQueue = new List<UpdateQueueItem>();

    /// <summary>
    /// Creates nothing and returns null. Use the four-argument overload to get an object.
    /// </summary>
    public GameObject Instantiate(int AssetID)
    {
        return null;
    }
	
	/// <summary>
	/// There are three outcomes. ModelID -1 gives a plane on LayerNumber, tagged Visualisation. A
	/// cached model gives a clone placed at the origin. Any other model gives a bare cube with an
	/// Identity. Only the cached clone is added to Created, so only it can later be found by
	/// ARDIMessage. The cube path logs that a download is needed but does not start one.
	/// </summary>
	public GameObject Instantiate(int AssetID, string Name, int ModelID, int SkinID)
    {
        ObjectDetail Dummy = new ObjectDetail();
        Dummy.ID = AssetID;
        Dummy.ModelID = ModelID;
        Dummy.Name = Name;
        Dummy.Temporary = null;
        Dummy.Data = null;

        if (ModelID == -1) // Primitive
        {
            GameObject Primitive = GameObject.CreatePrimitive(PrimitiveType.Plane);
            Identity RID = Primitive.AddComponent<Identity>();
            RID.Name = Name;
            RID.Description = "Created At Runtime!";
            RID.ARDIID = AssetID;

            Primitive.layer = LayerNumber;
            Primitive.tag = "Visualisation";

            return Primitive;
        }

        if (CachedModels.ContainsKey(ModelID))
        {
            Debug.Log("Runtime Instantiate Using Cached Model");
            ModelCacheDetail MCD = CachedModels[ModelID];
            // Resolves to UnityEngine.Object.Instantiate, because neither overload in this class
            // accepts a GameObject.
            GameObject Model = Instantiate(MCD.Model);
            Model.transform.parent = null;
            Model.transform.position = Vector3.zero;
            Model.transform.rotation = Quaternion.identity;
            // Fixed half scale. Placement and sizing are left to the caller or to later "moved"
            // messages.
            Model.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            Model.name = Name;

            Model.tag = "Visualisation";

            CopyProperties(Model, Dummy);

            // Registering the clone lets "pchange", "moved" and similar messages locate it by
            // AssetID.
            Created.Add(new ObjectIndex(AssetID, Model));

            return Model;
        }
        else
        {
            Debug.Log("We're going to need to download this model before we can begin!");
            GameObject Cube=GameObject.CreatePrimitive(PrimitiveType.Cube);
            Identity RID = Cube.AddComponent<Identity>();
            RID.Name = Name;
            RID.Description = "Created At Runtime!";
            RID.ARDIID = AssetID;
            RID.TagName = "";

            return Cube;
        }
    }

    private void Start()
    {
        // The VR UI is shown only when XR is enabled and a headset is actually present.
        if (UnityEngine.XR.XRSettings.enabled && UnityEngine.XR.XRDevice.isPresent)
		{
			VEUI.SetActive(true);
        }

        // Check For Asset ID On Loading Dock
        InterScene Loader = InterScene.Get();
        // A non-empty ServerURL from the previous scene means an asset was handed over, so its
        // number replaces the Inspector value.
        if (Loader.ServerURL != "")
        {
            AroundAsset = Loader.AssetNumber;
        }

        Bob = this;
        ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
        // Load runs only when the ARDIServer already has a WebURL. A null or empty URL leaves the
        // scene idle.
        if (ServerName != null && ServerName != "")
        {
            Load();
        }
    }

    /// <summary>
    /// Out-of-band handler. Value starts with "ID&gt;" and the code picks the action. It returns
    /// true when the message was handled; any exception, such as a non-numeric ID or missing
    /// section, ends in the outer catch and returns false.
    /// </summary>
    private bool ARDIMessage(string Code, string Value)
    {
        try
        {
            string[] XC = Value.Split('>');
            int ID = int.Parse(XC[0]);
            // Value format is "ID>propertyID>value". The property name and type come from
            // Srv.ARDIProperties, and the last match wins. Only ENUM properties are applied, using
            // the text before the first '|': "12>3>Open|1" sets the SharedVariable named like
            // property 3 on asset 12 to "Open".
            if (Code == "pchange") // Property Changed
            {
                GameObject TG = null;
                foreach (ObjectIndex OI in Created) { if (OI.ID == ID) { TG = OI.G;break; } }
                // If the asset isn't in Created, this branch falls through the remaining codes and
                // the method returns false.
                if (TG != null)
                {
                    int PID = int.Parse(XC[1]);
                    string PName = "";
                    string PType = "";
                    Debug.LogWarning("Property Manually Changed On Asset "+ID);
                    foreach (ARDIServer.Prop P in Srv.ARDIProperties)
                    {
                        if (P.ID == PID)
                        {
                            PName = P.Name;
                            PType = P.Type;
                        }
                    }
                    SharedVariable[] SV = TG.GetComponents<SharedVariable>();
                    foreach (SharedVariable S in SV)
                    {
                        if (S.Name == PName)
                        {
                            if (PType == "ENUM")
                            {
                                string[] Bits = XC[2].Split('|');
                                S.Value = Bits[0];
                            }
                        }
                    }
                    return true;
                }
            }
            // Value format is "ID>x,y,z|sx,sy,sz[|rx,ry,rz]". Location and scale are required;
            // rotation is optional.
            if (Code == "moved") // Asset Moved
            {
                Debug.LogWarning("Moved - Triggering A Possible Asset Reload On " + ID);
                
                // Find Any Currently Instantiated Instance
                GameObject OO = null;
                foreach (ObjectIndex Ox in Created)
                {
                    if (Ox.ID == ID)
                    {
                        OO = Ox.G;
                        break;
                    }
                }

                // Now Decode The Information And Trigger A Reload
                Vector3 L = Vector3.zero;
                Vector3 S = Vector3.one;
                Quaternion R = Quaternion.identity;
                string[] Params = XC[1].Split('|');
                string[] BB;
                BB = Params[0].Split(',');
                try
                {
                    // The second and third components are swapped, so the server's second value
                    // becomes Unity z and the third becomes height. For example "5,7,2" gives
                    // (5,2,7), and with InvertY (5,2,-7).
                    L = new Vector3(float.Parse(BB[0]), float.Parse(BB[2]), float.Parse(BB[1]));
                    if (InvertY)
                    { // Invert Z-Axis
                        L.z = -L.z;
                    }
                    BB = Params[1].Split(',');
                    S = new Vector3(float.Parse(BB[0]), float.Parse(BB[1]), float.Parse(BB[2]));
                    if (Params.Length > 2)
                    {
                        BB = Params[2].Split(',');
                        // Rotation is treated as Euler angles in degrees, in the order given,
                        // without the swap applied to location.
                        R = Quaternion.Euler(new Vector3(float.Parse(BB[0]), float.Parse(BB[1]), float.Parse(BB[2])));
                    }
                }
                catch
                {
                    // Any malformed number rejects the whole move, and nothing is changed.
                    return false;
                }

                // A zero scale on any axis is refused before it can reach the division-based
                // sizing below.
                if (S.x == 0 || S.y == 0 || S.z == 0)
                {
                    return false;
                }

                if (OO == null)
                { // Not In Play!
                    // The asset has no spawned object, so UpdateInPlace receives null together
                    // with the ID.
                    UpdateInPlace(OO, ID);
                }
                else
                {
                    try
                    {
                        // Try Just Re-Positioning It (can we keep scale and rotation?)
                        OO.transform.rotation = R;
                        Bounds BBB = GetRendererBoundsFor(OO);
                        // Reciprocal of the current world size. For example, a bounds width of 2
                        // gives 0.5, and a requested S.x of 4 then sets localScale.x to 2. The
                        // previous localScale is replaced, not multiplied.
                        Vector3 BBScale = new Vector3(1.0f / (BBB.extents.x * 2.0f), 1.0f / (BBB.extents.y * 2.0f), 1.0f / (BBB.extents.z * 2.0f));
                        // Positions are relative to the environment's minimum corner. Its z was
                        // negated earlier when InvertY is on, so both sides use the same flipped
                        // axis.
                        OO.transform.position = L-TrainingEnvBuild.EnvBoundMin;
                        OO.transform.localScale = new Vector3(S.x * BBScale.x, S.y * BBScale.y, S.z * BBScale.z);
                    }
                    catch (Exception E)
                    {
                        // Failures here, such as zero-size bounds, are only logged, and the
                        // message still counts as handled.
                        Debug.LogError("Exception During Position Change: " + E.Message + " / " + E.StackTrace);
                    }
                }
                return true;
            }
            // Known assets are rebuilt through UpdateInPlace. Unknown IDs are ignored, but the
            // method still returns true.
            if (Code == "achange") // Asset Changed
            {
                Debug.LogWarning("Asset Changed - Forcing Reload On " + ID);
                GameObject TG = null;
                foreach (ObjectIndex OI in Created) { if (OI.ID == ID) { TG = OI.G; break; } }
                if (TG != null)
                {
                    UpdateInPlace(TG, ID);
                }
                return true;
            }
            if (Code == "bchange") // Asset Behaviours Changed
            {
                Debug.LogWarning("Asset Behaviours Changed On " + ID);
                GameObject TG = null;
                foreach (ObjectIndex OI in Created) { if (OI.ID == ID) { TG = OI.G; break; } }
                if (TG != null)
                {
                    UpdateInPlace(TG, ID);
                }
                return true;
            }
            // Only logs. The scene itself is not reloaded here.
            if (Code == "reload") // Assume Something Changed Server Side, Reload The Scene!!
            {
                Debug.LogWarning("Forcing Full Scene Reload");
                return true;
            }
            if (Code == "modelchange") // 3D Model Changed
            {
                Debug.LogWarning("3D Model Changed On "+ID);
                GameObject TG = null;
                foreach (ObjectIndex OI in Created) { if (OI.ID == ID) { TG = OI.G; break; } }
                if (TG != null)
                {
                    UpdateInPlace(TG, ID);
                }
                return true;
            }
        }
        catch { }
        return false;
    }

    // Load Environment For Asset, Plus Data For Asset And Overlay On Environment
    private void Load()
    {
        // The server component is fetched lazily, so repeated Load calls reuse the same reference.
        if (Srv == null)
        {
            Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        }
        ServerName = Srv.WebURL;

        DynamicServerSource DS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        if (DS != null)
        {
            // The dynamic source is switched off while the environment builds, and ARDIMessage is
            // attached so change messages reach this class.
            DS.enabled = false; // Temporarily Disable
            DS.RegisterOOBHandler(ARDIMessage);
        }
        if (!Initialised)
        {
            // Without an asset ID the chooser is shown and Load returns. Initialised stays false,
            // so a later Load call can proceed.
            if (AroundAsset == -1)
            { // Get User To Choose
                if (!ChooseAsset)
                {
                    ConnectionDetails.SetMessage("Locating Asset");
                    ChooseAsset = true;
                    ChooseAssetUI.gameObject.SetActive(true);
                }
                return;
            }

            if (ServerName=="")
            {
                if (DS == null)
                {
                    Srv = DataCore.GetCore().GetComponent<ARDIServer>();
                }
                // Srv.WebURL is adopted only when a DynamicServerSource exists and the server
                // reports itself connected.
                if (DS != null && Srv.Connected)
                {
                    Debug.Log("Is Connected. Using Server Name " + Srv.WebURL);
                    ServerName = Srv.WebURL;
                }
            }


            if (ServerName != "")
            {
                if (ServerName != LastServerName)
                {
                    if (LastServerName != "")
                    {
                        Debug.LogError("Detected New Server Load!");
                        GameObject.Destroy(Environment);
                    }
                    LastServerName = ServerName;
                }

                // Set before the coroutine starts, so any further Load call takes the scene-reload
                // branch.
                Initialised = true;
                Debug.Log("Loading Data From Server " + ServerName);

                StartCoroutine(GetObjectEnvironment());
            }
            else
            {
                Debug.Log("Server Name Not Set!");
            }
        }
        else
        {
            Debug.Log("Already Initialised!");
            // A second Load reloads the whole "Virtual Environment" scene rather than rebuilding
            // in place.
            SceneManager.LoadScene("Virtual Environment");
        }
    }

    IEnumerator GetObjectEnvironment()
    {
        // Reset to the "unknown" sentinel so RequestEnvironmentModels cannot run ahead of this
        // lookup.
        EnvironmentAsset = -1;
        Debug.Log("Getting Location for Focused Asset: http://" + ServerName + "/api/getassethome?id=" + AroundAsset);

        WWW www = new WWW("http://" + ServerName + "/api/getassethome?id=" + AroundAsset);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        { // Connection Failure
            ARDIServer A = DataCore.GetCore().GetComponent<ARDIServer>();
            // On a request error the server connection is closed and an alert is raised. Clearing
            // Initialised lets a later Load try again.
            A.Close();

            AlarmManager.AddAlert("Connection Failed");
            Debug.LogError("Unable To Connect To Specified Server - " + www.error);
            Initialised = false;
        }
        else
        {
			string Detail = www.text;
            Debug.Log("Object Location: " + Detail);

            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(Detail);
            }
            catch (Exception E)
            {
                // A parse failure is logged only. The document stays empty, so no environment
                // element is found and the no-environment branch runs.
                Debug.LogError("Exception Loading XML: " + E.Message);
                Debug.Log(Detail);
            }

            XmlNodeList Environments = document.GetElementsByTagName("environment");
            if (Environments.Count > 0)
            {
                // Only the first environment element is used, and int.Parse throws if its id is
                // not numeric.
                EnvironmentAsset = int.Parse(Environments[0].Attributes["id"].Value);
                EnvironmentName = Environments[0].Attributes["name"].Value;

                NameBar.SetActive(true);
                // The name is written into every direct child of NameBar that has a Text
                // component.
                foreach (Transform T in NameBar.transform)
                {
                    Text TX = T.gameObject.GetComponent<Text>();
                    if (TX != null)
                    {
                        TX.text = EnvironmentName;
                    }
                }
                // Missing preference defaults to 1, which keeps the name bar expanded.
                int DD = PlayerPrefs.GetInt("DisplaySiteNameBar", 1);
                if (DD==0)
                {
                    NameBar.GetComponent<UIToggleDisplay>().Collapse();
                }
                else
                {
                    NameBar.GetComponent<UIToggleDisplay>().Expand();
                }

				// Scripts
				DisplayUI DI=Camera.main.gameObject.GetComponent<DisplayUI>();
				// Scripts are read only when the main camera carries a DisplayUI.
				if (DI != null)
				{
					List<DisplayUI.PlayListItem> PlayList=new List<DisplayUI.PlayListItem>();
					Environments = document.GetElementsByTagName("script");
					
					foreach(XmlNode N in Environments)
					{
						try
						{							
							// A script named START in any letter case becomes AutoScript. Every
							// other script becomes a playlist entry.
							if (N.Attributes["name"].Value.ToUpper()=="START")
							{ // Start Script
								AutoScript=N.Attributes["href"].Value;
							} else
							{
								PlayUI.PlayListItem Next=new PlayUI.PlayListItem();
								Next.ItemType=PlayUI.PlayListItem.PlayListItemType.Script;
								Next.File=N.Attributes["href"].Value;
								Next.Name=N.Attributes["name"].Value;
								UIPlayList.Playlist.Add(Next);
							}
						} catch
						{
							Debug.LogError("Unable To Load Script");
						}
					}
					
					PlayList.Sort();
					UIPlayList.RefreshList();
				}
				// ENVIRONMENT (GATHER CONFIG INFORMATION)
                if (EnvironmentAsset == -1)
                {
                    Debug.LogError("This Asset Does Not Have An Environment!");
                }
                else
                {
                    Debug.Log("Loading Environment for Asset ID " + EnvironmentAsset);

                    // One array serves both coroutines. Both receive the same environment ID.
                    object[] o = { EnvironmentAsset };
                    StartCoroutine(RequestEnvironmentModels(o));
                    o[0] = EnvironmentAsset;
                    StartCoroutine(RequestSystemDetail(o));
                }
            }
            else
            {
                // Reached when no environment element exists. EnvironmentAsset is still -1 from
                // the reset above, so this branch always runs here.
                if (EnvironmentAsset == -1)
                {
                    Debug.LogError("This Asset Does Not Have An Environment");
                    Debug.Log("Loading System Information For Asset Without Environment...");

                    object[] o = { EnvironmentAsset };
                    // A fixed ID 5 is used for the system-detail request. Marking zero
                    // environments as loaded lets object loading proceed without any level
                    // geometry.
                    EnvironmentAsset = 5;
                    EnvironmentsLoaded = true;
                    EnvironmentsToLoad = 0;
                    o[0] = EnvironmentAsset;

                    StartCoroutine(RequestSystemDetail(o));
                }
            }
        }
    }

    IEnumerator RequestEnvironmentModels(object[] para)
    {
        int ID = (int)para[0];
        // Waits in 0.1 s steps until GetObjectEnvironment has stored an environment ID.
        while (EnvironmentAsset == -1)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Debug.Log("Requesting Environment - http://" + ServerName + "/api/getenvdetail?id=" + ID);

        WWW www = new WWW("http://" + ServerName + "/api/getenvdetail?id=" + ID);
        yield return www;

        Debug.LogWarning("Loaded Environment Detail: "+www.text);
        XmlDocument Doc = new XmlDocument();
        // An invalid response throws here and ends the coroutine, so no levels are requested.
        Doc.LoadXml(www.text);

        // Work Out World Ratios...
        XmlNodeList L = Doc.GetElementsByTagName("physicalextents");
        // The first physicalextents element must hold three comma-separated numbers, parsed with
        // invariant culture.
        string[] bits = L[0].InnerText.Split(',');
        try
        {
            EnvironmentScaling = new Vector3(float.Parse(bits[0], CultureInfo.InvariantCulture), float.Parse(bits[1], CultureInfo.InvariantCulture), float.Parse(bits[2], CultureInfo.InvariantCulture));
        }
        catch
        {
            EnvironmentScaling = new Vector3(1, 1, 1);
            NativeScaling = true;
        }

        //  Test For Environment Bounds
        EnvBoundMin = new Vector3(0, 0, 0);
        EnvBoundSize = new Vector3(0, 0, 0);
        L = Doc.GetElementsByTagName("bounds");
        try
        {
            foreach (XmlNode N in L[0].ChildNodes)
            {
                if (N.Name == "minx")
                {
                    // minx maps to x and miny maps to z, because the map's 2D plane lies on
                    // Unity's horizontal x-z plane.
                    EnvBoundMin.x = float.Parse(N.InnerText, CultureInfo.InvariantCulture);
                }
                if (N.Name == "miny")
                {
                    EnvBoundMin.z = float.Parse(N.InnerText, CultureInfo.InvariantCulture);
                }
                if (N.Name == "width")
                {
                    EnvBoundSize.x = float.Parse(N.InnerText, CultureInfo.InvariantCulture);
                }
                if (N.Name == "height")
                {
                    EnvBoundSize.z = float.Parse(N.InnerText, CultureInfo.InvariantCulture);
                }
            }
        }
        catch { }

        L = Doc.GetElementsByTagName("yaxis");
        try
        {
            // A missing yaxis element keeps the previous value, initially "down".
            YAxis = L[0].InnerText;
        }
        catch
        {
        }

        // Fallback viewer height used when vrheight is absent or cannot be parsed.
        string VRHeight = "1.8";

        L = Doc.GetElementsByTagName("vrheight");
        try
        {
            VRHeight = L[0].InnerText;
        }
        catch
        {
        }
        try
        {
            HumanScaling = float.Parse(VRHeight, CultureInfo.InvariantCulture);
        }
        catch
        {
            HumanScaling = 1.8f;
        }

        EnvironmentConstraints EC = DataCore.GetCore().GetComponent<EnvironmentConstraints>();
        EnvironmentConstraints.OffsetX = EnvBoundMin.x;
        EnvironmentConstraints.OffsetY = EnvBoundMin.z;
        EnvironmentConstraints.Width = EnvBoundSize.x;
        EnvironmentConstraints.Height = EnvBoundSize.z;
        EnvironmentConstraints.YUp = true;
        // "down" clears YUp and sets InvertY. This method never sets InvertY back to false.
        if (YAxis == "down")
        {
            EnvironmentConstraints.YUp = false;
            InvertY = true;
        }
        if (InvertY)
        {
            // Flipping the minimum keeps offsets consistent with z-negated positions. For example,
            // miny 100 becomes -100, a point at 150 becomes -150, and their difference is -50.
            EnvBoundMin.z = -EnvBoundMin.z;
        }

		// Update Orbital Camera So It Goes Faster Over Larger Areas...
		OrbitalCamera OC=Camera.main.transform.parent.GetComponent<OrbitalCamera>();
		if (OC!=null)
		{
			// The orbital camera's flight speed scales with the smaller map side. A 500 by 1000
			// area gives 500 / 50 = 10.
			OC.FlightSpeed=Mathf.Min(EnvironmentConstraints.Height,EnvironmentConstraints.Width)/50.0f;
		}

		if (VR.Mode==VR.VRMode.steamvr)
		{
			VRNavigation Tracker=VR.Cam.transform.parent.gameObject.GetComponentInChildren<VRNavigation>();
			// With a 500-unit smaller side and height 1.8, max speed is 500 / 45 ≈ 11.1 and
			// acceleration is ≈ 16.7.
			Tracker.MaxSpeed=Mathf.Min(EnvironmentConstraints.Height,EnvironmentConstraints.Width)/(25.0f*HumanScaling);
			Tracker.MaxAcc=Tracker.MaxSpeed*1.5f;
		}
		
        L = Doc.GetElementsByTagName("levels");

        int n = -1;
        bool AnyEnvironments=false;
        // Counts every child node of the first levels element. A missing levels element throws and
        // ends the coroutine.
        EnvironmentsToLoad = L[0].ChildNodes.Count;
        foreach (XmlNode N in L[0].ChildNodes)
        {
            n++;

            Vector3 Zed = Vector3.zero;

            // Request layout: [0] environment ID, [1] slot, [2] type string (inner text plus "|"
            // plus options), [3] inner text, [4] offset vector.
            object[] o = new object[5];
            o[0] = EnvironmentAsset;

            // "*" requests an automatic slot. Otherwise the slot is the 1-based position, replaced
            // by the id attribute when that parses.
            if (N.InnerText == "*")
            {
                o[1] = null; // auto slot
            } else
            {
                o[1] = n + 1;

                try
                {
                    o[1] = int.Parse(N.Attributes["id"].Value);
                } catch
                {
                }
            }
            string Blurb = N.InnerText;
            try
            {
                XmlNode Option = N.Attributes.GetNamedItem("options");
                if (Option != null)
                {
                    Blurb += "|" + Option.Value;
                }
            }
            catch
            {
            }
            try
            {
                // z, offsetx and offsety fill Zed's z, x and y. Each missing or unparsable
                // attribute leaves that component at zero.
                Zed.z = float.Parse(N.Attributes["z"].Value);
            }
            catch
            {
            }

            try
            {
                Zed.x = float.Parse(N.Attributes["offsetx"].Value);
            }
            catch
            {
            }
            try
            {
                Zed.y = float.Parse(N.Attributes["offsety"].Value);
            }
            catch
            {
            }
            o[2] = Blurb;
            o[3] = N.InnerText;
            o[4] = Zed;
            XmlNode Hidden = N.Attributes.GetNamedItem("hidden");
            if (Hidden != null && Hidden.Value == "true")
            {
                HiddenLevels.Add(N.InnerText);
            }
            bool Request = false;
            // Each '|' token may pick a loader. For example, inner text "Ground" with options
            // "photomap" gives the tokens "Ground" and "photomap", and several matching tokens
            // start several requests that share the same o array.
            string[] J = Blurb.Split('|');
            foreach (string K in J)
            {
                if (K == "photomap")
                {
                    // The id attribute is required here; duplicateof reuses another level's image
                    // ID, and scale defaults to 1.
                    int EnvID = int.Parse(N.Attributes["id"].Value);

                    XmlNode Dupe = N.Attributes.GetNamedItem("duplicateof");
                    if (Dupe != null)
                    {
                        EnvID = int.Parse(Dupe.Value);
                    }
                    float Scale = 1.0f;
                    XmlNode Scl = N.Attributes.GetNamedItem("scale");
                    if (Scl != null)
                    {
                        Scale = float.Parse(Scl.Value);
                    }

                    // The height comes from the z attribute, or 0 when it is absent.
                    GameObject A = PrepareMap(ID, EnvID, N.Attributes["z"] != null ? float.Parse(N.Attributes["z"].Value) : 0.0f, N.InnerText, Scale);
                    Request = true;
                }
                if (K == "photo")
                {
                    int EnvID = int.Parse(N.Attributes["id"].Value);

                    XmlNode Dupe=N.Attributes.GetNamedItem("duplicateof");
                    if (Dupe!=null)
                    {
                        EnvID=int.Parse(Dupe.Value);
                    }
                    float Scale=1.0f;
                    XmlNode Scl=N.Attributes.GetNamedItem("scale");
                    if (Scl!=null)
                    {
                        Scale=float.Parse(Scl.Value);
                    }

                    GameObject A = PreparePhoto(ID, EnvID, N.Attributes["z"] != null ? float.Parse(N.Attributes["z"].Value) : 0.0f,N.InnerText,Scale);
                    Request = true;
                }
                if (K == "svgmap")
                { // Ah, We Finally Use That Thing!
                    // Move For In Plane Z Is Height...
                    Zed.y = Zed.y + EnvironmentConstraints.Height;
                    // Writing Zed into o[4] stores a boxed copy. The svgmap request therefore sees
                    // y raised by the map height, while the Zed.z change after it is not passed
                    // on.
                    o[4] = Zed;
                    base.StartCoroutine(RequestSVGModel(o));
                    // Move For Model
                    Zed.z = Zed.z - EnvironmentConstraints.Height;
                    Request = true;
                }
                if (K == "ply")
                {
                    base.StartCoroutine(RequestPLYModel(o));
                    // Move For Model
                    Zed.z = Zed.z - EnvironmentConstraints.Height;
                    Request = true;
                }
                if (K == "fbx")
                {
                    base.StartCoroutine(RequestFBXModel(o));
                    // Move For Model
                    Zed.z = Zed.z - EnvironmentConstraints.Height;
                    Request = true;
                }
                if (K == "obj")
                {
                    base.StartCoroutine(RequestOBJModel(o));
                    // Move For Model
                    Zed.z = Zed.z - EnvironmentConstraints.Height;
                    Request = true;
                }
            }
            // Make Actual Request (Unless We Did It Earlier)
            AnyEnvironments = true;
            if (!Request)
            {
                // No recognised type token, so the generic model loader handles the level.
                base.StartCoroutine(RequestEnvironmentModel(o));
            }
        }

        // If There Are No Environments, We Can Load Objects Immediately!
        if (!AnyEnvironments)
        {
            // With no levels, object loading does not wait for any environment geometry.
            EnvironmentsLoaded = true; 
        }

        Debug.Log("Considering Loading Objects After Loading Environment(s)");
        // If configuration has not loaded yet, this method does not request the environment
        // details.
        if (ConfigLoaded)
        {
            Debug.Log("  Loading Objects...");
            object[] o = { 1 };
            StartCoroutine(RequestEnvironmentDetails());
        }
    }
}
