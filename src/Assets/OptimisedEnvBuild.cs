using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System;
using View360;

public partial class OptimisedEnvBuild : MonoBehaviour
{
	private GameObject Environment;	// Environment Container
	public Material DrawnIn;
	public Material BackFacingMaterial;
	public Material Asset;
	
	public LayerMask InteractionLayer;

	public int LayerNumber;
	public int EnvironmentLayerNumber;
	public GameObject Lightbulb;
	
	public Shader DefaultAlarmShader;
	public string DefaultAlarmAnimation;
	
	public Material EditorInvisibleMaterial;

	// Map Types
	public Material VectorMapMaterial;
	public Material RasterMapMaterial;
	public Material PhotoMapMaterial;
	public Material HoloBuildingMaterial;
	

	public enum BuildMode
	{
		Detailed,
		Mini,
		EnvironmentOnly,
		Editing,
		// the other pieces' names for the normal live build
		Interactive = Detailed, Dynamic = Detailed, Production = Detailed
	}

	public BuildMode Mode;
	
	public Texture2D ScaleZeroBased;
	public Texture2D ScaleZeroCenter;
	public Texture2D ScaleDifferential;
	
	public PlayUI UIPlayList;
	public PerspectiveUI UIPersp;
	
	public GameObject LevelControl;
	
	public Material Translucent;
	public Material Holographic;
	
	public CollabConnection CollabUI;
	
	public int AroundAsset = 1;
	
	public static OptimisedEnvBuild Bob;
	
	string ServerName;

	public TimeControlUI TimeControl;
	
	string LastServerName = string.Empty;
	
	bool Initialised = false;
	public Color GroundColour = Color.grey;
	bool ChooseAsset = false;

	public AssetBrowser ChooseAssetUI;

	ARDIServer Srv;
	public GameObject PlaceIndicator;

	public GameObject NameBar;

	public bool EnableEffects = true;

	bool NativeScaling;
	
	[HideInInspector]
	public bool IsLoading = true;

	private Dictionary<int,PhysicalBinding> PhysicalBindings = new Dictionary<int, PhysicalBinding>();
	
	int EnvironmentsToLoad;
	
	private Dictionary<string,List<GameObject>> PhotoMapTextures;

	public IglooFirstPersonController IglooController;
	public int UnfadedLayer;
	public LevelUI LevelUIObject;
	public GameObject RingPrefab;
	private GameObject ObjectBase;
	public Material SVGMaterial;
	public GameObject VEUI;
	public Text VEText;
	public GameObject[] EnableWhenDone;
	bool Loadable;
	bool Loading;
	bool Reloaded;
	PropertyDisplay PDisp;
	Vector3 Location;
	Vector3 Scaling;
	Quaternion Facing;
	bool ConfigLoaded;
	bool EnvLoaded;
	bool Complete;
	int InitialTotal;
	public Texture Black;
	public Texture White;
	float FadeIn;
	bool EnvironmentsLoaded;
	GameObject FocusTarget;
	bool AnySubscriptions;
	bool Faded;
	bool AwaitingFade;
	public bool IgnoreNoLive;
	bool PlacementCorrected;
	public SceneBuilder360 ThreeSixtyBuilder;
	bool Established;
	XmlDocument LoadingDoc;
	Transform DiagnosticAsset;
	bool RelationshipsAdded;
	bool ObjectsShown;
	DynamicServerSource DSS;
	bool ConstructionStarted;
	bool WaitingForLiveData;
	GameObject LocalPosMonitoring;
	bool DynamicPositions;
	bool TextureLoading;
	bool AllDone;
	bool AlertsAdded;
	int InPlaceLoading;
	public Material LevelMaterial;
	public Material LevelMaterialUV2;
	bool LightingSet;
	public Shader TransparentAssetShader;
	bool Updating;

	private List<ObjectIndex> Created = new List<ObjectIndex>();
	private List<RelationInfo> Relationships = new List<RelationInfo>();
	public Dictionary<int,GameObject> IDMapping = new Dictionary<int, GameObject>();
	public Dictionary<int,string> ReferencedAssets = new Dictionary<int, string>();
	
	[HideInInspector]
	public string AutoScript = string.Empty;

