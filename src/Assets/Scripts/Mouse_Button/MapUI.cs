/*
 * Draws a panel with a location name bar, a row of icon buttons and a pull-down box whose content
 * can be minimaps, points of interest, search, history, camera controls or plug-in panels. OnGUI
 * runs everything each GUI pass. It sizes the box for the current item, animates the slide, draws
 * that item's content, then the bar and buttons, and finally the actions for a picked search
 * result. Buttons never swap content directly: they start a close animation and park the wanted
 * item in NextPullDownItem, which the animation step opens once closing ends. The screen area the
 * panel covers is stored in Blockout during OnGUI and handed to ControlSystem in LateUpdate.
 */
using UnityEngine;
using System;

/// <summary>
/// Implements EscapableAction so that Escaped can undo a tag highlight that OnGUI registered with
/// Escapable.
/// </summary>
public class MapUI : MonoBehaviour, EscapableAction {

	private enum CamPerspective
	{
		Top,
		Front,
		Right,
		Perspective
	};

	private enum CamTarget
	{
		None,
		Selected,
		Everything,
		FirstPerson
	};

	/// <summary>
	/// Compared as ints against PullDownItem and NextPullDownItem. -1 means no item, and plug-in
	/// panels use 100 plus their index in Additional, so those values sit outside this enum.
	/// </summary>
	private enum PullDownItemID
	{
		Retracting,
		None,
		Map,
		POI,
		Search,
		Tracking,
		CamControl,
		History
	};

	//Variables.
	private string Location; //Actual Location!
	/// <summary>
	/// Held until the current name has faded out, then OnGUI copies it into Location and starts a
	/// fade-in if it is not empty.
	/// </summary>
	private string NewLocation; //New location 
	public GUISkin Skin; //So pretty!
	public Texture2D Black; //For Background.
	public Vector3 Origin; //Point of Zero.
	public ActiveMap[] Maps; //List of maps.
	public Texture2D Pointer; //The Position forundation.
	public Texture2D Border; //A nice border.
	public float Width; //How wide is this panel. (Massive Scaling)
	public float ZoomLevel = 20f; //scale.
	
	//Time Processes
	private float RevealTime = -1f; //-1 for not shown.
	/// <summary>
	/// Time.time when the name's one-second fade-out began; when it ends, Location takes
	/// NewLocation.
	/// </summary>
	private float FadeTime = -1f;
	private float TransitionTime = -1f; 

	private WebProbePeopleUnifi TrackingData; 
	private PeopleList TrackingDisplay;

	public float LevelHeight = 4f; //How high each building level is.
	
	public string DefaultName = "Location"; //Default Name.
	
	//Pull Down UI
	private float PullDown = -1f; //-1 for not open.
	private bool Opening = true;
	/// <summary>
	/// Either a PullDownItemID value or 100 plus an index into Additional.
	/// </summary>
	private int PullDownItem = -1;
	/// <summary>
	/// Item to open as soon as the current closing slide finishes.
	/// </summary>
	private int NextPullDownItem = -1;
	
	//Additional Functions
	public AdditionalFunction[] Additional;
	/// <summary>
	/// Index of the open plug-in, kept so the built-in buttons can call its OnCollapse when they
	/// close it.
	/// </summary>
	private int AdditionalFunctionNo = -1;
	
	//Search Function
	public PointsOfInterest[] POI;
	private Vector2 ScrollPos = new Vector2(0,0);
	private String SearchText = "";
	private SearchIndex.SearchResult SelectedSearchResult = null;
	private SearchIndex.SearchResult[] SearchResults;
	/// <summary>
	/// Set to 1 while a search result is selected; the action buttons use that result's object when
	/// it is 1 and POI[POIID] otherwise.
	/// </summary>
	private int FinderType = -1;
	
	private int POIID = -1;

	//Camera.
	private CamPerspective CameraPerspective = CamPerspective.Front;
	
	private CamTarget CameraTarget;
	
	/// <summary>
	/// Camera rig pose saved when "Everything" is chosen and restored when "Current Point" is
	/// chosen again.
	/// </summary>
	private Vector3 OldPosition;
	private float OldDistance;
	private Quaternion OldRotation;
	private bool Everything = false;

	private float LastHeight = 0f;

	/// <summary>
	/// Screen area covered by the box and bar, rebuilt every OnGUI and handed to ControlSystem in
	/// LateUpdate.
	/// </summary>
	private Rect Blockout;
	
	public bool HistoryEnabled = false;
	
	/// <summary>
	/// Name of the tag group currently highlighted through FaderSystem; empty when none.
	/// </summary>
	private String ActiveTag = "";
	
	void Start()
	{
		// Height comes from Width over Aspect, e.g. width 100 and aspect 2 give 50; DisplayMap2
		// divides by both when mapping positions.
		for (int i = 0; i < Maps.Length; i++)
		{
			Maps[i].Height = Maps[i].Width / Maps[i].Aspect;
		}
	
		TrackingData = DataCore.GetCore().GetComponent<WebProbePeopleUnifi>();
		TrackingDisplay = DataCore.GetCore().GetComponent<PeopleList>();

		// Each entry's Func is bound to the component whose runtime type name equals
		// BehaviourName, searching DataCore's object when no target is set; the last match wins.
		for (int i = 0; i < Additional.Length; i++) //Link Targets.
		{
			MonoBehaviour[] Comps = null;

			if (Additional[i].TargetObject == null)
			{
				Additional[i].TargetObject = DataCore.GetCore();
			}

			Comps = Additional[i].TargetObject.GetComponents<MonoBehaviour>();
			
			for (int j = 0; j < Comps.Length; j++)
			{
			
				// Name is the short type name without namespace, so two matching classes in
				// different namespaces would both match.
				if (Comps[j].GetType().Name == Additional[i].BehaviourName)
				{
					Additional[i].Func = Comps[j] as AdditionalMenuFunction;
				}
			}
		}	
	}
	
	public void Reveal()
	{
		RevealTime = Time.time;
	}
	
