/*
 * Draws a strip to the right of the MapUI menu with a rotating alarm ticker and three icon
 * buttons, each opening an animated pull-down panel: the alarm list, a playlist, or display modes
 * and regions. All panel state lives in fields that OnGUI reads and rewrites every GUI pass.
 * PullDown holds the animation start time, or -1 when closed and -2 when fully open; Opening gives
 * the direction, and NextPullDownItem queues a panel to open once the current one has closed.
 * Picking an alarm records ChosenAlarm and ChoicePoint, which the end of OnGUI turns into
 * navigation buttons or a camera jump. LateUpdate forwards the Blockout rect that OnGUI computes.
 */
using UnityEngine;

public class AugmentedUI : MonoBehaviour
{
	/// <summary>
	/// A Playlist entry: clicking a WebLink opens File as a URL, and clicking a Script runs File
	/// through ScriptSystem2 and closes the panel.
	/// </summary>
	[System.Serializable]
	public class PlayListItem
	{
		public enum PlayListItemType
		{
			Script,
			Movie,
			WebLink
		}
		
		public PlayListItemType ItemType;
		
		public string Name;
		
		public string File;
		
		public string Folder;
	}
    
	[System.Serializable]
	public class AlarmIcons
	{
		public Texture Image;
		
		public string Name;
	}

	public PlayListItem[] Playlist;
	
	/// <summary>
	/// Its Width plus 10 sets the strip's left edge; without it the strip starts at x = 10.
	/// </summary>
	public MapUI Previous;
	
	private AlarmManager Alms;
	
	public GUISkin Skin;
	
	public GUISkin MappingSkin;
	
	/// <summary>
	/// Covers the strip plus any open panel; it is rebuilt in each OnGUI and handed to
	/// ControlSystem in LateUpdate.
	/// </summary>
	private Rect Blockout;
	
	private AlarmDetail ChosenAlarm;
	
	private DisplayModeBase DMB;
	
	/// <summary>
	/// Index into Alms.CurrentAlarms shown in the ticker, or -1 for none.
	/// </summary>
	private int CurrentAlarm = -1;
	
	/// <summary>
	/// Absolute time at which the ticker starts fading to the next alarm, or -1 while no deadline
	/// is pending.
	/// </summary>
	private float AlarmTime = 4.0f;
	
	/// <summary>
	/// Time the current one-second fade out and in began, or -1 when no fade is running.
	/// </summary>
	private float AlarmTransition = -1.0f;
	
	/// <summary>
	/// Greater than 0: start time of a slide animation. -1: closed. -2: fully open and static.
	/// </summary>
	private float PullDown = -1.0f;
	
	/// <summary>
	/// Which panel is shown: 1 alarms, 2 playlist, 3 display modes.
	/// </summary>
	private int PullDownItem = -1;
	
	private int NextPullDownItem = -1;
	
	private bool Opening = true;
	
	/// <summary>
	/// Y of the alarm row the user clicked, where the action buttons are drawn; -1 means no pending
	/// choice.
	/// </summary>
	private float ChoicePoint = -1.0f;
	
	private Vector2 AlarmScrollbar = Vector2.zero;

	void Start()
	{
		if (Previous == null) {
			Previous = gameObject.GetComponent<MapUI>();
		}
		// Shared alarm source read on every GUI pass, so OnGUI needs a started component.
		Alms = DataCore.GetCore().GetComponent<AlarmManager>();
	}
	
	/// <summary>
	/// The first icon fills the rect; every later icon is drawn at the same 15x15 spot offset by
	/// 10, so they stack on top of each other.
	/// </summary>
	private void DrawAlarmIcons(float x, float y, float w, float h, Texture[] Icons)
	{
		if (Icons == null || Icons.Length == 0) {
			return;
		}
		GUI.DrawTexture(new Rect(x, y, w, h), Icons[0]);
		for (int n = 1; n < Icons.Length; n++) {
			GUI.DrawTexture(new Rect(x + 10.0f, y + 10.0f, 15.0f, 15.0f), Icons[n]);
		}
	}
	