	private Dictionary<int,ModelCacheDetail> CachedModels = new Dictionary<int, ModelCacheDetail>();
	private List<RescaleInfo> RS = new List<RescaleInfo>();
	public List<MaterialMapping> EnvironmentMaterials = new List<MaterialMapping>();
	float VEFade = -1.0f;
	private List<string> HiddenLevels = new List<string>();
	private List<ObjectDetail> ObjectsPresent = new List<ObjectDetail>();
	private List<BindingAssetDetail> Assets = new List<BindingAssetDetail>();
	private List<BindingInstructions> ToBind = new List<BindingInstructions>();
	private List<BehaviourDetails> Behaviours = new List<BehaviourDetails>();
	private List<int> Occluders = new List<int>();
	float LoadWaitTimeout = -1.0f;
	public float SideToSideTiming = 30.0f;
	bool PassOne = true;
	private List<LoadingIcon> LoadingIcons = new List<LoadingIcon>();
	private List<PropertyInfo> PropertyList = new List<PropertyInfo>();
	private Dictionary<string,Vector2> IncomingRange = new Dictionary<string, Vector2>();
	public string DiagnosticAssetName = string.Empty;
	public List<ImageLookup> Images = new List<ImageLookup>();
	private Dictionary<string,List<GameObject>> SimpleTextures = new Dictionary<string, List<GameObject>>();
	private List<RelInfo> Relations = new List<RelInfo>();
	string LastSrvName = string.Empty;
	bool FirstFade = true;
	float DelayTimer = -1.0f;
	public List<string> PropertiesPresent = new List<string>();
	private Dictionary<int,List<TextureDetail>> TextureList = new Dictionary<int, List<TextureDetail>>();
	private List<UpdateQueueItem> UpdateQueue = new List<UpdateQueueItem>();

	
	//-----------------------------------------------------------------------------------
	//
	// Interface For ARDIScript Script Information Displays
	//
	
	public GameObject Instantiate( int AssetID )
	{
		return null;
	}

	public GameObject Instantiate( int AssetID, string Name, int ModelID, int SkinID )
	{
		ObjectDetail O = new ObjectDetail();
		O.ID = AssetID;
		O.ModelID = ModelID;
		O.Name = Name;
		O.Temporary = null;
		O.Data = null;

		if( ModelID == -1 )
		{
			GameObject NewOE = GameObject.CreatePrimitive(PrimitiveType.Plane);
			Identity ID = NewOE.AddComponent<Identity>();
			ID.Name = Name;
			ID.Description = "Created At Runtime!";
			ID.ARDIID = AssetID;
			NewOE.layer = LayerNumber;
			NewOE.tag = "Visualisation";
			return NewOE;
		}
		else
		{
			if( CachedModels.ContainsKey( ModelID ) )
			{
				Debug.Log( "Runtime Instantiate Using Cached Model");

				ModelCacheDetail MCD = CachedModels[ModelID];

				GameObject MNE = Instantiate( MCD.Model );
				MNE.transform.parent = null;
				MNE.transform.position = Vector3.zero;
				MNE.transform.rotation = Quaternion.identity;
				MNE.transform.localScale = new Vector3(0.5f,0.5f,0.5f);
				MNE.name = Name;
				MNE.tag = "Visualisation";

				CopyProperties( MNE, O );
				
				Created.Add( new ObjectIndex(AssetID, MNE ) );
				
				return MNE;
				
			}
			Debug.Log( "We're going to need to download this model before we can begin!" );
		}
		
		
		GameObject OutputObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
		Identity Source = OutputObject.AddComponent<Identity>();
		Source.Name = Name;
		Source.Description = "Created At Runtime!";
		Source.ARDIID = AssetID;
		Source.TagName = string.Empty;

		return OutputObject;
		
	}
	
	int ItemID;
	
	void Start()
	{
		if( XRSettings.enabled && XRDevice.isPresent )
		{
			VEUI.SetActive(true);
		}
		
		InterScene IScene = InterScene.Get();
		if( IScene.ServerURL != string.Empty )
		{
			AroundAsset = IScene.AssetNumber;
		}
		Bob = this;
		
		Srv = DataCore.GetCore().GetComponent<ARDIServer>();

		ServerName = Srv.WebURL;
		
		Srv.EnvironmentAsset = AroundAsset;
		
		if( ServerName != null && ServerName != string.Empty )
		{
			Load();
		}
		
	}

