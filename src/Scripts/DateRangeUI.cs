/*
 * Draws a Unity immediate-mode panel for picking a historian time window, then a timeline bar for
 * moving a cursor within that window. OnGUI draws the range popup while ShowRangeControl is set
 * and the timeline while ShowTimeControl is set. In the popup, arrow buttons step the anchor time
 * DT, the optional ComparisonTime, the span and the aggregation function. GO turns DT and the span
 * into From and To, switches to the timeline, sets the DisplayModeBase Differential flag from
 * Comparison and raises StartHistorian. Clicking the timeline moves CurrentTime and passes it to
 * the playback component's SetCursor. Start must run before either panel is used, since it looks
 * up both components through DataCore.
 */
using UnityEngine;
using System;


public class DateRangeUI : MonoBehaviour 
{
    /// <summary>
    /// Chooses which side of DT the window covers: RecalculateDT subtracts the span for backwards,
    /// adds it for forwards, and does both for both.
    /// </summary>
    public enum SpanDirection
    {
        both,
        forwards,
        backwards
    }

    /// <summary>
    /// Aggregation applied to the data. GetFunction turns it into a function string, and live gives
    /// a split length of 0. mean matches no GetFunction case, so it yields the empty string, and
    /// the popup's arrows never select it.
    /// </summary>
    public enum HistorianMode
    {
        live,
        avg,
        min,
        max,
        mean
    }

    public GUISkin RangeSkin;
    public GUISkin TimeSkin;
    /// <summary>
    /// Time.time when a hover-label fade began, or -1 while no fade runs. The elapsed time is
    /// doubled, so each fade lasts half a second.
    /// </summary>
    float QuickFade = -1f;

    public HistorianMode Mode = HistorianMode.avg;
    bool ShowSpan = false;
    bool ShowMode = false;

    /// <summary>
    /// Bucket width for aggregated modes. ModeUnits holds singular names that GetSplitLength
    /// compares literally.
    /// </summary>
    int ModeAmount = 1;
    string ModeUnits = "Minute";

    ARDIHistoryPlayback PlaybackEngine;

    /// <summary>
    /// Window length around DT. SpanUnits holds plural names that RecalculateDT compares literally;
    /// the popup strips the trailing "s" for display when the amount is 1.
    /// </summary>
    int SpanAmount = 10;
    string SpanUnits = "Minutes";

    DateTime m_From;
    DateTime m_To;

    /// <summary>
    /// Anchor time edited in the popup. From and To follow it only when RecalculateDT runs, in
    /// Start and on GO.
    /// </summary>
    DateTime DT = new DateTime();

    DisplayModeBase DMB;

    public bool Comparison = false;
    public bool ShowTimeControl = false;
    public bool ShowRangeControl = false;

    SpanDirection SpanDir = SpanDirection.forwards;
    public bool StartHistorian = false;
    /// <summary>
    /// Hover state is kept between OnGUI calls so that the last label can fade out after the mouse
    /// leaves the bar.
    /// </summary>
    bool WasHovering = false;

    float OldHoverPoint = -1f;
    string OldDateString = String.Empty;
    DateTime TargetDate;

    /// <summary>
    /// Window length in minutes, cycled by the speed button. It resets To to From plus this many
    /// minutes.
    /// </summary>
    float SpanSize = 10f;

    [HideInInspector]
    public DateTime From { get { return m_From; } }
    [HideInInspector]
    public DateTime To { get { return m_To; } }

    /// <summary>
    /// Cursor position on the timeline; GO sets it to From.
    /// </summary>
    [HideInInspector]
    public DateTime CurrentTime;

    [HideInInspector]
    public DateTime ComparisonTime;

