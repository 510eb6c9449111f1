/*
 * Keeps a list of named camera viewpoints, shows one choose button and, where allowed, one delete
 * button for each, and moves the view to whichever is picked. Viewpoints are loaded once from
 * PlayerPrefs and once from the server's persistent user XML, both through AddCamera, and are
 * saved back to PlayerPrefs and, when a username is set, to the server's setcameras endpoint.
 * ActivateCamera either starts a two-second pivot animation that Update plays, or in VR places or
 * tethers the player object. It then re-locks to the camera's asset and rebuilds the sub-camera
 * views. The Locked field is shared by the lock button, the save path and Update, which carries
 * the pivot along by the locked object's movement each frame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Xml;
using System.Collections.Generic;

public class PerspectiveUI : UITransition 
{
	//Inspector Visible Variables
	//
	public GameObject ScrollRegion;

	public PopupListMenu PopupUI;
	public PopupTextEntry PopupText;
	public PopupConfirm PopupConf;
	
	public IconToolbar Icons;
	
	public Button SelectedObject;
	public Button LockButton;
	public Button SaveCamButton;
	
	public GameObject CameraView;
	/// <summary>
	/// Backing flag for CamerasPresent.
	/// </summary>
	private bool m_Cameras = false;
	
		
	public GameObject CameraPivot;
	/// <summary>
	/// Object the pivot follows, or null when not following; Update adds its frame-to-frame
	/// movement to the pivot.
	/// </summary>
	private GameObject Locked;
	
	/// <summary>
	/// Captured in Start so UnlockCameraFromAsset can put the pivot back under its first parent.
	/// </summary>
	private Transform OriginalCameraParent;
	
	public GameObject CameraChooseButton;
	public GameObject CameraDelButton;
	
	/// <summary>
	/// Position of Locked at the previous frame; Update subtracts it from the current position to
	/// get the distance to move the pivot.
	/// </summary>
	public Vector3 LastLockPosition;
	public Quaternion LastLockRotation;
	
	public GameObject PlayerObject;
	public VRCameraState VRCamState;
	public RoamingCameras Roaming;
		
	public SubCameraUI SubCamUI;	
	
	public bool ForceCameraLock = false;
	public GameObject PIP;
	public GameObject FeedList;
	
	/// <summary>
	/// Set once the server XML has been applied, so it is parsed at most once; while the XML is
	/// empty it stays false and the next call tries again.
	/// </summary>
	private bool UsedPersistent = false;

	public static PerspectiveUI Instance;
	
	private VEMouseUI UI;
	
	/// <summary>
	/// The setter ignores the assigned value: any assignment marks cameras present and shows
	/// CameraView.
	/// </summary>
	public bool CamerasPresent
	{
		get
		{
			return m_Cameras;
		}
		set
		{
			m_Cameras = true;
			CameraView.SetActive(true);
		}
	}
	
	public GameObject LockedHalo;
	
	public Text MovementModeText;
	
	/// <summary>
	/// Reads the server's camera XML into the list. A camera named SubCam:Main:Sub goes to the main
	/// camera named Main, so that main must already be in the list or AddSubCamera drops it. Each
	/// entry's distance is negated on load. A malformed entry is skipped silently, while XML that
	/// fails to parse raises a minor alarm.
	/// </summary>
	private void UpdateRemoteCameraList()
	{
		if(!UsedPersistent)
		{
			ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
			string PersistentXML = Srv.UserPersistent;
			if(PersistentXML != string.Empty)
			{
				//Now apply the xml
				UsedPersistent = true;
				try
				{
					string Prefix = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
					Prefix = Prefix.Replace(".", string.Empty);
					Prefix = Prefix.Replace("http://", string.Empty);
					Prefix = Prefix.Replace("https://", string.Empty);
									
					XmlDocument Doc = new XmlDocument();
					Doc.LoadXml(PersistentXML);
					XmlNodeList CameraList = Doc.GetElementsByTagName("camera");
					foreach(XmlNode xN in CameraList)
					{
						try
						{
							CameraDetails DN = new CameraDetails();
							DN.Name = xN.Attributes["name"].Value;
							// Splitting on ':' picks out sub-cameras; for example,
							// SubCam:Lobby:Door gives ["SubCam","Lobby","Door"], which becomes
							// sub-camera Door under main camera Lobby.
							string[] OriginalName = DN.Name.Split(':');
							DN.LockedTo = int.Parse(xN.Attributes["parent"].Value);
							DN.Distance = -float.Parse(xN.Attributes["distance"].Value);
							string[] xVal = xN.Attributes["position"].Value.Split(',');
							DN.Position = new Vector3(float.Parse(xVal[0]), float.Parse(xVal[1]), float.Parse(xVal[2]));
							xVal = xN.Attributes["rotation"].Value.Split(',');
							DN.Direction = Quaternion.Euler(float.Parse(xVal[0]), float.Parse(xVal[1]), float.Parse(xVal[2]));
							
							// A name with fewer than three parts is treated as a main camera, even
							// when it begins with SubCam.
							if(OriginalName[0] == "SubCam" && OriginalName.Length > 2)
							{
								DN.Name = OriginalName[2];
								AddSubCamera(OriginalName[1], DN, true);
							}
							else
							{
								// Replace is true, so a server camera overwrites a PlayerPrefs
								// camera with the same name.
								AddCamera(DN, true);
							}
						}
						catch
						{
						}
					}
				}
				catch
				{
					Debug.LogError("Unable To Process Persistent User Data");
					AlarmManager.AddError("Unable To Process Persistent User Data", Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
				}
			}
			// Runs every time the XML has not yet been used, even when the XML is empty, so the
			// buttons match whatever is in the list.
			RefreshCameraList();
		}
	}
	
	
	/// <summary>
	/// Shows or hides the feed list, then switches the parent ToggleSet to the Camera entry.
	/// </summary>
	public void ShowFeeds()
	{
		if(!FeedList.activeSelf)
			FeedList.SetActive(true);
		else
			FeedList.SetActive(false);
		transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Camera");	
	}

	public void ShowPIP()
	{
		if(!PIP.activeSelf)
			PIP.SetActive(true);
		else
			PIP.SetActive(false);
		transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Camera");	
	}
	
	/// <summary>
	/// Local cameras load before the server ones, so a server camera with the same name replaces
	/// the local one.
	/// </summary>
	protected override void UIIn()
	{
		LoadCameraList();
		UpdateRemoteCameraList();
		
		base.UIIn();
	}
	
	public GameObject GetLockedObject()
	{
		return Locked;
	}
	
	/// <summary>
	/// Follows an asset. If the asset is marked Secondary, the walk goes up its parents to the
	/// nearest object whose Identity is not Secondary and locks to that. The halo, though, is
	/// placed at the object that was passed in.
	/// </summary>
	public void LockCameraToAsset(GameObject Ast)
	{
		Locked = Ast;
		// Reports the interaction to the running scenario, both as any interaction and as one with
		// this asset.
		if(Scenario.Instance != null)
			Scenario.ActionComplete("InteractAny");
		if(Scenario.Instance != null)
			Scenario.ActionComplete(Ast, "InteractSpecific");
		Identity us = Ast.GetComponent<Identity>();
		if(us.Secondary)
		{
			Transform xTransform = Ast.transform;
			while(xTransform != null)
			{
				us = xTransform.gameObject.GetComponent<Identity>();
				if(us != null && !us.Secondary)
					break;
				xTransform = xTransform.parent;
			}	
			if(us != null && !us.Secondary)
				Locked = us.gameObject;
		}
		
		Text LockText = LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>();
		LockText.text = "Following Asset";
		LockButton.interactable = true;		
		// Starts the follow delta from where the locked object is now, so the pivot does not jump
		// on the next Update.
		LastLockPosition = Locked.transform.position;
		LastLockRotation = Locked.transform.rotation;
		LockedHalo.SetActive(true);
		LockedHalo.transform.position = Ast.transform.position;
		LockedHalo.transform.rotation = Quaternion.identity;
		
		//Setup the halo
		MeshRenderer mr = Ast.GetComponent<MeshRenderer>();
		if(mr)
		{
			// The halo radius is the mesh's bounding half-diagonal plus a 0.2 margin; for example,
			// extents of (1,1,1) give about 1.732 + 0.2 = 1.932.
			float ScaleLength = mr.bounds.extents.magnitude + 0.2f;
			LockedHalo.transform.localScale = new Vector3(ScaleLength, 1.0f, ScaleLength);
		}
		else
			LockedHalo.transform.localScale = Vector3.one;
		LockedHalo.GetComponent<Animator>().SetBool("Active", true);
	}
	
	/// <summary>
	/// Orbital camera on the main camera's parent; it is null in VR, where LoadCameraList shows
	/// "VR".
	/// </summary>
	private OrbitalCamera OC;
	
	/// <summary>
	/// Cycles through Flight, Slow Flight and Orbit by reading the label text. Slow Flight halves
	/// FlightSpeed and leaving it doubles the speed back. The mode is saved as 1, 2 or 0. Any other
	/// label changes nothing and saves 1.
	/// </summary>
	public void ToggleMovementMode()	
	{
		int MMode = 1;
		switch(MovementModeText.text)
		{
			case "Flight":
				OC.FlightSpeed *= 0.5f;
				MovementModeText.text = "Slow Flight";
				MMode = 2;
				break;
				
			case "Slow Flight":
				OC.FlightSpeed *= 2.0f;
				OC.AutoFlight = false;
				MovementModeText.text = "Orbit";
				MMode = 0;
				break;
				
			case "Orbit":
				OC.AutoFlight = true;
				MovementModeText.text = "Flight";
				MMode = 1;
				break;
		}
		
		string Prefix = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		Prefix = Prefix.Replace(".", string.Empty);
		Prefix = Prefix.Replace("http://", string.Empty);
		Prefix = Prefix.Replace("https://", string.Empty);
		
		PlayerPrefs.SetInt(Prefix + "MovementMode", MMode);
		PlayerPrefs.Save();
	}
		
	/// <summary>
	/// Stops following and puts the pivot back under its first parent with unit scale, unless
	/// ForceCameraLock is set, in which case nothing changes.
	/// </summary>
	public void UnlockCameraFromAsset()	
	{
		//Not while tethered in place
		if(!ForceCameraLock)
		{
			Locked = null;
			CameraPivot.transform.parent = OriginalCameraParent;
			Text LockText = LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>();
			LockText.text = "Not Following";
			CameraPivot.transform.localScale = Vector3.one;
			LockedHalo.GetComponent<Animator>().SetBool("Active", false);
		}
	}
	
	/// <summary>
	/// Asks for a name; the typed text goes to NewCameraName, which records the current view.
	/// </summary>
	public void SaveCamera()
	{
		PopupText.gameObject.SetActive(true);
		PopupText.PopupAt(0, 0, PopupTextEntry.AppearOnSide.right, SaveCamButton.gameObject, "Choose A Name", "Enter New Camera Name");
		PopupText.TextHandler = NewCameraName;
	}
		
	/// <summary>
	/// Target of the perspective action, stored by Set and read by HandleMe and by the fallback
	/// calls in ActivateCamera.
	/// </summary>
	public string Alpha = "Point";
	public string Beta = string.Empty;
	
	/// <summary>
	/// Handles the perspective buttons. A is "LOCK" to toggle following the current selection.
	/// Otherwise an empty B stores A as the target and opens the direction popup, and a non-empty B
	/// runs the perspective script at once.
	/// </summary>
	public void Set(string A, string B, GameObject Gx)
	{
		if(A == "LOCK")
		{
			if(Locked!=null)
			{
				UnlockCameraFromAsset();
				Text LockText = LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>();
				LockText.text = "Not Following";				
			}	
			else
			{
				if(UI!=null)
				{
					// Locks to whatever VEMouseUI has selected; the label and button are set even
					// when UI is still null.
					LockCameraToAsset(UI.GetSelection());
				}
					
				Text LockText = LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>();
				LockText.text = "Following Asset";
				LockButton.interactable = true;
			}
			return;
		}		

		if(B == string.Empty)
		{
			Alpha = A;
			int Num = ScrollRegion.transform.childCount;
			int i;
			for(i=0;i<Num;i++)
			{
				UIPerspective bx = ScrollRegion.transform.GetChild(i).gameObject.GetComponent<UIPerspective>();
				if(bx == null)
				{
					continue;
				}
			}

			PopupUI.gameObject.SetActive(true);
			// Each item is label#code; the popup splits on '#', and the code, such as "front",
			// reaches HandleMe.
			PopupUI.Items = new List<string>();
			PopupUI.Items.Add("Automatic#auto");			
			PopupUI.Items.Add("Above / Top#above");			
			PopupUI.Items.Add("Back#rear");			
			PopupUI.Items.Add("Bottom#under");			
			PopupUI.Items.Add("Front#front");			
			PopupUI.Items.Add("Left#left");			
			PopupUI.Items.Add("Right#right");			
			
			//Calc The Screen Space Coordinates
			Vector2 spos = RectTransformUtility.WorldToScreenPoint(Camera.main, Gx.transform.position);
			Debug.Log("Placing Popup Menu @ " + spos);
			
			PopupUI.PopupAt(0, 0, PopupListMenu.AppearOnSide.right, Gx, "Choose A Direction" , '#');
			PopupUI.ClickHandler = HandleMe;
		}
		else		
		{
			Beta = B;
			
			Debug.Log("Applying Camera Script");
			// The script is built from the lowercased target and angle; for example, Alpha "Point"
			// and B "front" give <script><scriptperspective target="point"
			// angle="front"/></script>.
			string yScript = "<script>";
			yScript+="<scriptperspective target=\"";
			yScript+=Alpha.ToLower();
			yScript+="\" angle=\"";
			yScript+=Beta.ToLower();
			yScript+="\"/>";
			yScript+="</script>";
			Debug.Log("Running " + yScript);

			ScriptSystem2 ss = ScriptSystem2.Run(gameObject, yScript, string.Empty);	
		}
	}
	
	public GameObject ResOptions;
	
	public void ShowResOptions()
	{
		if(!ResOptions.activeSelf)
			ResOptions.SetActive(true);
		else
			ResOptions.SetActive(false);
		PlayerPrefs.Save();
	}
	
	public class CameraDetails
	{
		public string Name;
		public Vector3 Position;
		public Quaternion Direction;
		public float Distance = 10.0f;
		public int LockedTo;
		public bool Fixed;
		public bool isFeed = false;
		public List<CameraDetails> SubCameras;
	}
	
	/// <summary>
	/// Every saved viewpoint shown as a button, in load and save order; PlayerPrefs keeps only the
	/// first five.
	/// </summary>
	private List<CameraDetails> Cameras = new List<CameraDetails>(); 
	
	//Permenant Cameras
	//
	
	public void AddCamera(CameraDetails Det, bool Replace = false)
	{
		int i = 0;
		foreach(CameraDetails Det2 in Cameras)
		{
			if(Det2.Name == Det.Name)
			{
				if(Replace)
					Cameras[i] = Det;
				return;
			}
			i++;
		}
		
		Cameras.Add(Det);
	}
	
	/// <summary>
	/// Adds or replaces a sub-camera under the main camera with the given name; when there is no
	/// such main camera, the sub-camera is logged and dropped.
	/// </summary>
	public void AddSubCamera(string MainCam, CameraDetails Det, bool Replace = false)
	{
		CameraDetails Main = Cameras.Find(i=>i.Name == MainCam);
		if(Main == null)
		{
			Debug.Log("Error: Subcam found with no appropriate MainCam. Camera: " + MainCam + " is missing.");
			return;
		}
		if(Main.SubCameras == null)
			Main.SubCameras = new List<CameraDetails>();
		int i = 0;
		foreach(CameraDetails Det2 in Main.SubCameras)
		{
			if(Det2.Name == Det.Name)
			{
				if(Replace)
					Main.SubCameras[i] = Det;
				return;
			}
			i++;
		}
		
		Main.SubCameras.Add(Det);
	}

	private List<GameObject> DynamicCameraButtons = new List<GameObject>();
	private Vector2 OriginalSize = Vector2.zero;
	
	public void RefreshList()
	{
		RefreshCameraList();
	}

	/// <summary>
	/// Server cameras are applied before LoadCameraList here, so on a first call they win over
	/// local ones with the same name. The default camera is only searched for once the server XML
	/// is used or no user is logged in; otherwise false means try again later.
	/// </summary>
	public bool ActivateDefaultCamera()
	{
		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		UpdateRemoteCameraList();
		LoadCameraList();
		
		if(UsedPersistent || Srv.Username == string.Empty)
		{
			foreach(CameraDetails Det in Cameras)
			{
				// The match on the name "default" ignores case.
				if(Det.Name.ToLower() == "default")
				{
					Debug.Log("Activating The Default Camera!");
					if(Roaming != null)
						Roaming.ClearAllCameras();
					ActivateCamera(Det, true);
					return true;
				}
			}
			
			Debug.Log("No Default Camera Found");
			return false;
		}
		else
		{
			//Cameras are not yet loaded, wait for them to load
			Debug.Log("Cameras Not Loaded Yet");
			return false;
		}
	}
		
	/// <summary>
	/// Popup callback with the chosen direction code. Unless the popup was cancelled, it drops any
	/// current lock and re-locks to the selection for asset targets, then runs the perspective
	/// action. Either way it switches the toggle set back to Camera.
	/// </summary>
	public void HandleMe(int i, string code)
	{
		if(code != "!CANCEL!")
		{
			UnlockCameraFromAsset();

			bool LockToAsset = true;
			// These checks need an exact, case-sensitive match on the target; any other target
			// locks to the selection.
			switch(Alpha)
			{
				case "all":
				case "everything":
				case "point":
					LockToAsset = false;
					break;
			}

			GameObject SelectedObject = UI.GetSelection();
			if(SelectedObject != null)
			{
				if(LockToAsset)
				{
					LockCameraToAsset(SelectedObject);
				}
			}
			Debug.Log("Applying Camera Script");

			scriptperspective.Standalone(Alpha, code);
		}
		transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Camera");											
	}
	
	/// <summary>
	/// Instance is only set here, so PerspectiveUI.Instance is null until this object has started.
	/// </summary>
	void Start()
	{
		OC = Camera.main.transform.parent.gameObject.GetComponent<OrbitalCamera>();
		OriginalCameraParent = CameraPivot.transform.parent;
		Instance = this;
	}

	/// <summary>
	/// Keeps the camera to remove in a field because the confirm popup only passes back its result.
	/// </summary>
	public void DeleteCamera(CameraDetails D, GameObject G)
	{
		PopupConf.PopupAt(-50, -30, PopupConfirm.AppearOnSide.right, G, "Are you sure you want to delete the '" +D.Name + "' camera?");
		CameraToRemove = D;
		PopupConf.ClickHandler = DeleteConfirmed;
	}
	
	private CameraDetails CameraToRemove;
	
	/// <summary>
	/// Removal is by reference, then the list is saved again, which also rebuilds the buttons.
	/// </summary>
	void DeleteConfirmed(PopupConfirm.Result Res)
	{
		if(Res == PopupConfirm.Result.yes)
		{
			Cameras.Remove(CameraToRemove);
			SaveCameraDetails();
		}
	}

	public CameraDetails GetCameraNamed(string S)
	{
		foreach(CameraDetails D in Cameras)
		{
			if(D.Name == S)
				return D;
		}
		return null;
	}

	/// <summary>
	/// In VR, the player object is moved to the saved position, or tethered at the saved offset to
	/// the asset whose ARDIID is LockedTo. Otherwise an animation is set up for Update to play.
	/// After either path, any lock is dropped and, for LockedTo &gt; 0, set again on that asset,
	/// and then the sub-camera views are rebuilt from D.SubCameras.
	/// </summary>
	public void ActivateCamera(CameraDetails D, bool Instant = false)
	{
		if(VRCameraState.VREnabled)
		{
			Debug.LogError("VR Enabled, Setting Camera as Player Position");
			if(PlayerObject!=null)
			{
				VRRestoreLost cModel = PlayerObject.GetComponent<VRRestoreLost>();
				if(D.LockedTo == 0)
				{
					if(cModel != null)
					{
						//A transform is already being applied
						cModel.DelayedScale = Vector3.one;
						cModel.DelayedPosition = D.Position;
						cModel.ApplyDelayedTransform = true;
					}
					else
						PlayerObject.transform.position = D.Position;
				}
				else
				{
					//Locked To Object
					GameObject ObjectLocked = null;
					Identity[] iGL = FindObjectsOfType<Identity>();
					foreach(Identity id in iGL)
					{								
						// Secondary identities are skipped, so only the main object of an asset
						// can be the target.
						if(id.ARDIID == D.LockedTo && !id.Secondary)
						{
							ObjectLocked = id.gameObject;
							break;
						}
					}
					if(ObjectLocked == null)
					{
						Debug.LogError("Unable to located specified asset");
						// When no asset matches, the view falls back to the "all" perspective.
						AlarmManager.AddError("Unable to locate asset: " + ObjectLocked, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
						scriptperspective.Standalone(Alpha, "all");
					}
					if(ObjectLocked != null)
					{
						if(cModel != null)
						{
							cModel.DelayedScale = Vector3.one;
							cModel.ApplyDelayedTransform = true;
						}
						VRTrackToObject TTO = PlayerObject.GetComponent<VRTrackToObject>();
						TTO.TrackedObject = ObjectLocked;
						TTO.Offset = D.Position;
						TTO.TrackToObject = true;
					}
					
				}
			}
		}
		else
		{
			// Update reads AnimTiming as the start time of the two-second move. Instant moves the
			// start one second earlier, so the first frame is already at SmoothStep(0.5) = 0.5 and
			// the move ends one second sooner.
			AnimTiming = Time.time;
			if(Instant)
				AnimTiming-=1.0f;
			AnimFromPosition = CameraPivot.transform.position;
			AnimFromRotation = CameraPivot.transform.rotation;
			AnimToPosition = D.Position;
			AnimToRotation = D.Direction;
			
			// The main camera's local z is animated to this value, so it is forced negative; the
			// object is changed in place, so the stored Distance stays negative afterwards.
			if(D.Distance>0)
			{
				D.Distance = -D.Distance;
			}
			AnimDistance = new Vector2(Camera.main.transform.localPosition.z, D.Distance);
		}
		
		if(Locked!=null)
		{
			UnlockCameraFromAsset();
		}
		
		// This runs on both paths, so the pivot, or in VR the Locked field, follows the asset
		// after the move.
		if(D.LockedTo > 0)
		{
			GameObject ObjectLocked = null;
			Identity[] iGL = FindObjectsOfType<Identity>();
			foreach(Identity id in iGL)
			{								
				if(id.ARDIID == D.LockedTo && !id.Secondary)
				{
					ObjectLocked = id.gameObject;
					break;
				}
			}
			if(ObjectLocked == null)
			{
				Debug.LogError("Unable to located specified asset");
				AlarmManager.AddError("Unable to locate asset: " + ObjectLocked, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
				scriptperspective.Standalone(Alpha, "all");
			}
			if(ObjectLocked != null)
			{
				LockCameraToAsset(ObjectLocked);
			}			
		}
		
		//Cleanup previous subcameras
		if(Roaming!=null)
			Roaming.ClearAllCameras();
		
		if(D.SubCameras != null)
		{
			//SubCameras To Be Defined
			if(D.SubCameras.Count>0)
			{
				// The picture-in-picture icon is switched on only while the toolbar is visible,
				// but it is switched off without that check.
				if(Icons != null && Icons.gameObject.activeSelf)
				{
					Icons.PictureInPicture(true);
				}
				
				SubCamUI.gameObject.SetActive(true);
				SubCamUI.TogglePanel(true);
				
				Roaming.ToggleCameras(true);
				if(!VRCameraState.VREnabled)
				{
					Roaming.ClearAllCameras();
					foreach(CameraDetails SubCam in D.SubCameras)
					{
						if(SubCam.isFeed)
						{
							Debug.Log("Attempting to add feed: " + SubCam.Name);
							//Security Camera Feed, add it as PIP
							//First Argument Isn't actually used, we just use the Put() from the Pop-up handler and supply the name of the CameraUI
							SubCamUI.HandlePopup(0, SubCam.Name);
						}
						else
						{
							GameObject LockObj = null;
							// LockedTo 0 means a free roaming camera; otherwise the camera is
							// attached to the matching main asset, or stays unattached when none
							// is found.
							if(SubCam.LockedTo != 0)
							{
								Identity[] iGL = FindObjectsOfType<Identity>();
								foreach(Identity id in iGL)
								{								
									if(id.ARDIID == SubCam.LockedTo && !id.Secondary)
									{
										LockObj = id.gameObject;
										break;
									}
								}
							}
							Roaming.AddCamera(SubCam.Position, SubCam.Direction, LockObj);
						}
					}
				}
			}
			else
				if(Icons != null)
					Icons.PictureInPicture(false);
		}
		else
			if(Icons != null)
				Icons.PictureInPicture(false);
		
	}
	
	private GameObject AnimToTrack;
	
	/// <summary>
	/// -1 means no animation is playing; Update sets it back to -1 when the move finishes.
	/// </summary>
	private float AnimTiming = -1.0f;
	/// <summary>
	/// x is the camera's starting local z and y is the target distance.
	/// </summary>
	private Vector2 AnimDistance;
	private Vector3 AnimFromPosition;
	private Vector3 AnimToPosition;
	private Quaternion AnimFromRotation;
	private Quaternion AnimToRotation;
		
	/// <summary>
	/// Records the current view under the given name, taken from the VR player or from the orbit
	/// pivot. While locked, the position and euler angles are stored as differences from the locked
	/// asset. Every roaming and feed sub-camera is copied as well. The result is appended with
	/// Cameras.Add, so a name already in the list is added again rather than replaced.
	/// </summary>
	private void NewCameraName(string S)
	{
		CameraDetails D = new CameraDetails();

		if(VRCameraState.VREnabled)
		{
			D.Name = S;
			D.Position = PlayerObject.transform.position;
			D.Direction = PlayerObject.transform.rotation;
			// Distance is a magnitude, so it is always positive here; ActivateCamera makes it
			// negative.
			D.Distance = PlayerObject.transform.GetChild(0).transform.localPosition.magnitude;
			if(Locked!=null)
			{
				D.LockedTo = Locked.GetComponent<Identity>().ARDIID;
				D.Position -= Locked.transform.position;
				D.Direction = Quaternion.Euler(D.Direction.eulerAngles - Locked.transform.rotation.eulerAngles);
			}
		}
		else
		{
			Debug.LogError("Saving New Camera '" +S + "' To ARDI");
			D.Name = S;
			D.Position = CameraPivot.transform.position;
			D.Direction = CameraPivot.transform.rotation;
			D.Distance = CameraPivot.transform.GetChild(0).transform.localPosition.magnitude;
			if(Locked!=null)
			{
				D.LockedTo = Locked.GetComponent<Identity>().ARDIID;
				D.Position -= Locked.transform.position;
				D.Direction = Quaternion.Euler(D.Direction.eulerAngles - Locked.transform.rotation.eulerAngles);
			}
		}

		if(Roaming.cameras.Count > 0)
			D.SubCameras = new List<CameraDetails>();
		foreach(RoamingCameras.SubCamera SCam in Roaming.cameras)
		{
			CameraDetails SCamD = new CameraDetails();
			if(SCam.CamType == RoamingCameras.CameraType.PIPCam)
			{
				GameObject c = SCam.Cam;
				SCamD.Position = c.transform.position;
				SCamD.Direction = c.transform.rotation;
				SCamD.Name = c.name;
				if(c.transform != null && c.transform.parent != null)
				{
					// A PIP camera with a parent stores its local position and the parent's
					// ARDIID, so it can be attached again on activation.
					SCamD.LockedTo = c.transform.parent.gameObject.GetComponent<Identity>().ARDIID;
					SCamD.Position = c.transform.localPosition;
				}
				else
					SCamD.LockedTo = 0;
			}
			else
			if(SCam.CamType == RoamingCameras.CameraType.SecurityCam)
			{
				SCamD.Name = SCam.Cam.name;
				SCamD.isFeed = true;
			}
			
			D.SubCameras.Add(SCamD);
		}
		
		Cameras.Add(D);
		SaveCameraDetails();
	}

	/// <summary>
	/// Sends all cameras in one form. Sub-cameras are given their own camera fields numbered
	/// straight after their main camera; for example, main A with two sub-cameras uses camera0 to
	/// camera2, and the next main uses camera3. Feed sub-cameras get no field. StartCoroutine runs
	/// this up to the yield at once, so the form holds the list as it is at the time of the call.
	/// </summary>
	private IEnumerator SaveCameraDetailsWeb()
	{	
		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		
		WWWForm Frm = new WWWForm();
		int totalCams = Cameras.Count;
		foreach(CameraDetails c in Cameras)
		{
			if(c.SubCameras != null)
				totalCams += c.SubCameras.Count;	
		}
		Frm.AddField("camcount", totalCams);
		int x = 0;
		string Prefix = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		Prefix = Prefix.Replace(".", string.Empty);
		Prefix = Prefix.Replace("http://", string.Empty);
		Prefix = Prefix.Replace("https://", string.Empty);
		foreach(CameraDetails c in Cameras)
		{
			Vector3 ea = c.Direction.eulerAngles;
			Vector3 pos = c.Position;
			// Row format is Name|x,y,z|ex,ey,ez|Distance|LockedTo, the same format LoadCameraList
			// splits on '|' and ','.
			string Cx = c.Name + "|" + pos.x + "," + pos.y + "," + pos.z + "|" + ea.x + "," + ea.y + "," + ea.z + "|" + c.Distance + "|" + c.LockedTo;
			Frm.AddField("camera" + x, Cx);
			
			// The count field is keyed by the main camera's own index.
			if(c.SubCameras != null)
				Frm.AddField(Prefix + "SubCamCount" + x, c.SubCameras.Count);
			else
				Frm.AddField(Prefix + "SubCamCount" + x, 0);
			
			//Add SubCams
			if(c.SubCameras!=null)
			{
				for(int y=0;y<c.SubCameras.Count;y++)
				{
					Debug.Log("Saving online Camera: " +y + " camera " + x);
					if(!c.SubCameras[y].isFeed)
					{
						pos = c.SubCameras[y].Position;
						ea = c.SubCameras[y].Direction.eulerAngles;
						x++;
						Frm.AddField("camera" + x, "SubCam:" + c.Name + ":" + c.SubCameras[y].Name + "|" + pos.x + "," + pos.y + "," + pos.z + "|" + ea.x + "," + ea.y + "," + ea.z + "|" + c.SubCameras[y].Distance + "|" + c.SubCameras[y].LockedTo);
					}
				}
			}
			x++;
		}
		// The form is authenticated with the server's stored API code.
		Frm.AddField("apicode", Srv.AuthCode);

		string URL = Srv.WebURL + "/api/setcameras";
		Debug.Log(URL);
		WWW WebReq = new WWW(URL, Frm);
	    yield return WebReq;
		
		Debug.Log(WebReq.text);
	}

	
	/// <summary>
	/// Saves to the server first when a user is logged in, then to PlayerPrefs under the per-server
	/// prefix, and then rebuilds the buttons.
	/// </summary>
	private void SaveCameraDetails()
	{
		if(DataCore.GetCore().GetComponent<ARDIServer>().Username != string.Empty)
		{
			StartCoroutine(SaveCameraDetailsWeb());
		}
		string Prefix = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		Prefix = Prefix.Replace(".", string.Empty);
		Prefix = Prefix.Replace("http://", string.Empty);
		Prefix = Prefix.Replace("https://", string.Empty);
		
		int Len = Cameras.Count;
		// Only the first five main cameras are kept locally; the server copy gets all of them.
		if(Len>5)
		{
			Len = 5;
		}
		PlayerPrefs.SetInt(Prefix + "CamCount", Len);
		int i;
		for(i=0;i<Len;i++)
		{
			Vector3 ea = Cameras[i].Direction.eulerAngles;
			Vector3 pos = Cameras[i].Position;
			PlayerPrefs.SetString(Prefix + "Cam" + i, Cameras[i].Name + "|" + pos.x + "," + pos.y + "," + pos.z + "|" + ea.x + "," + ea.y + "," + ea.z + "|" + Cameras[i].Distance + "|" + Cameras[i].LockedTo);
			
			if(Cameras[i].SubCameras != null)
				PlayerPrefs.SetInt(Prefix + "SubCamCount" + i, Cameras[i].SubCameras.Count);
			else
				PlayerPrefs.SetInt(Prefix + "SubCamCount" + i, 0);
			
			//Save SubCams
			if(Cameras[i].SubCameras!=null)
			{
				for(int x=0;x<Cameras[i].SubCameras.Count;x++)
				{
					if(Cameras[i].SubCameras[x].isFeed)
					{
						// Feeds are stored as Feed|name, which LoadCameraList recognises by the
						// word Feed in the first field.
						PlayerPrefs.SetString(Prefix + "Cam" + i + ":SubCam" + x, "Feed|" + Cameras[i].SubCameras[x].Name);	
					}
					else
					{
						pos = Cameras[i].SubCameras[x].Position;
						ea = Cameras[i].SubCameras[x].Direction.eulerAngles;				
						PlayerPrefs.SetString(Prefix + "Cam" + i + ":SubCam" + x, Cameras[i].SubCameras[x].Name + "|" + pos.x + "," + pos.y + "," + pos.z + "|" + ea.x + "," + ea.y + "," + ea.z + "|" + Cameras[i].SubCameras[x].Distance + "|" + Cameras[i].SubCameras[x].LockedTo);
					}
				}	
			}
			
			
			
		}
		PlayerPrefs.Save();
		
		///Now Refresh The Camera List With New Entry
	
		RefreshCameraList();
	}
	
	private void InitialCameraList()
	{
		//Load all cameras from PlayerPrefs
		RefreshCameraList();
	}
	
	/// <summary>
	/// Destroys the old buttons and builds them again from Cameras. Each row sits 30 units lower,
	/// starting 1.2 rows below the template buttons. A Fixed camera gets no delete button, and its
	/// choose button is widened by 35 to fill the gap.
	/// </summary>
	private void RefreshCameraList()
	{
		//Clear the old buttons
		foreach(GameObject GO in DynamicCameraButtons)
		{
			Destroy(GO);
		}
		DynamicCameraButtons.Clear();
		//Re-Add the new ones
		float i = 1.2f;
		foreach(CameraDetails DET in Cameras)
		{
			GameObject ba = Instantiate(CameraChooseButton.gameObject);
			ba.transform.SetParent(SaveCamButton.gameObject.transform.parent, false);
			Text ty = ba.transform.GetChild(0).GetComponent<Text>();	    
			ty.text = DET.Name;
			RectTransform RT = ba.GetComponent<RectTransform>();
			RT.anchoredPosition = CameraChooseButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0,i * -30.0f);
			PerspectiveCamera PC = ba.GetComponent<PerspectiveCamera>();
			PC.Detail = DET;
			DynamicCameraButtons.Add(ba);
			ba.SetActive(true);
			
			if(!DET.Fixed)
			{
				ba = Instantiate(CameraDelButton.gameObject);
				ba.transform.SetParent(SaveCamButton.gameObject.transform.parent, false);
				RT = ba.GetComponent<RectTransform>();
				RT.anchoredPosition = CameraDelButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0,i * -30.0f);
				PC = ba.GetComponent<PerspectiveCamera>();
				PC.Detail = DET;
				DynamicCameraButtons.Add(ba);
				ba.SetActive(true);
			}
			else
				RT.sizeDelta = new Vector2(RT.sizeDelta.x + 35.0f, RT.sizeDelta.y);
			i+=1.0f;
		}
		// i starts at 1.2, so the panel is always resized. Its height is the first size plus
		// (i+1)*30; for example, two cameras end with i = 3.2 and add 126.
		if(i>0.0f)
		{
			RectTransform re = CameraDelButton.transform.parent.GetComponent<RectTransform>();
			// The panel's first size is kept once, so repeated refreshes don't keep making it
			// taller.
			if(OriginalSize == Vector2.zero)
				OriginalSize = re.sizeDelta;
			re.sizeDelta = new Vector2(OriginalSize.x, OriginalSize.y + ((i+1.0f) * 30.0f));
		}
	}
	
	private bool ListLoaded;
	
	/// <summary>
	/// OC is looked up on every call, but the cameras and the saved movement mode are read only on
	/// the first call, because of ListLoaded.
	/// </summary>
	private void LoadCameraList()
	{
		OC = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
		
		if(ListLoaded)
			return;
		
		ListLoaded = true;
		
		string Prefix = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		Prefix = Prefix.Replace(".", string.Empty);
		Prefix = Prefix.Replace("http://", string.Empty);
		Prefix = Prefix.Replace("https://", string.Empty);
		
		//Load all cameras from PlayerPrefs
		bool NeedsUpdating = false;
		int Len = (PlayerPrefs.GetInt(Prefix + "CamCount",0));
		
		for(int i=0;i<Len;i++)
		{								
			string sd = PlayerPrefs.GetString(Prefix + "Cam" + i);
			string[] ds = sd.Split('|');
		    Debug.Log("Loading Main Cam: " + sd);
			try
			{
				CameraDetails DN = new CameraDetails();
				DN.Name = ds[0];
				// Distance is negated on load, and the whole row is parsed inside the try, so one
				// bad row raises an alarm without stopping the rest.
				DN.LockedTo = int.Parse(ds[4]);
				DN.Distance = -float.Parse(ds[3]);
				string[] xVal = ds[1].Split(',');
				DN.Position = new Vector3(float.Parse(xVal[0]), float.Parse(xVal[1]), float.Parse(xVal[2]));
				xVal = ds[2].Split(',');
				DN.Direction = Quaternion.Euler(float.Parse(xVal[0]), float.Parse(xVal[1]), float.Parse(xVal[2]));
				
				int SubCamCount = PlayerPrefs.GetInt(Prefix + "SubCamCount" + i);
				if(SubCamCount > 0)
					DN.SubCameras = new List<CameraDetails>();
				Debug.Log("Num Sub Cams loaded: " + SubCamCount);
				for(int y=0;y<SubCamCount;y++)
				{
					CameraDetails DSub = new CameraDetails();
					sd = PlayerPrefs.GetString(Prefix + "Cam" + i +":SubCam" + y);
					Debug.Log("Loading Subcam " + y + " on cam " + i + ": " + sd);
					ds = sd.Split('|');
					// A sub-camera row whose first field contains "Feed" is read as a feed, with
					// the name taken from the second field.
					if(ds[0].Contains("Feed"))
					{
						Debug.Log("Feed Found!");
						//Security Feed
						DSub.Name = ds[1];
						DSub.isFeed = true;
					}
					else
					{
						xVal = ds[1].Split(',');
						DSub.Name = ds[0];
						DSub.LockedTo = int.Parse(ds[4]);
						DSub.Distance = -float.Parse(ds[3]);
						DSub.Position = new Vector3(float.Parse(xVal[0]), float.Parse(xVal[1]), float.Parse(xVal[2]));
						xVal = ds[2].Split(',');
						DSub.Direction = Quaternion.Euler(float.Parse(xVal[0]), float.Parse(xVal[1]), float.Parse(xVal[2]));
					}
					DN.SubCameras.Add(DSub);
				}
				
				AddCamera(DN, true);
			}
			catch(System.Exception E)
			{
				Debug.Log("Looks like we got a problem here!!!");
				AlarmManager.AddError("An error occured while loading cameras: " + E.Message, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
				NeedsUpdating = true;
			}
		} 
		// After a parse failure, saving again rewrites PlayerPrefs, and the server when logged in,
		// from only the cameras that loaded.
		if(NeedsUpdating)
			SaveCameraDetails();
		
		// 1 is the default, Flight, when no mode has been saved for this server.
		int MovementType = PlayerPrefs.GetInt(Prefix + "MovementMode", 1);
		Debug.Log("Saved Camera Movement Mode: " + MovementType);
		if(OC == null)
		{
			MovementModeText.text = "VR";
		}
		else
		{
			if(MovementType == 1)
			{
				//SET OC
				MovementModeText.text = "Flight";
				OC.AutoFlight = true;
			}
			if(MovementType == 2)
			{
				//SET OC
				MovementModeText.text = "Slow Flight";
				OC.AutoFlight = true;
				// This matches the halving done by ToggleMovementMode, so the later doubling from
				// Slow Flight restores the speed.
				OC.FlightSpeed *= 0.5f;
			}
			if(MovementType == 0)
			{
				//SET OC
				MovementModeText.text = "Orbit";
				OC.AutoFlight = false;
			}
		}
		
		RefreshCameraList();
		
	}
	
	/// <summary>
	/// Lock following and the halo run first. After that, a non-zero VR mode, a VR camera or a
	/// missing mouse UI stop the frame before the button states and the activation animation are
	/// handled.
	/// </summary>
	void Update () 
	{
		//Locked Follow Mode
		if(Locked!=null)
		{
			// Moves the pivot by the locked object's change in position only; its rotation is not
			// followed.
			CameraPivot.transform.position += (Locked.transform.position - LastLockPosition);
			LastLockPosition = Locked.transform.position;
		}
		if((int)VR.Mode != 0)
		{
			//This isn't the screen player
			return;
		}
		if(OC!=null)
		{
			LockedHalo.transform.position = OC.transform.position;
			LockedHalo.transform.rotation = Quaternion.identity;
		}
		
		// While controls are locked, following is dropped without putting the pivot back under its
		// first parent.
		if(ControlSystem.isLocked)
		{
			LockedHalo.SetActive(false);
			Locked = null;
		}
		
		if(VRCameraState.VREnabled)
			return;
		
		if(UI == null)
		{
			UI = Camera.main.GetComponent<VEMouseUI>();
		}
		if(UI == null)
		{
			return;
		}
		
		if(!UI.HasSelection)
		{
			SelectedObject.interactable = false;
			// The lock button is only disabled when nothing is selected and nothing is being
			// followed, so an active lock can still be turned off.
			if(LockButton.interactable && Locked == null)
			{
				Text LockText = LockButton.gameObject.transform.GetChild(0).gameObject.GetComponent<Text>();
				LockText.text = "Not Following";		
				LockButton.interactable = false;
			}
		}
		else
		{
			SelectedObject.interactable = true;
			LockButton.interactable = true;
		}
				
		//Animation playing
		if(AnimTiming >=0)
		{
			// Progress eases over two seconds from AnimTiming; one second in, SmoothStep(0.5)
			// gives 0.5.
			float pData = Mathf.SmoothStep(0.0f, 1.0f, ((Time.time - AnimTiming)/2.0f));
			if(pData> 1.0f)
				pData =1.0f;
			if(Locked == null)
			{
				CameraPivot.transform.position = Vector3.Lerp(AnimFromPosition, AnimToPosition, pData);
				CameraPivot.transform.rotation = Quaternion.Slerp(AnimFromRotation, AnimToRotation, pData);
			}
			else
			{
				// While locked, the target is taken from the asset's current position and rotation
				// each frame, so the move follows an asset that is moving.
				CameraPivot.transform.localPosition = Vector3.Lerp(AnimFromPosition, Locked.transform.position + AnimToPosition, pData);
				CameraPivot.transform.localRotation = Quaternion.Slerp(AnimFromRotation, Locked.transform.rotation * AnimToRotation, pData);
			}
			Camera.main.transform.localPosition = new Vector3(0.0f,0.0f,Mathf.Lerp(AnimDistance.x, AnimDistance.y, pData));
			if(pData >= 1.0f)
			{
				// The orbital camera is synced to the pose the animation ends on and put into
				// flight mode, so user control carries on from there.
				CameraPivot.GetComponent<OrbitalCamera>().Sync();
				CameraPivot.GetComponent<OrbitalCamera>().FlightMode = true;
				AnimTiming = -1.0f;
			}
		}
		
	}
	
	void LateUpdate () 
	{

	}
}