	bool ARDIMessage( string Code, string Value )
	{
		try
		{
			Debug.LogError( "INCOMING MESSAGE: "+Code+" = "+Value );
			
			string[] VPart = Value.Split('>');
			
			List<int> Affected = new List<int>();
			string[] AffectedPart = VPart[0].Split(',');
			foreach( string Idx0 in AffectedPart )
			{
				Affected.Add( int.Parse( Idx0 ) );
			}
			
			bool Done = false;
			foreach( int AID in Affected )
			{
				if( Code == "pchange" )
				{
					GameObject Obj = null;
					foreach( ObjectIndex ObjI in Created )
					{
						if( ObjI.ID == AID )
						{
							Obj = ObjI.G;
							break;
						}
					}
					
					if( Obj != null )
					{
						int PropertyID = int.Parse( VPart[1] );
						
						string PropertyName = string.Empty;
						string PropertyType = string.Empty;
						
						Debug.LogWarning( "Property Manually Changed On Asset "+AID );
						
						foreach( ARDIServer.Prop PProp in Srv.ARDIProperties )
						{
							if( PProp.ID == PropertyID )
							{
								PropertyName = PProp.Name;
								PropertyType = PProp.Type;
							}
						}
						
						SharedVariable[] Props = Obj.GetComponents<SharedVariable>();
						foreach( SharedVariable SV in Props )
						{
							if( SV.Name == PropertyName )
							{
								if( PropertyType == "ENUM" )
								{
									string[] PropPart = VPart[2].Split('|');
									SV.SetValue( PropPart[0] );
								}
								
								if( PropertyType == "MEASUREMENT" )
								{
									string[] PropPart = VPart[2].Split('|');
									SV.SetValue( PropPart[0] );
								}
								
								if( PropertyType == "STATUS" )
								{
									string[] PropPart = VPart[2].Split('|');
									SV.SetValue( PropPart[0] );
								}
								
								if( PropertyType == "TEXT" )
								{
									SV.SetValue( VPart[2] );
								}
								
								if( PropertyType == "LOOKUP" )
								{
									SV.SetValue( VPart[2] );
								}
							}
						}
					}
				}
				
				if( Code == "moved" )
				{
					Debug.LogWarning( "Moved - Triggering A Possible Asset Reload On "+AID );
					
					GameObject Obj = null;
					foreach( ObjectIndex ObjI in Created )
					{
						if( ObjI.ID == AID )
						{
							Obj = ObjI.G;
							break;
						}
					}
					
					Vector3 Position = Vector3.zero;
					Vector3 Scale = Vector3.one;
					Quaternion Rotation = Quaternion.identity;
					
					string[] LocInfo = VPart[1].Split('|');
					
					string[] LocParts = LocInfo[0].Split( ',' );	// Position
					
					try
					{
						Position = new Vector3( float.Parse( LocParts[0] ), float.Parse( LocParts[2] ), float.Parse( LocParts[1] ) );

						if( InvertY )
						{
							Position.z = -Position.z;
						}

						LocParts = LocInfo[1].Split( ',' );	// Scaling
						Scale = new Vector3( float.Parse( LocParts[0] ), float.Parse( LocParts[1] ), float.Parse( LocParts[2] ) );
						
						if( LocInfo.Length > 2 )
						{
							LocParts = LocInfo[2].Split ( ',' );
							Rotation = Quaternion.Euler( new Vector3( float.Parse( LocParts[0] ),float.Parse( LocParts[1] ),float.Parse( LocParts[2] )   ) );		
						}
					}
					catch
					{
						Done = false;
					}
					
					
					if( Scale.x == 0 || Scale.y == 0 || Scale.z == 0 )
					{
						continue;
					}
					
					if( Obj == null )
					{
						UpdateInPlace( Obj, AID );
					}
					else
					{
						try
						{
							Obj.transform.rotation = Rotation;
							Bounds B = GetRendererBoundsFor( Obj );
							
							Vector3 Factors = new Vector3( 1.0f/(B.extents.x*2),1.0f/(B.extents.y*2),1.0f/(B.extents.z*2) );
							Obj.transform.position = Position - EnvBoundMin;
							Obj.transform.localScale = new Vector3( Scale.x*Factors.x, Scale.y*Factors.y, Scale.z*Factors.z );
						}
						catch( Exception E )
						{
							Debug.LogError( "Exception During Position Change: "+E.Message +" / "+E.StackTrace );
						}
					}
					
					return true;	// Events are fired per asset, manual reload
				}
				
				if( Code == "achange" )
				{
					Debug.LogWarning( "Asset Changed - Forcing Reload On "+AID );
					
					GameObject Obj = null;
					foreach( ObjectIndex ObjI in Created )
					{
						if( ObjI.ID == AID )
						{
							Obj = ObjI.G;
							break;
						}
					}
					
					if( Obj != null )
					{
						UpdateInPlace( Obj, AID );
					}
					
					Done = true;
				}
				
				if( Code == "bchange" )
				{
					Debug.LogWarning( "Asset Behaviours Changed On "+AID );
					
					GameObject Obj = null;
					foreach( ObjectIndex ObjI in Created )
					{
						if( ObjI.ID == AID )
						{
							Obj = ObjI.G;
							RevertBehaviours( ObjI );
							ReloadBehavioursOn(ObjI.G,AID);
							break;
						}
					}
					
					Done = true;
				}	
				
				if( Code == "reload" )
				{
					Debug.LogWarning( "Forcing Full Scene Reload" );
	
					Done = true;
				}
				
				if( Code == "modelchange" )
				{
					Debug.LogWarning( "3D Model Changed On "+AID );
	
					GameObject Obj = null;
					foreach( ObjectIndex ObjI in Created )
					{
						if( ObjI.ID == AID )
						{
							Obj = ObjI.G;
							break;
						}
					}
					
					if( Obj != null )
					{
						UpdateInPlace( Obj, AID );
					}
														
					Done = true;
				}
			}
			
			if( Done )
			{
				return true;	// Events are fired per asset, force reload of all assets.
			}
		}
		catch
		{
		}
		return false;
	}
	