    /// <summary>
    /// Preset for raw playback: a 10-minute forward window starting a day ago, with the span and
    /// function sections hidden. DT, From and To are left alone until the next RecalculateDT.
    /// </summary>
    public void PlaybackMode()
    {
        ModeUnits = "Minute";
        ModeAmount = 1;
        Mode = HistorianMode.live;
        SpanDir = SpanDirection.forwards;
        SpanUnits = "Minutes";
        SpanAmount = 10;
        CurrentTime = DateTime.Now.AddDays(-1f);
        Comparison = false;
        ShowSpan = false;
        ShowMode = false;
    }

    /// <summary>
    /// Preset for hourly averages over the 24 hours before DT, with both the span and function
    /// sections shown.
    /// </summary>
    public void SummaryMode()
    {
        ModeUnits = "Hour";
        ModeAmount = 1;
        Mode = HistorianMode.avg;
        SpanUnits = "Hours";
        SpanAmount = 24;
        SpanDir = SpanDirection.backwards;
        CurrentTime = DateTime.Now;
        Comparison = false;
        ShowSpan = true;
        ShowMode = true;
    }

    /// <summary>
    /// Same as the playback preset, but with comparison on. ComparisonTime is set one day before
    /// DT, not before CurrentTime.
    /// </summary>
    public void ComparisonMode()
    {
        ModeUnits = "Minute";
        ModeAmount = 1;
        Mode = HistorianMode.live;
        SpanDir = SpanDirection.forwards;
        SpanUnits = "Minutes";
        SpanAmount = 10;
        CurrentTime = DateTime.Now.AddDays(-1f);
        Comparison = true;
        ComparisonTime = DT.AddDays(-1f);
        ShowSpan = false;
        ShowMode = false;
    }

    /// <summary>
    /// Example: DT 12:00 with 10 Minutes gives 11:50 to 12:10 for both, 11:50 to 12:00 for
    /// backwards, and 12:00 to 12:10 for forwards. Unknown units leave Secs at 0, so From equals
    /// To.
    /// </summary>
    private void RecalculateDT()
    {
        m_From = DT;
        m_To = DT;

        int Secs = 0;
        if (SpanUnits == "Minutes") Secs = SpanAmount * 60;
        if (SpanUnits == "Hours") Secs = SpanAmount * 3600;
        if (SpanUnits == "Days") Secs = SpanAmount * 86400;

        if (SpanDir == SpanDirection.both || SpanDir == SpanDirection.backwards) m_From = m_From.AddSeconds(-Secs);
        if (SpanDir == SpanDirection.both || SpanDir == SpanDirection.forwards) m_To = m_To.AddSeconds(Secs);
    }

    /// <summary>
    /// Seconds per aggregation bucket. For example, 2 Hour gives 7200. It returns 0 for live mode
    /// or unknown units.
    /// </summary>
    public int GetSplitLength()
    {
        int Secs = 0;
        if (Mode == HistorianMode.live) return 0;
        if (ModeUnits == "Minute") Secs = ModeAmount * 60;
        if (ModeUnits == "Hour") Secs = ModeAmount * 3600;
        if (ModeUnits == "Day") Secs = ModeAmount * 86400;

        return Secs;
    }

    /// <summary>
    /// Maps the mode to the function string; any mode without a case yields the empty string.
    /// </summary>
    public string GetFunction()
    {
        switch (Mode)
        {
            case HistorianMode.live: return "raw";
            case HistorianMode.avg: return "avg";
            case HistorianMode.max: return "max";
            case HistorianMode.min: return "min";
        }
        return string.Empty;
    }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    void Start () 
    {
        // DMB is used by CANCEL and GO, and PlaybackEngine by the timeline. Both stay null if
        // DataCore's object lacks the component.
        DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

        // The first window is built around the current local time, using the span settings the
        // fields start with.
        DT = DateTime.Now;
        RecalculateDT();

        PlaybackEngine = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
	}
	
	/// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update()
    {
	
	}

