/*
 * Shows one of three lists as buttons cloned from a template: the media playlist, preset time
 * ranges, or events fetched from the server. Typing in the search box is debounced in Update, and
 * the search runs in a coroutine that fills EventList and rebuilds the buttons. A clicked button
 * calls PlayItem with its ID, which is zero or more for a playlist item and negative for an event.
 * An event opens a popup whose choice reaches HandleMe through SelectedEvent. HandleMe then jumps
 * or compares the time control and switches to Playback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;

public class PlayUI : UITransition {
    [Serializable]
    public class PlayListItem :IComparable<PlayListItem>
    {

        public enum PlayListItemType { Script, Movie, WebLink,Camera,SubAsset };
        public PlayListItemType ItemType;
        public string Name = string.Empty;
        /// <summary>
        /// Meaning depends on ItemType: a URL for WebLink, a path or URL for Script, the movie file
        /// for Movie, and the ID passed to ReloadAround for SubAsset.
        /// </summary>
        public string File = string.Empty;
        public string Folder = string.Empty;
        /// <summary>
        /// Only read for Camera items, which need a PointOfInterest component on it.
        /// </summary>
        public GameObject Instance = null;

        public int CompareTo(PlayListItem obj)
        {
            return Name.CompareTo(obj.Name);
        }
    }
    public GameObject VMButton;
    public GameObject TimeFrameButton;
    PlayUIMode CurrentMode = PlayUIMode.media;

    public Sprite Video;
    public Sprite Script;
    public Sprite Cam;
    public Sprite Link;

    public UnityEngine.UI.InputField SearchIn;

    /// <summary>
    /// Time of the last SetSearch call, or -1 when no search is pending.
    /// </summary>
    float STimer = -1;
    /// <summary>
    /// SearchForIt only queries when its text differs from this; ChangeMode sets it to null to
    /// force a new query.
    /// </summary>
    string LastSearchText = "RandomNonsense@#*$";
    /// <summary>
    /// Set once Time mode has overwritten EventList with presets, so that returning to Event mode
    /// fetches search results again.
    /// </summary>
    bool ReplacedTimes = false;
    public GameObject MediaButton;
    public GameObject TimeButton;
    public GameObject EventButton;

    public List<PlayListItem> Playlist = new List<PlayListItem>();

    public PopupListMenu PopupUI;

    /// <summary>
    /// Limits the automatic recent-events fetch in UIIn to the first time the panel is shown.
    /// </summary>
    bool Tried = false;

    public OptimisedEnvBuild Builder;
    public TimeControlUI TimeControl;
    /// <summary>
    /// Index into EventList saved by PlayItem and read by HandleMe when the popup reports its
    /// choice.
    /// </summary>
    int SelectedEvent = 0;
    string LastSearch = string.Empty;
    /// <summary>
    /// Incremented by each search so that a slower earlier response can tell that it has been
    /// superseded.
    /// </summary>
    int SearchId = 0;

    class EventInfo
    {
        public string Name;
        public string From;
        public string To;
        public DateTime FromD;
        public DateTime ToD;
    }
    List<EventInfo> EventList = new List<EventInfo>();

    private void Update() {
        // Starts the search 0.35 s after the last edit. If the text equals LastSearch, STimer is
        // left set and this check repeats each frame.
        if (STimer != -1 && Time.time - STimer>0.35) {
            string N = SearchIn.text;
            if (N != LastSearch) {
                LastSearch = N;
                EventList.Clear();
                StartCoroutine(SearchForIt(N));
                STimer = -1;
            }
        }
    }
    public void Updated()
    {
        SetSearch(SearchIn.text);
    }

    public void SetSearch(string S) {
        // Non-empty text that differs from the last query switches to Event mode; empty text still
        // starts the timer, so it fetches recent events.
        if (S != string.Empty) {
            if (S == LastSearchText)
                return;
            // Trigger Searching...
            EventList.Clear();
            ChangeMode("Event");
        }       
        string s = SearchIn.text;
        STimer = Time.time;
    }

    IEnumerator SearchForIt(string For) {
        if (LastSearchText != For) {
            LastSearchText = For;
            // Id is kept so the response can be compared with SearchId after the yield.
            int Id = ++SearchId;
            ClearList();
            EventList.Clear();
            ARDIServer Srv = null;
            Srv = DataCore.GetCore().GetComponent<ARDIServer>();
            string Query = "q=" + For;
            WWW www = null;
            // Blank or whitespace-only text asks for recent events instead of a search.
            if (For.Trim() == string.Empty) {
                www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/event/recent"));
            }
            else {
                www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/event/search&" + Query));
            }
            Debug.Log("Sending Event Query..." + www.url);
            yield return www;
            if (!string.IsNullOrEmpty(www.error)) { yield break; }
            // Another search started while this one waited, so its results are discarded.
            if (Id != SearchId) { yield break; }
            
            {
                XmlDocument doc = new XmlDocument();
                try {
                    doc.LoadXml(www.text);
                }
                catch (XmlException ex) {
                    Debug.LogError("XML Parsing Error: " + ex.Message);
                    Debug.Log(www.text);
                }
                XmlNodeList eventNodes = doc.GetElementsByTagName("event");
                foreach (XmlNode eventNode in eventNodes) {
                    EventInfo E = new EventInfo();
                    
                    // Each event must carry a name attribute; start and end are optional and, when
                    // missing, leave From/To null and the dates at MinValue.
                    E.Name = eventNode.Attributes.GetNamedItem("name").Value;
                    var Attr = eventNode.Attributes.GetNamedItem("start");
                    if (Attr != null) { E.From = Attr.Value; E.FromD = DateTime.Parse(Attr.Value); }
                    Attr = eventNode.Attributes.GetNamedItem("end");
                    if (Attr != null) { E.To = Attr.Value; E.ToD = DateTime.Parse(Attr.Value); }

                    EventList.Add(E);
                }

            }

            // Rebuilds in whatever mode is current, so results fetched while in Media mode are
            // stored but not shown.
            RefreshList();
        }
    }
    public void ChangeMode(string Md) {
        
        if (Md == "Event") {
            CurrentMode = PlayUIMode.events;
            // Time mode replaced EventList with presets, so the search is rerun; clearing
            // LastSearchText gets past the guard in SearchForIt.
            if (ReplacedTimes) {
                EventList.Clear();
                ClearList();
                LastSearchText = null;
                StartCoroutine(SearchForIt(SearchIn.text));
                ReplacedTimes = false;
            }
            
            // The active mode's button is fully opaque and the other two are dimmed to alpha 0.25.
            MediaButton.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 0.25f);
            TimeButton.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 0.25f);
            EventButton.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 1);
            RefreshList();
        }
        if (Md == "Time") {
            CurrentMode = PlayUIMode.times;
            MediaButton.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 0.25f);
            TimeButton.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 1);
            EventButton.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 0.25f);
            RefreshList();
            // Set after RefreshList, which is what swaps in the preset ranges.
            ReplacedTimes = true;
        }
        if (Md == "Media") {
            CurrentMode = PlayUIMode.media;
            MediaButton.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 1);
            TimeButton.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 0.25f);
            EventButton.GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, 0.25f);
            RefreshList();
        }
    }

    void ClearList() {
        Transform P = VMButton.transform.parent;
        // Walks backwards and keeps both template buttons; Destroy takes effect at end of frame,
        // so the children are still counted this frame.
        for (int i = P.childCount - 1; i >= 0; i--) {
            GameObject g = P.GetChild(i).gameObject;
            if (g == VMButton) continue;
            if (g == TimeFrameButton) continue;
            Destroy(g);
        }
        
    }
    public void RefreshList() {
        // count is shared by all sections and sets both the vertical offset and the content height
        // below.
        float count = 0;
        int Pos = 0;
        ClearList();
        if (CurrentMode == PlayUIMode.media) {
            foreach (PlayListItem i in Playlist) {
                GameObject NewItem = Instantiate(VMButton);

                NewItem.transform.SetParent(VMButton.transform.parent,false);
                RectTransform R = NewItem.GetComponent<RectTransform>();
                NewUIMode.FindAssetNamed("FullName", NewItem).GetComponent<UnityEngine.UI.Text>().text = i.Name;
                UIPlayButton B = NewItem.GetComponent<UIPlayButton>();
                // Media IDs are the item's index in Playlist, matching the positive branch of
                // PlayItem.
                B.ID = Pos;
                B.PUI = this;
                NewItem.SetActive(true);
                UnityEngine.UI.Image Icon = NewUIMode.FindAssetNamed("Icon", NewItem).GetComponent<UnityEngine.UI.Image>();

                switch (i.ItemType) {
                    case PlayListItem.PlayListItemType.Camera: { Icon.sprite = Cam; break; }
                    case PlayListItem.PlayListItemType.Movie: { Icon.sprite = Video; break; }
                    case PlayListItem.PlayListItemType.Script: { Icon.sprite = Script; break; }
                    // WebLink and SubAsset items both get the Link icon.
                    default: { Icon.sprite = Link; break; }
                }
                // The first clone keeps the template's position; each later one moves 35 units
                // further down, so the third sits at -70.
                if (count != 0)
                    NewItem.transform.localPosition = new Vector3(0, -count * 35, 0) + NewItem.transform.localPosition;
                count++;
                Pos++;
            }
        }
        if (CurrentMode == PlayUIMode.times) {
            EventList.Clear();
            EventInfo E = null;
            // Relative ranges store MinValue as the start and MinValue plus the span as the end;
            // HandleMe turns them into a window ending at the click time. Example: 900 s becomes
            // now minus 15 minutes to now.
            E = new EventInfo(); E.Name = "Last 15 Minutes"; E.FromD = DateTime.MinValue; E.ToD = DateTime.MinValue.AddSeconds(900); E.From = E.FromD.ToString(); E.To = E.ToD.ToString();
                EventList.Add(E);
            E = new EventInfo(); E.Name = "Last 30 Minutes"; E.FromD = DateTime.MinValue; E.ToD = DateTime.MinValue.AddSeconds(1800); E.From = E.FromD.ToString(); E.To = E.ToD.ToString();
                EventList.Add(E);
            E = new EventInfo(); E.Name = "Last Hour";  E.FromD = DateTime.MinValue; E.ToD = DateTime.MinValue.AddSeconds(3600); E.From = E.FromD.ToString(); E.To = E.ToD.ToString();
                EventList.Add(E);
            E = new EventInfo(); E.Name = "Last 12 Hours"; E.FromD = DateTime.MinValue; E.ToD = DateTime.MinValue.AddHours(12); E.From = E.FromD.ToString(); E.To = E.ToD.ToString();
                EventList.Add(E);
            DateTime TC = DateTime.Now;
            // "This Morning" is offered only from noon on, covering midnight to 11:59:59 today.
            if (TC.Hour >= 12) {
                E = new EventInfo(); E.Name = "This Morning"; E.FromD = new DateTime(TC.Year, TC.Month, TC.Day,0,0,0); E.ToD = new DateTime(E.FromD.Year, E.FromD.Month, E.FromD.Day, 11, 59, 59); E.From = E.FromD.ToString(); E.To = E.ToD.ToString();
                EventList.Add(E);    
            }
            E = new EventInfo(); E.Name = "Yesterday"; E.FromD = new DateTime(TC.Year, TC.Month, TC.Day, 0, 0, 0); E.FromD=E.FromD.AddDays(-1); E.ToD = new DateTime(E.FromD.Year, E.FromD.Month, E.FromD.Day, 23, 59, 59); E.From = E.FromD.ToString(); E.To = E.ToD.ToString();
                EventList.Add(E);
            // Adds the six days before yesterday, named by weekday: i = 1 is two days ago, i = 6
            // is seven days ago.
            for (int i =1; i <= 6; i++) {
                E = new EventInfo(); E.FromD = new DateTime(TC.Year, TC.Month, TC.Day, 0, 0, 0); E.FromD = E.FromD.AddDays(-(i+1)); E.ToD = new DateTime(E.FromD.Year, E.FromD.Month, E.FromD.Day, 23, 59, 59); E.From = E.FromD.ToString(); E.To = E.ToD.ToString();
                E.Name = E.FromD.ToString("dddd");
                EventList.Add(E);
            }            
        }
        if (CurrentMode == PlayUIMode.events || CurrentMode == PlayUIMode.times) {
            Pos = 0;
            foreach (EventInfo i in EventList)
            {
                // Decremented before use, so events get IDs -1, -2, and so on; PlayItem maps ID -n
                // back to index n - 1.
                Pos--;
                GameObject NewItem = Instantiate(VMButton);

                // Parented under TimeFrameButton's parent, but cloned from VMButton, so event rows
                // look like media rows.
                NewItem.transform.SetParent(TimeFrameButton.transform.parent, false);
                RectTransform R = NewItem.GetComponent<RectTransform>();
                NewUIMode.FindAssetNamed("FullName", NewItem).GetComponent<UnityEngine.UI.Text>().text = i.Name;
                UIPlayButton B = NewItem.GetComponent<UIPlayButton>();
                B.ID = Pos;
                B.PUI = this;
                NewItem.SetActive(true);
                string Desc = string.Empty;
                if (i.From == null || i.From == string.Empty) { Desc = i.To; }
                else
                    if (i.To == null || i.To == string.Empty) { Desc = i.From; }
                    else
                        if (i.From == i.To) { Desc = i.From; }
                    else { Desc = i.From + " - " + i.To; }

                NewItem.transform.localPosition = new Vector3(0, -count * 35, 0) + NewItem.transform.localPosition;
                count++;
            }
        }
        // Up to four rows fit without resizing; with ten rows the content grows by (10 - 4) * 46 =
        // 276, and the view scrolls back to the top.
        if (count > 4) {
            RectTransform R = VMButton.transform.parent.gameObject.GetComponent<RectTransform>();
            R.sizeDelta = new Vector2(0, (count-4)*46);
            UnityEngine.UI.ScrollRect SR = VMButton.transform.parent.parent.GetComponent<UnityEngine.UI.ScrollRect>();
            SR.verticalNormalizedPosition = 1;
        }
    }

    void EraseList() {
        // Iterates forwards safely because Destroy is deferred; keeps the template and children
        // named Style, ModeButton or RangeButton.
        for (int i = VMButton.transform.parent.childCount, j = 0; j < i; j++) {
            GameObject g = VMButton.transform.parent.GetChild(j).gameObject;
            if (g == VMButton) continue;
            if (g.name == "Style") continue;
            if (g.name == "ModeButton") continue;
            if (g.name == "RangeButton") continue;
            Destroy(g);
        }
    }
    /// <summary>
    /// i is the popup row: 0 for "Change To..." and 1 for "Compare To...", in the order PlayItem
    /// adds them.
    /// </summary>
    public void HandleMe(int i, string code) {
        EventInfo E = EventList[SelectedEvent];
        Debug.LogWarning("Event: " + E.Name + " - " + E.FromD);
        if (i == 0) {
            if (E.FromD == DateTime.MinValue && E.ToD == DateTime.MinValue) { }
            // A relative preset is converted in place. Later clicks on the same entry reuse that
            // absolute window until RefreshList rebuilds the presets.
            if (E.FromD == DateTime.MinValue) {
                float span = (float)(E.ToD-E.FromD).TotalSeconds;
                E.ToD = DateTime.Now;
                E.FromD = E.ToD.AddSeconds(-span);
            }

            // A missing start or end, or equal strings, give a single point in time; otherwise the
            // full range is used. Relative presets have distinct From/To strings, so they take the
            // range branch.
            if (E.From == null || E.From == string.Empty)
                TimeControl.JumpTo(E.ToD, DateTime.MinValue);
            else
                if (E.To == null || E.To == string.Empty)
                TimeControl.JumpTo(E.FromD, DateTime.MinValue);
            else
                    if (E.From == E.To)
                        TimeControl.JumpTo(E.FromD, DateTime.MinValue);
            else
                        TimeControl.JumpTo(E.FromD, E.ToD);
            transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Playback");
            // The event name is passed to ARDIHistoryPlayback as the label of the range being
            // played.
            DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().CompareFromName = E.Name;
        }

        if (i == 1) {
            // Same relative-to-now conversion as the Change branch, applied before the comparison
            // range is set.
            if (E.FromD == DateTime.MinValue) {
                float span = (float)(E.ToD - E.FromD).TotalSeconds;
                E.ToD = DateTime.Now;
                E.FromD = E.ToD.AddSeconds(-span);
            }
            if (E.From == null || E.From == string.Empty)
                TimeControl.CompareTo(E.ToD,DateTime.MinValue);
            else
                if (E.To == null || E.To == string.Empty)
                TimeControl.CompareTo(E.FromD, DateTime.MinValue);
            else
                    if (E.From == E.To)
                TimeControl.CompareTo(E.FromD, DateTime.MinValue);
            else
                    TimeControl.CompareTo(E.FromD, E.ToD);
            // Stored as the label of the comparison range.
            DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().CompareToName = E.Name;
            transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Playback");
        }    

    }

    public void PlayItem(int x) {
        if (x < 0) {
            // Undoes the event ID encoding from RefreshList: -1 becomes 0, -3 becomes 2.
            x = -x - 1;
            EventInfo E = EventList[x];
            ARDIHistoryPlayback P = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
            
                // Events whose start equals their end open no popup; this includes search results
                // with neither start nor end, since both dates stay MinValue.
                if (E.FromD == E.ToD) {
                    return;
                }
            PopupUI.gameObject.SetActive(true);
            PopupUI.Items = new List<string>();
            PopupUI.Items.Add("Change To...");
            PopupUI.Items.Add("Compare To...");
            // The popup reports the chosen row to HandleMe, which reads SelectedEvent to find the
            // event.
            PopupUI.ClickHandler = HandleMe;
            SelectedEvent = x;
            PopupUI.PopupAt(100,100,PopupListMenu.AppearOnSide.right,MediaButton.gameObject,"Select Action");


            return;
        }


            if (Playlist[x].ItemType == PlayListItem.PlayListItemType.WebLink) { Application.OpenURL(Playlist[x].File); }
            if (Playlist[x].ItemType == PlayListItem.PlayListItemType.Camera) { 
                PointOfInterest POI = Playlist[x].Instance.GetComponent<PointOfInterest>();
                POI.Activate();
            }
            if (Playlist[x].ItemType == PlayListItem.PlayListItemType.Movie) {
                Debug.Log("Time to play a movie!");
                // A new MoviePlayer component is added to the main camera on every play.
                MoviePlayer Z = Camera.main.gameObject.AddComponent<MoviePlayer>();
                    Z.PlayIntro = false;
                Z.Play(Playlist[x].File);
            }
        if (Playlist[x].ItemType == PlayListItem.PlayListItemType.SubAsset) {
            string ARDI = Playlist[x].File;
            Debug.Log("Time to zoom in on ARDI ID " + ARDI);
            // The item's File is passed as the ID to zoom around, and its Name as the label.
            Builder.ReloadAround(ARDI,Playlist[x].Name);
        }
        else
            if (Playlist[x].ItemType == PlayListItem.PlayListItemType.Script) {
                // Substring(0, 5) requires File to have at least five characters; only paths
                // starting with "http:" are downloaded, and everything else is run locally by
                // ScriptSystem2.RunFile.
                if (Playlist[x].File.Substring(0, 5) == "http:") {
                    RunWebScript(Playlist[x].File);
                } else {
                    ScriptSystem2.RunFile(gameObject, Playlist[x].File);
                }
            }

        // Every playlist item, whatever its type, ends by switching to the Playback view.
        transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Playback");
    }

    IEnumerator FetchAndRunScript(object[] para) {
        string Path = (string)para[0];
        Debug.Log("Fetching Script @ " + Path);
        Path = Path.Replace(" ", "%20");
        WWW www = new WWW(Path);
        yield return www;
        if (string.IsNullOrEmpty(www.error)) {
            string PathOnly = Path;
            int PLen = Path.LastIndexOf('/');
            if (PLen != 0) PathOnly = Path.Substring(0, PLen + 1);
            Debug.Log("Script Content: " + www.text);
            ScriptSystem2 B = ScriptSystem2.Run(gameObject, www.text,PathOnly);
        }
        else {
            Debug.LogError("Script Download Error: " + www.error);
        }
    }
    public void RunWebScript(string URL) {
        // The URL is wrapped in an object array to match FetchAndRunScript's parameter.
        object[] j = new object[1];
        j[0] = URL;
        StartCoroutine(FetchAndRunScript(j));
    }

    protected override void UIIn() {
        // On first display with no events, fetches the recent list once; later displays only
        // rebuild.
        if (EventList.Count == 0 && !Tried)
        {
            Tried = true;
            StartCoroutine(SearchForIt(string.Empty));
        }
        RefreshList();
        base.UIIn();
    }
    protected override void UIRestore() {
        RefreshList();
        base.UIRestore();
    }
    /// <summary>
    /// The three list modes; ChangeMode maps the strings "Media", "Time" and "Event" to these.
    /// </summary>
    enum PlayUIMode { media, times, events };
}