	void ReloadBehavioursOn( GameObject G, int ARDIID )
	{
		StartCoroutine( ReloadAssetBehaviours( G, ARDIID ) );
	}
	
	IEnumerator ReloadAssetBehaviours( GameObject G, int ARDIID )
	{
		Debug.Log( "Getting Revised Behaviour For Asset: http://"+ServerName+"/api/asset/effects?id="+ARDIID );
		WWW BHRequest = new WWW( "http://"+ServerName+"/api/asset/effects?id="+ARDIID );
		yield return BHRequest;
		
		if( !string.IsNullOrEmpty( BHRequest.error ) )
		{
			Debug.LogError( "Unable To Download Updated Asset Behaviours - "+BHRequest.error );
			Initialised = false;
		}
		else
		{
			string ObjectBH = BHRequest.text;
			
			Behaviours.Clear();
			
			XmlDocument XHB = new XmlDocument();
			XHB.LoadXml( ObjectBH );

			foreach( XmlNode NodeB in XHB.DocumentElement.ChildNodes )
			{
				BehaviourDetails BD = new BehaviourDetails();
				BD.Name = NodeB.Name;
				BD.TargetAsset = ARDIID;
				
				if( NodeB.Attributes != null )
				{
					foreach( XmlAttribute BA in NodeB.Attributes )
					{
						BD.Properties.Add( BA.Name, BA.Value );
					}
				}
				
				if( NodeB.ChildNodes != null && NodeB.ChildNodes.Count > 0 )
				{
					BD.ChildNodes = NodeB.ChildNodes;
				}
				
				Behaviours.Add( BD );
			}
			
			yield return StartCoroutine( ApplyBehaviours() );
		}
		
	}
	