    /// <summary>
    /// Draws two stacked 32-pixel-wide buttons, each half of H tall. It returns 1 for the top one,
    /// -1 for the bottom one and 0 otherwise. GUI.Button is true only in the event of the click, so
    /// each click steps once.
    /// </summary>
    private int DigitUpdate(float X, float Y, float H, GUIStyle Up, GUIStyle Down)
    {
        int Change = 0;

        if (GUI.Button(new Rect(X, Y, 32f, H/2f), string.Empty, Up)) Change = 1;
        if (GUI.Button(new Rect(X, Y+H/2f, 32f, H/2f), string.Empty, Down)) Change = -1;

        return Change;
    }

    void OnGUI()
    {
        // Both panels are drawn if both flags are set; GO switches from the popup to the timeline.
        if (ShowRangeControl) RangeControl();
        if (ShowTimeControl) TimeControl();
    }

    private void RangeControl()
    {
        float cW = Screen.width - 20;
        float cH = Screen.height - 20;

        float PopupHeight = 180f;
        float PopupWidth = 340f;

        // The popup grows 100 pixels for each optional section shown.
        if (ShowMode) PopupHeight += 100f;
        if (ShowSpan) PopupHeight += 100f;

        Rect voPopup = new Rect(10f, 30f, PopupWidth, PopupHeight);

        voPopup = new Rect(10f, 30f, PopupWidth, PopupHeight);
        cW = voPopup.width;
        cH = voPopup.height;

        float qW = cW / 4f;
        float TotalQW = 50f;

        GUI.skin = RangeSkin;
        GUI.Box(voPopup, string.Empty);

        float textposition = 0f;

        GUIStyle myStyle = null;
        GUIStyle myHeader = null;

        myHeader = GUI.skin.GetStyle ("Heading");
        GUI.Label (new Rect (30, TotalQW, cW, 30), "TIME CONTROL:", myHeader);

        GUIStyle myUp = GUI.skin.GetStyle("Upper");
        GUIStyle myDown = GUI.skin.GetStyle ("Downer");

        // The arrow columns at x 35, 85, 130, 180 and 240 sit over the hour, minute, day, month
        // and year of this text.
        string str = DT.ToString("HH:mm dd/MM/yyyy");
        myStyle = GUI.skin.GetStyle ("Numbering");
        GUI.Label (new Rect (30, TotalQW + 40, cW, 50), str, myStyle);

        int Change = 0;
        Change = DigitUpdate(35f, TotalQW + 20f, 70f, myUp, myDown);
        // DateTime arithmetic carries into higher fields, so 23:00 plus one hour moves to the next
        // day. AddMonths clamps the day, so 31 January plus one month becomes the last day of
        // February.
        if (Change == 1) DT = DT.AddHours(1);
        if (Change == -1) DT = DT.AddHours(-1);

        Change = DigitUpdate(85f, TotalQW + 20f, 70f, myUp, myDown);
        if (Change == 1) DT = DT.AddMinutes(1);
        if (Change == -1) DT = DT.AddMinutes(-1);

        Change = DigitUpdate(130f, TotalQW + 20f, 70f, myUp, myDown);
        if (Change == 1) DT = DT.AddDays(1);
        if (Change == -1) DT = DT.AddDays(-1);

        Change = DigitUpdate(180f, TotalQW + 20f, 70f, myUp, myDown);
        if (Change == 1) DT = DT.AddMonths(1);
        if (Change == -1) DT = DT.AddMonths(-1);

        Change = DigitUpdate(240f, TotalQW + 20f, 70f, myUp, myDown);
        if (Change == 1) DT = DT.AddYears(1);
        if (Change == -1) DT = DT.AddYears(-1);

        // Second box at x 400 with the same five arrow columns, shifted, acting on ComparisonTime.
        if (Comparison)
        {
            float AddX = 400f;
            GUI.Box(new Rect(AddX - 20f, 30f, 340f, 150f), string.Empty);
            GUI.Label(new Rect(AddX, TotalQW, cW, 30), "COMPARE TO:", myHeader);

            str = ComparisonTime.ToString("HH:mm dd/MM/yyyy");
            myStyle = GUI.skin.GetStyle("Numbering");
            GUI.Label(new Rect(AddX, TotalQW + 40, cW, 50), str, myStyle);

            Change = DigitUpdate(AddX + 5f, TotalQW + 20f, 70f, myUp, myDown);
            if (Change == 1) ComparisonTime = ComparisonTime.AddHours(1);
            if (Change == -1) ComparisonTime = ComparisonTime.AddHours(-1);

            Change = DigitUpdate(AddX + 55f, TotalQW + 20f, 70f, myUp, myDown);
            if (Change == 1) ComparisonTime = ComparisonTime.AddMinutes(1);
            if (Change == -1) ComparisonTime = ComparisonTime.AddMinutes(-1);

            Change = DigitUpdate(AddX + 100f, TotalQW + 20f, 70f, myUp, myDown);
            if (Change == 1) ComparisonTime = ComparisonTime.AddDays(1);
            if (Change == -1) ComparisonTime = ComparisonTime.AddDays(-1);

            Change = DigitUpdate(AddX + 150f, TotalQW + 20f, 70f, myUp, myDown);
            if (Change == 1) ComparisonTime = ComparisonTime.AddMonths(1);
            if (Change == -1) ComparisonTime = ComparisonTime.AddMonths(-1);

            Change = DigitUpdate(AddX + 210f, TotalQW + 20f, 70f, myUp, myDown);
            if (Change == 1) ComparisonTime = ComparisonTime.AddYears(1);
            if (Change == -1) ComparisonTime = ComparisonTime.AddYears(-1);
        }

        TotalQW += 10f;

        string ModString = string.Empty;
        float SW = 0f;


        float ccH = 0f;

        if (ShowSpan)
        {
            TotalQW = 150f;
            GUI.Label(new Rect(30f, 100f+TotalQW, cW, 30), "OVER:", myHeader);
            textposition = 20f;

            // The text is measured so that the 32-pixel arrow pair centres on it: x equals
            // textposition plus half the width, minus 16.
            Vector2 SZ = myStyle.CalcSize(new GUIContent(SpanAmount.ToString()));
            SW = SZ.x;
            GUI.Label(new Rect(textposition, TotalQW + 140, cW, 50), SpanAmount.ToString(), myStyle);
            Change = DigitUpdate(textposition + SW / 2f - 16f, TotalQW + 120f, 70f, myUp, myDown);

            SpanAmount += Change;
            // Stepping below 1 drops to the next smaller unit: 1 Hours down gives 59 Minutes, and
            // 1 Days gives 23 Hours. Minutes stays at 1. There is no upper bound.
            if (SpanAmount <= 0)
            {
                if (SpanUnits == "Hours")
                {
                    SpanUnits = "Minutes";
                    SpanAmount = 59;
                }
                else
                {
                    if (SpanUnits == "Days")
                    {
                        SpanUnits = "Hours";
                        SpanAmount = 23;
                    }
                    else
                        SpanAmount = 1;
                }
            }

            textposition += SW + 15f;
            ModString = SpanUnits;
            // Only the label loses the trailing "s" (Hours becomes Hour); SpanUnits keeps its
            // plural form for RecalculateDT.
            if (SpanAmount == 1) ModString = SpanUnits.Substring(0, SpanUnits.Length - 1);
            SZ = myStyle.CalcSize(new GUIContent(ModString));
            SW = SZ.x;
            GUI.Label(new Rect(textposition, TotalQW + 140, cW, 50), ModString, myStyle);
            Change = DigitUpdate(textposition + SW / 2f - 16f, TotalQW + 120f, 70f, myUp, myDown);
            textposition += SW + 15f;

            // The unit arrows cycle Minutes, Hours, Days and back, or the reverse. The amount is
            // kept, so 10 Minutes becomes 10 Hours.
            if (Change > 0)
            {
                if (SpanUnits == "Minutes") SpanUnits = "Hours";
                else if (SpanUnits == "Hours") SpanUnits = "Days";
                else SpanUnits = "Minutes";
            }

            if (Change < 0)
            {
                if (SpanUnits == "Minutes") SpanUnits = "Days";
                else if (SpanUnits == "Hours") SpanUnits = "Minutes";
                else SpanUnits = "Days";
            }
        }

        if (ShowMode)
        {
            // The negative offset places this section's rows relative to the fixed 220 and 260
            // bases, for example its heading at y 150.
            TotalQW = -70f;
            GUI.Label(new Rect(30f, 220 + TotalQW, cW / 2f, 30), "FUNCTION:", myHeader);


            string ModeString = "Playback";
            if (Mode == HistorianMode.avg) ModeString = "Average";
            if (Mode == HistorianMode.min) ModeString = "Min.";
            if (Mode == HistorianMode.max) ModeString = "Max.";

            // Amount and unit controls appear only for aggregated modes. Live shows just the word
            // Playback.
            if (ModeString != "Playback")
            {
                textposition = 30f;
                Vector2 SZ = myStyle.CalcSize(new GUIContent(ModeAmount.ToString()));
                SW = SZ.x;
                GUI.Label(new Rect(textposition, TotalQW + 260, cW, 50), ModeAmount.ToString(), myStyle);
                Change = DigitUpdate(textposition + SW / 2f - 16f, TotalQW + 240f, 70f, myUp, myDown);
                textposition += SW + 15f;

                ModeAmount += Change;
                // Clamped to at least 1, with no fallback to a smaller unit.
                if (ModeAmount <= 0) ModeAmount = 1;

                ModString = ModeUnits;

                SZ = myStyle.CalcSize(new GUIContent(ModString));
                SW = SZ.x;
                GUI.Label(new Rect(textposition, TotalQW + 260, cW, 50), ModString, myStyle);
                Change = DigitUpdate(textposition + SW / 2f - 16f, TotalQW + 240f, 70f, myUp, myDown);
                textposition += SW + 15f;

                if (Change > 0)
                {
                    if (ModeUnits == "Minute") ModeUnits = "Hour";
                    else if (ModeUnits == "Hour") ModeUnits = "Day";
                    else ModeUnits = "Minute";
                }
                if (Change < 0)
                {
                    if (ModeUnits == "Minute") ModeUnits = "Day";
                    else if (ModeUnits == "Hour") ModeUnits = "Minute";
                    else ModeUnits = "Day";
                }

                SW = myStyle.CalcSize(new GUIContent(ModeString)).x;
                GUI.Label(new Rect(textposition, TotalQW + 260, cW, 50), ModeString, myStyle);
                Change = DigitUpdate(textposition + SW / 2f - 16f, TotalQW + 240f, 70f, myUp, myDown);
                textposition += SW + 15f;
                // Up cycles live, avg, max, min and back to live; down reverses it. Choosing live
                // switches this section to the Playback layout on the next draw.
                if (Change > 0)
                {
                    switch (Mode)
                    {
                        case HistorianMode.live: Mode = HistorianMode.avg; break;
                        case HistorianMode.avg: Mode = HistorianMode.max; break;
                        case HistorianMode.max: Mode = HistorianMode.min; break;
                        case HistorianMode.min: Mode = HistorianMode.live; break;
                    }
                }

                if (Change < 0)
                {
                    switch (Mode)
                    {
                        case HistorianMode.live: Mode = HistorianMode.min; break;
                        case HistorianMode.avg: Mode = HistorianMode.live; break;
                        case HistorianMode.max: Mode = HistorianMode.avg; break;
                        case HistorianMode.min: Mode = HistorianMode.max; break;
                    }
                }
            }
            else
            {
                // One arrow pair leaves live mode: up gives avg and down gives min, matching the
                // cycle order.
                GUI.Label(new Rect(30f, TotalQW + 260, cW, 50), ModeString, myStyle);
                Change = DigitUpdate(35f, TotalQW + 240f, 70f, myUp, myDown);
                if (Change == 1) Mode = HistorianMode.avg;
                if (Change == -1) Mode = HistorianMode.min;
                textposition += 30f;
            }
        }

        // The buttons move up 180 pixels when the span section is hidden.
        if (ShowSpan)
        {
            ccH = 0f;
        }
        else {
            ccH = -180f;

        }
        // Disabling the component stops Unity from calling OnGUI. The panel flags keep their
        // values.
        if (GUI.Button(new Rect(30f, ccH + 330, cW / 2f - 30f, 30f), "CANCEL"))
        {
            DMB.Differential = false;
            enabled = false;
        }

        if (GUI.Button(new Rect(cW / 2f + 20f, ccH + 330, cW / 2f - 30f, 30f), "GO"))
        {
            // From and To are rebuilt from DT only here, so popup edits take effect only on GO.
            // StartHistorian is left true by this code.
            RecalculateDT();
            ShowRangeControl = false;
            ShowTimeControl = true;
            CurrentTime = m_From;
            if (Comparison)
            {
                DMB.Differential = true;
            }
            else
            {
                DMB.Differential = false;
            }

            StartHistorian = true;
        }
    }