	/// <summary>
	/// An empty Location shows the new name at once with a fade-in. Otherwise, including the
	/// initial null, the old name fades out first and OnGUI swaps the new one in after a second.
	/// </summary>
	public void SetLocationName(string S)
	{
		NewLocation = S;
		if (Location == "")
		{
			Location = NewLocation;
			RevealTime = Time.time;
		}
		else
		{
			FadeTime = Time.time;
		}
	}
	
	/// <summary>
	/// Acts only when the name being left is the one shown; it fades out to an empty name, and no
	/// fade-in follows because NewLocation is empty.
	/// </summary>
	public void LeftLocation(string S)
	{
		if (Location == S)
		{
			NewLocation = "";
			FadeTime = Time.time;
		}
	}
	void OnGUI()
	{
		IControlMethod ActiveMethod = ControlSystem.GetActiveControlMethod();
		
		GUI.skin = Skin;
		float TopBorder = 0f;
		float AlphaLevel = 1f;

		ScaleDetails SD = UIScaling.Scale(0f,0f);
		
		float BoxWidth = (250f * SD.Scaling);
		float BoxHeight = 0;
		
		float MaxWidth = 250f;
		
		// Picks the box height and full width for the current item; both drive the slide and the
		// Blockout rect. For POI, 5 entries give 5*30+10 = 160, while 7 give 220, capped to 180
		// with a scroll view.
		if (PullDownItem == (int)PullDownItemID.Map)
		{
			BoxHeight = 200;
			MaxWidth = Maps.Length * 200 + 6;
		}
		else if (PullDownItem == (int)PullDownItemID.POI)
		{
			BoxHeight = POI.Length * 30 + 10;

			if (BoxHeight > 180f)
			{
				BoxHeight = 180f;
			}

			MaxWidth = 200f  * SD.Scaling;
		}
		else if (PullDownItem == (int)PullDownItemID.Search)
		{
			BoxHeight = 80;
			MaxWidth = 250f  * SD.Scaling;
		}
		else if (PullDownItem == (int)PullDownItemID.History)
		{
			BoxHeight = 100;

			if (BoxHeight > 180f)
			{
				BoxHeight = 180f;
			}

			MaxWidth = 200f  * SD.Scaling;
		}
		else if (PullDownItem == (int)PullDownItemID.Tracking)
		{
			MaxWidth = 250f;
			BoxHeight = TrackingData.People.Count * 30 + 20;
			
			if (TrackingData.People.Count == 0)
			{
				BoxHeight = 50;
			}
		}
		else if (PullDownItem == (int)PullDownItemID.CamControl)
		{
			BoxHeight = 200;
			MaxWidth = 250f  * SD.Scaling;
		}
		else if (PullDownItem >= 100)
		{
			MaxWidth = Additional[PullDownItem-100].Func.GetWidth();
			BoxHeight = Additional[PullDownItem-100].Func.GetHeight();
		}
		
		// TopBorder is the y of the name bar, which sits directly under the box whenever a box is
		// showing.
		if (PullDown != -1f)
		{
			TopBorder = BoxHeight;
		}

		// Built before the slide shift is applied; covers the box plus the 25-pixel bar.
		Blockout = new Rect(0f,Screen.height - (BoxHeight + 25), MaxWidth, BoxHeight+25);
		GUI.color = new Color(1,1,1,0.8f);
		
		// Positive PullDown means a slide is running; Anim is seconds elapsed, and a slide lasts
		// one second.
		if (PullDown > 0)
		{
			float Offset = BoxHeight;
			float Anim = Time.time - PullDown;
			
			// At the end of a slide, opening settles at -2, while closing returns to -1 and
			// immediately starts opening any queued item.
			if (Anim > 1f)
			{
				//Animation is Stopping, Swap Over Please
				if (Opening)
				{
					PullDown = -2;
					NextPullDownItem = (int)PullDownItemID.None;
				}
				else
				{
					PullDown = -1;
					Offset = 0;
					if (NextPullDownItem != (int)PullDownItemID.None)
					{
						Opening = true;
						PullDown = Time.time;
						PullDownItem = NextPullDownItem;
						NextPullDownItem = (int)PullDownItemID.None;	
					}
				}
			}
			else
			{
				// SmoothStep eases the offset from 0 to BoxHeight, e.g. Anim 0.5 gives half the
				// height. Width eases between the 250 base and MaxWidth, reversed while closing.
				Offset = Mathf.SmoothStep(0f, BoxHeight, Anim);
				
				if(Opening)
				{
					BoxWidth = Mathf.SmoothStep(250f * SD.Scaling, MaxWidth, Anim);
				}
				else
				{
					BoxWidth = Mathf.SmoothStep(250f * SD.Scaling, MaxWidth, (1f-Anim)); 
				}
			}

			// The translation stays on GUI.matrix for the rest of this pass, so the bar and
			// buttons ride along with the box. Opening starts a full height up and reaches zero;
			// closing moves up by the eased offset.
			if (Opening)
			{
				float ShiftUp = -BoxHeight + Offset;
				Matrix4x4 LastActive = GUI.matrix;
				GUI.matrix = LastActive * Matrix4x4.TRS(new Vector3(0, ShiftUp, 0f), Quaternion.identity, new Vector3(1, 1, 1));
				
				Blockout.x += ShiftUp;
			}
			else
			{
				float ShiftDown = -Offset;
				Matrix4x4 LastActive = GUI.matrix;
				GUI.matrix = LastActive * Matrix4x4.TRS(new Vector3(0, ShiftDown, 0f), Quaternion.identity, new Vector3(1, 1, 1));

				Blockout.x += ShiftDown;
			}
			TopBorder = BoxHeight;

		}

		string BarName = "";
		
		// Content is drawn both while sliding and when settled.
		if (PullDown != -1f)
		{
			if (PullDownItem == (int)PullDownItemID.POI)//POI
			{
				if (POI != null)
				{			
					if (POI.Length > 0)
					{
						// Max is the full list height; once it exceeds the capped BoxHeight the
						// buttons go into a scroll view sized to the whole list.
						float Max = POI.Length * 30 + 10;
				
						GUI.Box(new Rect(0,0,SD.Offset(200f * SD.Scaling),BoxHeight),"");
						
						float Offsetter = 10f;
						
						if (Max > BoxHeight)
						{
							ScrollPos = GUI.BeginScrollView(new Rect(0,0,SD.Offset(200f),BoxHeight), ScrollPos, new Rect(0, 0, SD.Offset(200), Max+25));
						}
						for (int i = 0; i < POI.Length; i++)
						{
							if (GUI.Button(new Rect(10,Offsetter,SD.Offset(180f * SD.Scaling),25), POI[i].Name))
							{
								ShowPOI(i);
							}
							Offsetter += 30;
						}
						
						if (Max > BoxHeight)
						{
							GUI.EndScrollView();
							TopBorder = BoxHeight;
						}
						else
						{
							TopBorder = Max;
						}						
					}
				}

				// Once settled, width snaps to this item's final width instead of the eased value.
				if (PullDown == -2f)
				{
					BoxWidth = (200f * SD.Scaling);
				}
			
			
				BarName = "POI";
			}

			if (PullDownItem == (int)PullDownItemID.History)
			{
				GUI.Box(new Rect(0,0,SD.Offset(200f * SD.Scaling),BoxHeight),"");
				
				float Offsetter = 10f;
				
				// Each history button sets a DateRangeUI mode and enables playback. It then drops
				// the item and marks the box settled, so no slide-out animation runs.
				if (GUI.Button(new Rect(10,Offsetter,SD.Offset(180f * SD.Scaling),25), "Time Travel"))
				{
					DateRangeUI Control = DataCore.GetCore().GetComponent<DateRangeUI>();
					Control.ShowRangeControl = true;
					Control.PlaybackMode();
					ARDIHistoryPlayback History = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
					History.EnableHistorian();
					
					PullDownItem = -1;
					PullDown = -2f;
				}
				
				Offsetter += 30f;
				if (GUI.Button(new Rect(10,Offsetter,SD.Offset(180f * SD.Scaling),25), "Summarise"))
				{
					DateRangeUI Control = DataCore.GetCore().GetComponent<DateRangeUI>();
					Control.ShowRangeControl = true;
					Control.SummaryMode();
					ARDIHistoryPlayback History = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
					History.EnableHistorian();					
					
					PullDownItem = -1;
					PullDown = -2f;
				}
				
				Offsetter += 30f;
				if (GUI.Button(new Rect(10,Offsetter,SD.Offset(180f * SD.Scaling),25), "Compare"))
				{
					DateRangeUI Control = DataCore.GetCore().GetComponent<DateRangeUI>();
					Control.ShowRangeControl = true;
					Control.ComparisonMode();
					ARDIHistoryPlayback History = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
					History.EnableHistorian();					
					
					PullDownItem = -1;
					PullDown = -2f;
				}
				
				if (PullDown == -2f)
				{
					BoxWidth = (200f * SD.Scaling);
				}
			
			
				BarName = "History";
			}

			
			if (PullDownItem == (int)PullDownItemID.Map)//Maps
			{
				// Each map takes a 200-pixel column; the extra 6 covers the 206-pixel frame of the
				// last one.
				TopBorder = 200f;

				float Adding = 0f;
				
				foreach(ActiveMap M in Maps)
				{
					DisplayMap2(M,Adding,SD);
					Adding += 200f;
				}
				
				if (PullDown == -2f)
				{
					BoxWidth = Maps.Length * 200 + 6;
				}
				
				TopBorder = SD.Offset(BoxHeight);
			}
			
			if (PullDownItem == (int)PullDownItemID.CamControl)//Tracking
			{
				TopBorder = 200f;

				GUI.Box(new Rect(0,0,SD.Offset(250f * SD.Scaling),BoxHeight),"");
				
				DisplayCamControl(SD);

				if (PullDown == -2f)
				{
					BoxWidth = (250f);
				}				
				TopBorder = SD.Offset(BoxHeight);
			}

			if (PullDownItem == (int)PullDownItemID.Search)//Search
			{
				GUI.Box(new Rect(0,0,SD.Offset(250f * SD.Scaling),BoxHeight),"");
								
				GUI.Label(new Rect(SD.Offset(10),10,SD.Offset(200f * SD.Scaling),25),"Search For:",GUI.skin.GetStyle("Plain"));

				// Searches re-run only when the text changed and is not empty, so clearing the
				// field keeps the previous results listed. The CameraAndMovement control method
				// uses plain search, and any other method uses the tag-aware search.
				string LastSearchText = SearchText;

				SearchText = GUI.TextField(new Rect(10,30,SD.Offset(200f * SD.Scaling),25),SearchText);
				
				if (LastSearchText != SearchText && SearchText != "")
				{
					if (ActiveMethod.GetType().Name == "CameraAndMovement")
					{
						SearchResults = SearchIndex.Search(SearchText, false, false);
					}
					else
					{
						SearchResults = SearchIndex.SearchWithTags(SearchText);
					}
				}
				
				
				if (PullDown == -2f)
				{
					BoxWidth = (250f * SD.Scaling);
				
				}
			}

			// The plug-in draws itself at the scaled current width.
			if (PullDownItem >= 100)
			{
				Additional[PullDownItem-100].Func.Draw(SD.Offset(BoxWidth));
				if (PullDown == -2f)
				{
					BoxWidth =  Additional[PullDownItem-100].Func.GetWidth();
				}
				BarName = Additional[PullDownItem-100].Name;
			}
		}
		
		// Scaled once here so the bar, the buttons and the published Width use scaled values; the
		// content drawn above used unscaled ones.
		MaxWidth = SD.Offset(MaxWidth);
		BoxWidth = SD.Offset(BoxWidth);
		
		GUI.color = new Color(1,1,1,1);
		
		string UseName = DefaultName;
		
		// Name fade example: with FadeTime set at t=10, t=10.4 gives alpha 0.6. At t>=11 the new
		// name is swapped in and its fade-in starts at alpha 0. Reveal runs after fade, so its
		// alpha wins when both are active.
		if (FadeTime != -1f || (Location != null && Location != ""))
		{
			if (FadeTime != -1f)
			{
				float Time = UnityEngine.Time.time - FadeTime;
				
				if (Time >= 1f)
				{
					FadeTime = -1;
				
					GUI.color = new Color(1,1,1,0f);
					Location = NewLocation;
					if (Location != "")
					{
						RevealTime = UnityEngine.Time.time;
					}
				}
				else
				{
					AlphaLevel = (1- Time);
				}
			}
			if (RevealTime != -1f)
			{
				float Time = (UnityEngine.Time.time - RevealTime);
				
				if (Time >= 1f)
				{
					RevealTime = -1;
				}
				else
				{
					AlphaLevel = Time;
				}
			}
			
			// A blank or whitespace-only name falls back to DefaultName.
			if (Location != null && Location.Trim() != "")
			{
				UseName = Location;
			}
		}
		
		// A content label such as "POI", "History" or a plug-in name replaces the location name
		// while that box is showing.
		if (BarName != "")
		{
			UseName = BarName;
		}
		
		GUI.Box(new Rect(0,TopBorder,BoxWidth,25), "", GUI.skin.button);
		GUI.color = new Color(1,1,1,AlphaLevel);
		GUI.Label(new Rect(0,TopBorder,BoxWidth,25),UseName);
		
		GUI.color = Color.white;
		
		float WidMask = 80 + (Additional.Length * 30);
		
		for (int i = 0; i < Additional.Length; i++)
		{
			GUIStyle MiniMap = new GUIStyle(GUI.skin.GetStyle("Map"));
			MiniMap.normal.background = Additional[i].Icon; 
			if (GUI.Button(new Rect(BoxWidth-80,TopBorder,25,25),"",MiniMap))
			{
				SearchResults = null;
				SearchText = "";			
	
				// Same toggle rule for every button. If a box is showing, start closing it and
				// queue this item, unless this item is the one open, which just closes it. If
				// nothing is showing, open this item directly.
				if (PullDown != -1f)
				{
					Opening = false;
				
					if (PullDownItem != 100+i)
					{
						NextPullDownItem = 100+i;
						Additional[i].Func.OnExpand();
						AdditionalFunctionNo = i;
					}
					else
					{
						NextPullDownItem = -1;
						Additional[i].Func.OnCollapse();
						AdditionalFunctionNo = -1;
					}
				}
				else
				{
					Opening = true;
					PullDownItem = 100+i;
					Additional[i].Func.OnExpand();
					AdditionalFunctionNo = i;
				}
				
				PullDown = Time.time;
				
			}
		}
		
		float GoLeft = 0;

	{
		// Two for the always-present Search and Camera buttons, plus one per optional button. With
		// maps and POI but no history, Count is 4 and GoLeft 128, so the buttons sit at
		// BoxWidth-128, -96, -64 and -32.
		int Count = 2;
		
		if (Maps.Length > 0)
		{
			Count += 1;
		}
		if (POI.Length > 0)
		{
			Count += 1;
		}
		
		if (HistoryEnabled)
		{
				Count += 1;
		}
				
		GoLeft = 32 * Count;
	}		

		if (Maps.Length > 0)
		{
			if (GUI.Button(new Rect(BoxWidth-GoLeft,TopBorder,25,25),"",GUI.skin.GetStyle("Map")))
			{
				SearchResults = null;
				SearchText = "";			
	
				if (PullDown != -1f)
				{
					Opening = false;
				
					if (PullDownItem != (int)PullDownItemID.Map)
					{
						NextPullDownItem = (int)PullDownItemID.Map;
					}
					else
					{
						NextPullDownItem = -1;
					}
				
					// The plug-in being replaced is told it has collapsed.
					if (AdditionalFunctionNo != -1)
					{
						Additional[AdditionalFunctionNo].Func.OnCollapse();
					}

				}
				else
				{
					Opening = true;
					PullDownItem = (int)PullDownItemID.Map;
				}
				
				PullDown = Time.time;
			}
			GoLeft -= 32;
		}
		
		if (POI.Length > 0)
		{
			if (GUI.Button(new Rect(BoxWidth-GoLeft,TopBorder,25,25),"",GUI.skin.GetStyle("POI")))
			{
				SearchResults = null;
				SearchText = "";			
	
				if (PullDown != -1f)
				{
					Opening = false;
				
					if (PullDownItem != (int)PullDownItemID.POI)
					{
						NextPullDownItem = (int)PullDownItemID.POI;
					}
					else
					{
						NextPullDownItem = -1;
					}
				
					if (AdditionalFunctionNo != -1)
					{
						Additional[AdditionalFunctionNo].Func.OnCollapse();
					}
				}
				else
				{
					Opening = true;
					PullDownItem = (int)PullDownItemID.POI;
				}
				
				PullDown = Time.time;
			}
			GoLeft -= 32;
		}
		
		if (HistoryEnabled)
		{
			if (GUI.Button(new Rect(BoxWidth-GoLeft,TopBorder,25,25),"",GUI.skin.GetStyle("Clock")))
			{
				SearchResults = null;
				SearchText = "";			
	
				if (PullDown != -1f)
				{
					Opening = false;
				
					if (PullDownItem != (int)PullDownItemID.History)
					{
						NextPullDownItem = (int)PullDownItemID.History;
					}
					else
					{
						NextPullDownItem = -1;
					}
				
					if (AdditionalFunctionNo != -1)
					{
						Additional[AdditionalFunctionNo].Func.OnCollapse();
					}
				}
				else
				{
					Opening = true;
					PullDownItem = (int)PullDownItemID.History;
				}
				
				PullDown = Time.time;
			}
			GoLeft -= 32;
		}
		
		if (GUI.Button(new Rect(BoxWidth-GoLeft,TopBorder,25,25),"",GUI.skin.GetStyle("Search")))
		{
			SearchResults = null;
			SearchText = "";			

			if (PullDown != -1f)
			{
				Opening = false;
				
				if (PullDownItem != (int)PullDownItemID.Search)
				{
					NextPullDownItem = (int)PullDownItemID.Search;
				}
				else
				{
					NextPullDownItem = -1;
				}
				
				if (AdditionalFunctionNo != -1)
				{
					Additional[AdditionalFunctionNo].Func.OnCollapse();
				}

			}
			else
			{
				Opening = true;
				PullDownItem = (int)PullDownItemID.Search;
			}
			
			PullDown = Time.time;
			
		}
		GoLeft -= 32;

		if (GUI.Button(new Rect(BoxWidth-GoLeft,TopBorder,25,25),"",GUI.skin.GetStyle("Camera")))
		{
			SearchResults = null;
			SearchText = "";
			
			if (PullDown != -1f)
			{
				Opening = false;
				
				if (PullDownItem != (int)PullDownItemID.CamControl)
				{
					NextPullDownItem = (int)PullDownItemID.CamControl;
				}
				else
				{
					NextPullDownItem = -1;
				}
				
				if (AdditionalFunctionNo != -1)
				{
					Additional[AdditionalFunctionNo].Func.OnCollapse();
				}

			}
			else
			{
				Opening = true;
				PullDownItem = (int)PullDownItemID.CamControl;
			}
			
			PullDown = Time.time;
			
		}
		GoLeft -= 32;
				
		//Search Results.

		float Keeper = 0f;

		// Results are listed from y=55 at 35 pixels each. The selected one sets Keeper to its y
		// plus 10 so the action buttons line up beside it.
		if (SearchResults != null && SearchResults.Length > 0)
		{
			float NextY = 55f; 
			foreach (SearchIndex.SearchResult SR in SearchResults)
			{
				string Desc = "";
				if (SR.Desc == "Group")
				{
					Desc = " (Tag)";
				}
				if (SelectedSearchResult == SR)
				{
					GUI.Button (new Rect(15,NextY,230,35),SR.Name + Desc);
					Keeper = NextY + 10f;
					FinderType = 1;
				}
				else
				{
					if (GUI.Button (new Rect(15,NextY,230,35),SR.Name + Desc))
					{
						SelectedSearchResult = SR;
					}
				}			
				NextY += 35;
			}
		}
				
		// Keeper above zero means a result is selected and its actions must be offered.
		if (Keeper > 0)
		{
				
			//Found!
			
			//This depends on what MODE we are in.
			IControlMethod ActiveControl = ControlSystem.GetActiveControlMethod(); 
			// In CameraAndMovement mode the user picks an action: guided line, walk, teleport or
			// interact. Each sets guidance destinations and, when Escape returns true, clears the
			// search and starts closing the box.
			if (ActiveControl.GetType().Name == "CameraAndMovement")
			{
				
				GUIStyle ButtonStyle = GUI.skin.GetStyle("ChoiceButton");	
				
				float GoX = BoxWidth - 10f;
				
				//Walk!
				if (GUI.Button(new Rect(GoX,Keeper,50,50),"",ButtonStyle))
				{
					PlayerGuidance Guide = DataCore.GetCore().GetComponent<PlayerGuidance>();
					Transform[] Target = new Transform[1];
									
					if (FinderType == 1)
					{
						Target[0] = SelectedSearchResult.GO.transform;
					}
					else
					{
						// A point of interest supplies all of its Location transforms as
						// destinations.
						Target = POI[POIID].Location;
					}
					
					Guide.Destinations = Target;
					
					if (Guide.Escape(PlayerGuidance.NavMethod.LineFollow))
					{
						SelectedSearchResult = null;
						SearchResults = null;
						SearchText = "";

						Opening = false;
						POIID = -1;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
				GUI.Label (new Rect(GoX,Keeper,50,50), "", GUI.skin.GetStyle("GuideButton"));
				if (GUI.Button(new Rect(GoX+50,Keeper,50,50),"",ButtonStyle))
				{
										PlayerGuidance Guide = DataCore.GetCore().GetComponent<PlayerGuidance>();
					Transform[] Target = new Transform[1];
				
					if (FinderType == 1)
					{
						Target[0] = SelectedSearchResult.GO.transform;
					}
					else
					{
						Target = POI[POIID].Location;
					}
					
					Guide.Destinations = Target;
					
					// Walk is used for a search result and WalkIn for a point of interest.
					PlayerGuidance.NavMethod NavType = PlayerGuidance.NavMethod.Walk;
					
					if (FinderType != 1)
					{
						NavType = PlayerGuidance.NavMethod.WalkIn;
					}
								
					if (Guide.Escape(NavType))
					{
						SelectedSearchResult = null;
						SearchResults = null;
						SearchText = "";
						
						Opening = false;
						POIID = -1;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
					
				GUI.Label (new Rect(GoX+50,Keeper,50,50), "", GUI.skin.GetStyle("WalkButton"));
				
				
				
				//Teleport
				if (GUI.Button(new Rect(GoX+100,Keeper,65,50),"",ButtonStyle))
				{
										PlayerGuidance Guide = DataCore.GetCore().GetComponent<PlayerGuidance>();
					
					Transform[] Target = new Transform[1];
				
					if (FinderType == 1)
					{
						Target[0] = SelectedSearchResult.GO.transform;
					}
					else
					{
						Target = POI[POIID].Location;
					}
					
					Guide.Destinations = Target;
					
					PlayerGuidance.NavMethod NavType = PlayerGuidance.NavMethod.Teleport;

					if (FinderType == 0)
					{
						NavType = PlayerGuidance.NavMethod.Swap;
					}

					if (Guide.Escape(NavType))
					{
						SelectedSearchResult = null;
						SearchResults = null;
						SearchText = "";
						SelectedSearchResult = null;
						SearchResults = null;
						SearchText = "";
						POIID = -1;
						Opening = false;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				}
			
				GUI.Label (new Rect(GoX+100,Keeper,50,50), "", GUI.skin.GetStyle("TeleportButton"));
				

				// Interact needs a concrete GameObject, so it is offered only for search results.
				if (FinderType == 1)
				{
					//Interact!
					if (GUI.Button(new Rect(GoX+150,Keeper,50,50),"",ButtonStyle))
					{
										IndustrialUI Industrial = Camera.main.GetComponent<IndustrialUI>();
										Industrial.InteractWith(SelectedSearchResult.GO);
						
						SelectedSearchResult = null;
						SearchResults = null;
						SearchText = "";
						Opening = false;
						POIID = -1;
						NextPullDownItem = -1;
						PullDown = Time.time;
					}
				
					GUI.Label(new Rect(GoX+150,Keeper,50,50), "", GUI.skin.GetStyle("SelectButton"));
				}

			}
			else
			{
				// Other control methods act as soon as a result is picked, with no extra buttons,
				// then close the box and reset the search.
				GUIStyle ButtonStyle = GUI.skin.GetStyle("ChoiceButton");	
				
				float GoX = BoxWidth - 10f;
				
				// A tag group fades every object to 0.2 alpha except immune objects and those
				// carrying the tag, and registers for escape so Escaped can undo it.
				if (SelectedSearchResult != null && SelectedSearchResult.Desc == "Group")
				{
					FaderSystem Fader = DataCore.GetCore().GetComponent<FaderSystem>();

					// Any previous highlight is cancelled before the exception list is rebuilt.
					if (ActiveTag != "")
					{
						Fader.Cancel();
					}
					
					//Go through the list and look for this particular tag.
					Fader.Exceptions.Clear();
					
					// Scans every GameObject in the scene, so cost grows with scene size, but it
					// runs only on the pass the group is picked.
					UnityEngine.Object[] AllObjects = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
					
					foreach (UnityEngine.Object Found in AllObjects)
					{
						GameObject Test = (GameObject)Found;
						Tagged Compare = Test.GetComponent<Tagged>();
						
						if (Compare != null)
						{
							if (Compare.Immune)
							{
								Fader.Exceptions.Add(Test);
							}
							else if (Compare.IsTagged(SelectedSearchResult.Name))
							{
								Fader.Exceptions.Add(Test);
							}
						}
					}
					
					float Opacity = 0.2f;
					Fader.DefaultAlpha = Opacity;
					Fader.AllBut(true);
					ActiveTag = SelectedSearchResult.Name;
					
					//Need an Escapable Object!
					Escapable.AddEscapable(this, true);
		
				}
				else
				{
					// Any other result is framed by running a perspective script with the result's
					// name as the target.
					string RawScript = "<script><scriptperspective target=\"*" + SelectedSearchResult.Name + "\" angle=\"auto\"/></script>";
				
					UnityEngine.Debug.Log("Running " + RawScript);
				
					ScriptSystem2 NotUsed = ScriptSystem2.Run(gameObject,RawScript, "");
				}
				
				
				Opening = false;
					POIID = -1;
				NextPullDownItem = -1;
				PullDown = Time.time;
				
				Keeper = -1f;
				SelectedSearchResult = null;
				SearchResults = null;
				SearchText = "";
			}
		}
		
		// Publishes the final bar width multiplied once more by the scale factor.
		Width = BoxWidth * SD.Scaling;
	}

	/// <summary>
	/// Two columns, angle on the left and target on the right. The current choice is tinted green,
	/// and every button updates its field and calls ApplyCamera.
	/// </summary>
	void DisplayCamControl(ScaleDetails SD)
	{
		float TopDrop = 10f;
		GUI.Label (new Rect(10,TopDrop,200,25),"Angle:",GUI.skin.GetStyle("Plain"));
		TopDrop += 25f;
				
		if (CameraPerspective != CamPerspective.Top)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}
		
		if (GUI.Button(new Rect(10,TopDrop,110,25),"Top Down"))
		{
			CameraPerspective = CamPerspective.Top;
			ApplyCamera();
		}
		
		TopDrop += 30f;
		
		if (CameraPerspective != CamPerspective.Front)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}
		
		if (GUI.Button(new Rect(10,TopDrop,110,25),"Front"))
		{
			CameraPerspective = CamPerspective.Front;
			ApplyCamera();
		}
		
		TopDrop += 30f;
		
		if (CameraPerspective != CamPerspective.Right)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}
		
		if (GUI.Button(new Rect(10,TopDrop,110,25),"Right"))
		{
			CameraPerspective = CamPerspective.Right;
			ApplyCamera();
		}
		
		TopDrop += 30f;
		
		if (CameraPerspective != CamPerspective.Perspective)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}
		
		if (GUI.Button(new Rect(10,TopDrop,110,25),"Auto"))
		{
			CameraPerspective = CamPerspective.Perspective;
			ApplyCamera();
		}
		
		TopDrop = 10f;
		GUI.Label (new Rect(120,TopDrop,200,25),"Around:",GUI.skin.GetStyle("Plain"));
		TopDrop += 25f;
		
		if (CameraTarget != CamTarget.None)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}
		
		if (GUI.Button(new Rect(120,TopDrop,110,25),"Current Point"))
		{
			// Leaving Everything restores the saved rig position and rotation and puts the camera
			// back at its old distance along local -z.
			if (Everything)
			{
				Everything = false;
				Camera.main.transform.parent.position = OldPosition;
				Camera.main.transform.parent.rotation = OldRotation;
				Camera.main.transform.localPosition = new Vector3(0,0,-OldDistance);
			}
			CameraTarget = CamTarget.None;
			ApplyCamera();
		}
		
		TopDrop += 30f;
		
		if (CameraTarget != CamTarget.Everything)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}
		
