/*
 * Keeps the historian's time controls in step with the data sources and turns user input into
 * calls on the playback engine. Each frame, Update reads the live-server source (DSS) and
 * ARDIPlaybackEngine. It copies their state into the LIVE/PAST texts, the comparison texts, the
 * buffering overlay, the play/pause sprite, the step buttons and the range animator. Public GUI
 * handlers and popup callbacks change the shared CurrentDate, SpanLength and comparison times,
 * then push them into the engine, the TimeScroller range and DisplayModeBase. The calendar and
 * keypad editors build a date in CurrentDate. CommitTime then applies it as the main cursor, or as
 * the comparison B-point while ComparisonEditing is set. Start must run before Update, because
 * Update reads DSS without a null check.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using System.Collections.Generic;


/// <summary>
/// GUI Handler for time setting and jumping in the Historian (Read: This is the biggest bloody script in this project - be careful...)
/// </summary>
public class TimeControlUI : MonoBehaviour {

    /// <summary>
    /// The gameobject container for the time editor.
    /// </summary>
	public GameObject TimeEditor;
    /// <summary>
    /// The panel for the time editor.
    /// </summary>
	public GameObject TimeEditorPanel;
    /// <summary>
    /// The calendar base (duh).
    /// </summary>
    public GameObject CalendarBase;
    public Button TimeSetButton;
    /// <summary>
    /// Reference to the playback engine.
    /// </summary>
	public ARDIHistoryPlayback ARDIPlaybackEngine;
    /// <summary>
    /// The playback control.
    /// </summary>
    public GameObject PlaybackControl;
    /// <summary>
    /// The speed indicator (in text).
    /// </summary>
    public Text SpeedIndicator;
    /// <summary>
    /// The time range control.
    /// </summary>
    public GameObject RangeControl;
    /// <summary>
    /// The speed display.
    /// </summary>
    public GameObject SpeedDisplay;
	
	/// <summary>
	/// Static handle to this component, set in Start. It stays null until that Start has run, and
	/// if several instances exist the last one to start replaces the others.
	/// </summary>
	public static TimeControlUI Instance;
    /// <summary>
    /// The "PLAY" sprite.
    /// </summary>
    public Sprite PlaySprite;
    /// <summary>
    /// The "PAUSE" sprite.
    /// </summary>
    public Sprite PauseSprite;
    /// <summary>
    /// Reference to the "Pause Play" button.
    /// </summary>
    public Image PlayButton;
	
	/// <summary>
	/// Live server source taken from DataCore in Start. Update and CancelTimeEditor use it
	/// directly; ContextSelect fetches it again if it is still null.
	/// </summary>
	private DynamicServerSource DSS;
    
    /// <summary>
    /// One selectable data context: the display name shown in the popups, the host and port handed
    /// to DSS, and the ID handed to the playback engine.
    /// </summary>
    private class Profile {
        public string Name;
        public string Host;
        public int ID;
        public int Port;
    }
    /// <summary>
    /// Filled by AddProfile and emptied by ClearProfiles. The context popups list names in this
    /// order and ContextSelect/ContextSelectB index straight back into it, so the order must not
    /// change while a context popup is open.
    /// </summary>
    private List<Profile> Profiles = new List<Profile>();
    /// <summary>
    /// Context ID that CommitTime passes to EnableComparison when a B-point is committed; CompareTo
    /// passes a literal 1 instead.
    /// </summary>
    private int ComparisonContext = 1;

    /// <summary>
    /// The current date being displayed in the calendar.
    /// </summary>
    public DateTime CurrentDate;
    /// <summary>
    /// The length of a range selection in seconds.
    /// </summary>
    public float SpanLength;
	
    /// <summary>
    /// The time GUI text.
    /// </summary>
    public Text TimeText;
    /// <summary>
    /// The GUI LIVE/PAST state text.
    /// </summary>
    public Text StateText;
    /// <summary>
    /// The GUI sub state text.
    /// </summary>
    public Text SubStateText;
    /// <summary>
    /// The GUI range span text.
    /// </summary>
    public Text SpanTextA, SpanTextB;
    /// <summary>
    /// The button indicating the context A profile.
    /// </summary>
    public GameObject ProfileButton;
    /// <summary>
    /// The button indicating the context B profile.
    /// </summary>
    public GameObject CompareProfileButton;
    /// <summary>
    /// The (committed) local version of the span length.
    /// </summary>
    private int CommittedSpanLength = 0;
    /// <summary>
    /// The popup list menu.
    /// </summary>
    public PopupListMenu PopupUI;
    /// <summary>
    /// Rerference to the main UI panel.
    /// </summary>
    public VRUIPanel UIPanel;
    /// <summary>
    /// Reference to the aggregator.
    /// </summary>
    public GameObject Aggregator;
    /// <summary>
    /// The playback control UI class.
    /// </summary>
    public PlayUI PlaybackUserInterface;
    public ToggleSet UISet;

    private bool FreezeRange;
    /// <summary>
    /// True while the engine was last seen in a status other than playback (it starts true). Update
    /// uses it to show PlaybackControl and RangeControl once on entering playback, and to hide
    /// PlaybackControl again while not playing back.
    /// </summary>
    private bool WasOther = true;
    


	/// <summary>
	/// Runs once before the first Update. It seeds the calendar date with the local time and caches
	/// DSS, which Update reads every frame.
	/// </summary>
	void Start () {
        CurrentDate = DateTime.Now;
		DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
		
        Instance = this;
	}
    

    /// <summary>
    /// Animators fetched lazily by Update; BufferAnim comes from BufferOverlay and drives its
    /// "Buffering" flag.
    /// </summary>
    private Animator Anim, BufferAnim;
    private Image PanelBG;
    public GameObject BufferOverlay;
    public GameObject CompareControl;

    /// <summary>
    /// Per-frame sync. It first forwards keyboard digits to the keypad, then works out a state
    /// label (NewState) and substate text from the connection, comparison and playback status.
    /// After that it sets play/pause visuals and buttons, the comparison panel texts, and the range
    /// scroller plus its "RangeOpen" animator flag. StateText is written last, and only if it
    /// changed.
    /// </summary>
    void Update() {
        if (Anim == null) {
			Anim = gameObject.GetComponent<Animator>();
        }
        if (BufferAnim == null) {
			BufferAnim = BufferOverlay.GetComponent<Animator>();
        }

        // Only while the keypad is open, both the top-row digits and the numeric pad feed
        // TimeKeypadClick, and Return/KeypadEnter act as "OK". Keys held across frames fire once,
        // because GetKeyDown is true only on the press frame.
        if (Keypad.activeSelf) {
            if (Input.GetKeyDown(KeyCode.Alpha1)) {
                TimeKeypadClick("1");
            }
            if (Input.GetKeyDown(KeyCode.Alpha2)) {
                TimeKeypadClick("2");
            }
            if (Input.GetKeyDown(KeyCode.Alpha3)) {
                TimeKeypadClick("3");
            }
            if (Input.GetKeyDown(KeyCode.Alpha4)) {
                TimeKeypadClick("4");
            }
            if (Input.GetKeyDown(KeyCode.Alpha5)) {
                TimeKeypadClick("5");
            }
            if (Input.GetKeyDown(KeyCode.Alpha6)) {
                TimeKeypadClick("6");
            }
            if (Input.GetKeyDown(KeyCode.Alpha7)) {
                TimeKeypadClick("7");
            }
            if (Input.GetKeyDown(KeyCode.Alpha8)) {
                TimeKeypadClick("8");
            }
            if (Input.GetKeyDown(KeyCode.Alpha9)) {
                TimeKeypadClick("9");
            }
            if (Input.GetKeyDown(KeyCode.Alpha0)) {
                TimeKeypadClick("0");
            }
            if (Input.GetKeyDown(KeyCode.Return)) {
                TimeKeypadClick("OK");
            }

            if (Input.GetKeyDown(KeyCode.Keypad1)) {
                TimeKeypadClick("1");
            }
            if (Input.GetKeyDown(KeyCode.Keypad2)) {
                TimeKeypadClick("2");
            }
            if (Input.GetKeyDown(KeyCode.Keypad3)) {
                TimeKeypadClick("3");
            }
            if (Input.GetKeyDown(KeyCode.Keypad4)) {
                TimeKeypadClick("4");
            }
            if (Input.GetKeyDown(KeyCode.Keypad5)) {
                TimeKeypadClick("5");
            }
            if (Input.GetKeyDown(KeyCode.Keypad6)) {
                TimeKeypadClick("6");
            }
            if (Input.GetKeyDown(KeyCode.Keypad7)) {
                TimeKeypadClick("7");
            }
            if (Input.GetKeyDown(KeyCode.Keypad8)) {
                TimeKeypadClick("8");
            }
            if (Input.GetKeyDown(KeyCode.Keypad9)) {
                TimeKeypadClick("9");
            }
            if (Input.GetKeyDown(KeyCode.Keypad0)) {
                TimeKeypadClick("0");
            }
            if (Input.GetKeyDown(KeyCode.KeypadEnter)) {
                TimeKeypadClick("OK");
            }
        }

        // NewState starts as "LIVE" and keeps that value only when neither a comparison request
        // nor a requesting, downloading, buffering, nodata or playback status replaces it. Later
        // code uses the "LIVE" value to colour the paused state and to hide the range scroller.
        String NewState = "LIVE";
        if (DSS.Stat==DynamicServerSource.Status.Disconnected ||
            DSS.Stat == DynamicServerSource.Status.Error) {
            // A disconnected or error state sets "NO"/"CONNECTION", but the status checks below
            // can still overwrite either text.
            NewState = "NO";
            SubStateText.text = "CONNECTION";
        }
        // A comparison request takes priority: the main status switch is skipped entirely, and
        // both texts show the requesting state with the buffering overlay on.
        if (ARDIPlaybackEngine.ComparisonStatus == ARDIHistoryPlayback.HistorianStatus.requesting) {
            NewState = ".";
            SubStateText.text = "REQUESTING";
            BufferOverlay.SetActive(true);
            BufferAnim.SetBool("Buffering", true);
        } else {
            // The loading statuses use one, two or three dots. Later code tests NewState[0]=='.'
            // to mirror these states onto the comparison panel. The downloading case leaves
            // SubStateText as it was.
            switch (ARDIPlaybackEngine.Status) {
                case ARDIHistoryPlayback.HistorianStatus.requesting:
                    NewState = ".";
                    SubStateText.text = "REQUESTING";
                    BufferOverlay.SetActive(true);
                    BufferAnim.SetBool("Buffering", true);
                break;
                case ARDIHistoryPlayback.HistorianStatus.downloading:
                    NewState = "..";
                    BufferOverlay.SetActive(true);
                    BufferAnim.SetBool("Buffering", true);
                break;
                case ARDIHistoryPlayback.HistorianStatus.buffering:
                    NewState = "...";
                    BufferOverlay.SetActive(true);
                    BufferAnim.SetBool("Buffering", true);
                    SubStateText.text = "BUFFERING";
                    break;

                // No data for the main cursor: stop the buffering animation (only if the overlay
                // object is active) and mark that playback is not running.
                case ARDIHistoryPlayback.HistorianStatus.nodata:
                    NewState = "N/A";
                    WasOther = true;
                    if (BufferAnim.gameObject.activeSelf) {
                        BufferAnim.SetBool("Buffering", false);
                    }
                    SubStateText.text = "NO DATA";
                break;

                // Live and live-comparison statuses keep NewState as "LIVE", so the pause
                // colouring below applies to them.
                case ARDIHistoryPlayback.HistorianStatus.live:
                    WasOther = true;
                    if (BufferAnim.gameObject.activeSelf) {
                        BufferAnim.SetBool("Buffering", false);
                    }
                    SubStateText.text = "DATA";
                break;

                case ARDIHistoryPlayback.HistorianStatus.livecomparison:
                    WasOther = true;
                    if (BufferAnim.gameObject.activeSelf) {
                        BufferAnim.SetBool("Buffering", false);
                    }
                    SubStateText.text = "DATA";
                break;

                // On the first playback frame after any other status, re-show the playback and
                // range controls; WasOther then stays false until a non-playback status sets it
                // again.
                case ARDIHistoryPlayback.HistorianStatus.playback:
                if (WasOther) {
                    PlaybackControl.SetActive(true);
                    RangeControl.SetActive(true);
                    WasOther = false;
                }
                // A non-empty aggregator means the view shows an aggregated range rather than an
                // instant. The state reads "RANGE", the substate names the function, and the
                // comparison control is hidden. An aggregator code other than avg/min/max leaves
                // SubStateText unchanged.
                if (ARDIPlaybackEngine.Aggregator!=string.Empty) {
                    NewState = "RANGE";
                    switch (ARDIPlaybackEngine.Aggregator) {
                        case "avg":
                            SubStateText.text = "AVERAGE";
                        break;

                        case "min":
                            SubStateText.text = "MINIMUM";
                        break;

                        case "max":
                            SubStateText.text = "MAXIMUM";
                        break;
                    }
                    CompareControl.SetActive(false);
                } else {
                    CompareControl.gameObject.SetActive(true);
                    // Instant playback shows the engine's view time as HH:mm:ss over dd/MM/yyyy.
                    NewState = ARDIPlaybackEngine.CurrentViewTime.ToString("HH:mm:ss");
                    SubStateText.text = ARDIPlaybackEngine.CurrentViewTime.ToString("dd/MM/yyyy");
                }

                if (BufferAnim.gameObject.activeSelf) {
                    BufferAnim.SetBool("Buffering", false);
                }
                break;
            }
        }
        // Colours are reset only here, so any state other than LIVE keeps whichever colour was
        // last set.
        if (NewState == "LIVE") {
			if (DSS.Paused) {
				SubStateText.text = "PAUSED";
				SubStateText.color = Color.red;
				StateText.color = Color.red;
			} else {
				SubStateText.color = Color.white;
				StateText.color = Color.white;			
			}
        }
        if (WasOther) {
            if (PlaybackControl.activeSelf) {
                PlaybackControl.SetActive(false);
            }
        }
        // A positive speed means playing. While paused, the step buttons stay enabled in range
        // mode, because there SpeedUp and SlowDown move the cursor by SpanLength instead of
        // changing speed.
        if (ARDIPlaybackEngine.PlaybackSpeed>0) {
            PlayButton.sprite = PauseSprite;
            SpeedUpButton.interactable = true;
            SlowDownButton.interactable = true;
            StopButton.interactable = true;
        } else {
            PlayButton.sprite = PlaySprite;
            if (ARDIPlaybackEngine.Mode!=ARDIHistoryPlayback.HistorianMode.range) {
                SpeedUpButton.interactable = false;
                SlowDownButton.interactable = false;
                StopButton.interactable = false;    
            }
            SpeedIndicator.text = "Paused";
        }
        // During a loading state the comparison panel repeats the main dots and substate;
        // otherwise it shows the comparison status.
        if (NewState[0]=='.') {
            ComparisonTimeText.text = NewState;
            ComparisonTimeSubtitle.text = SubStateText.text;
        } else {
            // Nothing is written to the comparison panel while the engine's view time is
            // DateTime.MaxValue.
            if (ARDIPlaybackEngine.CurrentViewTime != DateTime.MaxValue) {
				// ComparisonTime is DateTime.MinValue after CompareButton opens the comparison and
				// before a B-point is chosen, so the panel prompts for a date instead of showing a
				// time.
				if (ComparisonTime==DateTime.MinValue) {
					ComparisonTimeText.text = "SELECT";
					ComparisonTimeSubtitle.text = "DATE/TIME";				
				} else {
					ComparisonTimeText.text = ARDIPlaybackEngine.CurrentComparisonTime.ToString("HH:mm:ss");
					ComparisonTimeSubtitle.text = ARDIPlaybackEngine.CurrentComparisonTime.ToString("dd/MM/yyyy");				
				}

               // The comparison status overrides the time just written: downloading or buffering
               // shows "..."/"LOADING", and nodata shows "NO"/"DATA".
               switch (ARDIPlaybackEngine.ComparisonStatus) {
                   case ARDIHistoryPlayback.HistorianStatus.downloading:
                   case ARDIHistoryPlayback.HistorianStatus.buffering:
                   if (BufferAnim.gameObject.activeSelf) {
                       BufferAnim.SetBool("Buffering", true);
                   }
                   ComparisonTimeText.text = "...";
                   ComparisonTimeSubtitle.text = "LOADING";
                   break;

                   case ARDIHistoryPlayback.HistorianStatus.nodata:
                   if (BufferAnim.gameObject.activeSelf) {
                       BufferAnim.SetBool("Buffering", false);
                   }
                   ComparisonTimeText.text = "NO";
                   ComparisonTimeSubtitle.text = "DATA";
                   break;

                   default:
                   if (BufferAnim.gameObject.activeSelf) {
                       BufferAnim.SetBool("Buffering", false);
                   }
                   break;
               }
            }
        }
        // Live mode never shows the range scroller. While the scroller is visible it tracks the
        // engine's view time, and the "RangeOpen" animator flag is set to match its visibility
        // only when the two differ.
        if (NewState == "LIVE") {
            TimeScroller.gameObject.SetActive(false);
        }
        if (TimeScroller.gameObject.activeSelf) {
            TimeScroller.Current = ARDIPlaybackEngine.CurrentViewTime;
        }
        if (TimeScroller.gameObject.activeSelf) {
            if (LocalAnim == null) {
                LocalAnim = gameObject.GetComponent<Animator>();
            }
            if (LocalAnim.GetBool("RangeOpen")==false) {
                LocalAnim.SetBool("RangeOpen",true);
            }
        } else {
            if (LocalAnim == null) {
                LocalAnim = gameObject.GetComponent<Animator>();
            }
            if (LocalAnim.GetBool("RangeOpen")==true) {
                LocalAnim.SetBool("RangeOpen",false);
            }
        }
        // Assigning only on change avoids rewriting the same string every frame.
        if (NewState!=StateText.text) {
			StateText.text = NewState;
        }
    }

    /// <summary>
    /// The same Animator that Anim caches, fetched separately. RangeButton and SetRange use it
    /// without a null check, so they depend on Update having already run.
    /// </summary>
    private Animator LocalAnim;

    /// <summary>
    /// Only logs a warning; the calendar cells use DateButton instead.
    /// </summary>
    void DayClicked() {
		Debug.LogWarning("Clicked On Something!");
	}
	
	/// <summary>
	/// GUI - Open the span length editor.
	/// </summary>
	public void ShowSpanEditor() {
		// Toggles the span editor. Closing it before any span has been committed
		// (CommittedSpanLength is 0) hands over to RangeButton, which either offers the range-type
		// menu or clears the current range.
		SpanEditor.SetActive(!SpanEditor.activeSelf);
		if ((SpanEditor.activeSelf==false)&&(CommittedSpanLength==0)) {
			RangeButton();
		}
	}
	
	/// <summary>
	/// Splits SpanLength, truncated to whole seconds, into days, hours, minutes and seconds,
	/// skipping zero units and adding "s" for plurals. Examples: 90061 gives "1 day, 1 hr, 1 min, 1
	/// sec"; 7320 gives "2 hrs, 2 mins"; 0 gives an empty string.
	/// </summary>
	private string FormatSpan() {
		String S = String.Empty;
		int sec = (int) SpanLength;
		int t = (int)SpanLength / 86400;
		if (t > 0) {
			S = t + " day";
		}
		// A unit count above 1 is also above 0, so the plural "s" always follows a unit that was
		// appended.
		if (t>1) {
			S+="s";
		}
		sec -= (t*86400);
		t = sec / 3600;
		if (t > 0) {
			if (S!=String.Empty) {
				S+=", ";
			}
			S+= t + " hr";
		}
		if (t>1) {
			S+="s";
		}
		sec -= (t*3600);
		t = sec / 60;
		if (t > 0) {
			if (S!=String.Empty) {
				S+=", ";
			}
			S += t + " min";
		}
		if (t>1) {
			S+="s";
		}
		sec-= (t*60);
		if (sec>0) {
			if (S!=String.Empty) {
				S+=", ";
			}
			S += sec + " sec";
		}
		if (sec>1) {
			S+="s";
		}
		return S;
	}
	
	/// <summary>
	/// GUI - Add time to the current span length.
	/// </summary>
	/// <param name="t">Span time increment begin added in seconds.</param>
	public void AddSpanTime(string t) {
		// The button passes its increment as text, so a non-numeric value makes int.Parse throw
		// before anything changes.
		int i = int.Parse(t);
		SpanLength = SpanLength + i;
		SpeedIndicator.text = FormatSpan();
		SpanTotalLength.text = SpeedIndicator.text;
		// After the labels are updated, SpanLength is rounded down to a whole minute. For example,
		// 600 plus "120" gives 720, shown as "12 mins".
		if ((SpanLength % 60)!=0) {
			SpanLength-=SpanLength % 60;
		}
	}
	
	/// <summary>
	/// GUI - Deduct from the current span length.
	/// </summary>
	/// <param name="t">Span time to deduct in seconds.</param>
	public void DeductSpanTime(string t) {
		// "0" resets the span to 600 seconds. Any other amount is subtracted, clamped to at least
		// 60 and rounded down to a minute: 150 minus "120" gives 30, which is raised to 60.
		if (t=="0") {
			SpanLength=600;
		} else {
			int i = int.Parse(t);
			SpanLength = SpanLength - i;
			if (SpanLength<60) {
				SpanLength = 60;
			}
			if ((SpanLength % 60)!=0) {
				SpanLength-=SpanLength % 60;
			}
		}
		SpeedIndicator.text = FormatSpan();
		SpanTotalLength.text = SpeedIndicator.text;
	}

    /// <summary>
    /// GUI - Show the speed selector.
    /// </summary>
    public void SelectSpeed() {
        // The four "Playback in" entries exist only while the range scroller is visible, which
        // pushes the fixed speeds down four places. HandleMe undoes that shift, so both lists must
        // keep the same order.
        PopupUI.gameObject.SetActive(true);
        PopupUI.Items = new List<string>();
        if (TimeScroller.gameObject.activeSelf) {
            PopupUI.Items.Add("Playback in 15 sec.");
            PopupUI.Items.Add("Playback in 30 sec.");
            PopupUI.Items.Add("Playback in 1 min.");
            PopupUI.Items.Add("Playback in 2 mins.");
        }
        PopupUI.Items.Add("0.25x Speed");
        PopupUI.Items.Add("0.5x Speed");
        PopupUI.Items.Add("Normal");
        PopupUI.Items.Add("2x Speed");
        PopupUI.Items.Add("10x Speed");
        PopupUI.Items.Add("60x Speed (1s=1m)");
        PopupUI.Items.Add("100x Speed");
        PopupUI.Items.Add("600x Speed (1s=10m)");
        PopupUI.Items.Add("1000x Speed");
        PopupUI.Items.Add("3600x Speed (1s=1hr)");
        PopupUI.ClickHandler = HandleMe;
        // The handler is set before PopupAt so the popup's click goes to HandleMe.
        PopupUI.PopupAt(0,0,PopupListMenu.AppearOnSide.left,SpeedDisplay,"Select A Speed",'#');
    }

    public void ClearProfiles() {
        if (Profiles != null) {
            Profiles.Clear();
        }
    }

    /// <summary>
    /// Lists the profile names in Profiles order so that the clicked index maps straight back to a
    /// profile.
    /// </summary>
    public void ChooseContextA() {
        PopupUI.gameObject.SetActive(true);
        PopupUI.Items = new List<string>();
        foreach (Profile P in Profiles) {
            PopupUI.Items.Add(P.Name);
        }
        PopupUI.ClickHandler = ContextSelect;
        PopupUI.PopupAt(20,20,PopupListMenu.AppearOnSide.left,ProfileButton,"Choose Context",'#');
    }

    /// <summary>
    /// Same list as context A, but the click goes to ContextSelectB and the popup is placed
    /// relative to CompareProfileButton.
    /// </summary>
    public void ChooseContextB() {
        PopupUI.gameObject.SetActive(true);
        PopupUI.Items = new List<string>();
        foreach (Profile P in Profiles) {
            PopupUI.Items.Add(P.Name);
        }
        PopupUI.ClickHandler = ContextSelectB;
        PopupUI.PopupAt(800,-200,PopupListMenu.AppearOnSide.left,CompareProfileButton,"Choose Context",'#');
    }

    /// <summary>
    /// Skips the work when the button already shows this profile (label "&lt;Name&gt; Data"). On a
    /// change it sets the engine's primary context by profile ID and reconnects DSS to the
    /// profile's host and port.
    /// </summary>
    private void ContextSelect(int i, String s) {
        String N = Profiles[i].Name;
        Text T = ProfileButton.GetComponentInChildren<Text>();
        if (T.text!=(N+" Data")) {
            T.text = N + " Data";
            Debug.LogWarning("Context A Switched To "+N);
            ARDIPlaybackEngine.SetPrimaryContext(Profiles[i].ID);
            if (DSS == null) {
                DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
            }
            DSS.ChangeContext(Profiles[i].Host,(short)Profiles[i].Port);
        }
    }

    /// <summary>
    /// Switches the comparison context by profile ID. It then copies the engine's current
    /// comparison time into the panel texts, ComparisonBase and ComparisonTime. Because
    /// ComparisonTime is then no longer MinValue, Update shows a time instead of the "SELECT"
    /// prompt.
    /// </summary>
    private void ContextSelectB(int i, String s) {
        String N = Profiles[i].Name;
        Text T = CompareProfileButton.GetComponentInChildren<Text>();
        if (T.text!=(N+" Data")) {
            T.text = N + " Data";
            Debug.LogWarning("Comparison Context A Switched To "+N);
            ARDIPlaybackEngine.SetComparisonContext(Profiles[i].ID);
			ComparisonTimeText.text = ARDIPlaybackEngine.CurrentComparisonTime.ToString("HH:mm:ss");
			ComparisonTimeSubtitle.text = ARDIPlaybackEngine.CurrentComparisonTime.ToString("dd/MM/yyyy");				
			ComparisonBase = ARDIPlaybackEngine.CurrentComparisonTime;
			ComparisonTime = ComparisonBase;
        }
    }

    /// <summary>
    /// The entry order (instant, average, minimum, maximum) matches the index branches in
    /// HandleMeAgg.
    /// </summary>
    public void ShowAggFunction() {
        PopupUI.gameObject.SetActive(true);
        PopupUI.Items = new List<string>();
        PopupUI.Items.Add("None / Instant");
        PopupUI.Items.Add("Average");
        PopupUI.Items.Add("Minimum");
        PopupUI.Items.Add("Maximum");
        PopupUI.ClickHandler = HandleMeAgg;
        PopupUI.PopupAt(20,20,PopupListMenu.AppearOnSide.left,Aggregator,"Data Aggregation",'#');
    }


    /// <summary>
    /// Appends in call order; that order is the index order used by the context popups.
    /// </summary>
    public void AddProfile(String Name, int ID, int Port) {
        Profile N = new Profile();
        N.ID = ID;
        N.Name = Name;
        N.Port = Port;
        Profiles.Add(N);
    }

    /// <summary>
    /// With one profile or none there is nothing to switch between, so the context A button is
    /// hidden.
    /// </summary>
    public void ProfilesLoaded() {
        if (Profiles.Count<=1) {
            ProfileButton.SetActive(false);
        }
    }

    /// <summary>
    /// The index follows RangeButton's menu: 0 opens the recent-timeframe submenu, 1 switches the
    /// playback UI to event mode, and 2 toggles the span editor.
    /// </summary>
    public void RangeClickHandler(int i, string code) {
        if (i==0) {
            // The already-open popup is refilled in place, which replaces the range-type entries
            // with the recent timeframes.
            PopupUI.Items.Clear();
            PopupUI.Items.Add("Last 5 Minutes");
            PopupUI.Items.Add("Last Half Hour");
            PopupUI.Items.Add("Last Hour");
            PopupUI.Items.Add("Today");
            PopupUI.Items.Add("Last 24 Hours");
            PopupUI.Items.Add("Yesterday");
            PopupUI.Items.Add("This Week (From Monday)");
            PopupUI.Items.Add("This Week (7 Days)");
            PopupUI.ClickHandler = RecentRangeHandler;
            PopupUI.PopupAt(10,10,PopupListMenu.AppearOnSide.left,RangeControl,"Select Recent Range",'#');
        }
        if (i==1) {
            PlaybackUserInterface.ChangeMode("Event");
            UISet.ToggleTo("Playback");
        }
        if (i==2) {
            ShowSpanEditor();
        }
    }

    /// <summary>
    /// Each handled entry calls JumpTo with a window ending now, except "Yesterday". Which window
    /// is used depends on the index order built in RangeClickHandler.
    /// </summary>
    public void RecentRangeHandler(int i, string code) {
        switch(i) {
            case 0:
                //Last 5 Minutes
            JumpTo(DateTime.Now - TimeSpan.FromMinutes(5), DateTime.Now);
            break;

            case 1:
                //Last half hour
            JumpTo(DateTime.Now - TimeSpan.FromMinutes(30), DateTime.Now);
            break;

            case 2:
                //Last Hour
            JumpTo(DateTime.Now - TimeSpan.FromMinutes(60), DateTime.Now);
            break;

            case 3:
                //Today
            DateTime Z = DateTime.Now;
            JumpTo(new DateTime(Z.Year,Z.Month,Z.Day,0,0,0), DateTime.Now);
            break;

            case 4:
                //Last 24 Hours
            JumpTo(DateTime.Now- TimeSpan.FromDays(1), DateTime.Now);
            break;

            case 5:
                //Yesterday
            DateTime Y = DateTime.Now - TimeSpan.FromDays(1);
            JumpTo(new DateTime(Y.Year,Y.Month,Y.Day,0,0,0), new DateTime(Y.Year,Y.Month,Y.Day,23,59,59));
            break;
        }
    }
    

    /// <summary>
    /// GUI - Change the speed.
    /// </summary>
    /// <param name="i">Speed index.</param>
    /// <param name="code">Code.</param>
    public void HandleMe(int i, string code) {
        // NewVal starts at normal speed (1), so an index that matches no case leaves playback at
        // 1x.
        float NewVal = 1;
        bool FromRange = false;
        // In range mode, indices 0 to 3 choose how long the whole span should take to play. The
        // speed is the span divided by that time; for example, a 3600-second span in "1 min" gives
        // 3600/60 = 60x.
        if (TimeScroller.gameObject.activeSelf) {
            float Intended = 0;
            switch (i) {
                case 0:
                Intended = 15;
                break;

                case 1:
                Intended = 30;
                break;

                case 2:
                Intended = 60;
                break;

                case 3:
                Intended = 120;
                break;
            }
            if (Intended>0) {
                FromRange = true;
                NewVal = SpanLength / Intended;
            }                
            // The shift by 4 maps the fixed-speed entries back to 0..9 ("0.25x" is then 0). It
            // also runs after a duration was chosen, but FromRange then skips the second switch.
            i-=4;
        }
        if (FromRange==false) {
            switch (i) {
                case 0:
                NewVal = 0.25f;
                break;

                case 1:
                NewVal = 0.5f;
                break;

                case 2:
                NewVal = 1f;
                break;

                case 3:
                NewVal = 2f;
                break;

                case 4:
                NewVal = 10f;
                break;

                case 5:
                NewVal = 60f;
                break;

                case 6:
                NewVal = 100f;
                break;

                case 7:
                NewVal = 600f;
                break;

                case 8:
                NewVal = 1000f;
                break;

                case 9:
                NewVal = 3600f;
                break;
            }
        }
    // The new speed is applied only in instant or playback mode, and instant is switched to
    // playback; in range mode a choice has no effect.
    if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.instant || ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.playback) {
        ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.playback;
        SpeedUpButton.interactable = true;
        SlowDownButton.interactable = true;
        StopButton.interactable = true;
        PlayButton.sprite = PauseSprite;
        ARDIPlaybackEngine.PlaybackSpeed = NewVal;
        ARDIPlaybackEngine.SetPlaybackSpeed(NewVal);
            // Speeds above 500 show as "x600"; lower ones as, for example, "60x Speed".
            if (ARDIPlaybackEngine.PlaybackSpeed > 500) {
                SpeedIndicator.text = "x"+Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed);
            } else {
                SpeedIndicator.text = Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed)+"x Speed";
            }
        }
    }

    /// <summary>
    /// GUI - Change the aggregator.
    /// </summary>
    /// <param name="i">Aggregator index.</param>
    /// <param name="code">Code.</param>
    public void HandleMeAgg(int i, string code) {
        // Each index acts only when it changes the aggregator. Instant (0) clears the code, moves
        // the cursor back to CurrentDate and re-shows the playback control and scroller. The
        // others set "avg", "min" or "max", request the scroller's current range and hide the
        // playback control. DisplayModeBase receives the same code in every case.
        ARDIHistoryPlayback ARDI = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
        if (i==0) {
            if (ARDI.Aggregator!=string.Empty)
            {
                ARDI.Aggregator=string.Empty;
                ARDI.SetCursor(CurrentDate,true);
                Aggregator.GetComponentInChildren<Text>().text = "Instant";
                PlaybackControl.SetActive(true);
                TimeScroller.gameObject.SetActive(true);
                DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
                DMB.AggregatorUpdated(string.Empty);
            }
        } else if (i==1) {
            if (ARDI.Aggregator!="avg")
            {
                ARDI.Aggregator="avg";
                ARDI.SetRange(TimeScroller.MinRange,TimeScroller.MaxRange);
                Aggregator.GetComponentInChildren<Text>().text = "Average";
                PlaybackControl.SetActive(false);
                DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
                DMB.AggregatorUpdated("avg");
            }
        } else if (i==2) {
            if (ARDI.Aggregator!="min")
            {
                ARDI.Aggregator="min";
                ARDI.SetRange(TimeScroller.MinRange,TimeScroller.MaxRange);
                Aggregator.GetComponentInChildren<Text>().text = "Minimum";
                PlaybackControl.SetActive(false);
                DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
                DMB.AggregatorUpdated("min");
            }
        } else if (i==3) {
            if (ARDI.Aggregator!="max")
            {
                ARDI.Aggregator="max";
                ARDI.SetRange(TimeScroller.MinRange,TimeScroller.MaxRange);
                Aggregator.GetComponentInChildren<Text>().text = "Maximum";
                PlaybackControl.SetActive(false);
                DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
                DMB.AggregatorUpdated("max");
            }
        }
    }

    /// <summary>
    /// GUI - Show the range button.
    /// </summary>
    public void RangeButton() {
        // With no usable range (MinRange is MinValue or MaxValue, or the range is empty) the
        // button offers the range-type menu. Otherwise it clears the range: both ends go to
        // MinValue, any aggregation returns to instant, and the scroller and its "RangeOpen"
        // animation close.
        if (TimeScroller.MinRange==DateTime.MinValue||TimeScroller.MinRange==DateTime.MaxValue
            ||TimeScroller.MinRange==TimeScroller.MaxRange) {
            PopupUI.Items.Clear();
            PopupUI.Items.Add("Recent Timeframes");
            PopupUI.Items.Add("Events");
            PopupUI.Items.Add("Select a Span");
            PopupUI.ClickHandler = RangeClickHandler;
            PopupUI.PopupAt(10,10,PopupListMenu.AppearOnSide.left,RangeControl,"Select Range Type",'#');
        } else {
            TimeScroller.MinRange = DateTime.MinValue;
            TimeScroller.MaxRange = DateTime.MinValue;
            if (ARDIPlaybackEngine.Aggregator!=string.Empty) {
                ARDIPlaybackEngine.Aggregator = string.Empty;
                Aggregator.GetComponentInChildren<Text>().text = "Instant";
                ARDIPlaybackEngine.SetCursor(CurrentDate,true);
                DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
                DMB.AggregatorUpdated(string.Empty);
            }
            TimeScroller.gameObject.SetActive(false);
            LocalAnim.SetBool("RangeOpen",false);
        }
    }
	
	/// <summary>
	/// Shows the scroller over Start..End and moves CurrentDate to Start when it lies outside that
	/// window, whichever side it falls on. Setting a range also returns the engine to instant
	/// (non-aggregated) values.
	/// </summary>
	public void SetRange(DateTime Start, DateTime End) {
        TimeScroller.gameObject.SetActive(true);
		if (CurrentDate < Start) {
			CurrentDate = Start;
		}
		if (CurrentDate>End) {
			CurrentDate = Start;
		}
		TimeScroller.MinRange = Start;
		TimeScroller.MaxRange = End;
        FreezeRange = true;
        LocalAnim.SetBool("RangeOpen",true);
        SpanTextA.text = "<b>"+TimeScroller.MinRange.ToString("hh:mm")+"</b> "+TimeScroller.MinRange.ToString("dd/MM/yyyy");
        SpanTextB.text = "<b>"+TimeScroller.MaxRange.ToString("hh:mm")+"</b> "+TimeScroller.MaxRange.ToString("dd/MM/yyyy");
				ARDIHistoryPlayback ARDI = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
				ARDI.Aggregator = string.Empty;
				Aggregator.GetComponentInChildren<Text>().text = "Instant";
	}

	private bool ComparisonPending = false;
    public Text ComparisonTimeText;
    public Text ComparisonTimeSubtitle;
    public PopupListMenu PopupList;
    public GameObject YearButton;
    public GameObject MonthButton;

    /// <summary>
    /// GUI - Toggle the A-to-B comparison control.
    /// </summary>
    public void CompareButton() {
        // Toggles the A-to-B comparison using the "ComparisonOpen" animator flag. Closing reads
        // the live status before DisableComparison. A live session releases the history stream and
        // unpauses DSS; a historical one fetches the main instant again. Opening resets
        // ComparisonTime to MinValue so Update prompts for a B date.
        Animator Anim = gameObject.GetComponent<Animator>();
        if (Anim.GetBool("ComparisonOpen")) {
			Anim.SetBool("ComparisonOpen",false);
            SpeedIndicator.text = "Paused";
            bool WasLive = false;
            if (ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.live || ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.livecomparison) {
                WasLive = true;
            }
			ARDIPlaybackEngine.DisableComparison();
            if (WasLive==false) {
                ARDIPlaybackEngine.FetchInstant();
            } else {
                DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                DSS.ReleaseHistoryStream(true);
                DSS.Unpause();
            }
            SpeedUpButton.interactable = false;
            SlowDownButton.interactable = false;
            StopButton.interactable = true;        
        } else {
			ComparisonTime = DateTime.MinValue;
			Anim.SetBool("ComparisonOpen",true);
			ComparisonPending = true;
			if (ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.live) {
				ComparisonTimeText.text = "SELECT";
				ComparisonTimeSubtitle.text = "DATE/TIME";				
			}
        }        
    }
	
    /// <summary>
    /// GUI - Show month list.
    /// </summary>
    public void ShowMonthList() {
        // The list position is month minus one, which SubmitMonth relies on when it computes i+1.
        PopupList.Items.Clear();
        PopupList.Items.Add("January");
        PopupList.Items.Add("Feburary");
        PopupList.Items.Add("March");
        PopupList.Items.Add("April");
        PopupList.Items.Add("May");
        PopupList.Items.Add("June");
        PopupList.Items.Add("July");
        PopupList.Items.Add("August");
        PopupList.Items.Add("September");
        PopupList.Items.Add("October");
        PopupList.Items.Add("November");
        PopupList.Items.Add("December");			
        PopupList.ClickHandler = SubmitMonth;
        PopupList.PopupAt(5,5,PopupListMenu.AppearOnSide.left,MonthButton,"Select Month",'#');
    }

    /// <summary>
    /// GUI - Show year list.
    /// </summary>
    public void ShowYearList() {
        PopupList.Items.Clear();
        // Eleven entries, from the current year back ten years, newest first; SubmitYear parses
        // the entry's text, not its index.
        for (int i = DateTime.Now.Year; i >= DateTime.Now.Year-10; i--) 
            PopupList.Items.Add(i.ToString());
        PopupList.ClickHandler = SubmitYear;
        PopupList.PopupAt(5,5,PopupListMenu.AppearOnSide.left,YearButton,"Select Year",'#');
    }

    /// <summary>
    /// GUI - Submits the year.
    /// </summary>
    /// <param name="i">The selected year.</param>
    /// <param name="S">S.</param>
    private void SubmitYear(int i, String S) {
        // Rebuilds CurrentDate in the chosen year with seconds set to zero. If that day does not
        // exist in the year (29 Feb into a non-leap year), the constructor throws and the day is
        // lowered by one per retry: 29 Feb 2024 to 2023 lands on 28 Feb. After four failed
        // attempts, or if the text does not parse, it logs an error and leaves CurrentDate
        // unchanged.
        Debug.Log("Submitting Year "+S);

        Text T = YearButton.GetComponent<Text>();
        T.text = S;
        int Day=0;
        bool Failed = true;
        while (Failed) {
            Failed = false;
            try {
                CurrentDate = new DateTime(int.Parse(S), CurrentDate.Month, CurrentDate.Day - Day, CurrentDate.Hour, CurrentDate.Minute, 0);
            } catch (Exception) {
                Failed = true;
                Day++;
            }
            if (Day>3) {
                break;
            }
        }
        if (Failed) {
            Debug.LogError("Unable To Process Date!");
            return;
        }
        ShowDate(CurrentDate);
    }

    /// <summary>
    /// GUI - Submits the month.
    /// </summary>
    /// <param name="i">The selected month (zero-index aligned).</param>
    /// <param name="S">S.</param>
    private void SubmitMonth(int i, String S) {
        // The day is capped to the new month's length and seconds are set to zero; for example, 31
        // Jan with "February" in 2023 becomes 28 Feb.
        Text T = MonthButton.GetComponent<Text>();
        T.text = S;
        CurrentDate = new DateTime(CurrentDate.Year, i+1, Math.Min(CurrentDate.Day, DateTime.DaysInMonth(CurrentDate.Year, i+1)), CurrentDate.Hour, CurrentDate.Minute, 0);
        ShowDate(CurrentDate);
    }

    /// <summary>
    /// GUI - Commit the current range to memory (e.g. present into the past/live playback).
    /// </summary>
    public void CommitRange() {
        // Stores the span as the committed length, which also stops ShowSpanEditor from falling
        // back to RangeButton.
        CommittedSpanLength = (int) SpanLength;

        if (DSS.Stat!=DynamicServerSource.Status.Disconnected&&
            DSS.Stat==DynamicServerSource.Status.Error) {
            JumpTo(DateTime.Now- TimeSpan.FromSeconds(CommittedSpanLength), DateTime.Now);
			DSS.Pause();
        } else if ((CurrentDate + TimeSpan.FromSeconds(CommittedSpanLength)) > DateTime.Now) {
            JumpTo(DateTime.Now- TimeSpan.FromSeconds(CommittedSpanLength), DateTime.Now);
        } else {
            JumpTo(CurrentDate, (CurrentDate + TimeSpan.FromSeconds(CommittedSpanLength)));
        }
        // These steps come after JumpTo because JumpTo disables the step buttons and resets the
        // speed; they then leave the engine in instant mode with the buttons re-enabled and the
        // span shown as text.
        ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
        ARDIPlaybackEngine.PlaybackSpeed = 0;
        SpeedIndicator.text = FormatSpan();
        SpeedUpButton.interactable = true;
        SlowDownButton.interactable = true;
        StopButton.interactable = true;
        SpanEditor.SetActive(false);
    		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
    		DMB.DataChanged();
    }

    /// <summary>
    /// GUI - Show the calendar for a current date.
    /// </summary>
    /// <param name="Tm">DateTime object for reference month..</param>
    private void ShowDate(DateTime Tm) {
        // Rebuilds the calendar for Tm's month. The grid is found by name: children "Row1".."Row6"
        // of CalendarBase, each holding Text cells "CAL1".."CAL7", with Monday in column 1. An
        // unset CurrentDate (MinValue) is first replaced by now, and Tm with it.
        if (CurrentDate==DateTime.MinValue) {
            CurrentDate = DateTime.Now;
            Tm = CurrentDate;
        }
        Debug.Log("Preparing Calendar for "+Tm.ToString("dd/MM/yyyy HH:mm"));
        
        //Move to the first day in the month.
        DateTime FirstDayOfMonth = new DateTime(Tm.Year, Tm.Month, 1, Tm.Hour, Tm.Minute, Tm.Second);
        // December wraps to January of the next year, so the month's last day can be found as the
        // next month's first day minus one.
        int NextMonth = Tm.Month + 1;
        int NextMonthYear = Tm.Year;
        if (NextMonth>12) {
            NextMonth = 1;
            NextMonthYear++;
        }
        DateTime LastDayOfMonth = new DateTime(NextMonthYear,NextMonth,1);
        LastDayOfMonth = LastDayOfMonth.AddDays(-1);

        // Index 0 is unused, so a month number indexes the name directly.
        String[] Months = new String[13];
        Months[0] = String.Empty;
        Months[1] = "January";
        Months[2] = "Feburary";
        Months[3] = "March";
        Months[4] = "April";
        Months[5] = "May";
        Months[6] = "June";
        Months[7] = "July";
        Months[8] = "August";
        Months[9] = "September";
        Months[10] = "October";
        Months[11] = "November";
        Months[12] = "December";

        Text T;
        T = YearButton.GetComponent<Text>();
        T.text = FirstDayOfMonth.Year.ToString();
        T = MonthButton.GetComponent<Text>();
        T.text = Months[FirstDayOfMonth.Month];
        int Days;

        // Both dates are at midnight, so this is the month length minus one, which the day loop's
        // "<=" makes up for; February 2023 gives 27, and the loop fills 28 cells.
        Days = (int) LastDayOfMonth.Subtract(FirstDayOfMonth.Date).TotalDays;
        
        // Only the minute is zero-padded; 9:05 shows as "9:05".
        if (FirstDayOfMonth.Minute<10) {
            TimeText.text = FirstDayOfMonth.Hour + ":0" + FirstDayOfMonth.Minute;
        } else {
            TimeText.text = FirstDayOfMonth.Hour + ":" + FirstDayOfMonth.Minute;
        }

        DayOfWeek DOW = FirstDayOfMonth.DayOfWeek;

        // Every day cell is hidden first, so cells from a previous month do not linger where this
        // month has none.
        for (int i = 0; i < CalendarBase.transform.childCount; i++) {
            Transform Sub = CalendarBase.transform.GetChild(i);
            for (int j = 0; j < Sub.childCount; j++) {
                Sub.GetChild(j).gameObject.SetActive(false);
            }
        }

        // Columns count from Monday, which is 0 by default; Sunday is 6.
        int Start = 0;
        switch (DOW) {
            case DayOfWeek.Tuesday:
            Start = 1;
            break;
            case DayOfWeek.Wednesday:
            Start = 2;
            break;
            case DayOfWeek.Thursday:
            Start = 3;
            break;
            case DayOfWeek.Friday:
            Start = 4;
            break;
            case DayOfWeek.Saturday:
            Start = 5;
            break;
            case DayOfWeek.Sunday:
            Start = 6;
            break;
        }
        // The column starts one early because the loop increments it before placing each day.
        int Col = Start-1;
        int Row = 1;
        for (int i = 0; i <= Days; i++) {
            Col++;
            if (Col>=7) {
                Row++;
                Col=0;
                // A month that needs a sixth row shows Row6 and spreads Rows 1 to 5 evenly from
                // Row1's height towards Row6. Row k goes to Row1.y + (k-1)/5 of the gap, so Row5
                // sits one step above Row6. Row1 and Row6 keep their positions, so later months
                // repeat the same layout.
                if (Row==6) {
                    float OldY = 0;
                    float NewY = 0;
                    for (int k = 0; k < CalendarBase.transform.childCount; k++) {
                        Transform T3 = CalendarBase.transform.GetChild(k);
                        if (T3.gameObject.name=="Row1") {
                            Vector3 V = T3.gameObject.GetComponent<RectTransform>().localPosition;
                            OldY = V.y;
                        }
                        if (T3.gameObject.name=="Row6") {
                            Vector3 V = T3.gameObject.GetComponent<RectTransform>().localPosition;
                            NewY = V.y;
                            T3.gameObject.SetActive(true);
                        }
                    }
                    float Dy = NewY - OldY;
                    float MoveBy = Dy / 5;
                    for (int k = 1; k < 6; k++) {
                        for (int j = 0; j < CalendarBase.transform.childCount; j++) {
                            Transform T3 = CalendarBase.transform.GetChild(j);
                            if (T3.gameObject.name=="Row"+k) {
                                T3.localPosition = new Vector3(T3.localPosition.x, OldY + ((k-1) * MoveBy), T3.localPosition.z);
                            }
                        }
                    }
                }
            }
            bool OK = false;
            DateTime D2 = Tm;
            // The slider counts 10-minute steps since midnight of Tm; 13:30 gives 48600/600 = 81.
            TimeSlider.value = Mathf.Abs((float)(D2 - new DateTime(D2.Year,D2.Month,D2.Day,0,0,0)).TotalSeconds / 600);
            DateTime Today = DateTime.Now;
            for (int j = 0; j < CalendarBase.transform.childCount; j++) {
                Transform T2 = CalendarBase.transform.GetChild(j);
                if (T2.gameObject.name=="Row"+Row) {
                    for (int k = 0; k < T2.childCount; k++) {
                        if (T2.GetChild(k).gameObject.name==("CAL" + (Col + 1))) {
                            T = T2.GetChild(k).gameObject.GetComponent<Text>();
                            T.text = (i + 1).ToString();
                            if (T.text.Length==1) {
                                T.text = "0" + (i + 1);
                            }
                            T.gameObject.SetActive(true);
                            OK = true;
							// Cells default to dark grey. Today's date is red, and the day of Tm
							// is blue, which wins because it is assigned last.
							T.color = new Color(0f,0f,0f,0.8f);
							if (Tm.Year==Today.Year&&Tm.Month==Today.Month&&Today.Day==(i+1)) {
								T.color = new Color(0.8f,0.1f,0.1f,1f);
							}
							if (Tm.Day == (i+1)) {
								T.color = new Color(0.1f,0.1f,0.8f,1f);
							}
                            // DateButton and Button are added once per cell. The click listener is
                            // attached only when this code creates the Button, so redrawing the
                            // calendar does not stack listeners.
                            DateButton DB = T.gameObject.GetComponent<DateButton>();
                            if (DB==null) {
                                DB = T.gameObject.AddComponent<DateButton>();
                            }
                            Button B =  T.gameObject.GetComponent<Button>();
                            if (B==null) {
                                B = T.gameObject.AddComponent<Button>();
                                B.onClick.AddListener(DB.SaveThisDate);
                            }
                            DB.TimeControl = this;
                        }
                    }
                }
            }
            if (!OK) {
                Debug.LogWarning("Unable To Find Row "+Row + " Column "+(Col+1));
            }
        }
    }

    /// <summary>
    /// GUI - Set the day of the calendar.
    /// </summary>
    /// <param name="S">The day number.</param>
    public void SetDay(String S) {
        // The day comes in as text (for example "07"); a day the current month lacks makes the
        // DateTime constructor throw.
        int D = int.Parse(S);
        CurrentDate = new DateTime(CurrentDate.Year,CurrentDate.Month,D,CurrentDate.Hour,CurrentDate.Minute,0);
        ShowDate(CurrentDate);
    }

    /// <summary>
    /// These three texts serve both as the time display and as the values ApplyTime parses; the
    /// keypad writes into them directly.
    /// </summary>
    public Text Hours, Minutes, Seconds;

    /// <summary>
    /// Set the time object.
    /// </summary>
    /// <param name="Hour">Hour.</param>
    /// <param name="Minute">Minute.</param>
    /// <param name="Second">Second.</param>
    public void SetTime(int Hour, int Minute, int Second) {
	// An hour of 24 becomes 0 on the same date, not the next day. The hour is left unpadded, while
	// minutes and seconds get a leading zero.
	if (Hour==24)
	    {Hour=0;}
        Hours.text = Hour.ToString();

        Minutes.text = Minute.ToString();
        if (Minute < 10) {
            Minutes.text = "0" + Minutes.text;
        }
        Seconds.text = Second.ToString();
        if (Second < 10) {
            Seconds.text = "0" + Seconds.text;
        }
        CurrentDate = new DateTime(CurrentDate.Year, CurrentDate.Month, CurrentDate.Day, Hour, Minute, Second);
        ARDIPlaybackEngine.CompareFromName = String.Empty;
    }
    
    /// <summary>
    /// Apply the Hour/Minute/Second object variables to the current date object.
    /// </summary>
    private void ApplyTime() {
        // Parses whatever the keypad left in the texts; non-numeric text throws in int.Parse, and
        // out-of-range values throw in SetTime's DateTime constructor.
        int H = int.Parse(Hours.text);
        int M = int.Parse(Minutes.text);
        int S = int.Parse(Seconds.text);
        SetTime(H,M,S);
    }

    /// <summary>
    /// GUI - Display the time editor.
    /// </summary>
    public void ShowTimeEditor() {
        // Toggles the main time editor. Opening it restores the home position recorded by the
        // comparison editor, draws the calendar for ComparisonBase while a comparison edit is
        // pending (otherwise for CurrentDate), and registers the panel with UIPanel when one is
        // assigned.
        RangeTimeEditor = false;
        if (!TimeEditor.activeSelf) {
            if (TimeEditorBase!=Vector3.zero) {
                TimeEditor.transform.position = TimeEditorBase;
            }
            if (ComparisonEditing) {
                ShowDate(ComparisonBase);
            } else {
                ShowDate(CurrentDate);
            }
            TimeEditor.SetActive(true);
			if (UIPanel!=null) {
				UIPanel.PopUpListParent = TimeEditorPanel.transform.parent;
				UIPanel.SetPopupItem(TimeEditorPanel);
			}
        } else {
			if (UIPanel!=null) {
				UIPanel.RemovePopup();
			}
            TimeEditor.SetActive(false);
        }
    }

    /// <summary>
    /// GUI - Display the time editor for hte time-range initialisation.
    /// </summary>
    public void ShowTimeEditorForRange() {
        // Same toggle as ShowTimeEditor, but it marks a range edit and does not redraw the
        // calendar before showing it.
        RangeTimeEditor = true;
        if (!TimeEditor.activeSelf) {
            if (TimeEditorBase!=Vector3.zero) {
                TimeEditor.transform.position = TimeEditorBase;
            }
            TimeEditor.SetActive(true);			
			if (UIPanel!=null) {
				UIPanel.PopUpListParent = TimeEditorPanel.transform.parent;
				UIPanel.SetPopupItem(TimeEditorPanel);
			}
        } else {
			if (UIPanel!=null) {
				UIPanel.RemovePopup();
			}
			TimeEditor.SetActive(false);
		}
    }

    /// <summary>
    /// GUI - Display the time editor (used for setting the B-point in the A-to-B comparison).
    /// </summary>
    public void ShowTimeEditorForComparison() {
        // Opens the editor for the comparison B-point. The editor's position is recorded the first
        // time it is opened and restored on every opening, so the 60-unit downward shift does not
        // build up. The calendar starts from the engine's comparison time, or from CurrentDate
        // when none is set.
        if (!TimeEditor.activeSelf) {
            if (TimeEditorBase == Vector3.zero) {
                TimeEditorBase = TimeEditor.transform.position;
            }
            TimeEditor.transform.position = TimeEditorBase;
            ComparisonEditing = true;
            ComparisonBase = ARDIPlaybackEngine.ComparisonTime;
			if (ARDIPlaybackEngine.ComparisonTime == DateTime.MinValue) {
				ComparisonBase = CurrentDate;
			}
            ShowDate(ComparisonBase);
            Debug.LogWarning("Editing Comparisong Date");
	    TimeEditor.SetActive(true);
            TimeEditor.transform.Translate(0,-60,0);
        } else {
            ComparisonEditing = false;
            TimeEditor.SetActive(false);
        }
    }

    /// <summary>
    /// GUI - Cancel the time-editor operation.
    /// </summary>
    public void CancelTimeEditor() {
        // Closes the editor, disables the historian, hides playback and range controls, returns
        // any aggregation to instant and releases the DSS history stream. Clearing
        // ComparisonEditing makes the next editor opening edit the main cursor.
        TimeEditor.SetActive(false);			
		ARDIPlaybackEngine.DisableHistorian();
		PlaybackControl.SetActive(false);
		Animator L = gameObject.GetComponent<Animator>();
		L.SetBool("RangeOpen", false);
		if (ARDIPlaybackEngine.Aggregator!=string.Empty) {
			ARDIPlaybackEngine.Aggregator = string.Empty;
			Aggregator.GetComponentInChildren<Text>().text = "Instant";
			ARDIPlaybackEngine.SetCursor(CurrentDate,true);
			DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
				DMB.AggregatorUpdated(string.Empty);
		}
        ComparisonEditing = false;
		DSS.ReleaseHistoryStream(true);
    }

    /// <summary>
    /// Vector3.zero means the editor's home position has not been recorded yet.
    /// </summary>
    private Vector3 TimeEditorBase = Vector3.zero;
	private bool ComparisonEditing = false;
    private bool RangeTimeEditor = false;
    public Button SpeedUpButton;
    public Button SlowDownButton;
    public Button StopButton;
    public Slider TimeSlider;
    private DateTime WorkingEndDate;
    public GameObject SpanEditor;
    public Text SpanTotalLength;
    /// <summary>
    /// Speed that Play resumes with; Play saves it on pause and Stop resets it to 1.
    /// </summary>
    private float PauseSpeed = 1f;

    /// <summary>
    /// GUI - Commit the time from the time editor.
    /// </summary>
    public void CommitTime() {
        // An open keypad is applied first so that digits typed but not confirmed reach CurrentDate
        // before it is used.
        if (Keypad.activeSelf) {
            ApplyTime();
            Keypad.SetActive(false);
        }

        // The main cursor enables the historian and moves it to CurrentDate in instant mode at
        // speed 0.
        if (ComparisonEditing == false) {
            TimeEditor.SetActive(false);
            ARDIPlaybackEngine.EnableHistorian();
            ARDIPlaybackEngine.PlaybackSpeed = 0;
            ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
            ARDIPlaybackEngine.SetCursor(CurrentDate, true);
            SpeedIndicator.text = "Paused";
            ARDIPlaybackEngine.CompareFromName = string.Empty;
        } else {
            // For a comparison edit, the time in CurrentDate becomes both the comparison time and
            // the start point that MovePointer offsets from.
            ComparisonTime = CurrentDate;
            ComparisonStartPoint = CurrentDate;
            ARDIPlaybackEngine.EnableComparison(ComparisonContext, ComparisonTime);
            ARDIPlaybackEngine.PlaybackSpeed = 0;
            ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
            ComparisonTimeText.text = CurrentDate.ToString("dd/MM/yyyy HH:mm");
            CurrentDate = ComparisonBase;
            TimeEditor.SetActive(false);
            SpeedIndicator.text = "Paused";
            ARDIPlaybackEngine.CompareToName = string.Empty;
        }
        TimeScroller.Reset();
        // Cleared so the next time-editor session edits the main cursor unless the comparison
        // editor is opened again.
        ComparisonEditing = false;
    }

    /// <summary>
    /// GUI - Show the list of profiles (PC in UI).
    /// </summary>
    public void ShowProfileList() {
    }

	public void StartComparison() {
	}

	/// <summary>
	/// Scrubbing moves the main cursor to D and pauses in instant mode. The comparison time moves
	/// by the same offset from the range start: with the range starting at 10:00, a start point of
	/// 08:00 and D at 10:15, the comparison fetch is at 08:15.
	/// </summary>
	public void MovePointer(DateTime D) {
		CurrentDate = D;
		ARDIPlaybackEngine.Pause();
        ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
		ARDIPlaybackEngine.SetPlaybackSpeed(0);
		ARDIPlaybackEngine.CurrentViewTime = D;
        ARDIPlaybackEngine.SetComparisonTime(ComparisonStartPoint.AddSeconds((D-TimeScroller.MinRange).TotalSeconds));
		ARDIPlaybackEngine.FetchInstant();
        SpeedUpButton.interactable = false;
        SlowDownButton.interactable = false;
        StopButton.interactable = false;
	}

    /// <summary>
    /// GUI - Stop playback (do not display speed anymore).
    /// </summary>
    public void Stop() {
        // Resetting PauseSpeed makes the next Play start at 1x.
        ARDIPlaybackEngine.Pause();
        SpeedIndicator.text = "Paused";
        SpeedUpButton.interactable = false;
        SlowDownButton.interactable = false;
        StopButton.interactable = false;
        PauseSpeed = 1;
    }

    /// <summary>
    /// GUI - Play (or pause/resume) playback mode.
    /// </summary>
    public void Play() {
        // From instant mode, starts playback at PauseSpeed. Otherwise it stores the current speed
        // and pauses. If no range is shown, it then opens a window of five times the speed in
        // seconds on each side of the view time; at 60x that is ±300 seconds.
        if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.instant) {
            ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.playback;
            ARDIPlaybackEngine.PlaybackSpeed = PauseSpeed;
            if (ARDIPlaybackEngine.PlaybackSpeed > 500) {
                SpeedIndicator.text = "x"+Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed);
            } else {
                SpeedIndicator.text = Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed)+"x Speed";
            }
            SpeedUpButton.interactable = true;
            SlowDownButton.interactable = true;
            StopButton.interactable = true;
        } else {
            PauseSpeed = ARDIPlaybackEngine.PlaybackSpeed;
            ARDIPlaybackEngine.Pause();
            SpeedIndicator.text = "Paused";
            SpeedUpButton.interactable = false;
            SlowDownButton.interactable = false;
            StopButton.interactable = false;
			if (TimeScroller.gameObject.activeSelf==false) {
				TimeSpan TS = TimeSpan.FromSeconds(PauseSpeed * 5);
				DateTime Anchor = ARDIPlaybackEngine.CurrentViewTime;
				SetRange(Anchor-TS,Anchor+TS);
			}
        }
    }

    /// <summary>
    /// GUI - Show the time keypad (in other words - the mobile-like screen which shows the hours:mins:secs control).
    /// </summary>
    /// <param name="Start">Default everything to this target.</param>
    public void ShowTimeKeypad(String Start = "") {
        // Opens the keypad and snapshots the three texts for Cancel. typestage counts digits
        // entered: 0-1 hours, 2-3 minutes, 4-5 seconds. Start picks the field to begin with (shown
        // in magenta); any other value keeps the previous typestage. At stage 0 every key is
        // enabled; otherwise keys 6-9 and 10-12 are disabled for a first minute or second digit.
        Keypad.SetActive(true);
        Hours.GetComponent<Text>().color = Color.black;
        Minutes.GetComponent<Text>().color = Color.black;
        Seconds.GetComponent<Text>().color = Color.black;
        
        KeypadHours = Hours.text;
        KeypadMinutes = Minutes.text;
        KeypadSeconds = Seconds.text;
        
        if (Start == string.Empty) {
            typestage = 0;
            Hours.GetComponent<Text>().color = Color.magenta;
        }
        if (Start == "Minute") {
            typestage = 2;
            Minutes.GetComponent<Text>().color = Color.magenta;
        }
        if (Start == "Second") {
            typestage = 4;
            Seconds.GetComponent<Text>().color = Color.magenta;
        }

        if (typestage == 0) {
            
            // Each Text under the keypad is treated as a key label whose parent holds the Button.
            Text[] T = Keypad.GetComponentsInChildren<Text>();
            foreach (Text TXT in T) {
                TXT.transform.parent.gameObject.GetComponent<Button>().interactable = true;
            }
        } else {
            GetKeypadButton("6").GetComponent<Button>().interactable = false;
            GetKeypadButton("7").GetComponent<Button>().interactable = false;
            GetKeypadButton("8").GetComponent<Button>().interactable = false;
            GetKeypadButton("9").GetComponent<Button>().interactable = false;
            GetKeypadButton("10").GetComponent<Button>().interactable = false;
            GetKeypadButton("11").GetComponent<Button>().interactable = false;
            GetKeypadButton("12").GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// Returns the parent of the first active Text whose label equals S, or null. The callers use
    /// the result without a null check, so every label they ask for must exist on an active key.
    /// </summary>
    private GameObject GetKeypadButton(String S) {
        Text[] T = Keypad.GetComponentsInChildren<Text>();
        foreach (Text TXT in T) {
            if (TXT.text==S) {
                return TXT.gameObject.transform.parent.gameObject;
            }
        }
        return null;
    }

    private int typestage = 0;
    private String KeypadHours = String.Empty;
    private String KeypadMinutes = String.Empty;
    private String KeypadSeconds = String.Empty;

    public GameObject Keypad;

    /// <summary>
    /// GUI - Keypad button response.
    /// </summary>
    /// <param name="S">Value of button as a key or OK.</param>
    public void TimeKeypadClick(String S) {
        // "OK" applies whatever has been typed so far; "Cancel" restores the snapshot taken when
        // the keypad opened.
        if (S == "OK") {
            Hours.GetComponent<Text>().color = Color.black;
            Minutes.GetComponent<Text>().color = Color.black;
            Seconds.GetComponent<Text>().color = Color.black;
            ApplyTime();
            Keypad.SetActive(false);
            return;
        }

        if (S == "Cancel") {
            Hours.text = KeypadHours;
            Minutes.text = KeypadMinutes;
            Seconds.text = KeypadSeconds;
            Keypad.SetActive(false);
            return;
        }

        // First hour digit. The keys "00", "10", "11" and "12", and single digits 3 to 9, complete
        // the hour and move on to minutes. Digits 0 to 2 wait for a second digit. The 10 to 12
        // keys are then disabled.
        if (typestage == 0) {
            if (S == "00" || S == "10" || S == "11" || S == "12") {
                Hours.text = S;
                typestage += 2;

                GetKeypadButton("6").GetComponent<Button>().interactable = false;
                GetKeypadButton("7").GetComponent<Button>().interactable = false;
                GetKeypadButton("8").GetComponent<Button>().interactable = false;
                GetKeypadButton("9").GetComponent<Button>().interactable = false;
                Hours.GetComponent<Text>().color = Color.black;
                Minutes.GetComponent<Text>().color = Color.magenta;
            } else {
                Hours.text = S;
                if (S != "0" && S != "1" && S != "2") {
                    typestage += 2;

                    GetKeypadButton("6").GetComponent<Button>().interactable = false;
                    GetKeypadButton("7").GetComponent<Button>().interactable = false;
                    GetKeypadButton("8").GetComponent<Button>().interactable = false;
                    GetKeypadButton("9").GetComponent<Button>().interactable = false;
                    Hours.GetComponent<Text>().color = Color.black;
                    Minutes.GetComponent<Text>().color = Color.magenta;
                } else {
                    typestage++;
                }
            }

            GetKeypadButton("10").GetComponent<Button>().interactable = false;
            GetKeypadButton("11").GetComponent<Button>().interactable = false;
            GetKeypadButton("12").GetComponent<Button>().interactable = false;
            return;
        }

        // After the hour's first entry, the 10 to 12 keys are ignored.
        if (S=="10"||S=="11"||S=="12") {
            return;
        }

        if (typestage==1)
        {
            // After a leading 2, digits 5 to 9 are rejected, so the hour reaches at most 24, which
            // SetTime maps to 0. "00" is appended as a single zero, so "1" then "00" gives "10".
            if (Hours.text == "2" && (S=="5"||S=="6"||S=="7"||S=="8"||S=="9")) {
                return;
            }
            if (S == "00") {
                S = "0";
            }
            Hours.text += S;
            typestage++;
            Hours.GetComponent<Text>().color = Color.black;
            Minutes.GetComponent<Text>().color = Color.magenta;
            return;
        }

        // The first minute digit is limited to 0-5. "00" fills the minutes and jumps straight to
        // seconds; a single digit re-enables 6 to 9 for the second digit.
        if (typestage==2) {
            if (S=="6"||S=="7"||S=="8"||S=="9") {
                return;
            }

            Minutes.text = S;

            if (S.Length>1) {
                typestage+=2;
                Minutes.GetComponent<Text>().color = Color.black;
                Seconds.GetComponent<Text>().color = Color.magenta;
            } else {
                typestage++;

                GetKeypadButton("6").GetComponent<Button>().interactable = true;
                GetKeypadButton("7").GetComponent<Button>().interactable = true;
                GetKeypadButton("8").GetComponent<Button>().interactable = true;
                GetKeypadButton("9").GetComponent<Button>().interactable = true;
            }
            return;
        }
        
        // The second minute digit completes the minutes; 6 to 9 are disabled again for the first
        // seconds digit.
        if (typestage==3)
        {
            if (S == "00") {
                S = "0";
            }
            Minutes.text += S;
            typestage++;
            Minutes.GetComponent<Text>().color = Color.black;
            Seconds.GetComponent<Text>().color = Color.magenta;

            GetKeypadButton("6").GetComponent<Button>().interactable = false;
            GetKeypadButton("7").GetComponent<Button>().interactable = false;
            GetKeypadButton("8").GetComponent<Button>().interactable = false;
            GetKeypadButton("9").GetComponent<Button>().interactable = false;
            return;
        }

        // Seconds follow the same rule; "00" completes them at once and applies the time.
        if (typestage==4) {
            if (S=="6"||S=="7"||S=="8"||S=="9") {
                return;
            }

            Seconds.text = S;

            if (S.Length>1) {
                Hours.GetComponent<Text>().color = Color.black;
                Minutes.GetComponent<Text>().color = Color.black;
                Seconds.GetComponent<Text>().color = Color.black;
                Keypad.SetActive(false);
                ApplyTime();   
            } else {
                typestage++;

                GetKeypadButton("6").GetComponent<Button>().interactable = true;
                GetKeypadButton("7").GetComponent<Button>().interactable = true;
                GetKeypadButton("8").GetComponent<Button>().interactable = true;
                GetKeypadButton("9").GetComponent<Button>().interactable = true;
            }
            return;
        }

        // The second seconds digit pushes typestage past 5, so the block below closes the keypad
        // and applies the time.
        if (typestage==5) {
            if (S == "00") {
                S = "0";
            }
            Seconds.text += S;
            typestage++;
        }

        if (typestage>5) {
            Hours.GetComponent<Text>().color = Color.black;
            Minutes.GetComponent<Text>().color = Color.black;
            Seconds.GetComponent<Text>().color = Color.black;
            Keypad.SetActive(false);
            ApplyTime();            
        }
    }

    /// <summary>
    /// GUI - Increase the playback speed or fast-forward the historian cursor.
    /// </summary>
    public void SpeedUp() {
        // In range mode, moves the cursor forward one span and fetches its average. Otherwise it
        // doubles the speed: 60x becomes 120x ("120x Speed"), and 480x becomes 960x ("x960").
        if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.range) {
            CurrentDate = CurrentDate.AddSeconds(SpanLength);
            ARDIPlaybackEngine.CurrentViewTime = CurrentDate;
            ARDIPlaybackEngine.FetchSpan((int) SpanLength, ARDIHistoryPlayback.RangeType.avg);
        } else {
            ARDIPlaybackEngine.SetPlaybackSpeed(ARDIPlaybackEngine.PlaybackSpeed * 2);
            if (ARDIPlaybackEngine.PlaybackSpeed > 500) {
                SpeedIndicator.text = "x"+Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed);
            } else {
                SpeedIndicator.text = Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed) + "x Speed";
            }
        }		
	}

    /// <summary>
    /// GUI - Decrease the playback speed or rewind the historian cursor.
    /// </summary>
    public void SlowDown() {
        // The mirror of SpeedUp: steps back one span in range mode, otherwise halves the speed, so
        // 120x becomes 60x.
        if (ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.range) {
            CurrentDate = CurrentDate.AddSeconds(-SpanLength);
            ARDIPlaybackEngine.CurrentViewTime = CurrentDate;
            ARDIPlaybackEngine.FetchSpan((int) SpanLength, ARDIHistoryPlayback.RangeType.avg);
        } else {
            ARDIPlaybackEngine.SetPlaybackSpeed(ARDIPlaybackEngine.PlaybackSpeed * 0.5f);
            if (ARDIPlaybackEngine.PlaybackSpeed > 500) {
                SpeedIndicator.text = "x"+Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed);
            } else {
                SpeedIndicator.text = Mathf.Round(ARDIPlaybackEngine.PlaybackSpeed) + "x Speed";
            }
        }		
    }

    /// <summary>
    /// GUI - Jump to a time.
    /// </summary>
    /// <param name="Start">Start date/time.</param>
    /// <param name="End">End date/time.</param>
    public void JumpTo(DateTime Start, DateTime End) {
        // CurrentDate takes the unadjusted Start. An End of MinValue asks for a 60-second window
        // centred on Start: 12:00:00 gives 11:59:30 to 12:00:30.
        CurrentDate = Start;
        if (End == DateTime.MinValue) {
            End = Start.AddSeconds(30);
            Start = Start.AddSeconds(-30);
        }
        // The window length becomes both the working and the committed span, so ShowSpanEditor
        // does not fall back to RangeButton afterwards.
        SpanLength = (float) (End - Start).TotalSeconds;

        CommittedSpanLength = (int) SpanLength;

        TimeScroller.MinRange = Start;
        TimeScroller.MaxRange = End;
        SpanTextA.text = "<b>"+TimeScroller.MinRange.ToString("hh:mm")+"</b> "+TimeScroller.MinRange.ToString("dd/MM/yyyy");
        SpanTextB.text = "<b>"+TimeScroller.MaxRange.ToString("hh:mm")+"</b> "+TimeScroller.MaxRange.ToString("dd/MM/yyyy");

        // A live engine is switched to the historian before the view time is set and the instant
        // is fetched.
        if (ARDIPlaybackEngine.Status==ARDIHistoryPlayback.HistorianStatus.live) {
            ARDIPlaybackEngine.EnableHistorian();
        }
        ARDIPlaybackEngine.CurrentViewTime = CurrentDate;
        ARDIPlaybackEngine.FetchInstant();
        ARDIPlaybackEngine.PlaybackSpeed = 0;

        TimeScroller.gameObject.SetActive(true);
		TimeText.text = CurrentDate.ToString();
        SpeedUpButton.interactable = false;
        SlowDownButton.interactable = false;
        StopButton.interactable = false;
		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		DMB.DataChanged();
    }

	/// <summary>
	/// Opens the comparison at Start. A live engine is first enabled with the midpoint of
	/// Start..End; ComparisonTime is then set back to Start. Start also becomes the offset base for
	/// MovePointer, and the comparison text shows the main CurrentDate.
	/// </summary>
	public void CompareTo(DateTime Start, DateTime End) {
		ComparisonTime = Start;
		if (ARDIPlaybackEngine.Status==ARDIHistoryPlayback.HistorianStatus.live) {
				ComparisonTime = Start.AddSeconds((End - Start).TotalSeconds * 0.5f);
		}
        ARDIPlaybackEngine.EnableComparison(1,ComparisonTime);
        ARDIPlaybackEngine.PlaybackSpeed = 0;
        ARDIPlaybackEngine.Mode = ARDIHistoryPlayback.HistorianMode.instant;
        ComparisonTimeText.text = CurrentDate.ToString("dd/MM/yyyy HH:mm");
		ComparisonStartPoint = Start;
        SpeedUpButton.interactable = false;
        SlowDownButton.interactable = false;
        StopButton.interactable = false;
		ComparisonTime = Start;
		Animator Anim = gameObject.GetComponent<Animator>();
		Anim.SetBool("ComparisonOpen",true);
		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		DMB.DataChanged();      
	}

	/// <summary>
	/// MinValue until a B-point is chosen, which makes Update show the "SELECT DATE/TIME" prompt.
	/// </summary>
	private DateTime ComparisonTime;
	/// <summary>
	/// The date the calendar opens on while the comparison B-point is being edited.
	/// </summary>
	private DateTime ComparisonBase;
	/// <summary>
	/// The B-side time that lines up with the range start; MovePointer adds the scrub offset to it.
	/// </summary>
	private DateTime ComparisonStartPoint;
	
	/// <summary>
	/// Range scroller; whether its object is active is what SelectSpeed, HandleMe, Update and Play
	/// check to see if a range is in use.
	/// </summary>
	public TimeshiftUI TimeScroller;
}