	private void OnGUI()
	{
		GUI.skin = Skin;
		float ypos = 0.0f;
		
		float menuWidth = 10.0f;
		if (Previous != null) {
			menuWidth = Previous.Width + 10.0f;
		}
		
		ScaleDetails scl = UIScaling.Scale(menuWidth, 0.0f);
		float areaWidth = scl.ScreenWidth - scl.Offset(menuWidth + 30.0f);
		float height = 0.0f;
		// Panel height per type, e.g. 5 alarms give 170; 7 or more are capped at 200 and scroll. 4
		// display modes give (4+1)*28+20 = 160, the +1 being the None button.
		if (PullDown != -1.0f) {
			if (PullDownItem == 1) {
				height = (30 * Alms.CurrentAlarms.Count) + 20;
				if (height > 200) {
					height = 200;
				}
			}
			if (PullDownItem == 2) {
				height = (35 * Playlist.Length) + 20;
			}
			if (PullDownItem == 3) {
				height = ((DMB.DisplayModes.Length + 1) * 28) + 20;
			}
		}
		if (PullDown != -1.0f) {
			ypos = height;
		}
		Blockout = new Rect(menuWidth, Screen.height - (height + 25.0f), areaWidth, height + 25.0f);
		
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.8f);
		// Only while animating; once open (-2) no offset is applied.
		if (PullDown > 0.0f) {
			float pull = height;
			float pulldelta = Time.time - PullDown;
			if (pulldelta > 1.0f) {
				// After one second an opening panel settles at -2. A closing panel becomes -1 and,
				// if another panel is queued, immediately starts opening that one.
				if (Opening) {
					PullDown = -2.0f;
					NextPullDownItem = -1;
				} else {
					PullDown = -1.0f;
					pull = 0;
					if (NextPullDownItem != -1) {
						Opening = true;
						PullDown = Time.time;
						PullDownItem = NextPullDownItem;
						NextPullDownItem = -1;
					}
				}
			} else {
				// With height 200 and half a second elapsed, SmoothStep gives 100, so an opening
				// panel is shifted by -100.
				pull = Mathf.SmoothStep(0.0f, height, pulldelta);
			}
			
			if (Opening) {
				// Opening slides content from -height to 0; closing slides it from 0 to -height.
				// The matrix shift moves everything drawn afterwards, including the strip.
				float yold = -height + pull;
				Matrix4x4 mat = GUI.matrix;
				GUI.matrix = mat * Matrix4x4.TRS(new Vector3(0.0f, yold, 0.0f), Quaternion.identity, new Vector3(1.0f, 1.0f, 1.0f));
				Blockout.x += yold;
			} else {
				float ynew = -pull;
				Matrix4x4 mat = GUI.matrix;
				GUI.matrix = mat * Matrix4x4.TRS(new Vector3(0.0f, ynew, 0.0f), Quaternion.identity, new Vector3(1.0f, 1.0f, 1.0f));
				Blockout.x += ynew;
			}
			ypos = height;
		}

		Texture[] Icons = null;

		GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		GUI.Box(new Rect(menuWidth, ypos, areaWidth, 25.0f), string.Empty, GUI.skin.button);
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.8f);
		string Message = "No Active Alarms";
		if (Alms.CurrentAlarms.Count > 0) {
			// With alarms present and the ticker idle at -1, a fade starts with no deadline, so
			// its midpoint advances the index to 0.
			if (CurrentAlarm < Alms.CurrentAlarms.Count && CurrentAlarm == -1 && AlarmTransition == -1.0f) {
				CurrentAlarm = -1;
				AlarmTransition = Time.time;
				AlarmTime = -1.0f;
			}
			
			if (CurrentAlarm >= Alms.CurrentAlarms.Count) {
				CurrentAlarm = 0;
			}
			
			if (CurrentAlarm >= 0) {
				// An alarm no longer in the Alarm state sends the ticker back to index 0; if index
				// 0 is also not alarming, the ticker shows nothing.
				if (Alms.CurrentAlarms[CurrentAlarm].State != AlarmDetail.AlarmState.Alarm) {
					CurrentAlarm = 0;
				}
				if (CurrentAlarm == 0 && Alms.CurrentAlarms[CurrentAlarm].State != AlarmDetail.AlarmState.Alarm) {
					CurrentAlarm = -1;
				}
			}
		}
		// A changed list restarts the ticker at the first alarm and cancels any fade in progress.
		if (Alms.AlarmListChanged) {
			CurrentAlarm = 0;
			AlarmTransition = -1.0f;
		}
		if (CurrentAlarm >= 0 && Alms.CurrentAlarms.Count > 0) {
			Message = Alms.CurrentAlarms[CurrentAlarm].Name;
			Icons = Alms.GetIcon(Alms.CurrentAlarms[CurrentAlarm]);
		}
		
		if (Message != "No Active Alarms") {
			// The ticker text doubles as the toggle for the alarm panel, matching the Alarms icon.
			if (GUI.Button(new Rect(menuWidth + 10.0f, ypos, 200.0f, 25.0f), string.Empty)) {
				if (PullDown != -1.0f) {
					Opening = false;
					if (PullDownItem != 1) {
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

		// First half second: alpha falls from 1 to 0. At the midpoint the index advances once and
		// the next deadline is set 4.5 s later. Second half: alpha rises back to 1. For example, a
		// fade starting at t=10 switches alarms at 10.5, is solid at 11 and fades again at 15.
		if (AlarmTransition != -1.0f) {
			float delta = Time.time - AlarmTransition;
			if (delta > 0.5f) {
				if (AlarmTime == -1.0f) {
					AlarmTime = Time.time + 4.5f;
					++CurrentAlarm;
					if (CurrentAlarm >= Alms.CurrentAlarms.Count) {
						CurrentAlarm = 0;
					}
					if (Alms.CurrentAlarms.Count > 0 && Alms.CurrentAlarms[CurrentAlarm].State != AlarmDetail.AlarmState.Alarm) {
						CurrentAlarm = 0;
					}
				}
				GUI.color = new Color(1.0f, 1.0f, 1.0f, (delta - 0.5f) * 2.0f);
			} else {
				GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - (delta * 2.0f));
			}
			if (delta > 1.0f) {
				AlarmTransition = -1.0f;
			}
		}
		// When the deadline passes, the next fade begins; together with the branch above this
		// forms the rotation loop.
		if (AlarmTime != -1.0f && AlarmTime - Time.time < 0.0f) {
			AlarmTransition = Time.time;
			AlarmTime = -1.0f;
		}
		
		// Uses the fade alpha set above, so only the label and icons blink; the color is reset
		// right after.
		GUI.Label(new Rect(menuWidth + 40.0f, ypos, 200.0f, 25.0f), Message);
		if (Icons != null) {
			DrawAlarmIcons(menuWidth + 10.0f, ypos, 25.0f, 25.0f, Icons);
		}
		
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		if (GUI.Button(new Rect(menuWidth + (areaWidth - 30.0f), ypos, 25.0f, 25.0f), string.Empty, GUI.skin.GetStyle("Alarms"))) {
			// Each icon button follows the same rule: if any panel is open or moving, start
			// closing it and queue this panel unless it is the one already shown (a second click
			// just closes it); otherwise open it directly.
			if (PullDown != -1.0f) {
				Opening = false;
				if (PullDownItem != 1) {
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
		if (GUI.Button(new Rect(menuWidth + (areaWidth - 55.0f), ypos, 25.0f, 25.0f), string.Empty, GUI.skin.GetStyle("Movies"))) {
			if (PullDown != -1.0f) {
				Opening = false;
				if (PullDownItem != 2) {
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
		if (GUI.Button(new Rect(menuWidth + (areaWidth - 80.0f), ypos, 25.0f, 25.0f), string.Empty, GUI.skin.GetStyle("ViewModes"))) {
			if (PullDown != -1.0f) {
				Opening = false;
				if (PullDownItem != 3) {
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
		if (PullDown != -1.0f) {
			if (PullDownItem == 1) {
				float yoff;
				GUI.Box(new Rect(menuWidth, 0.0f, areaWidth, height), string.Empty);
				float alarmheight = (Alms.CurrentAlarms.Count * 30) + 20;
				float holdstart = menuWidth; 
				// Content taller than the capped height goes into a scroll view. Its coordinates
				// are relative to the view, so menuWidth is zeroed for the rows and restored
				// afterwards.
				if (alarmheight > height) {
					AlarmScrollbar = GUI.BeginScrollView(new Rect(menuWidth, 0.0f, areaWidth, height), AlarmScrollbar, new Rect(0.0f, 0.0f, areaWidth, alarmheight));
					menuWidth = 0.0f;
				}
				
				yoff = 10.0f;
				foreach (AlarmDetail a in Alms.CurrentAlarms) {
					Icons = Alms.GetIcon(a);
					
					// Only alarms with an Origin can be chosen, because every action below uses
					// Origin.
					if (GUI.Button(new Rect(menuWidth + 40.0f, yoff, areaWidth - 50.0f, 25.0f), a.Name) && a.Origin != null) {
						ChosenAlarm = a;
						ChoicePoint = yoff;
					}
					if (Icons != null) {
						DrawAlarmIcons(menuWidth + 10.0f, yoff, 25.0f, 25.0f, Icons);
					}
					
					yoff += 30.0f;
				}
				if (alarmheight > height) {
					GUI.EndScrollView();
				}
				menuWidth = holdstart;
			}
			if (PullDownItem == 2) {
				GUI.Box(new Rect(menuWidth, 0.0f, areaWidth, height), string.Empty);
				float yoff = 10.0f;
				for (int n = 0; n < Playlist.Length; n++) {
					if (GUI.Button(new Rect(menuWidth + 10.0f, yoff, areaWidth - 20.0f, 25.0f), Playlist[n].Name)) {
						if (Playlist[n].ItemType == PlayListItem.PlayListItemType.WebLink) {
							Application.OpenURL(Playlist[n].File);
						}
						if (Playlist[n].ItemType == PlayListItem.PlayListItemType.Script) {
							ScriptSystem2.Run(gameObject, Playlist[n].File, string.Empty);
							PullDown = Time.time;
							NextPullDownItem = -1;
							Opening = false;
						}
					}
					yoff += 35.0f;
				}
			}
			if (PullDownItem == 3) {
				GUI.Box(new Rect(menuWidth, 0.0f, areaWidth, height), string.Empty);
				
				float yoff = 10.0f;
				
				// Looked up lazily on the first draw of this panel.
				if (DMB == null) {
					DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
				}
				// None clears the mode only when one is set.
				if (GUI.Button(new Rect(menuWidth + 10.0f, yoff, 100.0f, 25.0f), "None") && (DMB.ModeName != string.Empty && DMB.ModeName != "None")) {
					DMB.ModeName = string.Empty;
				}
				yoff += 28.0f;
				for (int n = 0; n < DMB.DisplayModes.Length; n++) {
					if (GUI.Button(new Rect(menuWidth + 10.0f, yoff, 100.0f, 25.0f), DMB.DisplayModes[n].Name)) {
						DMB.ModeName = DMB.DisplayModes[n].Name;
					}
					yoff += 28.0f;
				}
				// While a mode is active, a second column lists regions; each click flips its
				// enabled flag and passes the new state to Activate.
				if (DMB.ModeName != null && DMB.ModeName != string.Empty) {
					yoff = 10.0f;
					for (int n = 0; n < DMB.Regions.Count; n++) {
						DisplayModeBase.RegionInfo RI = DMB.Regions[n];
						if (DMB.Regions[n].Region.enabled) {
							if (GUI.Button(new Rect(menuWidth + 120.0f, yoff, areaWidth - 130.0f, 25.0f), DMB.Regions[n].Region.Name)) {
								DMB.Activate(DMB.Regions[n].Region.gameObject, false);
								RI.Region.enabled = false;
							}
						} else {
							if (GUI.Button(new Rect(menuWidth + 120.0f, yoff, areaWidth - 130.0f, 25.0f), DMB.Regions[n].Region.Name)) {
								DMB.Activate(DMB.Regions[n].Region.gameObject, true);
								RI.Region.enabled = true;
							}
						}
						yoff += 28.0f;
					}
				}
			}
		}
		
		IControlMethod Control = ControlSystem.GetActiveControlMethod();
		// The control method is matched by class name. In that mode the user picks how to reach
		// the alarm: line follow, walk, teleport, or interact.
		if (Control.GetType().Name == "CameraAndMovement") {
			if (ChoicePoint != -1.0f) {
				float x = menuWidth + 20.0f;
				GUI.skin = MappingSkin;
				GUIStyle ChoiceStyle = GUI.skin.GetStyle("ChoiceButton");
				if (GUI.Button(new Rect(x, ChoicePoint, 50.0f, 50.0f), string.Empty, ChoiceStyle)) {
					PlayerGuidance Guidance = DataCore.GetCore().GetComponent<PlayerGuidance>();
					Guidance.Destinations = new Transform[] { ChosenAlarm.Origin.transform };
					// Choice and panel are cleared only if Escape reports success; otherwise the
					// buttons stay.
					if (Guidance.Escape(PlayerGuidance.NavMethod.LineFollow)) {
						ChoicePoint = -1.0f;
						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				GUI.Label(new Rect(x, ChoicePoint, 50.0f, 50.0f), string.Empty, GUI.skin.GetStyle("GuideButton"));
				if (GUI.Button(new Rect(x + 50.0f, ChoicePoint, 50.0f, 50.0f), string.Empty, ChoiceStyle)) {
					PlayerGuidance Guidance = DataCore.GetCore().GetComponent<PlayerGuidance>();
					Guidance.Destinations = new Transform[] { ChosenAlarm.Origin.transform };
					if (Guidance.Escape(PlayerGuidance.NavMethod.Walk)) {
						ChoicePoint = -1.0f;
						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				GUI.Label(new Rect(x + 50.0f, ChoicePoint, 50.0f, 50.0f), string.Empty, GUI.skin.GetStyle("WalkButton"));
				if (GUI.Button(new Rect(x + 100.0f, ChoicePoint, 65.0f, 50.0f), string.Empty, ChoiceStyle)) {
					PlayerGuidance Guidance = DataCore.GetCore().GetComponent<PlayerGuidance>();
					Guidance.Destinations = new Transform[] { ChosenAlarm.Origin.transform };
					if (Guidance.Escape(PlayerGuidance.NavMethod.Teleport)) {
						ChoicePoint = -1.0f;
						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				GUI.Label(new Rect(x + 100.0f, ChoicePoint, 50.0f, 50.0f), string.Empty, GUI.skin.GetStyle("TeleportButton"));
				// Interaction always succeeds here, so this button clears the choice
				// unconditionally.
				if (GUI.Button(new Rect(x + 150.0f, ChoicePoint, 50.0f, 50.0f), string.Empty, ChoiceStyle)) {
					IndustrialUI IUI = Camera.main.GetComponent<IndustrialUI>();
					IUI.InteractWith(ChosenAlarm.Origin);
					ChoicePoint = -1.0f;
					Opening = false;
					NextPullDownItem = -1;
					PullDown = Time.time;
				}
				GUI.Label(new Rect(x + 150.0f, ChoicePoint, 50.0f, 50.0f), string.Empty, GUI.skin.GetStyle("SelectButton"));
			}
		} else {
			if (ChoicePoint != -1.0f) {
				// Any other control method jumps the orbital camera at once with no buttons; if
				// Origin is gone, the choice stays pending.
				OrbitalUI OUI = Camera.main.gameObject.GetComponent<OrbitalUI>();
				if (ChosenAlarm.Origin != null) {
					Identity ID = ChosenAlarm.Origin.GetComponent<Identity>();
					// The camera sits at Origin plus the offset and looks back along -Offset. With
					// the default (1,0,1) and an origin at (5,0,5), it sits at (6,0,6) facing
					// (-1,0,-1).
					Vector3 Offset = new Vector3(1.0f, 0.0f, 1.0f);
					if (ID != null && ID.ViewOffset != Vector3.zero) {
						Offset = ID.ViewOffset;
					}
					OUI.TransitioningCamera.Camera2.transform.parent.position = ChosenAlarm.Origin.transform.position + Offset;
					OUI.TransitioningCamera.Camera2.transform.parent.rotation = Quaternion.LookRotation(-Offset);
					OUI.TransitioningCamera.Toggle();
					ChoicePoint = -1.0f;
					Opening = false;
					NextPullDownItem = -1;
					PullDown = Time.time;
				}
			}
		}
	}
	
	void LateUpdate()
	{
		// Runs after the frame's updates and passes on the rect from the most recent OnGUI.
		ControlSystem.BlockoutRect(Blockout);
	}
}
