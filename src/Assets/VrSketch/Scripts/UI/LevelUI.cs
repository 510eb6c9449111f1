/*
 * Keeps a sorted list of named levels, each a group of scene objects that can slide away along
 * MovementDir and fade out, and builds a row of solo and mute buttons per level in a panel.
 * Callers register objects through AddLevel and AddAssetToLevel. SoloLevel, MuteLevel, DockAll,
 * RestoreAll and QuickHide change only each level's State and Timer, start FaderSystem fades and
 * restyle its mute button. Update then turns Timer into a one-second eased offset and applies
 * position and per-style colour each frame. Solo and mute calls are echoed to CollabConnection
 * when it is broadcasting, and RefreshList has to run before a level's mute button can be
 * restyled, since only it assigns MuteButton.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelUI : UITransition
{
    /// <summary>
    /// One level: its objects with their rest positions, its animation state and timer, the buttons
    /// RefreshList made for it, and the colour to restore; List.Sort uses CompareTo so numbered
    /// names order by value.
    /// </summary>
    [System.Serializable]
    public class LevelDetail : System.IComparable<LevelDetail>
    {
        /// <summary>
        /// One object in a level plus the local position that Update offsets from and that
        /// RemoveAssetFromLevel puts it back to.
        /// </summary>
        public class Asset
        {
            public GameObject Obj;
            public Vector3 InitialPoint;
        }
        /// <summary>
        /// Update never sets inpos or outpos; a level that finished moving stays movingin or
        /// movingout, so every visibility test checks both values of a pair. A new level starts
        /// inpos, the enum default.
        /// </summary>
        public enum StateName { inpos, movingout, movingin, outpos };
        public enum LayerType { mesh, image, vector, effect, photo,asset };
        public string Name;
        public StateName State;
        public List<Asset> Objects = new List<Asset>();
        public GameObject MuteButton;
        public GameObject SoloButton;
        public LayerType Style;
        /// <summary>
        /// Start time of the current move; -1 means idle, and Update skips levels at -1.
        /// </summary>
        public float Timer = -1f;
        /// <summary>
        /// Colour captured by AddLevel for mesh and photo levels; Update scales its alpha for mesh
        /// levels and RemoveAssetFromLevel reapplies it.
        /// </summary>
        public Color InitialColor = Color.white;

        /// <summary>
        /// Wraps G as the level's first asset; a null G still adds an entry, with rest position
        /// zero.
        /// </summary>
        public LevelDetail(string N,GameObject G)
        {
            Name = N;
            LevelUI.LevelDetail.Asset tmp = new Asset();
            tmp.Obj = G;
            if (G != null)
            {
                tmp.InitialPoint = G.transform.localPosition;
            } else
            {
                tmp.InitialPoint = Vector3.zero;
            }
            Objects.Add(tmp);
        }

        /// <summary>
        /// Orders names by the numbers in them before falling back to string order. For each digit
        /// run in this name, if the other name has a run starting at the same index, the larger
        /// number sorts later; the first index the other lacks ends the numeric pass. Example:
        /// "Floor 2" and "Floor 10" both have a run at index 6, 2 &lt; 10 gives -1, so "Floor 2"
        /// comes first although string order would put it after.
        /// </summary>
        public int CompareTo(LevelDetail other)
        {
            Dictionary<int, int> count = GetIntsFromString(Name);
            Dictionary<int, int> otherCount = GetIntsFromString(other.Name);

            foreach (var kvp in count)
            {
                // Runs at different positions are not compared, so the numeric pass ends here.
                if (!otherCount.ContainsKey(kvp.Key)) { break; }

                // Compare key pos and value difference
                if (kvp.Value > otherCount[kvp.Key]) { return 1; }
                if (kvp.Value < otherCount[kvp.Key]) { return -1; }
            }

            // Reached when no shared run differs, e.g. "A1" and "B1", which then order
            // alphabetically.
            return Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Maps the start index of each run of ASCII digits in S to its parsed value. Example:
        /// "B2-10" gives {1: 2, 3: 10}. A run too large for int makes int.Parse throw
        /// OverflowException; a string without digits gives an empty map.
        /// </summary>
        public Dictionary<int, int> GetIntsFromString(string S)
        {
            Dictionary<int, int> Collection = new Dictionary<int, int>();
            bool StartedInt = false;
            int StartPos = 0;

            string IntString = string.Empty;

            for (int i = 0; i < S.Length; i++)
            {
                if (S[i] >= '0' && S[i] <= '9')
                {
                    IntString += S[i];
                    // Remember where the run began; later digits of the same run leave StartPos
                    // unchanged.
                    if (!StartedInt) { StartPos = i; }
                    StartedInt = true;
                }
                else
                {
                    if (StartedInt)
                    {
                        StartedInt = false;
                        Collection.Add(StartPos, int.Parse(IntString));
                        IntString = string.Empty;
                    }
                }
            }

            // A name ending in a digit never reaches the non-digit branch, so its last run is
            // added here.
            if (IntString != string.Empty)
            {
                Collection.Add(StartPos, int.Parse(IntString));
                IntString = string.Empty;
            }

            return Collection;
        }


    }

    /// <summary>
    /// Direction of the slide; at full shift Update moves an object by MovementDir * TotalTravel,
    /// so the defaults push a hidden level 200 units down in local space.
    /// </summary>
    public Vector3 MovementDir = new Vector3(0,-1,0);
    /// <summary>
    /// Kept in CompareTo order after each AddLevel that has an object; RefreshList builds one
    /// button row per entry in this order.
    /// </summary>
    public List<LevelDetail> LevelDict = new List<LevelDetail>();

    public float TotalTravel = 200f;

    public GameObject ScrollPanel;
    public GameObject MuteButton;
    public GameObject SoloButton;
    public GameObject PanelButton;
    /// <summary>
    /// Set by Start.
    /// </summary>
    public static LevelUI Instance;

    [HideInInspector]
    public GameObject Notify;

    /// <summary>
    /// Panel size before RefreshList first grew it; zero means not yet captured, which keeps
    /// repeated refreshes from stacking growth.
    /// </summary>
    private Vector2 OriginalSize = Vector2.zero;
    /// <summary>
    /// Button clones made by RefreshList, destroyed at the start of the next refresh.
    /// </summary>
    private List<GameObject> DynamicButtons = new List<GameObject>();
    /// <summary>
    /// Tint for image levels; Update varies only its alpha.
    /// </summary>
    private Color BaseColor = Color.green;

    private Vector2 AnimDistance;
    private float AnimTiming = -1f;
    private Vector3 AnimFromPosition;
    private Vector3 AnimToPosition;
    private Quaternion AnimFromRotation;
    private Quaternion AnimToRotation;

    public bool Floorplans;



    // Interface
    private VEMouseUI UI;

    public int GetLevelCount()
    {
        return LevelDict.Count;
    }

    public LevelDetail GetLevel(int x)
    {
        return LevelDict[x];
    }

    /// <summary>
    /// Both ToggleLevel overloads flip one level through MuteLevel, so they also broadcast.
    /// </summary>
    public void ToggleLevel(string LevelName)
    {
        MuteLevel(LevelName);
    }

    /// <summary>
    /// tg indexes the sorted LevelDict, so it follows sort order rather than insertion order; an
    /// out-of-range index throws.
    /// </summary>
    public void ToggleLevel(int tg)
    {
        MuteLevel(LevelDict[tg].Name);
    }



   

    public int LevelCount()
    {
        return LevelDict.Count;
    }

    /// <summary>
    /// Sends one level out without broadcasting or restyling its button. Setting Timer a second in
    /// the past gives Update an elapsed time of at least one second, so the level is drawn fully
    /// out at once and the move finishes, including ShaderHistory.Hide for mesh levels. Only the
    /// first level with the name is affected.
    /// </summary>
    public void QuickHide(string LevelName)
    {
        for (int i = 0; i < LevelDict.Count; i++)
        {
            if (LevelDict[i].Name == LevelName)
            {
                LevelDict[i].Timer = Time.time-1f;
                LevelDict[i].State = LevelDetail.StateName.movingout;

                if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1) // Check if we need to fade in multiple objects for this level
                {
                    FaderSystem FadeSys = DataCore.GetCore().GetComponent<FaderSystem>();
                    foreach (LevelDetail.Asset A in LevelDict[i].Objects)
                    {
                        Debug.Log("Level Switch: Fading " + A.Obj.name);
                        FadeSys.FadeItem(A.Obj, 0,true,false,250);
                    }
                }

                break;
            }
        }
    }


    /// <summary>
    /// Returns G to its rest position, reapplies the level's InitialColor to every child
    /// MeshRenderer, re-enables them and activates G, then drops it from the level. A level left
    /// empty is removed and the button list rebuilt so its row disappears. If G is not in the
    /// level, only an error is logged.
    /// </summary>
    public void RemoveAssetFromLevel(GameObject G, string LevelName)
    {
        LevelDetail W = LevelDict.Find(x => x.Name == LevelName);

        LevelDetail.Asset F = W.Objects.Find(x => x.Obj == G);
        if (F != null)
        {
            F.Obj.transform.localPosition = F.InitialPoint;
            Color MatCol = W.InitialColor;
            MeshRenderer[] Rendered = F.Obj.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer T in Rendered)
            {
                // Materials without _Color get the colour on _TintColor instead, matching how
                // Update tints mesh levels.
                if (T.material.HasProperty("_Color"))
                {
                    T.material.SetColor("_Color", MatCol);

                }
                else
                {
                    T.material.SetColor("_TintColor", MatCol);
                }
                T.enabled = true;
                
            }

            F.Obj.SetActive(true);

            W.Objects.Remove(F);
            if (W.Objects.Count == 0)
            {
                LevelDict.Remove(W);
                RefreshList();
            }
           
        } else
        {
            Debug.LogError("Error: Target Asset not found in level: " + G.name + " Level: " + LevelName);
        }

    }

    /// <summary>
    /// Adds G to the named level, creating an asset-style level with G as its only object when none
    /// exists. With StartHidden the level is then toggled out through MuteLevel, which also
    /// broadcasts.
    /// </summary>
    public void AddAssetToLevel(GameObject G, string LevelName, bool StartHidden = false)
    {
        LevelDetail ExistingLevel = LevelDict.Find(x => x.Name == LevelName);
        if (ExistingLevel == null)
        {
            Debug.LogError("Error: No Level with name: " + LevelName + " found. Adding a new level to support it.");
            // The new level is sorted into place by AddLevel but gets no buttons until RefreshList
            // runs.
            AddLevel(G, LevelName, LevelDetail.LayerType.asset);

            // Show the UI, in case it's not already visible
            try
            {
                // Activates this object, its first child and PanelButton; an exception from these
                // calls is logged and the new level stays.
                this.gameObject.SetActive(true);
                this.gameObject.transform.GetChild(0).gameObject.SetActive(true);
                PanelButton.SetActive(true);
            }
            catch (System.Exception G2) { Debug.LogError(G2.Message+" / "+G2.StackTrace); }


        }
        else
        {
            LevelDetail.Asset W = new LevelDetail.Asset();
            W.Obj = G;
            // The current local position becomes the rest point Update offsets from, so objects
            // should be added while they sit where they belong.
            W.InitialPoint = G.transform.localPosition;

            if (!ExistingLevel.Objects.Contains(W))
            {
                ExistingLevel.Objects.Add(W);
            }
        }
        if (StartHidden)
        {
            // A just-created level has no MuteButton until RefreshList runs, and MuteLevel
            // restyles that button, so the list is rebuilt first; an existing level reuses its
            // buttons.
            if (ExistingLevel == null) { RefreshList(); }
            MuteLevel(LevelName);
        }
    }



    /// <summary>
    /// Appends a level holding G, records the colour Update fades from, and re-sorts. Mesh levels
    /// read the first MeshRenderer among G and its children, photo levels only G's own renderer;
    /// when a material has both properties, _TintColor wins because it is read second. Other
    /// styles, and renderers lacking both, keep white. With a null G it returns before reading
    /// colours and before sorting.
    /// </summary>
    public void AddLevel(GameObject G,string Name,LevelDetail.LayerType Style = LevelDetail.LayerType.mesh)
    {
        LevelDict.Add(new LevelDetail(Name,G));
        // The new level is still last here; the sort at the end is what moves it.
        LevelDict[LevelDict.Count - 1].Style = Style;
        if (G == null) { return; }
        MeshRenderer M = G.GetComponentInChildren<MeshRenderer>();

        switch(Style)
        {
            // Asset levels keep the default white; Update only moves them, and their visibility
            // comes from the FaderSystem fades.
            case LevelDetail.LayerType.asset:
                
                break;

            case LevelDetail.LayerType.mesh:
                if (M != null) {
                    if (M.material.HasProperty("_Color"))
                    {
                        LevelDict[LevelDict.Count - 1].InitialColor = M.material.GetColor("_Color");
                    }
                    if (M.material.HasProperty("_TintColor"))
                    {
                        LevelDict[LevelDict.Count - 1].InitialColor = M.material.GetColor("_TintColor");
                    }
                }
            break;

            case LevelDetail.LayerType.photo:
                M = G.GetComponent<MeshRenderer>();
                if (M != null)
                {
                    if (M.material.HasProperty("_Color"))
                    {
                        LevelDict[LevelDict.Count - 1].InitialColor = M.material.GetColor("_Color");
                    }
                    if (M.material.HasProperty("_TintColor"))
                    {
                        LevelDict[LevelDict.Count - 1].InitialColor = M.material.GetColor("_TintColor");
                    }
                }
                break;


        }

        // Orders by LevelDetail.CompareTo, so index-based calls such as GetLevel and
        // ToggleLevel(int) see sorted order.
        LevelDict.Sort();
    }

    /// <summary>
    /// Shows only the named level, or with "*" switches between all hidden and all shown. Other
    /// visible levels move out and the named one moves in if hidden; each changed level restarts
    /// its one-second move, fades if it is an asset or multi-object level, and has its mute button
    /// restyled. Calling it again on a level already soloed changes nothing in the first pass,
    /// which triggers the restore below.
    /// </summary>
    public void SoloLevel(string LevelName)
    {
        // Echoes the call to the collaboration group as "SELECTLEVEL^" followed by the level name.
        if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
        {
            CollabConnection.Instance.BroadcastToGroup("SELECTLEVEL^" + LevelName);
        }

        // "*" is the name RefreshList gives the All Levels row. If any level is visible or coming
        // in, all go out; only when none is does everything come back.
        if (LevelName == "*")
        {
            // All solo
            bool isSolo = false;
            for (int i = 0; i < LevelDict.Count; i++)
            {
                if (LevelDict[i].State == LevelDetail.StateName.inpos || LevelDict[i].State == LevelDetail.StateName.movingin)
                {
                    isSolo = true;
                    break;
                }
            }

            if (isSolo)
            {
                DockAll();
            }
            else
            {
                RestoreAll();
            }
            return;
        }

        // Set when any level's state changes; stays false only if the target was already shown and
        // every other level already hidden.
        bool CheckForMuteLevel = false;


        for (int i = 0; i < LevelDict.Count; i++)
        {
            if (LevelName != LevelDict[i].Name)
            {
                // Toggle check
                if (LevelDict[i].State == LevelDetail.StateName.movingin || LevelDict[i].State == LevelDetail.StateName.inpos)
                {
                    LevelDict[i].Timer = Time.time;
                    LevelDict[i].State = LevelDetail.StateName.movingout;
                    
                    if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1) // Check if we need to fade in multiple objects for this level
                    {
                        FaderSystem FadeSys = DataCore.GetCore().GetComponent<FaderSystem>();
                        foreach (LevelDetail.Asset A in LevelDict[i].Objects)
                        {
                            Debug.Log("Level Switch: Fading " + A.Obj.name);
                            FadeSys.FadeItem(A.Obj, 0, true, false, 250);
                        }
                    }

                    Text TT = LevelDict[i].MuteButton.GetComponentInChildren<Text>();
                    TT.text = ">";
                    Image BB = LevelDict[i].MuteButton.GetComponentInChildren<Image>();
                    BB.color = new Color(1f, 0.2f, 0.2f, 0.8f);
                    CheckForMuteLevel = true;
                }


            } else
            {
                if (LevelDict[i].State == LevelDetail.StateName.movingout || LevelDict[i].State == LevelDetail.StateName.outpos)
                {
                    LevelDict[i].Timer = Time.time;
                    LevelDict[i].State = LevelDetail.StateName.movingin;

                    if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1) // Check if we need to fade in multiple objects for this level
                    {
                        FaderSystem FadeSys = DataCore.GetCore().GetComponent<FaderSystem>();
                        foreach (LevelDetail.Asset A in LevelDict[i].Objects)
                        {
                            Debug.Log("Level Switch: Unfading " + A.Obj.name);
                            FadeSys.UnFadeItem(A.Obj, true);
                        }
                    }
                    Text TT = LevelDict[i].MuteButton.GetComponentInChildren<Text>();
                    TT.text = "<";
                    Image BB = LevelDict[i].MuteButton.GetComponentInChildren<Image>();
                    BB.color = new Color(0f, 1f, 0.0f, 1f);
                    CheckForMuteLevel = true;
                }

                // Notify hears about the named level whether or not its state changed.
                if (Notify != null)
                {
                    Notify.SendMessage("LevelSelected", LevelDict[i]);
                }
            }
        }
        // Cleared even when no level matched the name.
        Notify = null;

        // Second solo on the same level: with nothing changed, the other levels are brought back.
        // Example: A, B and C shown; SoloLevel("A") sends B and C out; a second SoloLevel("A")
        // finds A shown and B, C already hidden, so both return.
        if (!CheckForMuteLevel)
        {
            for (int i = 0; i < LevelDict.Count; i++)
            {
                if (LevelName != LevelDict[i].Name)
                {
                    LevelDict[i].Timer = Time.time;
                    LevelDict[i].State = LevelDetail.StateName.movingin;
                    if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1) // Check if we need to fade in multiple objects for this level
                    {
                        FaderSystem FadeSys = DataCore.GetCore().GetComponent<FaderSystem>();
                        foreach (LevelDetail.Asset A in LevelDict[i].Objects)
                        {
                            Debug.Log("Level Switch: Unfading " + A.Obj.name);
                            FadeSys.UnFadeItem(A.Obj, true);
                        }
                    }
                    Text TT = LevelDict[i].MuteButton.GetComponentInChildren<Text>();
                    TT.text = "<";
                    Image BB = LevelDict[i].MuteButton.GetComponentInChildren<Image>();
                    BB.color = new Color(0f, 1f, 0.0f, 1f);
                }
            }
        }


    }

    /// <summary>
    /// Brings every hidden or departing level back in, with the same fades and button styling as
    /// SoloLevel; levels already visible keep their timers.
    /// </summary>
    public void RestoreAll()
    {
        for (int i = 0; i < LevelDict.Count; i++)
        {
            if (LevelDict[i].State == LevelDetail.StateName.movingout || LevelDict[i].State == LevelDetail.StateName.outpos)
            {
                LevelDict[i].Timer = Time.time;
                LevelDict[i].State = LevelDetail.StateName.movingin;

                if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1) // Check if we need to fade in multiple objects for this level
                {
                    FaderSystem FadeSys = DataCore.GetCore().GetComponent<FaderSystem>();
                    foreach (LevelDetail.Asset A in LevelDict[i].Objects)
                    {
                        Debug.Log("Level Switch: Unfading " + A.Obj.name);
                        FadeSys.UnFadeItem(A.Obj, true);
                    }
                }
                Text TT = LevelDict[i].MuteButton.GetComponentInChildren<Text>();
                TT.text = "<";
                Image BB = LevelDict[i].MuteButton.GetComponentInChildren<Image>();
                BB.color = new Color(0f, 1f, 0.0f, 1f);
            }

        }
    }

    /// <summary>
    /// Sends every visible or arriving level out; hidden ones are left alone so their timers are
    /// not restarted.
    /// </summary>
    public void DockAll()
    {
        for (int i = 0; i < LevelDict.Count; i++)
        {
            // Toggle check
            if (LevelDict[i].State == LevelDetail.StateName.movingin || LevelDict[i].State == LevelDetail.StateName.inpos)
            {
                LevelDict[i].Timer = Time.time;
                LevelDict[i].State = LevelDetail.StateName.movingout;

                if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1) // Check if we need to fade in multiple objects for this level
                {
                    FaderSystem FadeSys = DataCore.GetCore().GetComponent<FaderSystem>();
                    foreach (LevelDetail.Asset A in LevelDict[i].Objects)
                    {
                        Debug.Log("Level Switch: Fading " + A.Obj.name);
                        FadeSys.FadeItem(A.Obj, 0, true, false, 250);
                    }
                }
                Text TT = LevelDict[i].MuteButton.GetComponentInChildren<Text>();
                TT.text = ">";
                Image BB = LevelDict[i].MuteButton.GetComponentInChildren<Image>();
                BB.color = new Color(1f, 0f, 0f, 1f);
            }
        }
    }


    /// <summary>
    /// Flips one level between shown and hidden and broadcasts the toggle; hiding the last shown
    /// level brings all levels back instead. Example: A hidden and B shown; muting B leaves none
    /// shown, so all move in, and B's Timer is set 20 s back so it reappears at once while A slides
    /// in over a second.
    /// </summary>
    public void MuteLevel(string LevelName)
    {
        if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
        {
            CollabConnection.Instance.BroadcastToGroup("TOGGLELEVEL^" + LevelName);
        }


        for (int i = 0; i < LevelDict.Count; i++)
        {
            if (LevelName == LevelDict[i].Name)
            {
                // Toggle check
                LevelDict[i].Timer = Time.time;
                if (LevelDict[i].State == LevelDetail.StateName.movingout || LevelDict[i].State == LevelDetail.StateName.outpos)
                {
                    LevelDict[i].State = LevelDetail.StateName.movingin;
                    Text TT = LevelDict[i].MuteButton.GetComponentInChildren<Text>();
                    TT.text = "<";
                    Image BB = LevelDict[i].MuteButton.GetComponentInChildren<Image>();
                    BB.color = new Color(0.2f, 1f, 0.2f, 0.8f);

                    // Undoes the ShaderHistory.Hide that Update applied when this mesh level
                    // finished moving out, before it fades back in.
                    if (LevelDict[i].Style == LevelDetail.LayerType.mesh)
                    {
                        foreach (LevelDetail.Asset A in LevelDict[i].Objects)
                        {
                            ShaderHistory.Remove(A.Obj, this, true);
                        }
                    }

                    if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1) // Check if we need to fade in multiple objects for this level
                    {
                        FaderSystem FadeSys = DataCore.GetCore().GetComponent<FaderSystem>();
                        foreach (LevelDetail.Asset A in LevelDict[i].Objects)
                        {
                            Debug.Log("Level Switch: Unfading " + A.Obj.name);
                            FadeSys.UnFadeItem(A.Obj, true);
                        }
                    }
                }
                else
                {
                    LevelDict[i].State = LevelDetail.StateName.movingout;
                    if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1) // Check if we need to fade in multiple objects for this level
                    {
                        FaderSystem FadeSys = DataCore.GetCore().GetComponent<FaderSystem>();
                        foreach (LevelDetail.Asset A in LevelDict[i].Objects)
                        {
                            Debug.Log("Level Switch: Fading " + A.Obj.name);
                            FadeSys.FadeItem(A.Obj, 0,true,false,250);
                        }
                    }
                    Text TT = LevelDict[i].MuteButton.GetComponentInChildren<Text>();
                    TT.text = ">";
                    Image BB = LevelDict[i].MuteButton.GetComponentInChildren<Image>();
                    BB.color = new Color(1f, 0f, 0f, 1f);
                }

            }
        }

        // Check if this is the last layer showing, and if so we need to make everything show
        int Count = 0;
        // Counts levels shown or arriving after the toggle.
        for (int i = 0; i < LevelDict.Count; i++)
        {
            if (LevelDict[i].State != LevelDetail.StateName.movingout && LevelDict[i].State != LevelDetail.StateName.outpos)
            {
                Count++;
            }
        }

        
        if (Count == 0)
        {
            for (int i = 0; i < LevelDict.Count; i++)
            {
                LevelDict[i].Timer = Time.time;
                LevelDict[i].State = LevelDetail.StateName.movingin;

                if (LevelDict[i].Style == LevelDetail.LayerType.mesh)
                {
                    foreach (LevelDetail.Asset A in LevelDict[i].Objects)
                    {
                        ShaderHistory.Remove(A.Obj, this, true);
                    }
                }

                if (LevelDict[i].Style == LevelDetail.LayerType.asset || LevelDict[i].Objects.Count > 1) // Check if we need to fade in multiple objects for this level
                {
                    FaderSystem FadeSys = DataCore.GetCore().GetComponent<FaderSystem>();
                    foreach (LevelDetail.Asset A in LevelDict[i].Objects)
                    {
                        Debug.Log("Level Switch: Unfading " + A.Obj.name);
                        FadeSys.UnFadeItem(A.Obj, true);
                    }
                }
                Text TT = LevelDict[i].MuteButton.GetComponentInChildren<Text>();
                TT.text = "<";
                Image BB = LevelDict[i].MuteButton.GetComponentInChildren<Image>();
                BB.color = new Color(0f, 1f, 0.0f, 1f);
                if (LevelName == LevelDict[i].Name)
                {
                    // Twenty seconds back puts Shifting below 0 on the next Update, so the toggled
                    // level snaps into place instead of animating.
                    LevelDict[i].Timer = Time.time - 20f;
                }
            }
        }

    }

    /// <summary>
    /// Rebuilds the button column from LevelDict: destroys the previous clones, then clones the
    /// SoloButton and MuteButton templates once per level, 30 units lower per row, and links each
    /// clone to its level by name and through the level's SoloButton and MuteButton fields. Clones
    /// keep whatever LevelUI the template's LevelUIButton points to, as Instantiate copies
    /// component fields. With at least one level, an All Levels row and a taller panel follow.
    /// </summary>
    public void RefreshList()
    {
        foreach (GameObject R in DynamicButtons)
        {
            Destroy(R);
        }

        DynamicButtons.Clear();



        int C = 0;
        foreach (LevelDetail L in LevelDict)
        {
            GameObject Added = Instantiate(SoloButton.gameObject);
            Added.transform.SetParent(SoloButton.gameObject.transform.parent, false);
            Text TT = Added.transform.GetChild(0).GetComponent<Text>();
            TT.text = L.Name;
            RectTransform R = Added.GetComponent<RectTransform>();
            
            // Row C sits C * 30 units below the template, so the third level's buttons are 60
            // units down.
            R.anchoredPosition = SoloButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, C * -30);
            LevelUIButton LUI = Added.GetComponent<LevelUIButton>();
            LUI.LevelName = L.Name;
            L.SoloButton = Added;
            DynamicButtons.Add(Added);
            Added.SetActive(true);

            Added = Instantiate(MuteButton.gameObject);
            Added.transform.SetParent(MuteButton.gameObject.transform.parent, false);
            R = Added.GetComponent<RectTransform>();
            R.anchoredPosition = MuteButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, C * -30);
            // Hidden levels get a red mute button so a rebuilt list still shows their state.
            if (L.State == LevelDetail.StateName.movingout || L.State == LevelDetail.StateName.outpos)
            {
                TT = Added.transform.GetChild(0).GetComponent<Text>();
                TT.text = "<";
                Image BB = Added.transform.GetComponentInChildren<Image>(true);
                BB.color = Color.red;
            }
            LUI = Added.GetComponent<LevelUIButton>();
            LUI.LevelName = L.Name;
            L.MuteButton = Added;
            DynamicButtons.Add(Added);
            Added.SetActive(true);

            C++;
        }


        if (C > 0)
        {
            GameObject Added = Instantiate(SoloButton.gameObject);
            Added.transform.SetParent(SoloButton.gameObject.transform.parent, false);
            Text TT = Added.transform.GetChild(0).GetComponent<Text>();
            TT.text = "All Levels";
            RectTransform R = Added.GetComponent<RectTransform>();

            R.anchoredPosition = SoloButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, C * -30);
            LevelUIButton LUI = Added.GetComponent<LevelUIButton>();
            // "*" makes SoloLevel switch all levels together.
            LUI.LevelName = "*";
            DynamicButtons.Add(Added);
            Added.SetActive(true);

            Added = Instantiate(MuteButton.gameObject);
            Added.transform.SetParent(MuteButton.gameObject.transform.parent, false);
            R = Added.GetComponent<RectTransform>();
            R.anchoredPosition = MuteButton.GetComponent<RectTransform>().anchoredPosition + new Vector2(0, C * -30);
            LUI = Added.GetComponent<LevelUIButton>();
            LUI.LevelName = "*";
            DynamicButtons.Add(Added);
            // The matching mute clone is made but left inactive, so the All Levels row shows only
            // a solo button.
            Added.SetActive(false);

            // Counts the All Levels row so the height below includes it.
            C++;


            RectTransform S = MuteButton.transform.parent.GetComponent<RectTransform>();

            if (OriginalSize == Vector2.zero)
            {
                OriginalSize = S.sizeDelta;
            }


            // Height grows by 30 per row plus one spare row: three levels give C = 4 and
            // OriginalSize.y + 150.
            S.sizeDelta = new Vector2(OriginalSize.x, OriginalSize.y + ((C + 1) * 30));
        }

    }



    // Use this for initialization
    void Start()
    {
        Instance = this;
        
    }

    /// <summary>
    /// Rebuilds the buttons from the current levels before the base UITransition handling runs.
    /// </summary>
    protected override void UIIn()
    {
        RefreshList();
        base.UIIn();
    }

    /// <summary>
    /// Same rebuild when the panel is restored.
    /// </summary>
    protected override void UIRestore()
    {
        RefreshList();
        base.UIRestore();
    }

    /// <summary>
    /// Animates every level whose Timer is set. Shifting is the fraction moved out: it rises from 0
    /// to 1 over one second while moving out and falls from 1 to 0 while moving in, after which the
    /// timer is cleared. Eased by SmoothStep, it drives both the position offset and each style's
    /// fade.
    /// </summary>
    void Update()
    {
        for (int i = 0; i < LevelDict.Count; i++)
        {
            if (LevelDict[i].Timer > -1)
            {
                LevelDetail L = LevelDict[i];
                float Shifting = 0;
                // On reaching fully out, mesh levels are handed to ShaderHistory.Hide; MuteLevel
                // and the end of a move-in undo this with ShaderHistory.Remove.
                if (L.State == LevelDetail.StateName.movingout)
                {
                    Shifting = (Time.time - L.Timer);
                    if (Shifting > 1f)
                    {
                        Shifting = 1f;
                        LevelDict[i].Timer = -1f;

                        if (L.Style == LevelDetail.LayerType.mesh)
                        {
                            foreach (LevelDetail.Asset A in L.Objects)
                            {
                                ShaderHistory.Hide(A.Obj, this, true, 800);
                            }
                        }
                    }
                }
                else
                {
                    // Every state other than movingout is treated as moving in.
                    Shifting = 1f - (Time.time - L.Timer);
                    if (Shifting < 0)
                    {
                        Shifting = 0f;
                        LevelDict[i].Timer = -1f;
                        // Fully back in: mesh objects leave ShaderHistory and their child
                        // colliders are switched on again.
                        if (L.Style == LevelDetail.LayerType.mesh)
                        {
                            foreach (LevelDetail.Asset A in L.Objects)
                            {
                                ShaderHistory.Remove(A.Obj, this, true);
                                Collider[] Col = A.Obj.GetComponentsInChildren<Collider>();
                                foreach (Collider C in Col)
                                {
                                    C.enabled = true;
                                }
                            }
                        }
                    }
                }


                // Eases the linear fraction: 0.25 becomes 0.15625 and 0.5 stays 0.5, so moves
                // start and end slowly.
                Shifting = Mathf.SmoothStep(0, 1, Shifting);
                // Every style moves; only the branches below change appearance, so asset levels
                // rely on the FaderSystem fades started by the solo and mute calls.
                foreach (LevelDetail.Asset A in L.Objects)
                {
                    // Missing objects are skipped and the rest of the level still animates.
                    if (A.Obj == null) { continue; }



                    // Position is recomputed from the rest point each frame, so it does not drift
                    // across repeated moves.
                    A.Obj.transform.localPosition = A.InitialPoint + (MovementDir * TotalTravel * Shifting);

                    // Image levels fade the green BaseColor; alpha is 1 at rest and 0 fully out.
                    if (L.Style == LevelDetail.LayerType.image)
                    {
                        MeshRenderer Z = A.Obj.GetComponent<MeshRenderer>();
                        if (Z != null)
                        {
                            Z.material.SetColor("_Color", new Color(BaseColor.r, BaseColor.g, BaseColor.b, 1f - Shifting));
                        }
                    }

                    if (L.Style == LevelDetail.LayerType.photo)
                    {
                        MeshRenderer Z = A.Obj.GetComponent<MeshRenderer>();
                        if (Z != null)
                        {
                            Z.material.SetColor("_Color", new Color(1f, 1f, 1f, 1f - Shifting));
                        }
                    }

                    if (L.Style == LevelDetail.LayerType.mesh)
                    {
                        // Mesh fades keep the captured colour and scale its alpha, so a material
                        // that was half transparent stays half as opaque at rest.
                        Color C = new Color(L.InitialColor.r, L.InitialColor.g, L.InitialColor.b, (1f - Shifting) * L.InitialColor.a);
                        MeshRenderer[] Rendered = A.Obj.GetComponentsInChildren<MeshRenderer>();
                        foreach (MeshRenderer T in Rendered)
                        {
                            if (T.material.HasProperty("_Color"))
                            {
                                T.material.SetColor("_Color", C);

                            } else
                            {
                                T.material.SetColor("_TintColor", C);
                            }
                        }
                    }



                    // Vector levels fade through a _Fade float on their own renderer plus the
                    // alpha of every child TextMesh, keeping each text's colour.
                    if (L.Style == LevelDetail.LayerType.vector)
                    {
                        MeshRenderer Z = A.Obj.GetComponent<MeshRenderer>();
                        if (Z != null)
                        {
                            Z.material.SetFloat("_Fade", 1f - Shifting);
                        }

                        TextMesh[] Txts = A.Obj.GetComponentsInChildren<TextMesh>();
                        Color C = new Color(1f, 1f, 1f, 1f - Shifting);
                        foreach (TextMesh T in Txts)
                        {
                            Color oldCol = T.color;
                            T.color = new Color(oldCol.r, oldCol.g, oldCol.b, 1f - Shifting);
                        }
                    }
                    // Effect levels write the fade as a float named _TintColor and fade child text
                    // the same way.
                    if (L.Style == LevelDetail.LayerType.effect)
                    {
                        MeshRenderer Z = A.Obj.GetComponent<MeshRenderer>();
                        if (Z != null)
                        {
                            Z.material.SetFloat("_TintColor", 1f - Shifting);
                        }

                        TextMesh[] Txts = A.Obj.GetComponentsInChildren<TextMesh>();
                        Color C = new Color(1f, 1f, 1f, 1f - Shifting);
                        foreach (TextMesh T in Txts)
                        {
                            Color oldCol = T.color;
                            T.color = new Color(oldCol.r, oldCol.g, oldCol.b, 1f - Shifting);
                        }
                    }
                }
            }
        }
    }
}