        void Load()
        {
            if(Srv == null)
            {
                Srv = DataCore.GetCore().GetComponent<ARDIServer>();
            }
            ServerName = Srv.WebURL;

            DynamicServerSource SSource = DataCore.GetCore().GetComponent<DynamicServerSource>();
            if (SSource != null)
            {
                SSource.enabled = false;
                SSource.RegisterOOBHandler(new DynamicServerSource.OOBHandlerFunction(ARDIMessage));
            }

            if (!Initialised)
            {
                if (AroundAsset == -1)
                {
                    if (!ChooseAsset)
                    {
                        ConnectionDetails.SetMessage("Locating Asset");
                        ChooseAsset = true;
                        ChooseAssetUI.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (ServerName == string.Empty)
                    {
                        if (SSource == null)
                        {
                            Srv = DataCore.GetCore().GetComponent<ARDIServer>();
                        }

                        if (SSource != null && Srv.Connected)
                        {
                            Debug.Log("Is Connected. Using Server Name " + Srv.WebURL);
                            ServerName = Srv.WebURL;
                        }
                    }

                    if (ServerName != string.Empty)
                    {

                        if (ServerName != LastServerName)
                        {
                            if (LastServerName != string.Empty)
                            {
                                Debug.LogError("Detected New Server Load!");
                                Destroy(Environment);
                            }

                            LastServerName = ServerName;
                        }

                        Initialised = true;
                        Debug.Log("Loading Data From Server " + ServerName);
                        StartCoroutine(GetObjectEnvironment());

                    }
                    else
                    {
                        Debug.Log("Server Name Not Set!");
                    }
                }
            }
            else
            {
                
                Debug.Log("Already Initialised!");
				Application.LoadLevel( "Virtual Environment" );
            }
        }
	
	int EnvironmentAsset = -1;

	string YAxis = "down";
	
	public string EnvironmentName = string.Empty;

	public string SkipLoading = string.Empty;

	private IEnumerator GetObjectEnvironment()
	{
		EnvironmentAsset = -1;
		
		Debug.Log( "Getting Location for Focused Asset: http://"+ServerName+"/api/getassethome?id="+AroundAsset );
		WWW Request = new WWW( "http://"+ServerName+"/api/getassethome?id="+AroundAsset );
		yield return Request;
		
		
		
		if( !string.IsNullOrEmpty( Request.error ) )
		{
			ARDIServer Source = DataCore.GetCore().GetComponent<ARDIServer>();

			Source.Close();
			AlarmManager.AddAlert( "Connection Failed" );
			Debug.LogError( "Unable To Connect To Specified Server - "+Request.error );
			Initialised = false;
		}
		else
		{
			string ObjectData = Request.text;
			
			Debug.Log( "Object Location: "+ObjectData );
			
			XmlDocument XH = new XmlDocument();
			try
			{
				XH.LoadXml( ObjectData );
			}
			catch( Exception E )
			{
				Debug.LogError( "Exception Loading XML: "+E.Message );
				Debug.Log( ObjectData );
			}
			
			
			XmlNodeList Nodes = XH.GetElementsByTagName( "environment" );
			if( Nodes.Count > 0 )
			{
				EnvironmentAsset = int.Parse ( Nodes[0].Attributes["id"].Value );
				Srv.EnvironmentAsset = EnvironmentAsset;
				
				EnvironmentName = Nodes[0].Attributes["name"].Value;
				
				NameBar.SetActive( true );
                UINameBar UIName = NameBar.GetComponent<UINameBar>();
                UIName.SetSiteName(EnvironmentName);

                int DisplayNameBar = PlayerPrefs.GetInt("DisplaySiteNameBar", 1);
                if (DisplayNameBar == 0)
                {
                    NameBar.GetComponent<UIToggleDisplay>().Collapse();
                }
                else
                {
					#if UNITY_WEBGL
					NameBar.GetComponent<UIToggleDisplay>().Collapse();
					#else
                    NameBar.GetComponent<UIToggleDisplay>().Expand();
					#endif
                }



				DisplayUI DispUI = Camera.main.gameObject.GetComponent<DisplayUI>();
				if( DispUI!=null )
				{
					List<DisplayUI.PlayListItem> PlayList = new List<DisplayUI.PlayListItem>();
				
					Nodes = XH.GetElementsByTagName( "script" );
					
					foreach( XmlNode N in Nodes )
					{
						try
						{
							if( N.Attributes["name"].Value.ToUpper() == "START" )
							{
								AutoScript = N.Attributes["href"].Value;
							}
							else
							{
								PlayUI.PlayListItem PLI = new PlayUI.PlayListItem();
								PLI.ItemType = PlayUI.PlayListItem.PlayListItemType.Script;
								PLI.File = N.Attributes["href"].Value;
								PLI.Name = N.Attributes["name"].Value;
								UIPlayList.Playlist.Add( PLI );
							}
						}
						catch
						{
							Debug.LogError("Unable To Load Script");
							AlarmManager.AddError("Unable To Load Script",Color.red,true,AlarmDetail.AlarmPriority.ErrorMinor);
						}
					}
					
					PlayList.Sort();
					
					UIPlayList.RefreshList();
				}
				
				// That's the playlist stuff out of the way, now where did we find it - the env most likely...
				
				if( EnvironmentAsset == -1 )
				{
					Debug.LogError( "This Asset Does Not Have An Environment!" );
				}
				else
				{
					// We have the environment asset, load its geometry
					
					Debug.Log( "Loading Environment for Asset ID "+EnvironmentAsset );
					StartCoroutine( RequestEnvironmentModels(new object[] { EnvironmentAsset }) );
					StartCoroutine( RequestSystemDetail( new object[] { EnvironmentAsset } ) );
				}
			}
			else
			{
				// No Environment
				if( EnvironmentAsset == -1 )
				{
					Debug.LogError( "This Asset Does Not Have An Environment" );
					Debug.Log( "Loading System Information For Asset Without Environment..." );
					EnvironmentAsset = 5;
					EnvironmentsLoaded = true;
					EnvironmentsToLoad = 0;
					StartCoroutine( RequestSystemDetail( new object[] { EnvironmentAsset } ) );
				}
			}
		}	
	}

	private Vector3 EnvironmentScaling = new Vector3(1,1,1);
	
	private List<GameObject> EnvironmentObjects = new List<GameObject>();	// The chunks of the environment
	
	private float HumanScaling = 1.8f;
	
	private string VEDetails = string.Empty;
	
}