    private void TimeControl()
    {
        GUI.skin = TimeSkin;

        string str = CurrentTime.ToString("HH:mm dd/MM/yyyy");

        // For aggregated modes, shows the bucket centred on CurrentTime. For example, a 1 Hour
        // split at 12:00 reads 11:30 - 12:30 with the date. A bucket of a day or more shows the
        // date on both ends.
        if (Mode != HistorianMode.live)
        {
            int SecSplit = GetSplitLength();
            int HalfSpan = SecSplit / 2;

            DateTime HalfStart = CurrentTime.AddSeconds(-HalfSpan);
            DateTime HalfEnd = CurrentTime.AddSeconds(HalfSpan);

            if (SecSplit < 86400)
                str = HalfStart.ToString("HH:mm") + " - " + HalfEnd.ToString("HH:mm dd/MM/yyyy");
            else
                str = HalfStart.ToString("HH:mm dd/MM/yyyy") + " - " + HalfEnd.ToString("HH:mm dd/MM/yyyy");
        }

        // In comparison mode, the two compared times replace the bucket text.
        if (Comparison)
        {
            str = CurrentTime.ToString("HH:mm dd/MM/yyyy") + " vs " + ComparisonTime.ToString("HH:mm dd/MM/yyyy");
        }

        Vector2 SZ = GUI.skin.box.CalcSize(new GUIContent(str));

        // Right-aligned: the box's right edge sits 12 pixels from the screen edge.
        GUI.Box (new Rect(Screen.width - (22f+SZ.x), 47f, SZ.x+10f, 40f), str, GUI.skin.GetStyle("DateBox"));

        if (!ShowSpan)
        {
            // The speed button appears only while the span section is hidden, as in the playback
            // and comparison presets.
            string SpeedStr = "Span: " + SpanSize + " / Speed: x" + PlaybackEngine.PlaybackSpeed.ToString();
            SZ = GUI.skin.box.CalcSize(new GUIContent(SpeedStr));

            if (GUI.Button (new Rect (10, 50f, SZ.x + 10f, 40f), SpeedStr, GUI.skin.GetStyle("DateBox")))
            {
                // Cycles 1, 10, 30, 60 and 120 minutes, then back to 1. Any other value is left
                // unchanged, but To is still recomputed.
                switch ((int)SpanSize)
                {
                    case 1: SpanSize = 10f; break;
                    case 10: SpanSize = 30f; break;
                    case 30: SpanSize = 60f; break;
                    case 60: SpanSize = 120f; break;
                    case 120: SpanSize = 1f; break;
                }
                // Only To moves; From stays fixed and CurrentTime is not adjusted.
                m_To = m_From.AddMinutes(SpanSize);
                Debug.Log("Resizing Span...");
            }
        }

        Rect voB2Rect = new Rect(10f, 40f, Screen.width-20, 25f);
        GUI.Box (voB2Rect, string.Empty);

        // Z is the window length in seconds, and Y is the share of the window still after
        // CurrentTime. Example: From 12:00, To 12:10 and CurrentTime 12:02:30 give Z 600 and Y
        // 0.75, so the marker sits 25% along the bar.
        TimeSpan ts = m_To - m_From;
        float Z = (float)ts.TotalSeconds;

        ts = m_To - CurrentTime;
        float Y = (float)ts.TotalSeconds / Z;

        float X = 10f + (Screen.width - 20) * (1.0f - Y);
        GUI.Box(new Rect(X - 5f, 38f, 10f, 30f), string.Empty, GUI.skin.GetStyle("Current"));

        if (Mode != HistorianMode.live)
        {
            GUIStyle myStyle = GUI.skin.GetStyle("Split");

            int total_divisions = 0;

            int Size = GetSplitLength();
            // Example: a 24-hour window with 1 Hour buckets gives 24 divisions, drawn as 23 inner
            // marks at i/24. Marks are drawn only below 100 divisions.
            total_divisions = (int)(Z / GetSplitLength());

            if (total_divisions < 100)
            {
                for (int i = 1; i < total_divisions; i++)
                {
                    float R = (float)i / (float)total_divisions;
                    float A = 10f + (Screen.width - 20) * R;
                    GUI.Box(new Rect(A - 2f, 40f, 4f, 25f), string.Empty, myStyle);
                }
            }
        }

        float HoverPoint = -1f;
        if (voB2Rect.Contains(Event.current.mousePosition))
        {
            // The mouse x is turned into a fraction across the bar, from 0 at the left edge to 1
            // at the right.
            HoverPoint = (Event.current.mousePosition.x - 10f) / (Screen.width - 20);
            OldHoverPoint = HoverPoint;

            // Entering the bar starts a fade-in: alpha rises from 0 to 1 over half a second, then
            // QuickFade returns to -1.
            if (!WasHovering)
            {
                QuickFade = Time.time;
                WasHovering = true;
            }

            if (QuickFade > 0f)
            {
                float F = (Time.time - QuickFade) * 2f;
                if (F > 1f) QuickFade = -1f;
                else GUI.color = new Color(1f, 1f, 1f, F);
            }

            if (HoverPoint >= 0f)
            {
                // The hovered fraction maps linearly into the window. For example, 0.5 of a
                // 600-second window is From plus 5 minutes. The date is added when the window is
                // longer than a day.
                float S = Z * HoverPoint;
                TargetDate = m_From.AddSeconds(S);

                string Format = "HH:mm";
                if (Z > 86400f) Format = "HH:mm dd/MM/yyyy";

                string TimeNotation = TargetDate.ToString(Format);
                OldDateString = TimeNotation;

                float B = 10f + (Screen.width - 20) * HoverPoint;
                GUI.Button(new Rect(B - 30f, 40f, 60f, 40f), TimeNotation, GUI.skin.GetStyle("HoverPoint"));

                // GetMouseButtonDown is true during the frame of the press, so each click moves
                // the cursor once and informs the playback component.
                if (Input.GetMouseButtonDown(0))
                {
                    CurrentTime = TargetDate;
                    PlaybackEngine.SetCursor(CurrentTime);
                }
            }
        }

        // After leaving the bar, the last label fades out at its old position over half a second.
        // A hover point of exactly 0 is not faded.
        if (HoverPoint == -1f)
        {
            if (WasHovering)
            {
                WasHovering = false;
                QuickFade = Time.time;
            }

            if ((QuickFade > 0f) && (OldHoverPoint>0f))
            {
                float F = (Time.time - QuickFade) * 2f;
                if (F > 1f) QuickFade = -1f;
                else
                {
                    GUI.color = new Color(1f, 1f, 1f, 1f-F);

                    float B = 10f + (Screen.width - 20) * OldHoverPoint;
                    GUI.Button(new Rect(B - 30f, 40f, 60f, 40f), OldDateString, GUI.skin.GetStyle("HoverPoint"));
                }
            }
        }

	}

}
