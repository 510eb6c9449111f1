/*
 * Replays stored history from a web API into the scene's shared properties in place of live data,
 * and can compare that playback against a second time window. Public calls such as
 * EnableHistorian, SetRange, FetchInstant, SetCursor and EnableComparison set the requested window
 * and mode. RequestWholeRange then decides what to fetch: the RequestData coroutine posts a bulk
 * history form, and ProcessHistory parses the comma-separated reply, a batch of lines per frame,
 * into a HistoryStream of HistoryPoints. Update moves CurrentViewTime forward by PlaybackSpeed,
 * pushes values through HistoryStream.Playback or Compare, and asks for the next segment as the
 * cursor nears BufferEnd. Comparison data takes a parallel path through RequestComparisonData and
 * ProcessComparison into ComparisonStream. Shared flags (Loading, Updating, AwaitingLoad,
 * BufferingComparison, Settled) let these coroutines and Update coordinate across frames.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Implements EscapableAction, so the escape handler can call Escaped to end playback and restore
/// live data. Warmup registers this component with Escapable and Escaped removes it.
/// </summary>
public class ARDIHistoryPlayback : MonoBehaviour, EscapableAction
{
    /// <summary>
    /// Its DataList order sets the position of each point in every request; it is paused while
    /// history drives the properties.
    /// </summary>
    private DynamicServerSource Src;
    private ARDIServer Srv;
    /// <summary>
    /// Stage of the primary pipeline. live means history is off; a request moves through
    /// requesting, downloading and buffering, and then ends in playback, livecomparison or nodata.
    /// </summary>
    public HistorianStatus Status;
    /// <summary>
    /// Set by callers; Update compares it with LastMode and resets PlaybackSpeed only on the frame
    /// it changes.
    /// </summary>
    public HistorianMode Mode;
    private HistorianMode LastMode;
    /// <summary>
    /// Optional; when set, it receives the primary stream at the end of every ProcessHistory pass.
    /// </summary>
    public DataChangeRecorder Recorder;

    private Thread ProcessingThread;
    /// <summary>
    /// Sent as the request's context field; RequestData turns 0 into 1 before sending.
    /// </summary>
    private int PrimaryContext = 0;
    private int ComparisonContext = 0;
    public HistorianStatus ComparisonStatus = HistorianStatus.waiting;
    private string m_Aggregation = string.Empty;
    /// <summary>
    /// Aggregation function name, used by RequestData only in range mode, where it replaces the
    /// interp function and forces grain -1.
    /// </summary>
    public string Aggregator
    {
        get { return m_Aggregation; }
        set
        {
            if (value != m_Aggregation)
            {
                m_Aggregation = value;
                // Setting BufferStart to MinValue makes the request and buffer windows differ, so
                // the next RequestWholeRange performs a fresh request rather than the no-change
                // path.
                BufferStart = DateTime.MinValue;
                RequestStart = CurrentViewTime;
                RequestEnd = CurrentViewTime;
            }
        }
    }

    /// <summary>
    /// Seconds of history asked for per segment. It starts at 60; SetPlaybackSpeed,
    /// RequestNextSegment and the load-completion step in Update enlarge it with speed.
    /// </summary>
    private int SampleWidth = 60;
    /// <summary>
    /// Read only by RequestComparisonData, which turns it into the avg, min or max function for
    /// range-mode comparison requests.
    /// </summary>
    private RangeType RType = RangeType.avg;

    /// <summary>
    /// On a new context, the buffer is set to an inverted window (end MinValue, start MaxValue) so
    /// nothing counts as already loaded. Outside live states, playback stops and the cursor moment
    /// is fetched again.
    /// </summary>
    public void SetPrimaryContext(int i)
    {
        if (i != PrimaryContext)
        {
            PrimaryContext = i;
            BufferEnd = DateTime.MinValue;
            BufferStart = DateTime.MaxValue;
            if ((Status != HistorianStatus.live) && (Status != HistorianStatus.livecomparison))
            {
                PlaybackSpeed = 0.0f;
                FetchInstant();
            }
        }
    }

    /// <summary>
    /// Clears both buffer bounds so RequestWholeRange cannot take its no-change path and must
    /// re-request the current window.
    /// </summary>
    public void ForceUpdate()
    {
        BufferStart = DateTime.MinValue;
        BufferEnd = DateTime.MinValue;
        FetchData();
    }

    /// <summary>
    /// The request pair is the window asked for; the buffer pair is the window held after
    /// processing. RequestWholeRange uses their equality to decide whether anything needs fetching.
    /// </summary>
    private DateTime RequestStart;
    private DateTime RequestEnd;
    private DateTime BufferStart = DateTime.MinValue;
    private DateTime BufferEnd = DateTime.MinValue;

    /// <summary>
    /// Same request and buffer bookkeeping for the comparison window, which starts at
    /// ComparisonBase.
    /// </summary>
    private DateTime CompareRequestStart;
    private DateTime CompareRequestEnd;
    private DateTime CompareBufferStart;
    private DateTime CompareBufferEnd;

    /// <summary>
    /// Set once comparison data has been processed; later, with comparison off and no new primary
    /// data to fetch, it makes RequestWholeRange send RenderCancel to every registered renderer.
    /// </summary>
    private bool WasComparing = false;
    /// <summary>
    /// True when the comparison runs beside live data rather than beside primary history;
    /// RequestWholeRange then skips the primary request.
    /// </summary>
    private bool CompareAgainstLive = false;
    private bool Comparison = false;
    private bool Scanning = false; // a thread/coroutine is running
    /// <summary>
    /// Moment in the comparison window paired with CurrentViewTime. Update and SetCursor move it by
    /// the same amount as the cursor, so the gap between the two stays fixed.
    /// </summary>
    private DateTime ComparisonBase = DateTime.MinValue;
    private float ComparisonDistance = 600f; // 10 Mins

    /// <summary>
    /// Playback cursor in local time; Playback and Compare convert it to UTC to match the parsed
    /// timestamps.
    /// </summary>
    public DateTime CurrentViewTime = DateTime.Now;

    private DateTime LastFrom;
    private DateTime LastTo;
    private Coroutine LoadingRoutine;
    private Coroutine BufferRoutine;

    [HideInInspector]
    public string CompareToName = string.Empty;
    [HideInInspector]
    public string CompareFromName = string.Empty;

    /// <summary>
    /// True for a fresh window: ProcessHistory then clears the stream and RequestData sends interp.
    /// False means a follow-on segment that is appended with the continue function.
    /// </summary>
    private bool FirstCall = false;
    private bool FirstCallCmp = false;

    private float DataSplit = -1f;
    /// <summary>
    /// One entry per column of the reply. A source whose code lacks "measurement" is treated as
    /// discrete, and its values are kept as strings rather than parsed as floats.
    /// </summary>
    private List<bool> IsDiscrete = new List<bool>(); // is a discrete value
    private string HistoryContent = string.Empty;
    private HistoryStream PrimaryStream = new HistoryStream();
    private HistoryStream ComparisonStream = null;   
    private bool ComparisonLoaded = true;
    [HideInInspector]
    public float PlaybackSpeed = 1f;
    /// <summary>
    /// Time.time when the latest primary request started; Update uses the elapsed load time to size
    /// the next segment and its prefetch threshold.
    /// </summary>
    private float LoadStartTime = -1f;
    private float TimeBuffer = 4f;
    /// <summary>
    /// Set by LoadHistory and cleared by Update once Loading and BufferingComparison are both
    /// false, which is when the new data goes live.
    /// </summary>
    private bool AwaitingLoad = false;

    private bool Loading = false;
    private bool Updating = false;
    /// <summary>
    /// Set only by BufferHistorySnapshot; once true, FetchInstant replays from memory and issues no
    /// requests.
    /// </summary>
    private bool LoadedEverything = false;
    public TimeControlUI TimeControl;

    private bool MoreFetch = false;
    /// <summary>
    /// Twice the last load time in seconds. Update requests the next segment once the cursor is
    /// within MoreFetchThreshold × PlaybackSpeed × 2 seconds of BufferEnd.
    /// </summary>
    private float MoreFetchThreshold = 0.0f;
    /// <summary>
    /// False means the current values have not been pushed yet; outside playback Update pushes once
    /// and then sets it true.
    /// </summary>
    private bool Settled = false;

    /// <summary>
    /// Registered comparison renderers; their A and B points are resolved by LoadNonTrivialData
    /// after each load.
    /// </summary>
    private List<ComparisonRenderer> Comparitors = new List<ComparisonRenderer>();
    
    private bool WasRunning = false;

    private List<INonTrivialHistory> NTList;
    private string NTHistoryContent = string.Empty;
    private string ComparisonContent = string.Empty;

    private NTFetchParams NTParams;

    private bool NTRefreshing = false;

    private List<NonTrivialComparison> NTComparisonList = new List<NonTrivialComparison>();
    private bool BufferingComparison = false;
    private Coroutine CompLoading = null;
    private Coroutine CompBuffering = null;

    /// <summary>
    /// Maps a point's SourceID to its index in ComparisonStream.Points; rebuilt after every
    /// comparison load and used by HistoryStream.Compare to pair points.
    /// </summary>
    private Dictionary<int, int> ComparisonMap;
    private Dictionary<int, int> HistoryMap;
    /// <summary>
    /// For each column of the last primary request, the index of the matching DataList entry.
    /// Duplicates are dropped from the request, so for sources [a, b, a, c] the request is a_b_c
    /// and the map is [0, 1, 3].
    /// </summary>
    private List<int> RequestIndexMap = new List<int>();

    private bool NonTrivialComparisionInit = false;

    /// <summary>
    /// Called by the escape handler. Outside live and nodata it stops all loading and unpauses the
    /// live source, then unregisters itself.
    /// </summary>
    public void Escaped()
    {
        if (Status != HistorianStatus.live && Status != HistorianStatus.nodata)
        {
            Cooldown();
        }
        Escapable.RemoveEscapable(this);
    }

    /// <summary>
    /// Selecting a new comparison context starts or refreshes the comparison. The base defaults to
    /// now if it was never set. Live comparison stays on once set and is switched on if the
    /// historian is live. Then the comparison buffer is invalidated, playback stops, and either
    /// EnableComparison starts comparing or FetchInstant re-requests.
    /// </summary>
    public void SetComparisonContext(int i)
	{
        if (i != this.ComparisonContext)
        {
            this.ComparisonContext = i;

            if (ComparisonBase == DateTime.MinValue)
            {
                ComparisonBase = DateTime.Now;
            }

            if (CompareAgainstLive || Status == HistorianStatus.live || Status == HistorianStatus.livecomparison)
            {
                CompareAgainstLive = true;
            }
            else
            {
                CompareAgainstLive = false;
            }
            
            // The inverted window (end MinValue, start MaxValue) marks the comparison buffer as
            // empty, so no earlier comparison data counts as covering a request.
            CompareBufferEnd = DateTime.MinValue;
            CompareBufferStart = DateTime.MaxValue;

            if (Status != HistorianStatus.live)
            {                
                if (ComparisonStream != null)
                {
                    PlaybackSpeed = 0f;
                    FetchInstant();
                } 
            }
            else if (ComparisonContext != 1)
            {
                if (ComparisonBase == DateTime.MinValue)
                {
                    SetComparisonTime(DateTime.Now);
                }
            }

            // Playback always stops here, whatever branch ran above, so the new comparison is
            // shown at a fixed moment first.
            PlaybackSpeed = 0f;
            if (!Comparing)
            {
                EnableComparison(this.ComparisonContext, ComparisonBase);
            }
            else
            {
                FetchInstant();
            }
        }
	}

	// Use this for initialization
	void Start () {
        // Both components come from the DataCore object; Warmup, Cooldown and every request use
        // them, so they must be resolved before EnableHistorian is called.
        Src = DataCore.GetCore().GetComponent<DynamicServerSource>();
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
    }

    /// <summary>
    /// Maps each point's source code to its value at the cursor as text. A duplicate source throws
    /// inside Add and is skipped by the empty catch, and so is any point whose value cannot be
    /// read. GetValueAt also moves each point's scan index forward.
    /// </summary>
    public Dictionary<string, string> GetSnapshot()
    {
        Dictionary<string, string> Res = new Dictionary<string, string>();
        foreach (HistoryPoint Pt in PrimaryStream.Points)
        {
            try
            {
                Res.Add(Pt.Prop.Source, Pt.GetValueAt(CurrentViewTime).ToString());
            }
            catch
            {
            }
        }
        return Res;
    }

    /// <summary>
    /// Values of Status and ComparisonStatus as a request moves through the pipeline.
    /// </summary>
    public enum HistorianStatus
    {
        live,
        waiting,
        requesting,
        downloading,
        buffering,
        playback,
        livecomparison,
        nocomparisondata,
        nodata
    }
    /// <summary>
    /// Aggregation choice for range-mode comparison requests, mapped to the avg, min or max
    /// function.
    /// </summary>
    public enum RangeType
    {
        avg,
        min,
        max
    }
    /// <summary>
    /// instant shows one moment, playback moves the cursor forward each frame, range covers a span;
    /// Update sets PlaybackSpeed to match when the mode changes.
    /// </summary>
    public enum HistorianMode
    {
        instant,
        playback,
        range
    }
    /// <summary>
    /// Only works from live: suspends live data and leaves the historian waiting for a request.
    /// </summary>
    public void EnableHistorian()
    {
        if (Status == HistorianStatus.live)
        {
            Warmup();
            Status = HistorianStatus.waiting;
        }
    }
    /// <summary>
    /// Only acts when the historian is not live already, so calling it twice is harmless.
    /// </summary>
    public void DisableHistorian()
    {
        if (Status != HistorianStatus.live)
        {
            Status = HistorianStatus.live;
            Cooldown();
        }
    }

    /// <summary>
    /// Stops loading and restores live data only when a processing thread is still alive; otherwise
    /// nothing is undone here.
    /// </summary>
    void OnDestroy()
    {
        if (ProcessingThread != null)
        {
            if (ProcessingThread.IsAlive)
            {
                Status = HistorianStatus.live;
                Cooldown();
                ProcessingThread.Abort();
                ProcessingThread = null;
            }
        }
    }

	/// <summary>
	/// Pauses the live source so history values are not overwritten, sets the interaction system's
	/// Preload to 0, and registers for escape.
	/// </summary>
	private void Warmup()
	{
        Debug.Log("Warming Up Historian...");
        Src.Pause();
        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        IS.Preload = 0f;
        Debug.LogWarning("Live Data Is Suspended During Historian Playback");
        Status = HistorianStatus.waiting;
        Escapable.AddEscapable(this, false);
	}
	/// <summary>
	/// Stops the primary request and buffering routines and the non-trivial request, then marks the
	/// historian live and unpauses the source. The order means no routine can set a playback status
	/// after live is restored.
	/// </summary>
	private void Cooldown()
	{
        StopCoroutine("RequestData");
        if (LoadingRoutine != null) StopCoroutine(LoadingRoutine);
        if (BufferRoutine != null) StopCoroutine(BufferRoutine);
        LoadingRoutine = null;
        BufferRoutine = null;
        StopCoroutine("RequestNTData");
        Status = HistorianStatus.live;
        Debug.Log("Stopping History Playback");
        Src.Unpause();
	}

    /// <summary>
    /// Stops the cursor. When the speed was above 1, any running load is abandoned and the current
    /// moment is re-requested as an instant. Clearing BufferStart makes RequestWholeRange treat the
    /// window as new; at speed 1 or below, only the speed changes.
    /// </summary>
    public void Pause()
    {
        Mode = HistorianMode.instant;
        if (PlaybackSpeed > 1f)
        {
            PlaybackSpeed = 0f;
            Status = HistorianStatus.requesting;

            if (Loading || Updating)
            {
                StopAllCoroutines();
                if (ProcessingThread != null)
                {
                    ProcessingThread.Abort();
                    ProcessingThread = null;
                }
            }

            BufferStart = DateTime.MinValue;
            RequestStart = CurrentViewTime;
            RequestEnd = CurrentViewTime;
            RequestWholeRange();
        }
        PlaybackSpeed = 0f;
    }

	/// <summary>
	/// Only logs; nothing else happens here.
	/// </summary>
	private void RangeChanged () {
		Debug.Log("Range Has Changed");
	}
	
	/// <summary>
	/// Requests the span from the cursor to Offset seconds later, for example Offset 3600 gives
	/// cursor to cursor + 1 h. RT only affects the comparison request's function.
	/// </summary>
	public void FetchSpan(int Offset, RangeType RT)
	{
		BufferStart = DateTime.MinValue;
		Mode = HistorianMode.range;
		RequestStart = CurrentViewTime;
		RequestEnd = CurrentViewTime.AddSeconds(Offset);
        RType = RT;
        FetchData();
	}
	
	/// <summary>
	/// Once a whole snapshot is loaded, the cursor is replayed from memory. Otherwise the window
	/// collapses to the cursor and is requested as a single moment.
	/// </summary>
	public void FetchInstant()
	{
        if (LoadedEverything)
        {
            PrimaryStream.Playback(CurrentViewTime);
        }
        else
        {
		    Mode = HistorianMode.instant;
		    RequestStart = CurrentViewTime;
		    RequestEnd = CurrentViewTime;
            FetchData();
        }
	}

	private void FetchData()
	{
        RequestWholeRange();
	}

    /// <summary>
    /// Takes one of three paths. If the request equals the buffer, no primary data is needed: when
    /// comparing, the comparison is re-requested for a window of the same length from
    /// ComparisonBase; when not, renderers from an earlier comparison are cancelled. When comparing
    /// against live, only comparison data is fetched. Otherwise the primary stream is cleared and
    /// reloaded, with a matching comparison request.
    /// </summary>
    private void RequestWholeRange()
    {
        if (RequestStart == BufferStart && RequestEnd == BufferEnd)
        {            
            if (Comparison)
            {
                if (ComparisonStream != null)
                {                   
                    ComparisonStream = null;
                }
                CompareRequestStart = ComparisonBase;
                // The comparison window has the same length as the primary one, for example
                // primary 10:00–10:05 (300 s) with base 08:00 gives 08:00–08:05.
                CompareRequestEnd = ComparisonBase.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
                if (CompLoading != null) StopCoroutine(CompLoading);
                if (CompBuffering != null) StopCoroutine(CompBuffering);
                CompLoading = null;
                CompBuffering = null;
                Status = HistorianStatus.requesting;                
                StartCoroutine(RequestComparisonData());
                WasComparing = true;
            }
            else
            {
                if (WasComparing)
                {
                    foreach (ComparisonRenderer Ren in Comparitors)
                    {
                        Ren.Ren.RenderCancel();
                    }
                }
            }
            return;
        }
        if (Comparison && CompareAgainstLive)
        {
            // The primary stream is replaced by an empty one because live data supplies the
            // current values in this case.
            PrimaryStream = new HistoryStream();
            if (Comparison)
            {
                CompareRequestStart = ComparisonBase;
                CompareRequestEnd = ComparisonBase.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
                if (CompLoading != null) StopCoroutine(CompLoading);
                if (CompBuffering != null) StopCoroutine(CompBuffering);
                CompLoading = null;
                CompBuffering = null;
                FirstCallCmp = true;
                StartCoroutine(RequestComparisonData());
            }
            return;
        }

        // A fresh window: both streams are rebuilt from scratch, and SampleWidth returns to 60
        // before any playback sizing.
        FirstCall = true;
        PrimaryStream.Clear();
        if (ComparisonStream != null)
        {
            ComparisonStream = null;
        }
        FirstCall = true;
        FirstCallCmp = true;
        SampleWidth = 60;

        Debug.Log("New Request for a Range: Going Into Buffering State");
        Status = HistorianStatus.requesting;
        Debug.Log("New Request for a Range: Going Into Buffering for " + RequestEnd.Subtract(RequestStart).TotalSeconds + "s");

        if (Mode == HistorianMode.playback)
        {
            TimeSpan Duration = RequestEnd.Subtract(RequestStart);
            // Playback loads in pieces. A 2-hour request is cut to its first SampleWidth (60)
            // seconds, and MoreFetch marks that the rest comes later through RequestNextSegment.
            if (Duration.TotalSeconds > SampleWidth)
            {
                RequestEnd = RequestStart.AddSeconds(SampleWidth);
                Debug.Log("Resizing Initial Data Grab - " + RequestStart.ToString() + " - " + RequestEnd.ToString());
                Debug.Log("Flagging For Buffered Data Loading...");
                MoreFetch = true;
            }            
        }
        Debug.Log("Sending Data Request...");
        // Any earlier request or parse is stopped before a new one starts, so two replies never
        // write into the primary stream at once.
        if (LoadingRoutine != null) StopCoroutine(LoadingRoutine);
        if (BufferRoutine != null) StopCoroutine(BufferRoutine);
        LoadingRoutine = null;
        BufferRoutine = null;
        
        LoadingRoutine = StartCoroutine(RequestData());

        if (Comparison)
        {
            CompareRequestStart = ComparisonBase;
            CompareRequestEnd = ComparisonBase.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
            if (CompLoading != null) StopCoroutine(CompLoading);
            if (CompBuffering != null) StopCoroutine(CompBuffering);
            CompLoading = null;
            CompBuffering = null;
            StartCoroutine(RequestComparisonData());
        }
    }

    [HideInInspector]
    public DateTime ComparisonTime
    {
        get
        {
            return ComparisonBase;
        }
    }

    /// <summary>
    /// Extends the buffer forward. It requests from BufferEnd with FirstCall false, so RequestData
    /// sends continue and ProcessHistory trims and appends rather than clearing. SampleWidth is
    /// raised to at least 10 × the integer speed: speed 8 gives at least 80 s, while speed 0.5
    /// truncates to 0 and changes nothing.
    /// </summary>
    private void RequestNextSegment()
    {
        Updating = true;
        RequestStart = BufferEnd;
        FirstCall = false;
        if (SampleWidth < 10 * (int)PlaybackSpeed)
        {
            SampleWidth = 10 * (int)PlaybackSpeed;
        }
        RequestEnd = BufferEnd.AddSeconds(SampleWidth);
        Debug.Log("Requesting " + SampleWidth + " seconds of data!");

        Debug.Log("Sending Update Request...");
        if (LoadingRoutine != null) StopCoroutine(LoadingRoutine);
        if (BufferRoutine != null) StopCoroutine(BufferRoutine);
        LoadingRoutine = null;
        BufferRoutine = null;
        LoadingRoutine = StartCoroutine(RequestData());
        if (Comparison)
        {
            CompareRequestStart = ComparisonBase;
            // The comparison segment starts at the current ComparisonBase, which Update has
            // already moved along with the cursor, and matches the primary segment's length.
            CompareRequestEnd = CompareRequestStart.AddSeconds((RequestEnd - RequestStart).TotalSeconds);
            if (CompLoading != null) StopCoroutine(CompLoading);
            if (CompBuffering != null) StopCoroutine(CompBuffering);
            CompLoading = null;
            CompBuffering = null;
            StartCoroutine(RequestComparisonData());
        }
    }

    /// <summary>
    /// Reloads a SampleWidth-long window starting at CV; SetCursor uses it when the cursor leaves
    /// the requested window. A waiting historian is moved to requesting.
    /// </summary>
    private void RequestAtTime(DateTime CV)
    {
        Updating = true;
        RequestStart = CV;
        RequestEnd = CV.AddSeconds(SampleWidth);

        if (Status == HistorianStatus.waiting)
        {
            Debug.LogError("Moving from Waiting into Requesting State");
            Status = HistorianStatus.requesting;
        }

        MoreFetch = false;
        if (RequestEnd.Subtract(RequestStart).TotalSeconds > SampleWidth)
        {
            RequestEnd = RequestStart.AddSeconds(SampleWidth);
            Debug.Log("Resizing Resync Data Grab - " + RequestStart.ToString() + " - " + RequestEnd.ToString());
            MoreFetch = true;
        }

        Debug.Log("Sending Update Request...");
        LoadingRoutine = StartCoroutine(RequestData());
    }

	/// <summary>
	/// Clearing BufferStart makes RequestWholeRange skip its no-change path, so even the same range
	/// is fetched again.
	/// </summary>
	public void SetRange(DateTime Start, DateTime End)
	{
		Mode = HistorianMode.range;
		RequestStart = Start;
		RequestEnd = End;			
		
        BufferStart = DateTime.MinValue;
        RequestWholeRange();
	}
	
	/// <summary>
	/// Returns the requested window, not the buffered one; the two differ while a request is in
	/// flight.
	/// </summary>
	public DateTime StartTime
	{
		get{ return RequestStart; }
	}
	
	public DateTime EndTime
	{
		get{ return RequestEnd; }
	}

	/// <summary>
	/// Builds and posts the bulk history form for the primary window, waits for the reply, stores
	/// its text and widens the buffer bounds. LoadHistory then parses the reply. Scanning is true
	/// for the whole run.
	/// </summary>
	private IEnumerator RequestData()
	{
        Scanning = true;
		WWW query;
		WWWForm Frm = null;
        LoadStartTime = Time.time;

        // Drops values each point has already played past, except one, before more data arrives;
        // see HistoryPoint.Cleanup.
        PrimaryStream.ClearOld();
		
		string url = Srv.WebURL + "/api/gethistorybulk";
		// Adds an http scheme when the configured server address has none.
		if (url.ToLower().IndexOf("http") == -1) {
			url = "http://" + url;
		}

		int x = 0;
		string Codes = string.Empty;
        System.Text.StringBuilder SB = new System.Text.StringBuilder();
        IsDiscrete = new List<bool>();
        x = -1;
        List<string> AlreadyAdded = new List<string>();
        RequestIndexMap = new List<int>();
        int SrcIndex = -1;
		// Each distinct source code is sent once, joined with underscores. x counts the request
		// columns and SrcIndex the DataList entries, which RequestIndexMap links.
		foreach (DynamicServerSource.DynamicData DD in Src.DataList) {
            SrcIndex++;
            if (AlreadyAdded.Contains(DD.Source))
            {
                continue;
            }
            AlreadyAdded.Add(DD.Source);
            RequestIndexMap.Add(SrcIndex);
             x++;
			if (SB.Length > 0) {
                SB.Append("_");
			}
            SB.Append(DD.Source);
            bool Discrete = false;
            if (DD.Source.Contains("measurement") == false)
            {
                Discrete = true;
            } 
            IsDiscrete.Add(Discrete);
            // Logs which request column these two particular sources landed in; the request itself
            // is unaffected.
            if (DD.Source == "24:13:position")
            {
                Debug.LogError("Column #" + x + " being used for RS55 location.");
                
            }
            if (DD.Source == "12:13:position")
            {
                Debug.LogError("Column #" + x + " being used for RS1 location.");
                
            }
             
		}
		Codes = SB.ToString();

		if (PrimaryContext == 0) {
			PrimaryContext = 1;
		}

		// Times are sent in UTC; ProcessHistory reads reply stamps as UTC epoch seconds, and
		// Playback converts the cursor to UTC to match.
		DateTime RS = RequestStart.ToUniversalTime();
		DateTime RE = RequestEnd.ToUniversalTime();
		Frm = new WWWForm();
		Frm.AddField("points", Codes);
		Frm.AddField("start", RS.ToString("yyyy-MM-dd HH:mm:ss"));
		Frm.AddField("end", RE.ToString("yyyy-MM-dd HH:mm:ss"));
		Frm.AddField("format", "tdle");
        Frm.AddField("context", PrimaryContext);
		string F = "interp";
        DataSplit = -1f;
		if (Mode == HistorianMode.instant) {
			F = "interp";
			// The form's end field is already set from RE, so this only aligns RequestEnd, which
			// later becomes BufferEnd, with the single moment.
			RequestEnd = RequestStart;
		}

		// Follow-on segments ask for continue instead of interp.
		if (FirstCall == false) {
			F = "continue";
		}
		int grain = (int)(RequestEnd - RequestStart).TotalSeconds;
        // Grain is -30 for playback and range requests, and -1 for instant requests or range
        // requests that use an aggregation function.
        grain = -30;
		if (Mode == HistorianMode.instant) {
			grain = -1;
		}

		// Outside range mode the aggregation is cleared, so switching to playback or instant drops
		// it for later range requests too.
		if (Mode != HistorianMode.range) {
			m_Aggregation = string.Empty;
		} else {
			if (m_Aggregation != string.Empty) {
				F = m_Aggregation;
				grain = -1;
			}
		}

		Frm.AddField("function", F);
		Frm.AddField("grain", grain);

        Debug.Log("Requesting History: " + url + "?function=" + F + "&grain=" + grain + "&start=" + RS.ToString("yyyy-MM-dd HH:mm:ss") + "&end=" + RE.ToString("yyyy-MM-dd HH:mm:ss") + "&format=" + "tdle");
        if (Frm == null)
        {
            query = new WWW(url);
        }
        else
        {
            query = new WWW(url, Frm);
        }

        // From here on, Stop calls that use LoadingRoutine no longer reach this coroutine.
        LoadingRoutine = null;

        float Tm = Time.time;
		yield return query;
        Debug.Log("Total Query Time: " + (Time.time - Tm));
        // If the historian went live while the request was pending, the reply is discarded.
        if (Status != HistorianStatus.live)
        {
            // During background segment loads the status stays playback, so Update keeps moving
            // the cursor while new data is fetched.
            if (Status != HistorianStatus.playback)
            {
                Status = HistorianStatus.downloading;
            }
            try
            {
                if (string.IsNullOrEmpty(query.error) == false)
                {
                    Debug.Log("Error Response: " + query.error);
                    Status = HistorianStatus.nodata;
                }
                else
                {
                    Debug.Log("Loading History...");
                    HistoryContent = query.text;
                    SaveDebugContent();
                    // Widens the buffer to cover the request; ProcessHistory later sets both
                    // bounds to the request window.
                    if (RequestStart < BufferStart || BufferStart == DateTime.MinValue)
                    {
                        BufferStart = RequestStart;
                    }

                    if (RequestEnd > BufferEnd)
                    {
                        BufferEnd = RequestEnd;
                    }
                    LoadHistory(RS, RE);
                }
            }
            catch (Exception E)
            {
                Debug.LogError(E.Message);
            }

        }

        Scanning = false;
	}

    /// <summary>
    /// Writes the raw reply to a fixed local text file for inspection; any file error is swallowed,
    /// so it never interrupts loading.
    /// </summary>
    private void SaveDebugContent()
    {
        try
        {
            TextWriter TW = System.IO.File.CreateText("c:\\tmp\\loadeddata.txt");
            TW.WriteLine(HistoryContent);
            TW.Flush();
            TW.Close();
        }
        catch
        {
        }
    }


	/// <summary>
	/// Marks a load in progress for Update, drops any processing thread, and starts ProcessHistory
	/// with the UTC request bounds. Status becomes buffering unless playback is already running.
	/// </summary>
	private void LoadHistory(DateTime St, DateTime En)
	{
        Loading = true;
        AwaitingLoad = true;
        if (ProcessingThread != null)
        {
            ProcessingThread.Abort();
            ProcessingThread = null;
        }
        LoadingRoutine = null;
        if (Status != HistorianStatus.playback)
        {
            Status = HistorianStatus.buffering;
        }
        BufferRoutine = StartCoroutine(ProcessHistory(St, En));
	}

    /// <summary>
    /// Parses the reply in three stages with a yield after each: prepare the stream, build a lookup
    /// of existing points, then read lines. Each line is epochSeconds,column,value; any further
    /// fields are rejoined into the value. For example "100,2,12.5" adds 12.5 at epoch + 100 s to
    /// column 2. Afterwards the buffer bounds are set and, unless a comparison is still buffering,
    /// the loading flags are cleared.
    /// </summary>
    private IEnumerator ProcessHistory(DateTime St, DateTime En)
    {
        StringReader Rdr = null;
        Dictionary<string, int> Lookup = null;

        Debug.Log("Processing Started Between " + St + " and " + En);
        float PTime = Time.time;
        // A follow-on segment first removes every value stamped after its start St, so the new
        // data replaces rather than overlaps the old tail.
        if (FirstCall)
        {
            PrimaryStream.Clear();
        }
        else
        {
            PrimaryStream.TrimEnd(St);
        }
        yield return null;

        DynamicServerSource DSS = gameObject.GetComponent<DynamicServerSource>();
        DSS.ReleaseHistoryStream(false);
        try
        {
            Rdr = new StringReader(HistoryContent);
            if (PrimaryStream == null)
            {
                PrimaryStream = new HistoryStream();
                Debug.Log("Reset History Data.");
            }
            // Unless playback is running, the point list is replaced and the parse starts from
            // nothing; during playback, existing points are kept and extended.
            if (PrimaryStream.Points == null || Status != HistorianStatus.playback)
            {
                PrimaryStream.Points = new List<HistoryPoint>();
                Debug.Log("Reset History Points");
            }
            if (Mode == HistorianMode.instant)
            {
                PrimaryStream.Points = new List<HistoryPoint>();
            }
            // Keyed by SourceID as text so it matches the column field of each reply line
            // directly.
            Lookup = new Dictionary<string, int>();
            if (PrimaryStream != null)
            {
                int i = 0;
                foreach (HistoryPoint point in PrimaryStream.Points)
                {
                    Lookup.Add(point.SourceID.ToString(), i);
                    i++;
                }
            }
            // With no points kept, the load counts as a first call, so LoadNonTrivialData runs at
            // the end.
            if (PrimaryStream.Points.Count == 0)
            {
                FirstCall = true;
            }

        }
        catch (Exception E)
        {
            // A failure here leaves Rdr null, so the line loop is skipped, and the flags are reset
            // so Update does not wait forever.
            Debug.LogError("Failed To Process History - " + E.Message + " / " + E.StackTrace);
            ProcessingThread = null;
            Loading = false;
            HistoryContent = string.Empty;
            Updating = false;
            Settled = true;
            Rdr = null;
        }
        yield return null;

        // Lines parsed per frame before yielding. The first yield calibrates it: Average is (0.1 −
        // 0.04) / 2 = 0.03, so a 0.015 s frame gives Factor 2 and raises 251 to 502. After that it
        // rises by 25 when frames take under 0.04 s and falls by 25, to no less than 100, when
        // they take over 0.1 s.
        int AdaptiveThreshold = 251;
        float TargetTimeMax = 0.1f;
        float TargetTimeMin = 0.04f;

        if (Rdr != null)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            int lcount = 0;
            lock (this)
            {
                string Line = Rdr.ReadLine();
                while (Line != null)
                {
                    string[] bits = Line.Split(',');
                    // Lines with fewer than three fields, such as blank lines, are skipped.
                    if (bits.Length < 3)
                    {
                        Line = Rdr.ReadLine();
                        continue;
                    }
                    bool Good = false;
                    string Val = bits[2];
                    // Values may themselves contain commas, so every field after the column is
                    // joined back, for example "5,3,a,b" gives the value "a,b".
                    for (int f = 3; f < bits.Length; f++)
                    {
                        Val = Val + "," + bits[f];
                    }
                    int ValueID = -1;
                    int.TryParse(bits[1], out ValueID);
                    if (ValueID == -1)
                    {
                        // Can't Resolve IDs..
                        Debug.LogWarning("Can't Interpret Value ID: " + bits[1]);
                        Line = Rdr.ReadLine();
                        continue;
                    }
                    // Good stays false when the timestamp does not parse; such values are not
                    // stored, although the line is still read.
                    DateTime DT = DateTime.Now;
                    try
                    {
                        DT = epoch.AddSeconds(long.Parse(bits[0]));
                        Good = true;
                    }
                    catch
                    {
                        Debug.Log("Could not interpret datestamp - " + bits[0]);
                    }
                    HistoryPoint.HistoryValue HV = null;
                    try
                    {
                        // The column number selects its discrete flag; a column outside the list
                        // throws, HV stays null and the line is dropped.
                        if (IsDiscrete[ValueID])
                        {
                            HV = new HistoryPoint.HistoryValueString(DT, Val);
                        }
                        else
                        {
                            try
                            {
                                // A measurement that does not parse as a float is kept as a string
                                // value.
                                float f = float.Parse(Val);
                                HV = new HistoryPoint.HistoryValueFloat(DT, f);

                            }
                            catch
                            {
                                HV = new HistoryPoint.HistoryValueString(DT, Val);
                            }
                        }
                    }
                    catch
                    {
                        HV = null;
                    }
                    if (HV != null)
                    {
                        // First value for a column: a new HistoryPoint is linked through
                        // RequestIndexMap to the DataList entry that produced the column.
                        if (Lookup.ContainsKey(bits[1]) == false)
                        {
                            HistoryPoint HP = new HistoryPoint();
                            HP.Prop = Src.DataList[RequestIndexMap[ValueID]];
                            if (Src.DataList[ValueID].Source == "24:13:position")
                            {
                                Debug.LogError("Mapping " + ValueID + " to #55 position - example value = " + HV.Value);
                            }
                            if (Src.DataList[ValueID].Source == "12:13:position")
                            {
                                Debug.LogError("Mapping " + ValueID + " to #1 position - example value = " + HV.Value);
                            }
                            HP.Values = new List<HistoryPoint.HistoryValue>();
                            try
                            {
                                if (Good)
                                {
                                    HP.Values.Add(HV);
                                }
                            }
                            catch (Exception E)
                            {
                                Debug.Log("Initial Record Not Loaded From '" + Line + "' (" + E.Message + " - " + E.StackTrace + ")");
                                Good = false;
                            }
                            if (Good)
                            {
                                HP.SourceID = ValueID;
                                PrimaryStream.Points.Add(HP);
                                Lookup[bits[1]] = PrimaryStream.Points.Count - 1;
                            }
                            else
                            {
                                Debug.LogError("Failed to load history record");
                            }
                        }
                        else
                        {
                            HistoryPoint HP = PrimaryStream.Points[Lookup[bits[1]]];
                            if (HP.Values.Count != 0)
                            {
                                if (Good)
                                {
                                    // Only values that are not older than the last stored one are
                                    // appended, so Values stays in time order; GetValueAt and
                                    // Animate only scan forward and rely on that.
                                    if (DT >= HP.Values[HP.Values.Count - 1].Stamp)
                                    {
                                        try
                                        {
                                            PrimaryStream.Points[Lookup[bits[1]]].AddPoint(HV);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
 
                    Line = Rdr.ReadLine();
                    lcount++;

                    // After more than AdaptiveThreshold lines the parse gives up the frame;
                    // Time.deltaTime after the yield measures how long that batch took.
                    if (lcount > AdaptiveThreshold)
                    {
                        yield return null;
                        if (AdaptiveThreshold == 251)
                        {
                            // First Run - Iterate Until Target Met
                            float Average = (TargetTimeMax - TargetTimeMin) / 2f;
                            float Factor = Average / Time.deltaTime;
                            AdaptiveThreshold = (int)(AdaptiveThreshold * Factor);
                            Debug.Log("Initial Adaptive Threshold = " + AdaptiveThreshold);
                        }
                        if (Time.deltaTime < TargetTimeMin)
                        {
                            // Increase
                            AdaptiveThreshold = AdaptiveThreshold + 25;
                        }
                        if (Time.deltaTime > TargetTimeMax)
                        {
                            AdaptiveThreshold = AdaptiveThreshold - 25;
                            if (AdaptiveThreshold < 100)
                            {
                                AdaptiveThreshold = 100;
                            }
                        }
                        lcount = 0;
                    }
                }
            }

        }
        if (Recorder != null)
        {
            Recorder.NewHistoryAvailable(PrimaryStream);
        }

        Debug.Log("Processing Complete - Total Time " + (Time.time - PTime) + " / " + AdaptiveThreshold);


        // Also resets each matched point's scan index, so playback starts from its first value.
        CheckForMissingHistory();
        // The buffer becomes the requested window; during playback its start is pulled back to the
        // cursor so the cursor stays inside it.
        BufferStart = RequestStart;

        if (Status == HistorianStatus.playback)
        {
            if (BufferStart > CurrentViewTime)
            {
                BufferStart = CurrentViewTime;
            }
        }        

        BufferEnd = RequestEnd;
        ProcessingThread = null;
        BufferRoutine = null;
        HistoryContent = string.Empty;
        ProcessingThread = null;

        // Renderer point pairs are resolved only after a fresh load; follow-on segments reuse the
        // same HistoryPoint objects.
        if (FirstCall)
        {
            LoadNonTrivialData();
        }
        FirstCall = false;
        float TTime = Time.time - LoadStartTime;
        Debug.Log("Total Request Time: " + TTime);
        // While a comparison is still buffering the loading flags stay set; ProcessComparison
        // clears them when it finishes.
        if (!Comparison || !BufferingComparison)
        {                   
            Settled = false;
            Updating = false;
            Loading = false;
            // When paused, the loaded values are pushed once so the display matches the cursor.
            if (PlaybackSpeed == 0f)
            {
                PrimaryStream.Playback(CurrentViewTime);
            }
        }
    }	
	
    /// <summary>
    /// Downloads a recorded history file and buffers it; a failed download is ignored.
    /// </summary>
    private IEnumerator FetchHistorySnapshot(string Pth)
    {
        WWW www = new WWW(Pth);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {            
            StartCoroutine(BufferHistorySnapshot(www.text));            
        }
    }

    /// <summary>
    /// Loads a recorded snapshot whose lines are dateText,sourceCode,value. Points are matched by
    /// source code rather than column number, and values are kept as plain HistoryValue objects.
    /// The snapshot's earliest and latest stamps become the buffer, the cursor start and the
    /// TimeControl range, and LoadedEverything stops further requests.
    /// </summary>
    public IEnumerator BufferHistorySnapshot(string S)
    {
        Dictionary<string, int> DynamicDataLookup = new Dictionary<string,int>();
        Dictionary<string, int> HistoryPointLookup = new Dictionary<string,int>();
        DynamicServerSource DSS = gameObject.GetComponent<DynamicServerSource>();
        DSS.ReleaseHistoryStream(false);
        if (PrimaryStream == null)
        {
            PrimaryStream = new HistoryStream();
        }           
        PrimaryStream.Points = new List<HistoryPoint>();
        int x = -1;
        foreach (DynamicServerSource.DynamicData DD in DSS.DataList)
        {
            x++;
            // Keeps the first DataList index for each source code.
            if (!DynamicDataLookup.ContainsKey(DD.Source))
            {
                DynamicDataLookup.Add(DD.Source, x);
            }
        }

        DateTime Earliest = DateTime.MaxValue;
        DateTime Latest = DateTime.MinValue;
        StringReader Rdr = new StringReader(S);
        string Ln = Rdr.ReadLine();
        while (Ln != null)
        {
            string[] Bits = Ln.Split(',');
            // An empty line ends the read; anything after it is ignored.
            if (Ln == string.Empty)
            {
                break;
            }
            if (Bits.Length < 3)
            {
                Ln = Rdr.ReadLine();
                continue;
            }
            string Val = Bits[2];
            for (int i = 3; i < Bits.Length; i++)
            {
                Val = Val + "," + Bits[i];
            }
            int HPIndex = -1;
            if (HistoryPointLookup.ContainsKey(Bits[1]) == false)
            {
                // Lines whose source code is not in DataList are skipped.
                if (DynamicDataLookup.ContainsKey(Bits[1]))
                {
                    DynamicServerSource.DynamicData DD = DSS.DataList[DynamicDataLookup[Bits[1]]];
                    HistoryPoint HP = new HistoryPoint();
                    HP.Prop = DD;
                    // Here SourceID is the point's position in the stream, not a request column.
                    HP.SourceID = PrimaryStream.Points.Count;
                    HP.Values = new List<HistoryPoint.HistoryValue>();
                    PrimaryStream.Points.Add(HP);
                    HistoryPointLookup.Add(Bits[1], PrimaryStream.Points.Count - 1);
                    HPIndex = PrimaryStream.Points.Count - 1;
                }
            }
            else
            {
                HPIndex = HistoryPointLookup[Bits[1]];
            }
            if (HPIndex != -1)
            {
                DateTime DT = DateTime.Parse(Bits[0]);
                // Stamps are stored in UTC to match Playback; Earliest and Latest keep the parsed
                // times and are used for the cursor and range.
                PrimaryStream.Points[HistoryPointLookup[Bits[1]]].AddPoint(new HistoryPoint.HistoryValue(DT.ToUniversalTime(), Val));
                if (DT < Earliest)
                {
                    Earliest = DT;
                }
                if (DT > Latest)
                {
                    Latest = DT;
                }
            }
            
            Ln = Rdr.ReadLine();
        }
        yield return 0;
        BufferStart = Earliest;
        if (Status == HistorianStatus.playback)
        {
            if (BufferStart > CurrentViewTime)
            {
                BufferStart = CurrentViewTime;
            }
        }

        BufferEnd = Latest;
        ProcessingThread = null;
        BufferRoutine = null;
        HistoryContent = string.Empty;
        ProcessingThread = null;
        
        FirstCall = false;
        CurrentViewTime = Earliest;
        if (!Comparison || !BufferingComparison)
        {
            Settled = false;
            Updating = false;
            Loading = false;
            if (PlaybackSpeed == 0f)
            {
                PrimaryStream.Playback(CurrentViewTime);
            }
        }
        Status = HistorianStatus.playback;
        Mode = HistorianMode.instant;
        BufferStart = Earliest;
        BufferEnd = Latest;

        LoadedEverything = true;
        // TimeControl must be assigned before a snapshot is loaded.
        TimeControl.SetRange(Earliest, Latest);
    }

    public void LoadRecordedHistory(string Path)
    {
        StartCoroutine(FetchHistorySnapshot(Path));
    }
			
	/// <summary>
	/// For each DataList entry, looks for a point with the same first property and at least one
	/// value. Any entry without one has "^" set on all its properties and is listed in a single
	/// warning.
	/// </summary>
	private void CheckForMissingHistory()
	{
		System.Text.StringBuilder Losses = new System.Text.StringBuilder();
		int n = 0;
		foreach (DynamicServerSource.DynamicData point in Src.DataList)
		{
			bool Found = false;
			foreach (HistoryPoint hp in PrimaryStream.Points)
			{
				if (hp.Prop.Prop[0] == point.Prop[0])
				{
                    hp.Restart();
                    if (hp.Values.Count > 0)
                    {
                        Found = true;
                        break;
                    }
                    else
                    {
                        Debug.LogWarning("History Points for " + point.Prop[0].gameObject.name + "." + point.Prop[0].Name + " Present, But Empty");
                    }
				}
			}
			if (!Found) { 
				try
				{
					Losses.Append("," + point.Prop[0].gameObject.name + "." + point.Prop[0].Name);	
					foreach (SharedProperty p in point.Prop)
					{
						p.Set("^", true);
					}
					n++;
				}
				catch
				{
				}
			}
		}
		string Miss = Losses.ToString();
		if (Miss != string.Empty)
		{
			// Substring(1) drops the leading comma added before each name.
			Debug.LogWarning("History Not Fetched For " + n + " / " + Src.DataList.Count + " Points - " + Miss.Substring(1));
		}
	}
	
	/// <summary>
	/// SampleWidth grows to 30 seconds per unit of speed and never shrinks here, for example speed
	/// 4 raises it to at least 120 s.
	/// </summary>
	public void SetPlaybackSpeed(float spd)
	{
		PlaybackSpeed = spd;

        float WSpd = 30f * spd;
        if (SampleWidth < WSpd)
        {
            SampleWidth = (int)WSpd;
        }
	}

    /// <summary>
    /// True from EnableComparison until DisableComparison.
    /// </summary>
    public bool Comparing
    {
        get { return Comparison; }
    }

    /// <summary>
    /// Spot is the start of the comparison window. Against live data, the live source keeps running
    /// and the comparison is labelled "Earlier"; otherwise live data is paused. The cursor moment
    /// is then re-fetched and the display is switched to differential mode.
    /// </summary>
    public void EnableComparison(int Context, DateTime Spot)
	{
        Debug.LogWarning("Beginning Comparison");
		if (Status == HistorianStatus.live || Status == HistorianStatus.livecomparison)
        {
            CompareAgainstLive = true;
            CompareToName = "Earlier";
            Src.Unpause();
        }
        else
        {
            Src.Pause();
            CompareAgainstLive = false;
        }
        Comparison = true;
        ComparisonBase = Spot;
        CompareRequestStart = Spot;
        CompareRequestEnd = Spot;
        // Seconds from Spot to the cursor, for example cursor 10:00 and Spot 08:00 gives 7200.
        ComparisonDistance = (float)(CurrentViewTime - Spot).TotalSeconds;
        
        FetchInstant();

        DisplayModeBase D = DataCore.GetCore().GetComponent<DisplayModeBase>();
        D.Differential = true;
	}
    /// <summary>
    /// Drops comparison data. In playback the cursor moment is fetched again; in live states the
    /// live source resumes, with ReleaseHistoryStream(true) called first. Differential display is
    /// switched off either way.
    /// </summary>
    public void DisableComparison()
    {
        Debug.LogWarning("Disabling Comparison!");
        Comparison = false;
        ComparisonStream = null;
        ComparisonStatus = HistorianStatus.waiting;
        if (Status != HistorianStatus.live && Status != HistorianStatus.livecomparison)
        {
            FetchInstant();
        }
        else
        {
            DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
            DSS.ReleaseHistoryStream(true);
            DSS.Unpause();
        }
        DisplayModeBase D = DataCore.GetCore().GetComponent<DisplayModeBase>();
        D.Differential = false;
    }

	/// <summary>
	/// Moves the cursor and shifts ComparisonBase by the same Skip: moving from 10:00 to 10:02
	/// gives Skip 120, so a base of 08:00 becomes 08:02. Inside the requested window the loaded
	/// data is reused; outside it, or with ForceReload, that window is requested again.
	/// </summary>
	public void SetCursor(DateTime Tm, bool ForceReload = false)
	{
        float Skip = (float)(Tm - CurrentViewTime).TotalSeconds;
		CurrentViewTime = Tm;
        if (Comparison)
        {
            ComparisonBase = ComparisonBase.AddSeconds(Skip);
        }
        if (!ForceReload)
        {
            if (CurrentViewTime >= RequestStart)
            {
                if (CurrentViewTime <= RequestEnd)
                {
                    if (ComparisonStream == null)
                    {
                        // The cursor may have moved backwards, so each point's forward scan
                        // restarts from its first value; Settled false makes Update push values on
                        // the next frame.
                        PrimaryStream.Resync(CurrentViewTime);
                        Settled = false;
                    }
                    else
                    {
                        // With comparison data present, differences are written right away, and
                        // each renderer gets a preview of its pair of values.
                        PrimaryStream.Compare(CurrentViewTime, ComparisonBase, ref ComparisonStream, ref ComparisonMap);
                        if (Comparitors.Count > 0)
                        {
                            try
                            {
                                foreach (ComparisonRenderer Comp in Comparitors)
                                {
                                    if (Comp.A == null || Comp.B == null)
                                    {
                                        continue;
                                    }
                                    Comp.Ren.RenderPreview(Comp.A.GetValueAt(CurrentViewTime).ToString(), Comp.B.GetValueAt(ComparisonBase).ToString());
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    return;
                }
            }
        }
        Debug.Log("  Time is outside our frame....");
        FirstCall = true;
        FirstCallCmp = true;
        Status = HistorianStatus.requesting;
        RequestAtTime(CurrentViewTime);
	}

	// Update is called once per frame
	void Update () {
        // Runs once per frame in four steps: react to a mode change, finish a completed load,
        // either move the cursor in playback or push values once when not settled, and read the
        // speed keys.
        if (Mode != LastMode)
        {
            if (Mode == HistorianMode.instant)
            {
                PlaybackSpeed = 0f;
            }
            if (Mode == HistorianMode.playback)
            {
                if (PlaybackSpeed == 0f)
                {
                    PlaybackSpeed = 1.0f;
                }
            }
            if (Mode == HistorianMode.range)
            {
                PlaybackSpeed = 0f;
            }
        }
        LastMode = Mode;
        if (!Comparison)
        {
            if (BufferingComparison)
            {
                BufferingComparison = false;
            }
        }
        // A load has finished once Loading is false, but it is held back until the comparison has
        // buffered too. Then the cursor, segment size and prefetch threshold are set and the
        // status moves to playback, livecomparison or nodata.
        if (AwaitingLoad)
        {            
            if (!Loading)
            {                
                if (!BufferingComparison)
                {                    
                    if (Status != HistorianStatus.playback)
                    {
                        // Before playback has started, the cursor jumps to the start of the loaded
                        // window.
                        CurrentViewTime = RequestStart;
                    }
                    // Set Sample Width To Suitable Size (To Reduce CPU Load)
                    float Width = 30f * PlaybackSpeed;
                    if (PlaybackSpeed == 0f)
                    {
                        Width = 30f;
                    }

                    // Segment sizing example: speed 2 gives Width 60; if the load took 25 s, Extra
                    // is 25 × 2 × 1.5 = 75, so SampleWidth becomes 75 and MoreFetchThreshold 50.
                    float LoadTime = Time.time - LoadStartTime;

                    float MinWidth = Width;

                    if (Width < MinWidth)
                    {
                        Width = MinWidth; 
                    }
                    SampleWidth = (int)Width;


                    float Extra = LoadTime * PlaybackSpeed * 1.5f;
                    if (Extra > SampleWidth)
                    {
                        SampleWidth = (int)Extra;
                    }
                    if (PlaybackSpeed != 0f)
                    {
                        Debug.Log("Final Sample Rate - " + SampleWidth + " ( " + (SampleWidth / PlaybackSpeed) + "s Worth )");
                    }
                    MoreFetch = true;
                    MoreFetchThreshold = LoadTime * 2f;
                    if (PrimaryStream.Points.Count == 0)
                    {
                        Debug.LogError("No Data Available For Query");
                        Status = HistorianStatus.nodata;
                    }
                    else
                    {
                        // A load that ends while buffering resyncs through SetCursor, so each
                        // point's scan restarts at the cursor.
                        if (Status == HistorianStatus.buffering)
                        {
                            SetCursor(CurrentViewTime);
                        }
                        if (Comparison && CompareAgainstLive)
                        {
                            Status = HistorianStatus.livecomparison;
                        }
                        else
                        {
                            Status = HistorianStatus.playback;
                        }
                    }
                    Settled = false;
                    AwaitingLoad = false;
                }
                else
                {
                    Debug.LogWarning("Still Loading Comparison Data?");
                }
                if (PrimaryStream.Points.Count > 0)
                {
                    if (!BufferingComparison)
                    {
                        if (Comparison && CompareAgainstLive)
                        {
                            Status = HistorianStatus.livecomparison;
                        }
                        else
                        {
                            Status = HistorianStatus.playback;
                        }
                    }
                }
            }
        }        

		// If have instant fetched, and within bounds now, push through list
		if (Mode == HistorianMode.playback && Status == HistorianStatus.playback) {
            // Move Forward... in playback...
            float Deltat = Time.deltaTime;
            if (Deltat > 0.1f)
            {
                Deltat = 0f; // Drop Major Framerate Crashes Out Of History Playback
            }
            // In playback the cursor moves by frame time × speed, for example 0.02 s at speed 10
            // adds 0.2 s; the comparison moment moves with it.
            CurrentViewTime = CurrentViewTime.AddSeconds(Deltat*PlaybackSpeed);
            if (Comparison)
            {
                ComparisonBase = ComparisonBase.AddSeconds(Deltat*PlaybackSpeed);
            }
            // Past the loaded data the status becomes buffering, which stops this block from
            // running until a finished load sets playback again.
            if (CurrentViewTime > BufferEnd)
            {
                // We must have hit the edge of the buffer
                if (Status != HistorianStatus.buffering)
                {
                    Debug.LogError("Exceeded Buffer End: Going Into Buffering State");
                    RequestStart = BufferEnd;
                    Status = HistorianStatus.buffering;
                }
            }
            else
            {
                if (!Comparison)
                {
                    PrimaryStream.Playback(CurrentViewTime);
                }
                else
                {
                    if (ComparisonStream != null)
                    {
                        PrimaryStream.Compare(CurrentViewTime, ComparisonBase, ref ComparisonStream, ref ComparisonMap);
                        if (Comparitors.Count > 0)
                        {
                            foreach (ComparisonRenderer Comp in Comparitors)
                            {
                                if (Comp.A == null || Comp.B == null)
                                {
                                    continue;
                                }
                                Comp.Ren.RenderPreview(Comp.A.GetValueAt(CurrentViewTime).ToString(), Comp.B.GetValueAt(ComparisonBase).ToString());
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("Comparison Stream Not Ready Yet");                            
                    }
                }
            }

            // Prefetch point, for example BufferEnd 10:10:00 with MoreFetchThreshold 3 and speed 4
            // gives 10:09:36; only one segment request runs at a time.
            DateTime Threshold = BufferEnd.AddSeconds(-((MoreFetchThreshold * PlaybackSpeed) * 2f));
            if (CurrentViewTime > Threshold)
            {
                if (!Loading && !Updating)
                {
                    RequestNextSegment();
                }
            }

            if (Comparison)
            {
                UpdateNonTrivialComparisons();
            }
            Settled = true;
		}
        else
        {
            // Outside active playback, values are pushed only once after each change, so a paused
            // cursor costs no work per frame.
            if (Settled == false)
            {
                if (!Comparison)
                {
                    PrimaryStream.Playback(CurrentViewTime);
                }
                else
                {
                    if (ComparisonStream != null)
                    {
                        PrimaryStream.Compare(CurrentViewTime, ComparisonBase, ref ComparisonStream, ref ComparisonMap);
                        if (Comparitors.Count > 0)
                        {
                            foreach (ComparisonRenderer Comp in Comparitors)
                            {
                                if (Comp.A == null || Comp.B == null)
                                {
                                    continue;
                                }
                                Comp.Ren.RenderPreview(Comp.A.GetValueAt(CurrentViewTime).ToString(), Comp.B.GetValueAt(ComparisonBase).ToString());
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("Comparison Stream Not Ready Yet");                        
                    }
                }
                
                Settled = true;
            }
        }
        // The right bracket doubles the speed and the left bracket halves it, with no bounds; a
        // speed of 0 stays 0.
        if (Input.GetKeyDown(KeyCode.RightBracket))
        {
            PlaybackSpeed = PlaybackSpeed * 2f;
        }
        if (Input.GetKeyDown(KeyCode.LeftBracket))
        {
            PlaybackSpeed = PlaybackSpeed / 2f;
        }
	}

    /// <summary>
    /// Sets the comparison moment directly without fetching; the next fetch or cursor move uses it.
    /// </summary>
    public void SetComparisonTime(DateTime Dt)
    {
        ComparisonBase = Dt;
    }

    public DateTime CurrentComparisonTime
    {
        get { return ComparisonBase; }
    }

    /// <summary>
    /// RenderPreview receives the primary and comparison values at the paired moments as text,
    /// RenderCancel ends a comparison display, and ComparisonProperty names the property whose
    /// points LoadNonTrivialData pairs for the renderer.
    /// </summary>
    public interface IComparisonRenderer
    {
        void RenderPreview(string A, string B);
        void RenderDetail(string[] Values);
        void RenderCancel();
        SharedProperty ComparisonProperty { get; }
    }

    /// <summary>
    /// A new renderer has no points until the next LoadNonTrivialData, and until then it is skipped
    /// in previews.
    /// </summary>
    public void RegisterComparisonRenderer(IComparisonRenderer Ren)
    {
        ComparisonRenderer C = new ComparisonRenderer() { Ren = Ren };
        Comparitors.Add(C);
    }
    /// <summary>
    /// Forwards to the instance on the DataCore object; nothing happens if there is none.
    /// </summary>
    public static void RegisterComparitor(IComparisonRenderer Ren)
    {
        if (DataCore.GetCore().GetComponent<ARDIHistoryPlayback>() != null)
        {
            DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().RegisterComparisonRenderer(Ren);
        }
    }
    public static void UnregisterComparitor(IComparisonRenderer Ren)
    {
        if (DataCore.GetCore().GetComponent<ARDIHistoryPlayback>() != null)
        {
            DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().UnregisterComparisonRenderer(Ren);
        }
    }
    /// <summary>
    /// Removes every entry for this renderer; x-- re-checks the index after each removal shifts the
    /// list.
    /// </summary>
    public void UnregisterComparisonRenderer(IComparisonRenderer Ren)
    {
        for (int x = 0; x < Comparitors.Count; x++)
        {
            if (Comparitors[x].Ren == Ren)
            {
                Comparitors.RemoveAt(x);
                x--;
            }
        }
    }

    /// <summary>
    /// Pairs a renderer with its primary point A and comparison point B; either may be null, and
    /// previews skip it then.
    /// </summary>
    private class ComparisonRenderer
    {
        public IComparisonRenderer Ren;
        public HistoryPoint A;
        public HistoryPoint B;
    }

    /// <summary>
    /// For each renderer, finds the points in both streams whose property list contains the
    /// renderer's property; when several points match, the last one wins. If either stream is
    /// missing, every pair is cleared.
    /// </summary>
    private void LoadNonTrivialData()
    {       
        if (PrimaryStream == null  || ComparisonStream == null)
        {            
            foreach (ComparisonRenderer Ren in Comparitors)
            {
                Ren.A = null;
                Ren.B = null;
            }
            return;
        }
        foreach (ComparisonRenderer Ren in Comparitors)
        {
            Ren.A = null;
            Ren.B = null;
            SharedProperty Prop = Ren.Ren.ComparisonProperty;
            foreach (HistoryPoint P in PrimaryStream.Points)
            {
                foreach (SharedProperty S in P.Prop.Prop)
                {
                    if (S == Prop)
                    {
                        Ren.A = P;
                    }
                }
            }
            foreach (HistoryPoint P in ComparisonStream.Points)
            {
                foreach (SharedProperty S in P.Prop.Prop)
                {
                    if (S == Prop)
                    {
                        Ren.B = P;
                    }
                }
            }
        }
    }

    private class NonTrivialComparison
    {
        public bool Initialised;
        public INonTrivialHistory Item;
        public List<Prop> Properties;
        public bool NotAvailable;

        public class Prop
        {
            public SharedProperty Property;
            public int SourceID;
        }
    }

    private class TwoStateDisplay
    {
        public string StateA;
        public string StateB;
    }
    
    /// <summary>
    /// Snapshot of one non-trivial request; RequestNTData copies the reference at its start, so a
    /// later call can replace NTParams without changing a request in flight.
    /// </summary>
    private class NTFetchParams
    {
        public DateTime From;
        public DateTime To;
        public int[] Properties;
    }

    /// <summary>
    /// Started by name so that Cooldown can stop it with StopCoroutine("RequestNTData").
    /// </summary>
    private void FetchNonTrivialHistory(int[] Properties, DateTime From, DateTime To)
    {
        Debug.Log("Fetching Non-Trivial History");
        NTParams = new NTFetchParams();
        NTParams.From = From;
        NTParams.To = To;
        NTParams.Properties = Properties;
        StartCoroutine("RequestNTData", null);
    }

    /// <summary>
    /// Posts a bulk request for the given DataList indices over the stored window and passes the
    /// reply to LoadNTHistory. Errors are logged and do not change Status.
    /// </summary>
    private IEnumerator RequestNTData()
    {
        NTFetchParams Params = NTParams;
        Scanning = true;

        WWW query;
        WWWForm Frm = null;

        string url = Srv.WebURL + "/api/gethistorybulk";
        if (url.ToLower().IndexOf("http") == -1)
        {
            url = "http://" + url;
        }

        string Codes = string.Empty;
        foreach (int i in Params.Properties)
        {
            if (Codes != string.Empty)
            {
                Codes += "_";
            }
            Codes += Src.DataList[i].Source;
        }


        Frm = new WWWForm();
        Frm.AddField("points", Codes);
        Frm.AddField("start", Params.From.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("end", Params.To.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("format", "tdle");
        Frm.AddField("context", PrimaryContext);

        Debug.Log("There are " + Params.Properties.Length + " Codes In The History Request");
        Debug.Log(Codes);
        
        float Grain = 1f;
        float Seconds = (float)(Params.To - Params.From).TotalSeconds;
        // Grain depends on the span: over one day it is 60, over ten days 3200, and otherwise no
        // grain field is sent; for example 3 days gives 60.
        if (Seconds > 24 * 60 *   60) Grain = 60f;
        if (Seconds > 24 * 60 * 60 *  10) Grain = 3200f;
        if (Grain > 1f)
        {
            Frm.AddField("grain", Grain.ToString());
        }
        Debug.Log("Requesting Non-Trivial Historian Data On " + url);
        if (Frm != null)
        {
            query = new WWW(url, Frm);
        }
        else
        {
            query = new WWW(url);
        }
        yield return query;

        try
        {
            if (string.IsNullOrEmpty(query.error) == false)
            {
                Debug.Log("Error Response: " + query.error);
            }
            else
            {

                LoadNTHistory(query.text);
            }
        }
        catch (Exception E)
        {
            Debug.LogError(E.Message + " / " + E.StackTrace);
        }

        Scanning = false;        
    }

    private void LoadNTHistory(string Txt)
    {
    }
    /// <summary>
    /// Cancels every non-trivial display, ignoring exceptions from any one item, then empties the
    /// list.
    /// </summary>
    private void CleanupNonTrivial()
    {
        if (NTList == null)
        {
            return;
        }
        
        foreach (INonTrivialHistory item in NTList)
        {
            try
            {
                Debug.Log("Cacelling Non-Trival Display");
                item.NonTrivialCancel();
            }
            catch
            {
            }
                    
        }
        NTList.Clear();
    }

    /// <summary>
    /// Returns early while a refresh is running; otherwise it only logs.
    /// </summary>
    private void RefreshNonTrivial()
    {
        if (NTRefreshing)
        {
            return ;
        }

        Debug.Log("Non Trivial Reload Not Required");
    }

    /// <summary>
    /// Posts the comparison request for the CompareRequest window. Unlike RequestData, every
    /// DataList entry is sent, duplicates included, so a reply column equals a DataList index.
    /// BufferingComparison stays true until ProcessComparison finishes, which holds the primary
    /// load back in Update.
    /// </summary>
    private IEnumerator RequestComparisonData()
    {

        ComparisonStatus = HistorianStatus.requesting;
        BufferingComparison = true;
        Scanning = true;

        WWW query;
        WWWForm Frm = null;

        ComparisonLoaded = false;

        Debug.Log("Loading Comparison Data from ARDI");

        if (ComparisonStream != null)
        {
            ComparisonStream.ClearOld();
        }
        else
        {
            ComparisonStream = new HistoryStream();

        }

        string url = Srv.WebURL + "/api/gethistorybulk";
        if (url.ToLower().IndexOf("http") == -1)
        {
            url = "http://" + url;
        }

        // Replaces the discrete list built by RequestData; both parsers read this one shared list,
        // so the request sent last decides how columns are classified.
        IsDiscrete = new List<bool>();
        string Codes = string.Empty;
        System.Text.StringBuilder SB = new System.Text.StringBuilder();
        foreach (DynamicServerSource.DynamicData DD in Src.DataList)
        {
            if (SB.Length > 0)
            {
                SB.Append("_");
            }
            bool Discrete = false;
            if (DD.Source.Contains("measurement") == false)
            {
                Discrete = true;
            }
            IsDiscrete.Add(Discrete);
            SB.Append(DD.Source);

        }
        Codes = SB.ToString();

        // A comparison context of 0 is replaced by 1 before sending, as with the primary context.
        if (ComparisonContext == 0)
        {
            ComparisonContext = 1;
        }

        DateTime RS = CompareRequestStart.ToUniversalTime();
        DateTime RE = CompareRequestEnd.ToUniversalTime();
        Frm = new WWWForm();
        Frm.AddField("points", Codes);
        Frm.AddField("start", RS.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("end", RE.ToString("yyyy-MM-dd HH:mm:ss"));
        Frm.AddField("format", "tdle");
        Frm.AddField("context", ComparisonContext);
        string F = "interp";
        DataSplit = -1f;
        // Grain depends on the primary window's length: under 30 s gives 1, otherwise -30, for
        // example 20 s gives 1 and 300 s gives -30. Instant and range modes override it with -1.
        int grain = (int)(RequestEnd - RequestStart).TotalSeconds;
        if (grain < 30) grain = 1;
        else grain = -30;
        if (Mode == HistorianMode.instant)
        {
            grain = -1;
        }
        // In range mode the function follows RType: avg unless min or max was chosen.
        if (Mode == HistorianMode.range)
        {
            F = "avg";
            if (RType == RangeType.min)
            {
                F = "min";
            }
            if (RType == RangeType.max)
            {
                F = "max";
            } 
            grain = -1;
        }
        Frm.AddField("function", F);
        Frm.AddField("grain", grain);

        Debug.Log("Request Content: " + Frm.ToString());
        Debug.Log("There are " + Src.DataList.Count + " Codes In The Comparison History Request");
        Debug.Log("Loaded Codes: " + Codes);

        Debug.Log("Requesting Comparison Historian Data On " + url + "...");

        query = new WWW(url, Frm);


        yield return query;
        try
        {
            if (string.IsNullOrEmpty(query.error) == false)
            {
                Debug.Log("Error Response: " + query.error);
            }
            else
            {
                
                ComparisonContent = query.text;
                Debug.Log("Comparison Content: " + ComparisonContent);
                LoadComparison(RS, RE);
            }
        }
        catch (Exception E)
        {
            Debug.LogError(E.Message);
        }

        Scanning = false;
        // Clears the handle only after the reply is handled, since ProcessComparison may already
        // be running.
        CompLoading = null;
    }

    /// <summary>
    /// Starts the comparison parse and sets the primary Status to requesting; ProcessComparison
    /// sets the final status.
    /// </summary>
    private void LoadComparison(DateTime StartTime, DateTime EndTime)
    {
        Status = HistorianStatus.requesting;     
     
        CompBuffering = StartCoroutine(ProcessComparison(StartTime, EndTime));        
    }

    /// <summary>
    /// Parses the comparison reply the same way ProcessHistory parses the primary one, but yields
    /// every 150 lines and uses the column number directly as the DataList index. Afterwards it
    /// sets the comparison buffer, rebuilds ComparisonMap and hands the stream to the live source
    /// or releases it. Then it clears every loading flag.
    /// </summary>
    private IEnumerator ProcessComparison(DateTime St, DateTime En)
    {
        ComparisonStatus = HistorianStatus.buffering;
        StringReader Rdr = null;
        Dictionary<string, int> Lookup = null;
        WasComparing = true;
        // As for the primary stream, a fresh load clears the points, while a follow-on load only
        // removes values after St.
        if (FirstCallCmp)
        {
            ComparisonStream.Clear();
        }
        else
        {
            ComparisonStream.TrimEnd(St);
        }
        Debug.Log("Beginning Comparison Processing...");
        float Tm = Time.time;
        try
        {
            Rdr = new StringReader(ComparisonContent);
            if (ComparisonStream == null)
            {
                ComparisonStream = new HistoryStream();
            }
            // Unless the primary status is playback, the comparison points are rebuilt from
            // nothing.
            if (ComparisonStream.Points == null || Status != HistorianStatus.playback)
            {                
                ComparisonStream.Points = new List<HistoryPoint>();
            }            
            Lookup = new Dictionary<string,int>();
            if (ComparisonStream != null)
            {
                int i = 0;
                Debug.Log("Adding Points to Stream");
                foreach (HistoryPoint point in ComparisonStream.Points)
                {
                    Lookup.Add(point.SourceID.ToString(), i);
                    i++;
                }                             
            }
        }
        catch (Exception E)
        {
            Debug.LogError("Failed To Process Comparison History - " + E.Message + " / " + E.StackTrace);
            Settled = true;
            ComparisonLoaded = true;

        }
        int tlcount = 0;
        if ( Rdr != null)
        {
            int lcount = 0;
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            lock (this)
            {
                string Line = Rdr.ReadLine();
                while (Line != null)
                {
                    string[] bits = Line.Split(',');
                    if (bits.Length < 3)
                    {
                        Debug.Log("Too Small");
                        Line = Rdr.ReadLine();
                        continue;
                    }
                    bool Good = false;
                    string Val = bits[2];
                    for (int f = 3; f < bits.Length; f++)
                    {
                        Val = Val + "," + bits[f];
                    }
                    // int.Parse throws on a bad column field, which ends the coroutine; the
                    // primary parser skips such lines instead.
                    int ValueID = int.Parse(bits[1]);

                    DateTime DT = DateTime.Now;
                    try
                    {
                        DT = epoch.AddSeconds (long.Parse(bits[0]));
                        Good = true;
                    }
                    catch
                    {
                        Debug.Log("Could not interpret datestamp - " + bits[0]);
                    }
                    HistoryPoint.HistoryValue HV = null;
                    try
                    {
                        if (IsDiscrete[ValueID])
                        {
                            HV = new HistoryPoint.HistoryValueString(DT, Val);
                        }
                        else
                        {
                            try
                            {
                                float f = float.Parse(Val);
                                HV = new HistoryPoint.HistoryValueFloat(DT, f);

                            }
                            catch
                            {
                                HV = new HistoryPoint.HistoryValueString(DT, Val);
                            }
                        }
                    }
                    catch
                    {
                        HV = null;
                    }
                    if (HV != null)
                    {
                        if (Lookup.ContainsKey(bits[1]) == false)
                        {
                            HistoryPoint HP = new HistoryPoint();
                            HP.Prop = Src.DataList[int.Parse(bits[1])];
                            HP.Values = new List<HistoryPoint.HistoryValue>();
                            try
                            {
                                if (Good)
                                {
                                    HP.Values.Add(HV);
                                }
                            }
                            catch (Exception E)
                            {
                                Debug.Log("Initial Record Not Loaded From '" + Line + "' (" + E.Message + " - " + E.StackTrace + ")");
                                Good = false;
                            }
                            if (Good)
                            {
                                HP.SourceID = int.Parse(bits[1]);
                                ComparisonStream.Points.Add(HP);
                                Lookup[bits[1]] = ComparisonStream.Points.Count - 1;
                            }
                        }
                        else
                        {
                            try
                            {
                                if (Good)
                                {
                                    ComparisonStream.Points[Lookup[bits[1]]].AddPoint(HV);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    Line = Rdr.ReadLine();
                    lcount++;
                    tlcount++;
                    if (lcount > 150)
                    {
                        yield return null;
                        lcount = 0;
                    }
                }
            }

        }
        Debug.Log("Comparison Processing Almost Done @ " + (Time.time - Tm) + " / " + tlcount + " lines.");
        
        // The comparison buffer is set to the request window, whether or not any data came back.
        CompareBufferStart = CompareRequestStart;
        CompareBufferEnd = CompareRequestEnd;
        ComparisonContent = string.Empty;

        FirstCallCmp = false;

        // With no comparison data, the status falls back to live or playback according to the
        // comparison kind, and ComparisonStatus becomes nodata.
        if (ComparisonStream.Points.Count == 0)
        {
            if (CompareAgainstLive)
            {
                ComparisonStatus = HistorianStatus.nodata;
                Status = HistorianStatus.live;
            }
            else
            {
                ComparisonStatus = HistorianStatus.nodata;
                Status = HistorianStatus.playback;
            }
            DynamicServerSource DSS = gameObject.GetComponent<DynamicServerSource>();
            DSS.ReleaseHistoryStream(false);

        }
        else
        {
            ComparisonStatus = HistorianStatus.playback;
            CompBuffering = null;
            // The primary status is only changed when the primary load has finished; otherwise
            // Update sets it.
            if (!Loading)
            {
                if (Comparison && CompareAgainstLive)
                {
                    Status = HistorianStatus.livecomparison;
                }
                else
                {
                    Status = HistorianStatus.playback;
                }
            }
            // Rebuilt from scratch so each SourceID points to its current index in
            // ComparisonStream.Points.
            ComparisonMap = null;
            ComparisonMap = new Dictionary<int, int>();
            int i = -1;
            foreach (HistoryPoint point in ComparisonStream.Points)
            {
                i++;
                ComparisonMap.Add(point.SourceID, i);
            }
            // Against live, the comparison stream is handed to the live source through
            // SetHistoryStream; otherwise the source releases any stream it holds.
            if (CompareAgainstLive)
            {
                DynamicServerSource DSS = gameObject.GetComponent<DynamicServerSource>();
                DSS.SetHistoryStream(ComparisonStream);
                Debug.Log("Installed Comparison Stream Into DynamicServerSource");
            }
            else
            {
                DynamicServerSource DSS = gameObject.GetComponent<DynamicServerSource>();
                DSS.ReleaseHistoryStream(false);
            }
            LoadNonTrivialComparison();
        }        

        // Clearing Loading and Updating here also completes a primary load that was waiting, so
        // Update's AwaitingLoad branch can finish it.
        BufferingComparison = false;
        FirstCallCmp = false;
        Updating = false;
        Loading = false;
        Settled = true;
        // When paused, SetCursor pushes the compared values for the current moment at once.
        if (!Loading)
        {
            if (PlaybackSpeed == 0f)
            {
                SetCursor(CurrentViewTime);
            }
        }
        Debug.Log("And finalised after " + ( Time.time - Tm));
    }

    private void LoadNonTrivialComparison()
    {
        LoadNonTrivialData();
    }

    private void UpdateNonTrivialComparisons()
    {
    }

    /// <summary>
    /// The points loaded for one time window, with operations that act on every point: clearing,
    /// trimming, dumping, playing back and comparing.
    /// </summary>
    public class HistoryStream
    {
        /// <summary>
        /// Set by Compare when a point has no partner in the other stream or its partner's value is
        /// not a float; reset by Clear.
        /// </summary>
        public bool MapIssues = false;
        public List<ARDIHistoryPlayback.HistoryPoint> Points = new List<ARDIHistoryPlayback.HistoryPoint>();
        public DateTime EndsAt = DateTime.Now;

        public void Clear()
        {
            Points = new List<ARDIHistoryPlayback.HistoryPoint>();
            MapIssues = false;
        }

        /// <summary>
        /// Asks every point to drop values it has already played past; see HistoryPoint.Cleanup.
        /// </summary>
        public void ClearOld()
        {
            foreach (ARDIHistoryPlayback.HistoryPoint point in Points)
            {
                point.Cleanup();
            }
        }

        public void TrimEnd(DateTime T)
        {
            foreach (ARDIHistoryPlayback.HistoryPoint point in Points)
            {
                point.TrimEnd(T);
            }
        }

        /// <summary>
        /// Each Dump call writes the next numbered file, for example Fldr + "1.txt" and then Fldr +
        /// "2.txt". It lists each point's property names and then its values, trying the float type
        /// first and the string type next.
        /// </summary>
        private int DumpIndex = 1;
        public void Dump(string Fldr)
        {
            TextWriter TW = System.IO.File.CreateText(Fldr + DumpIndex + ".txt");
            DumpIndex++;
            foreach (ARDIHistoryPlayback.HistoryPoint pt in Points)
            {
                TW.WriteLine("-----");
                foreach (SharedProperty Prop in pt.Prop.Prop)
                {
                    TW.WriteLine(Prop.gameObject.name + "." + Prop.Name);
                }
                TW.WriteLine("-----");
                foreach (ARDIHistoryPlayback.HistoryPoint.HistoryValue HV in pt.Values)
                {
                    try
                    {
                        ARDIHistoryPlayback.HistoryPoint.HistoryValueFloat HF = (ARDIHistoryPlayback.HistoryPoint.HistoryValueFloat)HV;
                        TW.WriteLine("  " + HV.Stamp.ToString() + " = " + HF.Value);
                    }
                    catch
                    {
                        ARDIHistoryPlayback.HistoryPoint.HistoryValueString HS = (ARDIHistoryPlayback.HistoryPoint.HistoryValueString)HV;
                        TW.WriteLine("  " + HV.Stamp.ToString() + " = '" + HS.Value + "'");
                    }
                }
            }
            TW.Flush();
            TW.Close();
        }

        /// <summary>
        /// Animates every point at the cursor in UTC; an exception from one point is ignored so the
        /// rest still update.
        /// </summary>
        public void Playback(DateTime CurrentViewTime)
        {
            DateTime CurrentTime = CurrentViewTime.ToUniversalTime();
            lock (this)
            {
                foreach (ARDIHistoryPlayback.HistoryPoint point in Points)
                {
                    try
                    {
                        point.Animate(CurrentTime);
                    }
                    catch
                    {
                    }
                }
            }
        }

        // Note Only One Of This And 'Playback' Should Be Running..
        public void Compare(DateTime CurrentViewTime, DateTime CompareTime, ref HistoryStream Other, ref Dictionary<int, int> Map)
        {
            // For each point, writes the comparison value minus the current value into its
            // properties, for example current 12.5 and comparison 15 gives "2.5". Points whose
            // current value is not a float get their own text set instead. Map turns a SourceID
            // into an index in Other.Points.
            DateTime CurrentTime = CurrentViewTime.ToUniversalTime();
            DateTime CompareBaseTime = CompareTime.ToUniversalTime();
            int i = -1;
            foreach (ARDIHistoryPlayback.HistoryPoint point in Points)
            {
                i++;
                float A;

                try
                {
                    // The unboxing cast fails for anything but a boxed float, for example a string
                    // value or the int 0 returned for an empty point, and that sends the point
                    // down the text path.
                    A = (float)point.GetValueAt(CurrentTime);
                }
                catch
                {
                    string str;
                    try
                    {
                        str = point.GetValueAt(CurrentTime).ToString();
                    }
                    catch
                    {
                        // If even reading as text fails, the point's first stored value is used.
                        str = point.Values[0].Value.ToString();
                    }
                    foreach (SharedProperty P in point.Prop.Prop)
                    {
                        P.Set(str);
                    }
                    A = 0f;
                    continue;
                }
                try
                {
                    float Comparison = (float)Other.Points[Map[point.SourceID]].GetValueAt(CompareBaseTime);
                    
                    float Difference =  Comparison - A;
                    foreach (SharedProperty P in point.Prop.Prop)
                    {
                        P.Set(Difference.ToString(), true);
                    }
                }
                catch (Exception)
                {
                    // A missing map entry or a non-float partner value is only flagged; that
                    // point's properties keep their previous value.
                    MapIssues = true;
                }
            }
        }

        /// <summary>
        /// Resets every point's scan index to its first value; the time argument is not used.
        /// </summary>
        public void Resync(DateTime CurrentViewTime)
        {
            foreach (ARDIHistoryPlayback.HistoryPoint point in Points)
            {
                point.Restart();
            }
        }

        /// <summary>
        /// Clips every point to the window; see HistoryPoint.Trim.
        /// </summary>
        public void Trim(DateTime From, DateTime To)
        {
            foreach (ARDIHistoryPlayback.HistoryPoint H in Points)
            {
                H.Trim(From, To);
            }
        }

        /// <summary>
        /// Smallest gap in seconds between consecutive stamps across all points, for example stamps
        /// 0, 5 and 7 s give 2. It returns 999999 when no point has two values.
        /// </summary>
        public float GetMinHistoryRate()
        {
            float Mnm = 999999f;
            foreach (ARDIHistoryPlayback.HistoryPoint H in Points)
            {            
                for (int i = 1; i < H.Values.Count; i++)
                {
                    float Secs = (float)(H.Values[i].Stamp - H.Values[i - 1].Stamp).TotalSeconds;
                    if (Secs < Mnm)
                    {
                        Mnm = Secs;
                    }
                }
            }
            return UnityEngine.Mathf.Abs(Mnm);
        }
    }

    /// <summary>
    /// Time-ordered values for one DataList entry, plus a forward-moving scan index that playback
    /// uses to find the pair of values around a given time.
    /// </summary>
    public class HistoryPoint
    {
        public DynamicServerSource.DynamicData Prop;
        public List<HistoryValue> Values;
        /// <summary>
        /// The request column for primary and comparison data, or the stream position for
        /// snapshots; the parsers' Lookup tables and ComparisonMap are keyed on it.
        /// </summary>
        public int SourceID;
        public class DVec3
        {
            private double x = 0.0;
            private double y = 0.0;
            private double z = 0.0;
        }
        /// <summary>
        /// Base value type: it cannot interpolate, is not numeric, and its InterpolateBetween and
        /// Parse return null. Snapshot values are stored as this base type.
        /// </summary>
        public class HistoryValue
        {
            public System.DateTime Stamp;
            public object Value;
            public HistoryValue(DateTime D, object V)
            {
                Stamp = D;
                Value = V;
            }
            public virtual object InterpolateBetween(object A, object B, float Perc)
            {
                return null;
            }
            public virtual object Parse(string S)
            {
                return null;
            }
            public virtual bool CanInterpolate()
            {
                return false;
            }
            public virtual bool IsNumeric()
            {
                return false;
            }
        }
        public class HistoryValueFloat
            : HistoryValue
        {
            public HistoryValueFloat(DateTime D, float V)
                : base(D, V)
            {

            }
            /// <summary>
            /// Mathf.Lerp clamps Perc to the range 0 to 1, for example A 2, B 4 and Perc 0.25 give
            /// 2.5.
            /// </summary>
            public override object InterpolateBetween(object A, object B, float Perc)
            {
                float Af = (float)A;
                float Bf = (float)B;
                return Mathf.Lerp(Af, Bf, Perc);
            }
            public override object Parse(string S)
            {
                return float.Parse(S);
            }
            public override bool CanInterpolate()
            {
                return true;
            }
            public override bool IsNumeric()
            {
                return true;
            }
        }
        public class HistoryValueString
            : HistoryValue
        {
            public HistoryValueString(DateTime D, string V)
                : base(D, V)
            {

            }
            /// <summary>
            /// Strings step rather than blend: the earlier value A holds until the next stamp.
            /// </summary>
            public override object InterpolateBetween(object A, object B, float Perc)
            {
                return A;
            }
            public override object Parse(string S)
            {
                return S;
            }
        }

        /// <summary>
        /// Index of the first value stamped at or after the last time played. It only moves
        /// forward; GetValueAt sets it to -2 after running past the end, and Restart sets it back
        /// to 0.
        /// </summary>
        private int NextIndex = 0;

        /// <summary>
        /// Removes values from the end while they are later than T, for example stamps 1, 2, 3 and
        /// 4 s with T = 2.5 s keep 1 and 2.
        /// </summary>
        public void TrimEnd(DateTime T)
        {
            while (Values.Count > 0)
            {
                if (Values[Values.Count - 1].Stamp > T)
                {
                    Values.RemoveAt(Values.Count - 1);
                }
                else
                {
                    break;
                }
            }
        }

        public void Restart()
        {
            NextIndex = 0;
        }

        /// <summary>
        /// Replaces the value when the stamp repeats, and skips an unchanged value less than 1.5 s
        /// after the last one. It needs a non-empty list whose last entry is a float value, or the
        /// cast throws.
        /// </summary>
        public void AddPoint(DateTime Stamp, float Value)
        {
            HistoryValueFloat Last = (HistoryValueFloat)Values[Values.Count - 1];
            if (Stamp == Last.Stamp)
            {
                Values[Values.Count - 1].Value = Value;
                return;
            }
            if (((float)Last.Value) == Value)
            {
                if ((Stamp - Last.Stamp).TotalSeconds < 1.5)
                {
                    return;
                }
            }

            Values.Add(new HistoryValueFloat(Stamp, Value));
        }

        /// <summary>
        /// A value with the same stamp as the last one is dropped, so the first value received for
        /// a stamp is kept. An equal float within 1.5 s is also dropped: with last 5.0 at t, a 5.0
        /// at t + 1 s is skipped but one at t + 2 s is added. Values whose cast to float throws are
        /// always added.
        /// </summary>
        public void AddPoint(HistoryValue HV)
        {
            if (Values.Count == 0)
            {
                Values.Add(HV);
                return;
            }
            HistoryValue Last = Values[Values.Count - 1];
            if (HV.Stamp == Last.Stamp)
            {
                return;
            }
            
            try
            {
                // Shorthand For Equals...
                if (((float)Last.Value) == ((float)HV.Value))
                {
                    if ((HV.Stamp - Last.Stamp).TotalSeconds < 1.5)
                    {
                        return;
                    }
                }
            }
            catch
            {
            }
            Values.Add(HV);
        }

        /// <summary>
        /// Keeps one value before the current scan position so interpolation can still work. With
        /// NextIndex 5, the first four values go, the old index 4 becomes index 0, and NextIndex
        /// becomes 1, which is the old index 5.
        /// </summary>
        public void Cleanup()
        {
            for (int i = 0; i < (NextIndex - 1); i++)
            {
                Values.RemoveAt(0);
            }
            if (NextIndex > 0)
            {
                NextIndex = 1;
            }
        }

        /// <summary>
        /// Clips values to From..To, replacing an edge value with its interpolation at the
        /// boundary. For floats at 0 s = 2 and 10 s = 4 with From 5 s, the first value becomes 3 at
        /// 5 s. A single value only has its stamp moved to From.
        /// </summary>
        public void Trim(DateTime From, DateTime To)
        {
            for (int i = 0; i < Values.Count; i++)
            {
                if (Values[i].Stamp < From)
                {
                    // Hard Trim Section - Just move the start
                    if (Values.Count == 1)
                    {
                        Values[i].Stamp = From;
                        continue;
                    }                
                    if (Values[i + 1].Stamp < From)
                    {
                        Values.RemoveAt(i);
                        i--;
                        continue;
                    }
                    else
                    {

                        float AB = (float)(Values[i + 1].Stamp - Values[i].Stamp).TotalSeconds;
                        float att = (float)(From - Values[i].Stamp).TotalSeconds;
                        float perc = att / AB;
                        Values[i].Stamp = From;
                        Values[i].Value = Values[i].InterpolateBetween(Values[i].Value, Values[i + 1].Value, perc);
                    }
                }
                if (Values[i].Stamp > To)
                {
                    // Hard Trim Section - Just move the end
                    if (Values.Count == 1)
                    {
                        break;
                    }
                    if (Values[i - 1].Stamp >= To)
                    {
                        Values.RemoveAt(i);
                        i--;
                        continue;
                    }
                    else
                    {
                        float AB = (float)(Values[i].Stamp - Values[i - 1].Stamp).TotalSeconds;
                        float att = (float)(To - Values[i - 1].Stamp).TotalSeconds;
                        float perc = att / AB;
                        Values[i].Stamp = To;
                        Values[i].Value = Values[i].InterpolateBetween(Values[i - 1].Value, Values[i].Value, perc);

                    }
                }
            }
        }

        /// <summary>
        /// Returns the value at Stamp by scanning NextIndex forward and interpolating between the
        /// values on either side. For example 2.0 at 10 s and 4.0 at 20 s, read at 15 s, gives 0.5
        /// × the gap and 3.0. Because the scan only moves forward, reading an earlier time needs
        /// Restart first. An empty point returns 0 and a single value is returned as is.
        /// </summary>
        public object GetValueAt(DateTime Stamp)
        {
            if (Values.Count == 0)
            {
                return 0;
            }
            if (Values.Count == 1)
            {
                return Values[0].Value;
            }
            if (NextIndex < 0)
            {
                return Values[Values.Count - 1].Value;
            }
            while (Stamp > Values[NextIndex].Stamp)
            {
                NextIndex++;
                if (NextIndex >= Values.Count)
                {
                    foreach (SharedProperty S in Prop.Prop)
                    {
                        S.Set(Values[Values.Count - 1].Value.ToString(), true);
                    }

                    NextIndex = -2; // Prop End
                    return Values[Values.Count - 1].Value;
                }
            }
            if (NextIndex == 0)
            {
                // At or before the first stamp the first value is returned, parsed as a float, so
                // a non-numeric first value throws here.
                return float.Parse(Values[0].Value.ToString());
            }
            
            float ABDiff = (float)(Values[NextIndex].Stamp - Values[NextIndex - 1].Stamp).TotalSeconds;
            float ATDiff = (float)(Stamp - Values[NextIndex - 1].Stamp).TotalSeconds;
            float Percentage = ATDiff / ABDiff;
            return Values[NextIndex].InterpolateBetween(Values[NextIndex - 1].Value, Values[NextIndex].Value, Percentage);
        }

        /// <summary>
        /// Writes the value for Stamp into every property of the point. Properties that are
        /// Animatable get the interpolated value; the rest get the earlier stored value, so they
        /// change in steps. Past the last stamp, every property gets the last value.
        /// </summary>
        public void Animate(DateTime Stamp)
        {
            if (NextIndex >= Values.Count)
            {
                foreach (SharedProperty S in Prop.Prop)
                {
                    S.Set(Values[Values.Count - 1].Value.ToString(), true);
                }
                return;
            }
            while (Stamp > Values[NextIndex].Stamp)
            {
                NextIndex++;
                if (NextIndex >= Values.Count)
                {
                    foreach (SharedProperty S in Prop.Prop)
                    {
                        S.Set(Values[Values.Count - 1].Value.ToString(), true);
                    }
                    return;
                }
            }

            SharedVariable SV = null;
            // Before the second stamp each property takes the first value. A SharedVariable whose
            // Format starts with '|' gets it as a rounded whole number, and gets "0" when the text
            // is not an integer. Properties that are not SharedVariable fall to the outer catch
            // and receive the raw value.
            if (NextIndex == 0)
            {
                // It Must Be At The Beginning....
                foreach (SharedProperty S in Prop.Prop)
                {
                    try
                    {
                        SV = (SharedVariable)S;
                        if (SV.Format[0] == '|')
                        {
                            try
                            {
                                float i = int.Parse(Values[0].Value.ToString());

                                float j = Mathf.Round(i);
                                S.Set(j.ToString());
                            }
                            catch
                            {
                                S.Set("0");
                            }
                            
                        }
                        else
                        {
                            try
                            {
                                S.SetValue(Values[0].Value);
                            }
                            catch (Exception E)
                            {
                                UnityEngine.Debug.LogError("Exception During Data Playback: " + E.Message + " / " + E.StackTrace);
                            }
                        }
                    }
                    catch
                    {
                        S.SetValue(Values[0].Value);
                    }
                }
                return;

            }
            // Fraction of the way from the earlier value to the next one, for example stamps 10 s
            // and 20 s played at 12 s give 0.2.
            float D1 = (float)(Values[NextIndex].Stamp - Values[NextIndex - 1].Stamp).TotalSeconds;
            float A1 = (float)(Stamp - Values[NextIndex - 1].Stamp).TotalSeconds;
            float P1 = A1 / D1;


            string FinalOut = string.Empty;
            float Check = float.MinValue;
            float Check2 = float.MinValue;
            if (Values[NextIndex].IsNumeric() == false)
            {
                if (Values[NextIndex].CanInterpolate())
                {
                    FinalOut = Values[NextIndex].InterpolateBetween(Values[NextIndex - 1].Value, Values[NextIndex].Value, P1).ToString();
                }
                else
                {
                    FinalOut = Values[NextIndex - 1].Value.ToString();
                }
                foreach (SharedProperty ST in Prop.Prop)
                {
                    if (ST.Animatable)
                    {
                        ST.Set(FinalOut, true);
                    }
                    else
                    {
                        ST.Set(Values[NextIndex - 1].Value.ToString(), true);
                    }
                }
            }
            else
            {
                // Numeric values go out through SetNumeric: the interpolated value for Animatable
                // properties, the earlier value for the rest.
                Check = (float)Values[NextIndex].InterpolateBetween(Values[NextIndex - 1].Value, Values[NextIndex].Value, P1);
                Check2 = (float)(Values[NextIndex - 1].Value);
                foreach (SharedProperty ST in Prop.Prop)
                {
                    if (ST.Animatable)
                    {
                        ST.SetNumeric(Check, true);
                    }
                    else
                    {
                        ST.SetNumeric(Check2, true);
                    } 
                }
            }
        }
    }
}
