/*
 * Draws an immediate-mode GUI strip to the right of the map panel. Its top bar rotates through the
 * active alarms, and three buttons slide a panel down for the alarm list (1), the playlist (2) or
 * the display modes (3). The fields keep the slide timer, the rotation timers and the chosen alarm
 * between OnGUI calls, so each call picks up where the last one left off. Choosing an alarm's row
 * shows guidance buttons or selects the alarm's object directly, depending on the active control
 * method. Playlist entries open links, play movies or fetch and run scripts through a coroutine,
 * and LateUpdate passes the covered area to ControlSystem.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DisplayUI : MonoBehaviour {

	/// <summary>
	/// One entry in panel 2. ItemType decides whether File is opened as a link, played as a movie
	/// or downloaded as a script when its button is pressed.
	/// </summary>
	[System.Serializable]
	public class PlayListItem :  System.IComparable<DisplayUI.PlayListItem> {
		
		#region IComparable<PlayListItem> Members
		
		/// <summary>
		/// Orders entries by Name using string.CompareTo, which is culture-sensitive. A null
		/// argument or a null Name throws.
		/// </summary>
		public int CompareTo(DisplayUI.PlayListItem obj){
			return Name.CompareTo(obj.Name);
		}
		
		#endregion
		
		public enum PlayListItemType { Script, Movie, WebLink };
		public PlayListItemType ItemType;
		public string Name;
		public string File;
		public string Folder;
	}
	/// <summary>
	/// Drawn in array order in panel 2. Its length sets that panel's height at 35 per entry plus
	/// 20, so 4 entries give 160.
	/// </summary>
	public PlayListItem[] Playlist;
	/// <summary>
	/// Its Width plus 10 becomes the bar's left edge (ALRight).
	/// </summary>
	public MapUI Previous;
	/// <summary>
	/// Index into Alms.CurrentAlarms of the alarm shown in the bar, or -1 to show "No Active
	/// Alarms".
	/// </summary>
	private int CurrentAlarm = -1;
	/// <summary>
	/// Time.time at which the shown alarm's turn ends and the next fade starts, or -1 while no
	/// countdown runs.
	/// </summary>
	private float AlarmTime = 4f;
	/// <summary>
	/// Time.time when the current one-second fade began, or -1 when none is running.
	/// </summary>
	private float AlarmTransition = -1f;
	/// <summary>
	/// -1 means no panel, -2 means a panel is fully open and still, and a positive value is the
	/// Time.time a slide began.
	/// </summary>
	private float PullDown = -1f;
	
	/// <summary>
	/// Panel being shown: 1 alarms, 2 playlist, 3 display modes.
	/// </summary>
	private int PullDownItem = -1;
	/// <summary>
	/// Panel to open once the closing slide ends, or -1 for none.
	/// </summary>
	private int NextPullDownItem = -1;
	private bool Opening = true;
	
	[System.Serializable]
	public class AlarmIcons {
		public Texture Image;
		public string Name;
	}
	
	AlarmManager Alms;
	public GUISkin Skin;
	public GUISkin MappingSkin;
	
	/// <summary>
	/// Y of the alarm row last clicked, where the choice buttons are drawn, or -1 when no choice is
	/// pending.
	/// </summary>
	private float ChoicePoint = -1f;
	
	private Vector2 AlarmScrollbar = Vector2.zero;
	
	/// <summary>
	/// Area covered by the bar and panel, rebuilt on every OnGUI call and read in LateUpdate.
	/// </summary>
	private Rect Blockout;
	
	private AlarmDetail ChosenAlarm;
	
	private DisplayModeBase DMB;
	/// <summary>
	/// Submodes of the mode last clicked. Null hides the submode column.
	/// </summary>
	private string[] SubModeList;
	private string SubModeName;
	
	// Use this for initialization
	void Start () {
		// Falls back to a MapUI on the same object. OnGUI dereferences Alms without a check, so
		// DataCore's object must carry an AlarmManager.
		if (Previous==null) {
			Previous = gameObject.GetComponent<MapUI>();
		}
		Alms = DataCore.GetCore().GetComponent<AlarmManager>();
	}
	
	private void DrawAlarmIcons(float x, float y, float w, float h, Texture[] Icons){
		// Draws a "stack" of Icons...
		
		if(Icons==null)
			return;
		if(Icons.Length==0)
			return;

		// First, draw the bottom icon as normal
		GUI.DrawTexture(new Rect(x,y,w,h), Icons[0]);
		
		// Every extra icon goes into the same 15x15 spot, offset 10,10, so later icons cover
		// earlier ones.
		for (int f=1; f<Icons.Length; f++) {
			GUI.DrawTexture(new Rect(x+10f,y+10f,15f,15f), Icons[f]);
		}
		
	}

	void OnGUI() {
		GUI.skin = this.Skin;
		
		float ALPos = 0f;
		float ALFactor = 1f;
		float ALRight = 10f;
		
		if (Previous!=null) {
			ALRight = Previous.Width+10f;
		}
		
		ScaleDetails sd = UIScaling.Scale(ALRight,0f);
		
		float RightMargin = sd.ScreenWidth-sd.Offset(ALRight+30);
		float PLHeight = 0;
		
		// Panel heights: alarms take 30 per row plus 20, capped at 200 (5 alarms give 170, while 7
		// give 230 and are cut to 200 with a scroll view). Display modes take (modes+1)*28+20,
		// where the +1 is the "None" button.
		if (PullDown!=-1f) {
			if (PullDownItem==1) {
				float aw = 200f;
				PLHeight = (30*Alms.CurrentAlarms.Count)+20;
				if (PLHeight>aw) {
					PLHeight = aw;
				}
			}
			if (PullDownItem==2) {
				PLHeight = (35*Playlist.Length)+20;
			}
			if (PullDownItem==3) {
				if (DMB==null) {
					DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
				}
				int modes = DMB.DisplayModes.Length;
				PLHeight = ((modes+1)*28)+20;
			}
		}
		
		// While any panel is open or moving, the bar sits below it at y = PLHeight, and the panel
		// fills y 0 to PLHeight.
		if (PullDown!=-1f) {
			ALPos = PLHeight;
		}
		
		// The y is counted up from the screen bottom, so the rectangle covers the panel and the
		// 25-high bar at the top.
		Blockout = new Rect(ALRight,Screen.height-(PLHeight+25f),RightMargin,PLHeight+25f);
		
		GUI.color = new Color(1f,1f,1f,0.8f);
		
		// Only a positive PullDown animates. Each slide lasts one second and moves every later
		// control with it by offsetting GUI.matrix.
		if (PullDown>0f) {
			float I=PLHeight;
			float J = Time.time-PullDown;
			if (J>1f) {
				// A finished opening parks at -2 and stays still. A finished closing returns to
				// -1, and if another panel was queued it starts opening it at once.
				if (Opening) {
					PullDown = -2f;
					NextPullDownItem = -1;
				} else {
					PullDown=-1f;
					I = 0;
					if (NextPullDownItem!=-1) {
						// Ok, we're requesting ANOTHER pulldown - this time, opened...
						Opening=true;
						PullDown=Time.time;
						PullDownItem=NextPullDownItem;
						NextPullDownItem=-1;
					}
				}
				
			} else {
				// Example with PLHeight 170: J=0.5 gives 85.
				I = Mathf.SmoothStep(0f, PLHeight, J);
			}
			if (Opening) {
				float H = -PLHeight+I;
				
				Matrix4x4 matrixBackup = GUI.matrix;
				GUI.matrix = matrixBackup * Matrix4x4.TRS(new Vector3(0, H, 0), Quaternion.identity, new Vector3(1, 1, 1));
				
				
				Blockout.x+=H;

			} else {
				// Closing moves the panel up by I, from 0 to -PLHeight.
				float G = -I;
				
				Matrix4x4 matrixBackup = GUI.matrix;
				GUI.matrix = matrixBackup * Matrix4x4.TRS(new Vector3(0, G, 0), Quaternion.identity, new Vector3(1, 1, 1));
				
				Blockout.x+=G;
			}
			
			ALPos = PLHeight;
			
		}
		
		Texture[] Icons = null;
		
		GUI.color = new Color(1f,1f,1f,1f);
		
		GUI.Box(new Rect(ALRight,ALPos,RightMargin,25f),string.Empty,GUI.skin.button);
		
		GUI.color = new Color(1f,1f,1f,0.8f);



		
		string AlarmText = "No Active Alarms";
		
		// Keeps CurrentAlarm valid. Out-of-range wraps to 0. An alarm not in the Alarm state drops
		// back to 0, and if alarm 0 is not in that state either the bar shows nothing.
		if (Alms.CurrentAlarms.Count>0) {
			int OldAlarm = CurrentAlarm;
			// First alarm seen: a fade starts, and its midpoint advances -1 to 0.
			if ((CurrentAlarm<Alms.CurrentAlarms.Count)&&(CurrentAlarm==-1)&&(AlarmTransition==-1f)) {
				CurrentAlarm = -1;
				AlarmTransition = Time.time;
				AlarmTime = -1f;
			}
			
			if (CurrentAlarm>=Alms.CurrentAlarms.Count) {
				CurrentAlarm=0;
			}
			
			
			if (CurrentAlarm>=0) {
				if (Alms.CurrentAlarms[CurrentAlarm].State!=AlarmDetail.AlarmState.Alarm) {
					CurrentAlarm = 0;
				}
				
				if ((CurrentAlarm==0)&&(Alms.CurrentAlarms[CurrentAlarm].State!=AlarmDetail.AlarmState.Alarm)) {
					CurrentAlarm=-1;
				}
			}
		}
		
		// A changed list restarts the rotation at 0 and cancels any fade.
		if (Alms.AlarmListChanged){
			CurrentAlarm = 0;
			AlarmTransition=-1f;
		}
		
		if ((CurrentAlarm>=0) && (Alms.CurrentAlarms.Count>0)) {
			AlarmText = Alms.CurrentAlarms[CurrentAlarm].Name;
			Icons = Alms.GetIcon( Alms.CurrentAlarms[CurrentAlarm] );
		}
		
		// An invisible 200-wide button over the alarm name opens the alarm panel, just like the
		// Alarms button.
		if (AlarmText!="No Active Alarms"){
			if (GUI.Button(new Rect(ALRight+10f,ALPos,200f,25f), string.Empty)) {
				
				// If a panel is open or moving, this starts closing it. A different panel is
				// queued to open next, and the same panel just closes. If nothing is open, the
				// alarm panel opens. Both ways reset the slide timer.
				if (PullDown!=-1f) {
					Opening = false;
					if (PullDownItem!=1) {
						NextPullDownItem = 1;
					} else {
						NextPullDownItem = -1;
					}
					
				} else {
					Opening = true;
					PullDownItem = 1;
				}
				PullDown = Time.time;
			}
		}

		// The fade's first half fades the text out (alpha 1-2T). At T>0.5 it advances once and
		// fades the new alarm in, so T=0.75 gives alpha 0.5.
		if (AlarmTransition!=-1f) {
			float T = Time.time-AlarmTransition;
			if (T>0.5f) {
				// AlarmTime -1 marks that the advance has not happened yet. It then shows the new
				// alarm for 4.5 s, so each alarm's turn is about 5 s, fade included.
				if (AlarmTime==-1f) {
					AlarmTime = Time.time+4.5f;
					CurrentAlarm++;
					if (CurrentAlarm>=Alms.CurrentAlarms.Count) { CurrentAlarm = 0; }
					if (Alms.CurrentAlarms.Count>0 && Alms.CurrentAlarms[CurrentAlarm].State!=AlarmDetail.AlarmState.Alarm) {
						CurrentAlarm = 0;
					}
				}

				GUI.color = new Color(1f,1f,1f,(T-0.5f)*2f);
				
			} else {
				GUI.color = new Color(1f,1f,1f,1f-(T*2f));
			}
			if (T>1f) {
				AlarmTransition = -1f;
			}
		}

		// When the countdown expires, the next fade starts.
		if (AlarmTime!=-1f) {
			if (AlarmTime-Time.time<0f) {
				AlarmTransition = Time.time;
				AlarmTime = -1f;
			}
		}
		
		GUI.Label(new Rect(ALRight,ALPos,RightMargin,25f),AlarmText);
		
		if (Icons!=null) { DrawAlarmIcons(ALRight+10f,ALPos,25f,25f, Icons); }
		
		// Full opacity again, so the fade does not dim the three panel buttons. They sit 30, 55
		// and 80 in from the right edge.
		GUI.color = new Color(1f,1f,1f,1f);
		if (GUI.Button(new Rect(ALRight+(RightMargin-30f),ALPos,25f,25f),string.Empty, GUI.skin.GetStyle("Alarms"))) {
			if (PullDown!=-1f) {
				Opening = false;
				if (PullDownItem!=1) {
					NextPullDownItem = 1;
				} else {
					NextPullDownItem = -1;
				}
				
			} else {
				Opening = true;
				PullDownItem = 1;
			}
			PullDown = Time.time;
		}
		if (GUI.Button(new Rect(ALRight+(RightMargin-55f),ALPos,25f,25f),string.Empty, GUI.skin.GetStyle("Movies"))) {
			if (PullDown!=-1f) {
				Opening = false;
				if (PullDownItem!=2) {
					NextPullDownItem = 2;
				} else {
					NextPullDownItem = -1;
				}
				
			} else {
				Opening = true;
				PullDownItem = 2;
			}
			PullDown = Time.time;
		}
		if (GUI.Button(new Rect(ALRight+(RightMargin-80f),ALPos,25f,25f),string.Empty, GUI.skin.GetStyle("ViewModes"))) {
			if (PullDown!=-1f) {
				Opening = false;
				if (PullDownItem!=3) {
					NextPullDownItem = 3;
				} else {
					NextPullDownItem = -1;
				}
				
			} else {
				Opening = true;
				PullDownItem = 3;
			}
			PullDown = Time.time;
		}
		
		if (PullDown!=-1f) {
			if (PullDownItem==1) {
				GUI.Box(new Rect(ALRight,0f,RightMargin,PLHeight),string.Empty);
				// Rows that don't fit in the capped height go into a scroll view. Inside it,
				// coordinates are relative, so ALRight is 0 until Adjust restores it.
				float QHeight = (Alms.CurrentAlarms.Count*30)+20;
				float Adjust = ALRight;
				if (QHeight>PLHeight) {
					AlarmScrollbar = GUI.BeginScrollView(new Rect(ALRight,0f,RightMargin,PLHeight),AlarmScrollbar, new Rect(0,0f,RightMargin,QHeight));
					ALRight = 0;
				}


				float APLPos = 10;
				foreach (AlarmDetail Alp in Alms.CurrentAlarms) {
					Icons = Alms.GetIcon( Alp );
					
					if (GUI.Button(new Rect(ALRight+40f,APLPos,RightMargin-50F,25f),Alp.Name)) {
						// Only alarms with an Origin can be picked, since every follow-up action
						// uses Origin.
						if (Alp.Origin!=null) {
							ChosenAlarm = Alp;
							ChoicePoint = APLPos;
						}

					}
					if (Icons!=null) { DrawAlarmIcons(ALRight+10f,APLPos,25f,25f, Icons); }
					APLPos+=30f;
				}
				
				if (QHeight>PLHeight) {
					GUI.EndScrollView();
				}				
				ALRight = Adjust;
			}
			if (PullDownItem==2) {
				
				GUI.Box(new Rect(ALRight,0f,RightMargin,PLHeight),string.Empty);
				
				float APLPos = 10;
				for (int Q=0;Q<Playlist.Length; Q++) {
					if (GUI.Button(new Rect(ALRight+10f,APLPos,RightMargin-20f,25f),Playlist[Q].Name)) {
						if (Playlist[Q].ItemType==PlayListItem.PlayListItemType.WebLink) {
							Application.OpenURL(Playlist[Q].File);
						}
						
						if (Playlist[Q].ItemType==PlayListItem.PlayListItemType.Movie) {
							Debug.Log("Time to play a movie!");
							// Adds a new MoviePlayer to the main camera on each click, then closes
							// the panel.
							MoviePlayer moviePlayer = Camera.main.gameObject.AddComponent<MoviePlayer>();
				            moviePlayer.PlayIntro = false;
				            moviePlayer.Play( Playlist[Q].File );

							PullDown = Time.time;
							NextPullDownItem = -1;
							Opening = false;
						}
						
						if (Playlist[Q].ItemType==PlayListItem.PlayListItemType.Script) {
							
							
							// Only File values starting with http: or https: are fetched. Either
							// way the panel closes.
							if (Playlist[Q].File.StartsWith("http:") || Playlist[Q].File.StartsWith("https:")) {
								RunWebScript(Playlist[Q].File);
							}
							
							PullDown = Time.time;
							NextPullDownItem = -1;
							Opening = false;
						}
						
					}
					
					APLPos+=35f;
				}
			
			}
			
			if (PullDownItem==3) {
				if (DMB==null) {
					DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
				}
				
				
				// First - list of "root" buttins = None, Layers
				
				float APLPos = 10;
				// Two columns, modes then submodes, each half the width less 10.
				float OwnWidth = (RightMargin/2)-10f;
				// First column...
				
				if (SubModeList!=null) {
					// Grows the box so the submode column fits, for example 10 submodes give 300.
					// The bar and Blockout were already laid out with the smaller height.
					float EH = (SubModeList.Length+2)*25;
					if (PLHeight<EH) {
						PLHeight = EH;
					}
				}
				GUI.Box(new Rect(ALRight,0f,RightMargin,PLHeight),string.Empty);
				// None
				if (GUI.Button(new Rect(ALRight+10f,APLPos,OwnWidth,25f),"None")) {
					// Clears the mode unless it is already empty or "None", and hides the submode
					// column.
					if (DMB.ModeName!=string.Empty && DMB.ModeName!="None") {
						DMB.ModeName = string.Empty;
					}
					SubModeList = null;
				}
				APLPos+=28f;
				foreach ( DisplayModeInfo DMI in DMB.DisplayModes ) {
					if (GUI.Button(new Rect(ALRight+10f,APLPos,OwnWidth,25f),DMI.Name)) {
						// A mode with submodes only opens its column. A mode without them is
						// applied at once.
						if (DMI.SubModes!=null) {
							SubModeList = DMI.SubModes;
							SubModeName = DMI.Name;
						} else {
							DMB.ModeName = DMI.Name;
						}
					}
					APLPos+=28f;
				}
				
				if ( SubModeList!=null ) {
					
					APLPos = 10;
					if (GUI.Button(new Rect(ALRight+OwnWidth,APLPos,OwnWidth,25f),"All")) {
						DMB.ModeName = SubModeName;
						DMB.SubModeName = "All";
						SubModeList = null;
					}
					APLPos+=25f;
					// Next column - Submodes
					
					if (SubModeList!=null) {
						foreach ( string SM in SubModeList ) {
							if (GUI.Button(new Rect(ALRight+OwnWidth,APLPos,OwnWidth,25f),SM)) {
								DMB.ModeName = SubModeName;
								DMB.SubModeName = SM;
								// Stops drawing the rest of the column for this call once one
								// submode is applied.
								break;
							}
							APLPos+=25f;
						}
					}
					
				}

				if ( DMB.ModeName!=null && DMB.ModeName!=string.Empty ) {
					// Third - list of regions.
					APLPos = 10;
					// Each enabled region's button disables it, and each disabled region's button
					// enables it, through Activate and the region's enabled flag.
					for ( float Q=0;Q<DMB.Regions.Count;Q++ ) {
						
						DisplayModeBase.RegionInfo RG = DMB.Regions[(int)Q];
						if (RG.Region.enabled) {
							if (GUI.Button(new Rect(ALRight+120f,APLPos,RightMargin-(OwnWidth+10f),25f),DMB.Regions[(int)Q].Region.Name)) {
								DMB.Activate(DMB.Regions[(int)Q].Region.gameObject,false);
								RG.Region.enabled = false;
							}
						} else {
							if (GUI.Button(new Rect(ALRight+120f,APLPos,RightMargin-(OwnWidth+10f),25f),DMB.Regions[(int)Q].Region.Name)) {
								DMB.Activate(DMB.Regions[(int)Q].Region.gameObject,true);
								RG.Region.enabled = true;
							}
						}
						APLPos+=28f;
					}
				}
				
			}
		}
		
		IControlMethod C = ControlSystem.GetActiveControlMethod();
		
		// Picks the follow-up by the control method's class name. Only "CameraAndMovement" gets
		// the four choice buttons.
		if (C.GetType().Name=="CameraAndMovement") {
			if (ChoicePoint!=-1f) {
				float Belt = ALRight+20f;
				
				// The skin stays MappingSkin for the rest of this call. The next OnGUI call sets
				// Skin again.
				GUI.skin = MappingSkin;
				GUIStyle GS = GUI.skin.GetStyle("ChoiceButton");
				
				if (GUI.Button(new Rect(Belt,ChoicePoint,50f,50f), string.Empty,GS)) {
					PlayerGuidance MG = DataCore.GetCore().GetComponent<PlayerGuidance>();
					MG.Destinations = new Transform[1]{ChosenAlarm.Origin.transform};
					// Guidance, walk and teleport choices only close if Escape returns true.
					// Otherwise the buttons stay up.
					if( MG.Escape(PlayerGuidance.NavMethod.LineFollow) ){
						ChoicePoint = -1f;
						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				
				GUI.Label(new Rect(Belt,ChoicePoint,50f,50f),string.Empty,GUI.skin.GetStyle("GuideButton"));
				
				if (GUI.Button(new Rect(Belt+50f,ChoicePoint,50f,50f), string.Empty,GS)) {
					PlayerGuidance MG = DataCore.GetCore().GetComponent<PlayerGuidance>();
					MG.Destinations = new Transform[1]{ChosenAlarm.Origin.transform};
					if( MG.Escape(PlayerGuidance.NavMethod.Walk) ){
						ChoicePoint = -1f;
						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				
				GUI.Label(new Rect(Belt+50f,ChoicePoint,50f,50f),string.Empty,GUI.skin.GetStyle("WalkButton"));
				
				if (GUI.Button(new Rect(Belt+100f,ChoicePoint,65f,50f), string.Empty,GS)) {
					PlayerGuidance MG = DataCore.GetCore().GetComponent<PlayerGuidance>();
					MG.Destinations = new Transform[1]{ChosenAlarm.Origin.transform};
					if( MG.Escape(PlayerGuidance.NavMethod.Teleport) ){
						ChoicePoint = -1f;
						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				
				GUI.Label(new Rect(Belt+100f,ChoicePoint,50f,50f),string.Empty,GUI.skin.GetStyle("TeleportButton"));
				
				// Interacting with the alarm's object always closes the choice and the panel.
				if (GUI.Button(new Rect(Belt+150f,ChoicePoint,50f,50f), string.Empty,GS)) {
					IndustrialUI IUI = Camera.main.GetComponent<IndustrialUI>();
					IUI.InteractWith(ChosenAlarm.Origin);
					ChoicePoint = -1f;
					Opening = false;
					NextPullDownItem = -1;
					PullDown = Time.time;
				}
				
				GUI.Label(new Rect(Belt+150f,ChoicePoint,50f,50f),string.Empty,GUI.skin.GetStyle("SelectButton"));
				
			}	
		} else {
			// With any other control method, the chosen alarm is acted on right away and no
			// buttons are drawn.
			if (ChoicePoint!=-1f) {
				OrbitalUI OUI = Camera.main.gameObject.GetComponent<OrbitalUI>();
				if (ChosenAlarm.Origin!=null) {
					Identity I = ChosenAlarm.Origin.GetComponent<Identity>();
					Vector3 offset = new Vector3(-1,0,1);
					Vector3 targetPos = ChosenAlarm.Origin.transform.position;
					
					if (I!=null && I.ViewOffset.magnitude>0f) {
						targetPos+=I.ViewOffset;
					} else {
						float dist = 1;
						
						// Try to get the renderer and determine its width...
						if ( ChosenAlarm.Origin.gameObject.GetComponent<Renderer>()!=null ) {
							Bounds bnd = ChosenAlarm.Origin.gameObject.GetComponent<Renderer>().bounds;
							Vector3 bndSize = bnd.extents;
							dist = bndSize.magnitude*1.1f;
							if (dist<1f) { dist = 1; }
						}
						
						targetPos -= new Vector3(dist,0,0);
					}
					
					PlayerGuidance MG = DataCore.GetCore().GetComponent<PlayerGuidance>();
					targetPos.y = MG.GetCorrectedPosition(targetPos).y;
					
					// Selects the alarm's object and closes the choice and the panel.
					IndustrialUI IUI = Camera.main.GetComponent<IndustrialUI>();
					IUI.Select(ChosenAlarm.Origin);
					ChoicePoint = -1f;
					Opening = false;
					NextPullDownItem = -1;
					PullDown = Time.time;
					
					
				}
			}
		}
	}
	
	/// <summary>
	/// Downloads the script named by para[0] and runs its text on this object through
	/// ScriptSystem2. A download error is only logged.
	/// </summary>
	IEnumerator FetchAndRunScript(object[] para) {	
		string Path = (string)para[0];
		Debug.Log("Fetching Script @ "+Path);
		
		// Encodes spaces, so a URL with spaces is fetched with %20 instead.
		Path = Path.Replace(" ","%20");
		WWW www = new WWW(Path);
		yield return www;
		
		if (string.IsNullOrEmpty(www.error)) {
			Debug.Log("Script Content: "+www.text);
			ScriptSystem2 SS = ScriptSystem2.Run(gameObject, www.text, string.Empty);
		}else {
			Debug.LogError("Script Download Error: "+www.error);
		}
	}
	
	/// <summary>
	/// Wraps the URL in the one-element array that FetchAndRunScript reads, then runs it as a
	/// coroutine.
	/// </summary>
	public void RunWebScript (string URL) {
		object[] parameters = new object[1];
		parameters[0] = URL;
		StartCoroutine(FetchAndRunScript(parameters));
	}
	
	/// <summary>
	/// LateUpdate runs before OnGUI within a frame, so this passes the Blockout built during the
	/// previous frame.
	/// </summary>
	void LateUpdate () {
		ControlSystem.BlockoutRect(Blockout);
	}
}