		if (GUI.Button(new Rect(120,TopDrop,110,25),"Everything"))
		{
			Everything = true;
			// The pose is saved before switching so that Current Point can return to it.
			OldPosition = Camera.main.transform.parent.position;
			OldDistance = Camera.main.transform.localPosition.magnitude;
			OldRotation = Camera.main.transform.parent.rotation;
			CameraTarget = CamTarget.Everything;
			ApplyCamera();
		}		
		
		TopDrop += 30f;
		
		if (CameraTarget != CamTarget.FirstPerson)
		{
			GUI.color = Color.white;
		}
		else
		{
			GUI.color = Color.green;
		}
		
		if (GUI.Button(new Rect(120,TopDrop,110,25),"First Person"))
		{
			CameraTarget = CamTarget.FirstPerson;
			ApplyCamera();
		}				
	}
	
	/// <summary>
	/// Builds script text from the two enums and runs it. For example, target None with angle Front
	/// gives target "point" and angle "front"; Selected has no button in DisplayCamControl.
	/// </summary>
	void ApplyCamera()
	{		
		Debug.Log("Applying Camera Script");
		
		string Command = "<script><scriptperspective target=\"";
		
		switch (CameraTarget)
		{
			case CamTarget.None:
				Command += "point";
				break;
				
			case CamTarget.Selected:
				Command += "selection";
				break;

			case CamTarget.FirstPerson:
				Command += "first";
				break;

			case CamTarget.Everything:
				Command += "everything";
				break;
		}
		
		Command += "\" angle=\"";
		
		switch(CameraPerspective)
		{
			case CamPerspective.Front:
					Command += "front";
					break;
					
			case CamPerspective.Right:
					Command += "right";
					break;
					
			case CamPerspective.Top:
					Command += "top";
					break;

			case CamPerspective.Perspective:
					Command += "45deg";
					break;
		}
			
		Command += "\"/>";
		
		Command += "</script>";
		
		Debug.Log("Running " + Command);
					
		ScriptSystem2 NotUsed = ScriptSystem2.Run(gameObject, Command, "");
	}

	/// <summary>
	/// Unscaled version of the minimap drawing; the layer choice and texture-window math match the
	/// three-argument overload below.
	/// </summary>
	void DisplayMap2(ActiveMap M, float Offset)
	{		
		//OKAY, try and plot a Map!
		Vector3 Point = Camera.main.transform.position;
		if (Camera.main.transform.parent != null)
		{
			Point = Camera.main.transform.parent.position;
		}
		
		//Pick a layer...
		float GreyLevel = 0f;
		
		int KeepLayer = 0;
		
		// Wall maps use world x and z as map coordinates and choose a layer by height. Floor maps
		// always draw layer 0 and use world y as their vertical coordinate.
		if (M.Orientation == ActiveMap.Mount.Wall)
		{
		
			float FindHeight = Point.y;
			Point.y = Point.z;
		
			//This is the default layer.
			int Chosen = 9999;
			float ChosenDiff = 9999f;
			for (int i = 0; i < M.Layers.Length; i++)
			{
				float Delta = M.Layers[i].LayerDepth - FindHeight;
				
				if (Delta < 0)
				{
					if (Mathf.Abs(Delta) < ChosenDiff)
					{
						Chosen = i;
						ChosenDiff = Mathf.Abs(Delta);
					
						if ((LevelHeight - ChosenDiff) < 0.5f)
						{
							GreyLevel = (LevelHeight - ChosenDiff)*2;
						}
					}
				}
			}
			
			KeepLayer = Chosen;
			
			if (KeepLayer != M.ActiveLayer)
			{
				M.ActiveLayer = KeepLayer;
			}
		}
		
		//Okay, work out positioning.
		float XOffset = 0f;
		float YOffset = 0f;
		float Width = 200f;
		float Height = 200f;
		
		float OffX = 0f;
		float OffY = 0f;
		
		float AllowedWidth = 1 * (ZoomLevel / M.Width);
		float AllowedHeight = 1 * (ZoomLevel / M.Height);		
		
		if (ZoomLevel > M.Width)
		{
			//We are wider than the texture, go smaller and offset.
			Width *= M.Width / ZoomLevel;
			OffX = (200 - Width) / 2;
		}
		
		if (ZoomLevel > M.Height)
		{
			//We are higher than the texture, go smaller and offset.
			Height *= M.Height / ZoomLevel;
			OffY = (200 - Height) / 2;
		}
	
		XOffset -= (AllowedWidth / 2);
		YOffset -= (AllowedHeight / 2);
		
		XOffset += (Point.x - Origin.x) / M.Width;
		
		if (M.Orientation == ActiveMap.Mount.Wall)
		{
			YOffset += (Point.y - Origin.z) / M.Height;
		}
		else
		{
			YOffset += (Point.y - Origin.y) / M.Height;
		}

		GUI.color = new Color(1,1,1,0.6f);
	
		GUI.DrawTexture(new Rect(Offset,0, 206, 206), Black);
		GUI.DrawTextureWithTexCoords(new Rect(Offset + OffX + 3,OffY + 3,Width,Height),M.Layers[KeepLayer].Tex,new Rect(XOffset,YOffset,AllowedWidth,AllowedHeight));
		
		if (GreyLevel != 0f && KeepLayer > 0)
		{
			//If we are within this distance, draw the layer below it.
			GUI.color = new Color(1,1,1,GreyLevel);
			GUI.DrawTextureWithTexCoords(new Rect(Offset + OffX + 3,OffY + 3,Width,Height),M.Layers[KeepLayer-1].Tex,new Rect(XOffset,YOffset,AllowedWidth,AllowedHeight));
		}
		
		GUI.color = Color.red;
		GUI.DrawTexture(new Rect(Offset+95,95,16,16), Pointer);
		
		GUI.DrawTexture(new Rect(Offset,0, 206, 206), Border);
		GUI.color = new Color(1,1,1,0.8f);
		
	}

	/// <summary>
	/// Draws one minimap column at horizontal offset Offset, centred on the camera rig's position,
	/// scaled by SD.
	/// </summary>
	void DisplayMap2(ActiveMap M, float Offset, ScaleDetails SD)
	{		
		//OKAY, try and plot a Map!
		Vector3 Point = Camera.main.transform.position;
		if (Camera.main.transform.parent != null)
		{
			Point = Camera.main.transform.parent.position;
		}
		
		//Pick a layer...
		float GreyLevel = 0f;
		
		int KeepLayer = 0;
		
		if (M.Orientation == ActiveMap.Mount.Wall)
		{
		
			float FindHeight = Point.y;
			Point.y = Point.z;
		
			//This is the default layer.
			int Chosen = 9999;
			float ChosenDiff = 9999f;
			for (int i = 0; i < M.Layers.Length; i++)
			{
				float Delta = M.Layers[i].LayerDepth - FindHeight;
				
				if (Delta < 0)
				{
					if (Mathf.Abs(Delta) < ChosenDiff)
					{
						Chosen = i;
						ChosenDiff = Mathf.Abs(Delta);
					
						// Blend weight is twice (LevelHeight minus diff) when that is under 0.5.
						// With LevelHeight 4 and diff 3.8 it is 0.4, which sets the alpha of the
						// layer drawn under the chosen one.
						if ((LevelHeight - ChosenDiff) < 0.5f)
						{
							GreyLevel = (LevelHeight - ChosenDiff)*2;
						}
					}
				}
			}
			
			KeepLayer = Chosen;
			
			if (KeepLayer != M.ActiveLayer)
			{
				M.ActiveLayer = KeepLayer;
			}
		}
		
		// With no layer below the camera, Chosen stays 9999 and is clamped here to the last layer.
		if (KeepLayer >= M.Layers.Length)
		{
			KeepLayer = M.Layers.Length-1;
		}

		//Okay, work out positioning.
		float XOffset = 0f;
		float YOffset = 0f;
		float Width = 200f;
		float Height = 200f;
		
		float OffX = 0f;
		float OffY = 0f;
		
		// Fraction of the texture visible: zoom 20 on a map 100 wide shows 0.2 of it. Zoom 150 on
		// width 100 shrinks the drawing to 133.3 pixels, centred with OffX 33.3.
		float AllowedWidth = 1 * (ZoomLevel / M.Width);
		float AllowedHeight = 1 * (ZoomLevel / M.Height);		
		
		if (ZoomLevel > M.Width)
		{
			//We are wider than the texture, go smaller and offset.
			Width *= M.Width / ZoomLevel;
			OffX = (200 - Width) / 2;
		}
		
		if (ZoomLevel > M.Height)
		{
			//We are higher than the texture, go smaller and offset.
			Height *= M.Height / ZoomLevel;
			OffY = (200 - Height) / 2;
		}
	
		// The window is centred on the camera. With camera x 60, origin 10, width 100 and zoom 20,
		// it runs from 0.5-0.1 = 0.4 to 0.6.
		XOffset -= (AllowedWidth / 2);
		YOffset -= (AllowedHeight / 2);
		
		XOffset += (Point.x - Origin.x) / M.Width;
		
		if (M.Orientation == ActiveMap.Mount.Wall)
		{
			YOffset += (Point.y - Origin.z) / M.Height;
		}
		else
		{
			YOffset += (Point.y - Origin.y) / M.Height;
		}

		
		GUI.color = new Color(1,1,1,0.6f);
	
		// A 206-pixel black backing and border frame the map, which is inset 3 pixels.
		GUI.DrawTexture(new Rect(SD.Offset(Offset),0, SD.Offset(206), SD.Offset(206)), Black);
		GUI.DrawTextureWithTexCoords(new Rect(SD.Offset(Offset + OffX + 3),OffY + 3,SD.Offset(Width),SD.Offset(Height)),M.Layers[KeepLayer].Tex,new Rect(XOffset,YOffset,AllowedWidth,AllowedHeight));
		
		if (GreyLevel != 0f && KeepLayer > 0)
		{
			//If we are within this distance, draw the layer below it.
			GUI.color = new Color(1,1,1,GreyLevel);
			GUI.DrawTextureWithTexCoords(new Rect(SD.Offset(Offset + OffX + 3),OffY + 3,SD.Offset(Width),SD.Offset(Height)),M.Layers[KeepLayer-1].Tex,new Rect(XOffset,YOffset,AllowedWidth,AllowedHeight));
		}
		
		GUI.color = Color.red;
		// The 10-pixel marker at 98 is centred on 103, the middle of the 206-pixel frame, marking
		// the camera position.
		GUI.DrawTexture(new Rect(SD.Offset(Offset+98),SD.Offset(98),10,10), Pointer);
		
		GUI.DrawTexture(new Rect(SD.Offset(Offset),0, SD.Offset(206), SD.Offset(206)), Border);
		GUI.color = new Color(1,1,1,0.8f);
		
	}

	/// <summary>
	/// Hands over the rect computed in the latest OnGUI.
	/// </summary>
	void LateUpdate()
	{
		ControlSystem.BlockoutRect(Blockout);
	}
	
	/// <summary>
	/// Recursively applies the same active flag to the object and all its descendants.
	/// </summary>
	void Activate(GameObject G, bool Mode)
	{
		G.active = Mode;
		
		for (int i = 0; i < G.transform.childCount; i++)
		{
			Activate(G.transform.GetChild(i).gameObject, Mode);
		}
	}

	
	
	/// <summary>
	/// Acts only while a tag highlight is active: it cancels the fade, clears the tag and
	/// unregisters from the escape list.
	/// </summary>
	public void Escaped()
	{
		//Remove the tag matching.
		if (ActiveTag != "")
		{
			FaderSystem Fader = DataCore.GetCore().GetComponent<FaderSystem>();
			Fader.Cancel();
			ActiveTag = "";
			Escapable.RemoveEscapable(this);
		}
	}
	
	
	//POI Functions.
	private void ShowPOI(int x)
	{
		PointOfInterest P = POI[x].Location[0].gameObject.GetComponent<PointOfInterest>();
		
		P.Activate();

	}
	
	
}
