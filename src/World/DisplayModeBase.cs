/*
 * Colours the scene by a chosen data mode. Setting ModeName, SubModeName or Differential runs
 * Apply, which first Clears the previous mode; ChooseMode then turns the names into a
 * DisplayModeInfo and a list of property names. Apply binds every visible SharedVariable with one
 * of those names to its asset, gives the asset's renderers fresh materials, fades other renderers
 * and switches on mode-only objects, complex-data objects and vision effects, recording each
 * change so Clear can undo exactly that. While active, Update calls Recolour every RefreshRate
 * seconds to re-read values, derive the range and write colours into the bound materials.
 */
using System.Collections.Generic;
using UnityEngine;

//the display (vision) mode engine -- lives on DataCore
//choosing a mode recolours every asset that carries the mode's property by its live value,
//fades the other assets, and fills the legends
public class DisplayModeBase : MonoBehaviour
{
    //filled from the server configuration by the builders
    public DisplayModeInfo[] DisplayModes = new DisplayModeInfo[0];

    //defaults used by the builders when they make modes
    public Material DefaultVariableMaterial;
    public Material DefaultDiscreteMaterial;
    public Texture2D DefaultScale;
    public Texture2D DefaultDiffScale;
    //alpha of the assets that aren't part of the current mode
    public float DefaultOtherAlpha = 0.2f;

    public DisplayModeLegend DisplayLegend;

    //display options toggled from the toolbar
    public bool Voxelise;
    public bool BarchartMode;

    /// <summary>
    /// Rebuilt by ReloadObjectList, with one entry for each DisplayRegion found in the scene.
    /// </summary>
    public List<RegionInfo> Regions = new List<RegionInfo>();

    [System.Serializable]
    public class RegionInfo
    {
        public DisplayRegion Region;
    }

    //how often live values are re-read while a mode is up
    public float RefreshRate = 0.25f;

    private string m_ModeName = string.Empty;
    private string m_SubModeName = string.Empty;
    /// <summary>
    /// True only between a successful Apply or SetEverything and the next Clear; Update,
    /// RefreshVisible and DataChanged do nothing while it is false.
    /// </summary>
    private bool m_Active;
    private bool m_Differential;
    private bool m_Transitioning;

    //range
    private Vector2 CurrentRange = new Vector2(0, 100);
    /// <summary>
    /// While set, Recolour uses LockedRange instead of deriving a range from the data, in the
    /// differential view as well.
    /// </summary>
    private bool RangeLocked;
    private Vector2 LockedRange;
    /// <summary>
    /// Only shown in the Range text; the range itself is worked out the same way whatever the
    /// aggregator.
    /// </summary>
    private string Aggregator = string.Empty;

    //the mode being shown (a DisplayModeInfo of the list, or a custom one)
    private DisplayModeInfo Current;
    /// <summary>
    /// Non-null while the mode is a custom expression; ModeName then starts with '*'.
    /// </summary>
    private Sampler CustomSampler;
    /// <summary>
    /// Property names the current mode matches, filled by ChooseMode on each Apply.
    /// </summary>
    private List<string> Variables = new List<string>();

    //what is in the scene
    private List<SharedVariable> AllVariables = new List<SharedVariable>();
    private List<DisplayMode> ModeObjects = new List<DisplayMode>();
    private List<DisplayComplexData> ComplexObjects = new List<DisplayComplexData>();

    //what the current mode has changed
    private class BoundAsset
    {
        public GameObject Asset;
        public List<SharedVariable> Vars = new List<SharedVariable>();
        public List<Renderer> Renderers = new List<Renderer>();   // their current materials take the colour
        public float Value;
        /// <summary>
        /// NaN means no baseline was taken, and Recolour then leaves the value as read.
        /// </summary>
        public float Baseline = float.NaN;
    }
    private List<BoundAsset> Bound = new List<BoundAsset>();
    /// <summary>
    /// Renderer to the material array it had before the mode touched it; Backup only writes the
    /// first time, so Clear always restores the pre-mode materials even if a renderer was changed
    /// twice.
    /// </summary>
    private Dictionary<Renderer, Material[]> Originals = new Dictionary<Renderer, Material[]>();
    /// <summary>
    /// These lists hold only changes actually made (a renderer already hidden is not added), so
    /// Clear reverts nothing the mode did not change.
    /// </summary>
    private List<Renderer> HiddenByMode = new List<Renderer>();
    private List<Renderer> ShownByMode = new List<Renderer>();
    private List<MonoBehaviour> EnabledByMode = new List<MonoBehaviour>();
    private List<DisplayComplexData> ActiveComplex = new List<DisplayComplexData>();
    private List<VisionModeEffect> AppliedEffects = new List<VisionModeEffect>();
    private List<GameObject> RegionsOff = new List<GameObject>();
    /// <summary>
    /// Copies made by FadeOthers, destroyed by Clear after the original materials are put back.
    /// </summary>
    private List<Material> FadedByMode = new List<Material>();
    private float NextRefresh;

    public string ModeName
    {
        get { return m_ModeName; }
        set
        {
            if (value == null)
                value = string.Empty;
            // The same name is not re-applied, except names starting with '*', which always
            // re-apply because the custom sampler behind the same name may have just been
            // replaced.
            if (value == m_ModeName && (value.Length == 0 || value[0] != '*'))
                return;
            m_ModeName = value;
            // Dropping the sampler here lets a plain mode name replace a custom mode.
            if (value.Length == 0 || value[0] != '*')
                CustomSampler = null;
            Apply();
        }
    }

    public string SubModeName
    {
        get { return m_SubModeName; }
        set
        {
            if (value == null)
                value = string.Empty;
            if (value == m_SubModeName)
                return;
            m_SubModeName = value;
            // While no mode is shown the sub-mode is only stored and takes effect on the next
            // Apply.
            if (m_Active)
                Apply();
        }
    }

    //current range as text, for the scale panels
    public string Range
    {
        get
        {
            if (!m_Active)
                return string.Empty;
            // For example a range of (3.456, 10) reads "3.46 - 10".
            string Fmt = "{0:0.##} - {1:0.##}";
            if (Aggregator != string.Empty)
                return string.Format(Fmt, CurrentRange.x, CurrentRange.y) + " (" + Aggregator + ")";
            return string.Format(Fmt, CurrentRange.x, CurrentRange.y);
        }
    }

    public bool Active { get { return m_Active; } }

    //true while a mode is being put up or taken down
    public bool Transitioning { get { return m_Transitioning; } }

    //differential (history comparison) view: colours show change since it was turned on
    public bool Differential
    {
        get { return m_Differential; }
        set
        {
            if (value == m_Differential)
                return;
            m_Differential = value;
            if (m_Active)
                Apply();
        }
    }

    public IEnumerable<DisplayModeLegend> Legends
    {
        get
        {
            List<DisplayModeLegend> L = new List<DisplayModeLegend>();
            if (DisplayLegend != null)
                L.Add(DisplayLegend);
            // DisplayLegend comes first, then every other legend in the scene once; each read
            // searches the scene again.
            foreach (DisplayModeLegend D in FindObjectsOfType<DisplayModeLegend>())
            {
                if (!L.Contains(D))
                    L.Add(D);
            }
            return L;
        }
    }

    void Awake()
    {
        //inspector defaults when the scene doesn't give them
        if (DefaultVariableMaterial == null)
            DefaultVariableMaterial = Resources.Load<Material>("Materials/VariableMaterial");
        if (DefaultDiscreteMaterial == null)
            DefaultDiscreteMaterial = Resources.Load<Material>("Materials/DiscreteMaterial");
    }

    void Update()
    {
        // With RefreshRate 0.25 this gives at most four recolours a second.
        if (!m_Active || Time.time < NextRefresh)
            return;
        NextRefresh = Time.time + RefreshRate;
        Recolour();
    }

    #region scene lists

    //re-read the assets, properties, mode objects and regions after a build
    public void ReloadObjectList()
    {
        AllVariables.Clear();
        foreach (SharedVariable SV in FindObjectsOfType<SharedVariable>())
            AllVariables.Add(SV);

        ModeObjects.Clear();
        ModeObjects.AddRange(FindObjectsOfType<DisplayMode>());

        ComplexObjects.Clear();
        ComplexObjects.AddRange(FindObjectsOfType<DisplayComplexData>());

        Regions.Clear();
        foreach (DisplayRegion DR in FindObjectsOfType<DisplayRegion>())
        {
            RegionInfo RI = new RegionInfo();
            RI.Region = DR;
            Regions.Add(RI);
        }

        // Re-applying lets a shown mode pick up the objects of the new build.
        if (m_Active)
            Apply();
    }

    //modes named "Parent - Sub" become sub-modes of Parent
    public void ProcessSubModes()
    {
        foreach (DisplayModeInfo DMI in DisplayModes)
        {
            int i = DMI.Name.IndexOf(" - ");
            // i <= 0 skips names without " - " and names that start with it; modes that already
            // name a parent are skipped as well.
            if (i <= 0 || DMI.SubModeOf != string.Empty)
                continue;

            // For "Power - Pump", SubModeOf becomes "Power" and "Pump" is added once to the
            // SubModes of each mode named "Power"; without such a mode only SubModeOf is set.
            DMI.SubModeOf = DMI.Name.Substring(0, i).Trim();
            string Sub = DMI.Name.Substring(i + 3).Trim();

            foreach (DisplayModeInfo P in DisplayModes)
            {
                if (P.Name != DMI.SubModeOf)
                    continue;
                List<string> Subs = new List<string>();
                if (P.SubModes != null)
                    Subs.AddRange(P.SubModes);
                if (!Subs.Contains(Sub))
                    Subs.Add(Sub);
                P.SubModes = Subs.ToArray();
            }
        }
    }

    #endregion

    #region mode control

    //shows a mode made of an expression over other modes' properties
    public void CustomDisplayMode(string Name, Sampler.CalcElement[] Elements, Sampler.AggregatorType Agg = Sampler.AggregatorType.None)
    {
        Sampler S = new Sampler();
        S.Name = Name;
        S.Elements = new List<Sampler.CalcElement>(Elements);
        S.Aggregator = Agg;
        S.Prepare();
        // The sampler must be set before ModeName, because the setter keeps it only for '*' names
        // and then runs Apply, which reads it.
        CustomSampler = S;
        // Written through the field so the SubModeName setter does not run an extra Apply.
        m_SubModeName = string.Empty;
        ModeName = "*" + Name;
    }

    //fades everything (as a mode with no assets) under the given title; callers highlight their own objects
    public void SetEverything(string Title)
    {
        CustomSampler = null;
        m_SubModeName = string.Empty;
        // Fields are set directly so the setters don't run Apply; Clear undoes the previous mode.
        m_ModeName = Title;
        Clear();
        m_Active = true;
        Current = null;
        Variables.Clear();
        // With an empty keep set every renderer under "Dynamic Object Base" fades; nothing is
        // bound, so Recolour changes no colours.
        FadeOthers(new HashSet<Renderer>(), DefaultOtherAlpha);
        UpdateLegends();
    }

    //back to the normal view
    public void ResetEverything()
    {
        QuickClose();
    }

    //closes the mode at once
    public void QuickClose()
    {
        m_ModeName = string.Empty;
        m_SubModeName = string.Empty;
        CustomSampler = null;
        // Clear leaves m_Active false, so Update stops recolouring and UpdateLegends empties the
        // legend tables.
        Clear();
        UpdateLegends();
    }

    //re-applies the mode after objects were shown or hidden
    public void RefreshVisible()
    {
        if (m_Active)
            Apply();
    }

    //history aggregation changed (avg/min/max over a range, or instant)
    public void AggregatorUpdated(string Agg)
    {
        Aggregator = Agg == null ? string.Empty : Agg;
        DataChanged();
    }

    //values changed outside the live feed (history)
    public void DataChanged()
    {
        if (m_Active)
            Recolour();
    }

    public void LockRange(float Min, float Max)
    {
        RangeLocked = true;
        LockedRange = new Vector2(Min, Max);
        DataChanged();
    }

    public void LockCurrentRange()
    {
        RangeLocked = true;
        // Nothing is recoloured here; from the next Recolour the range just stops following the
        // data.
        LockedRange = CurrentRange;
    }

    public void AutoRange()
    {
        RangeLocked = false;
        DataChanged();
    }

    //turns a region's objects on or off in the display
    public void Activate(GameObject Region, bool On)
    {
        // Renderers are switched directly and the region is tracked in RegionsOff, apart from what
        // Clear restores.
        Renderer[] Rens = Region.GetComponentsInChildren<Renderer>();
        if (On)
        {
            RegionsOff.Remove(Region);
            foreach (Renderer R in Rens)
                R.enabled = true;
        }
        else
        {
            if (!RegionsOff.Contains(Region))
                RegionsOff.Add(Region);
            foreach (Renderer R in Rens)
                R.enabled = false;
        }
    }

    //faded objects can't be picked while a mode is up
    public bool IsSelectionValid(GameObject G)
    {
        // Selection is limited only while a mode fades the others; with no mode info every object
        // stays selectable.
        if (!m_Active || Current == null || !Current.ReplaceOthers)
            return true;
        foreach (BoundAsset B in Bound)
        {
            // Parts under a bound asset count as the asset.
            if (G == B.Asset || G.transform.IsChildOf(B.Asset.transform))
                return true;
        }
        return false;
    }

    //position of a value on the scale: x = 0..1 across the current range, y = row of the scale image
    public Vector3 CalcValue(float Value)
    {
        float Span = CurrentRange.y - CurrentRange.x;
        // With range (0, 100), 25 gives 0.25 and 150 is clamped to 1; a zero-width range puts
        // every value in the middle at 0.5.
        float T = Span == 0 ? 0.5f : Mathf.Clamp01((Value - CurrentRange.x) / Span);
        return new Vector3(T, 0.5f, 0);
    }

    public GameObject GetHighestValue()
    {
        BoundAsset Best = null;
        foreach (BoundAsset B in Bound)
        {
            // NaN values are skipped, so with no readable value the result is null.
            if (!float.IsNaN(B.Value) && (Best == null || B.Value > Best.Value))
                Best = B;
        }
        return Best == null ? null : Best.Asset;
    }

    public GameObject GetLowestValue()
    {
        BoundAsset Best = null;
        foreach (BoundAsset B in Bound)
        {
            if (!float.IsNaN(B.Value) && (Best == null || B.Value < Best.Value))
                Best = B;
        }
        return Best == null ? null : Best.Asset;
    }

    #endregion

    #region applying

    DisplayModeInfo FindMode(string Name)
    {
        foreach (DisplayModeInfo DMI in DisplayModes)
        {
            // A mode can be named by either its Name or its Title.
            if (DMI.Name == Name || DMI.Title == Name)
                return DMI;
        }
        return null;
    }

    static bool IsAllSubMode(string S)
    {
        return S == "All" || S == "Everything";
    }

    //works out the mode and the property names it shows
    void ChooseMode()
    {
        Variables.Clear();
        Current = null;

        if (CustomSampler != null)
        {
            foreach (Sampler.CalcElement CE in CustomSampler.Elements)
            {
                if (CE.Act == Sampler.CalcElement.Action.variable)
                {
                    Variables.Add(CE.Content);
                    // The first property that names a known mode lends the custom mode its
                    // material and scale image.
                    if (Current == null)
                        Current = FindMode(CE.Content);
                }
            }
            DisplayModeInfo Custom = new DisplayModeInfo();
            Custom.Name = m_ModeName;
            Custom.Title = CustomSampler.Name;
            Custom.RangeStyle = DisplayModeInfo.RangeType.floating;
            Custom.VariableMaterial = Current != null ? Current.VariableMaterial : DefaultVariableMaterial;
            Custom.ScaleImage = Current != null ? Current.ScaleImage : DefaultScale;
            Custom.DifferentialScaleImage = DefaultDiffScale;
            ColourLookupTable[] Tables = CustomSampler.GetColourLookupTables(this);
            // Only the first lookup table colours the assets; the legends get all of them.
            Custom.ColourLookup = Tables.Length > 0 ? Tables[0] : null;
            Current = Custom;
            return;
        }

        Current = FindMode(m_ModeName);
        if (Current == null)
        {
            // An unknown name is used as the property name itself, with Current null so the
            // default materials and range apply.
            Variables.Add(m_ModeName);
            return;
        }

        string Sub = m_SubModeName;
        if (Sub == "None")
            Sub = string.Empty;

        // The parent with no sub-mode, or "All"/"Everything", shows all sub-modes together: mode
        // "Power" with SubModes ["Pump"] and a mode "Power - Pump" gives Variables ["Power -
        // Pump", "Power"].
        if (Current.SubModes != null && Current.SubModes.Length > 0 && (Sub == string.Empty || IsAllSubMode(Sub)))
        {
            //the parent: all of its sub-modes together
            foreach (string S in Current.SubModes)
            {
                DisplayModeInfo SM = FindMode(S);
                if (SM == null)
                    SM = FindMode(Current.Name + " - " + S);
                Variables.Add(SM != null ? SM.Name : S);
            }
            Variables.Add(Current.Name);
        }
        else if (Sub != string.Empty && !IsAllSubMode(Sub) && Current.SubModes != null)
        {
            DisplayModeInfo SM = FindMode(Sub);
            if (SM == null)
                SM = FindMode(Current.Name + " - " + Sub);
            // If the sub-mode is not found, Current stays the parent but the sub-mode name is
            // still matched as a property.
            if (SM != null)
                Current = SM;
            Variables.Add(SM != null ? SM.Name : Sub);
        }
        else
        {
            Variables.Add(Current.Name);
        }
    }

    //puts up the mode named by ModeName / SubModeName
    void Apply()
    {
        m_Transitioning = true;
        Clear();

        // Clear has left m_Active false, so an empty or "None" name just leaves the normal view.
        if (m_ModeName == string.Empty || m_ModeName == "None" || m_ModeName == "none")
        {
            m_ModeName = string.Empty;
            m_Transitioning = false;
            UpdateLegends();
            return;
        }

        ChooseMode();
        m_Active = true;

        // ReloadObjectListQuiet is used because ReloadObjectList would otherwise call Apply again
        // while m_Active is true.
        if (AllVariables.Count == 0)
            ReloadObjectListQuiet();

        //assets that carry the property
        Dictionary<GameObject, BoundAsset> Found = new Dictionary<GameObject, BoundAsset>();
        bool Focus = Current != null && Current.Special == DisplayModeInfo.SpecialMode.discretefocus;
        foreach (SharedVariable SV in AllVariables)
        {
            if (SV == null || !SV.Visible || !SV.gameObject.activeInHierarchy)
                continue;
            // A discretefocus mode matches properties whose value equals the mode name, not their
            // name.
            bool Match = Focus ? SV.AsString() == Current.Name : Variables.Contains(SV.Name);
            if (!Match)
                continue;
            BoundAsset B;
            // Several matching properties on one object share one BoundAsset.
            if (!Found.TryGetValue(SV.gameObject, out B))
            {
                B = new BoundAsset();
                B.Asset = SV.gameObject;
                Found.Add(SV.gameObject, B);
                Bound.Add(B);
            }
            B.Vars.Add(SV);
        }

        //recolour them
        HashSet<Renderer> Mine = new HashSet<Renderer>();
        Material Base = null;
        if (Current != null)
            Base = m_Differential && Current.DifferentialMaterial != null ? Current.DifferentialMaterial : Current.VariableMaterial;
        // With no material, a lookup table picks the discrete default, anything else the variable
        // default.
        if (Base == null)
            Base = Current != null && Current.ColourLookup != null ? DefaultDiscreteMaterial : DefaultVariableMaterial;
        Texture2D Scale = null;
        if (Current != null)
            Scale = m_Differential ? Current.DifferentialScaleImage : Current.ScaleImage;

        foreach (BoundAsset B in Bound)
        {
            foreach (GameObject Part in Identity.GetObjectsUnder(B.Asset, true))
            {
                Renderer R = Part.GetComponent<Renderer>();
                if (R == null)
                    continue;
                Mine.Add(R);
                Backup(R);
                // One copy per renderer shared by all its slots, so Recolour can write colour
                // without touching shared asset materials.
                Material M = Base != null ? new Material(Base) : new Material(Shader.Find("Standard"));
                if (Scale != null)
                    M.SetTexture("_Response", Scale);
                // A renderer with no materials still gets one slot.
                Material[] Mats = new Material[R.sharedMaterials.Length > 0 ? R.sharedMaterials.Length : 1];
                for (int i = 0; i < Mats.Length; i++)
                    Mats[i] = M;
                R.sharedMaterials = Mats;
                B.Renderers.Add(R);
            }
        }

        //the bound assets' vision mode effects (Magnification...)
        foreach (BoundAsset B in Bound)
        {
            foreach (VisionModeEffect E in B.Asset.GetComponents<VisionModeEffect>())
            {
                E.Apply();
                AppliedEffects.Add(E);
            }
        }

        //fade the rest
        if (Current == null || Current.ReplaceOthers)
            FadeOthers(Mine, DefaultOtherAlpha);

        //objects that only show in (or out of) this mode
        foreach (DisplayMode DM in ModeObjects)
        {
            // Mode objects match either the mode name or any of the chosen property names.
            if (DM == null || (DM.Name != m_ModeName && !Variables.Contains(DM.Name)))
                continue;
            Renderer R = DM.GetComponent<Renderer>();
            if (R != null)
            {
                // normalonly objects are hidden while the mode is up; others are shown and may get
                // the mode's material.
                if (DM.Visible == DisplayMode.Visibility.normalonly)
                {
                    if (R.enabled) { R.enabled = false; HiddenByMode.Add(R); }
                }
                else
                {
                    if (!R.enabled) { R.enabled = true; ShownByMode.Add(R); }
                    Material Mt = m_Differential && DM.Differential != null ? DM.Differential : DM.Mat;
                    if (Mt != null)
                    {
                        // Backed up first so Clear restores the object's own material.
                        Backup(R);
                        R.material = Mt;
                    }
                }
            }
            if (DM.ActiveBehaviours != null)
            {
                foreach (MonoBehaviour MB in DM.ActiveBehaviours)
                {
                    if (MB != null && !MB.enabled) { MB.enabled = true; EnabledByMode.Add(MB); }
                }
            }
        }

        //objects that draw their own data
        foreach (DisplayComplexData DCD in ComplexObjects)
        {
            if (DCD == null)
                continue;
            bool Has = false;
            foreach (string V in Variables)
            {
                // The object is activated if it offers any one of the mode's properties.
                if (DCD.PropertiesAvailable.Contains(V))
                    Has = true;
            }
            if (!Has)
                continue;
            DCD.Activate();
            if (Scale != null)
                DCD.SetResponseTexture(Scale);
            ActiveComplex.Add(DCD);
        }

        //baseline for the differential view
        if (m_Differential)
        {
            // The baseline is read when the mode is put up, so the differential view shows change
            // since then.
            foreach (BoundAsset B in Bound)
                B.Baseline = ReadValue(B);
        }

        Recolour();
        UpdateLegends();
        NextRefresh = Time.time + RefreshRate;
        m_Transitioning = false;
    }

    void ReloadObjectListQuiet()
    {
        bool Was = m_Active;
        // m_Active is switched off around the reload so it doesn't call Apply inside Apply.
        m_Active = false;
        ReloadObjectList();
        m_Active = Was;
    }

    void Backup(Renderer R)
    {
        if (!Originals.ContainsKey(R))
            Originals.Add(R, R.sharedMaterials);
    }

    //makes every asset renderer not in Keep translucent
    void FadeOthers(HashSet<Renderer> Keep, float Alpha)
    {
        GameObject Root = GameObject.Find("Dynamic Object Base");
        if (Root == null)
            return;
        foreach (Renderer R in Root.GetComponentsInChildren<Renderer>())
        {
            // Renderers already recoloured or backed up by this mode are not faded.
            if (Keep.Contains(R) || Originals.ContainsKey(R))
                continue;
            Backup(R);
            // With no shared materials the renderer's own material is faded instead.
            Material[] Src = R.sharedMaterials.Length > 0 ? R.sharedMaterials : new Material[] { R.material };
            Material[] Faded = new Material[Src.Length];
            for (int i = 0; i < Src.Length; i++)
            {
                Faded[i] = Src[i] != null ? new Material(Src[i]) : new Material(Shader.Find("Standard"));
                FadedByMode.Add(Faded[i]);
                Color C = Faded[i].color;
                C.a = Alpha;
                Faded[i].color = C;
            }
            R.sharedMaterials = Faded;
        }
    }

    //takes down whatever the mode changed
    void Clear()
    {
        foreach (KeyValuePair<Renderer, Material[]> KV in Originals)
        {
            if (KV.Key != null)
                KV.Key.sharedMaterials = KV.Value;
        }
        Originals.Clear();
        foreach (Material M in FadedByMode)
            if (M != null) Destroy(M);
        FadedByMode.Clear();
        foreach (Renderer R in HiddenByMode)
            if (R != null) R.enabled = true;
        HiddenByMode.Clear();
        foreach (Renderer R in ShownByMode)
            if (R != null) R.enabled = false;
        ShownByMode.Clear();
        foreach (MonoBehaviour MB in EnabledByMode)
            if (MB != null) MB.enabled = false;
        EnabledByMode.Clear();
        foreach (DisplayComplexData DCD in ActiveComplex)
            if (DCD != null) DCD.Deactivate();
        ActiveComplex.Clear();
        foreach (VisionModeEffect E in AppliedEffects)
            if (E != null) E.Unapply();
        AppliedEffects.Clear();
        Bound.Clear();
        m_Active = false;
    }

    float ReadValue(BoundAsset B)
    {
        if (Current != null && Current.Special == DisplayModeInfo.SpecialMode.discretefocus)
            return 1;
        if (CustomSampler != null)
            return CustomSampler.GetSingleValue(B.Vars.ToArray());
        //first of the mode's properties the asset has
        foreach (string V in Variables)
        {
            foreach (SharedVariable SV in B.Vars)
            {
                if (SV.Name == V)
                    return SV.AsFloat;
            }
        }
        return float.NaN;
    }

    //re-reads the values, works out the range and sets the colours
    void Recolour()
    {
        // Start values such that any readable value replaces both; if none is readable Min stays
        // above Max.
        float Min = float.MaxValue, Max = float.MinValue;
        foreach (BoundAsset B in Bound)
        {
            B.Value = ReadValue(B);
            if (m_Differential && !float.IsNaN(B.Baseline))
                B.Value -= B.Baseline;
            if (float.IsNaN(B.Value))
                continue;
            if (B.Value < Min) Min = B.Value;
            if (B.Value > Max) Max = B.Value;
        }
        // False when no bound asset gave a number, so the default range is used.
        bool Any = Min <= Max;

        Vector2 Def = Current != null ? Current.DefaultRange : new Vector2(0, 100);
        DisplayModeInfo.RangeType Style = Current != null ? Current.RangeStyle : DisplayModeInfo.RangeType.floating;
        if (RangeLocked)
            CurrentRange = LockedRange;
        else if (m_Differential)
        {
            // Symmetric around zero: changes of -5 and +3 give (-5, 5).
            float M = Any ? Mathf.Max(Mathf.Abs(Min), Mathf.Abs(Max)) : 0;
            CurrentRange = new Vector2(-M, M);
        }
        else
        {
            switch (Style)
            {
                case DisplayModeInfo.RangeType.fixedrange:
                case DisplayModeInfo.RangeType.lockedrange:
                    CurrentRange = Def;
                    break;
                case DisplayModeInfo.RangeType.zeroup:
                    // Values 2 and 8 give (0, 8); values all below zero give (0, 0), which
                    // CalcValue maps to the middle.
                    CurrentRange = new Vector2(0, Any ? Mathf.Max(Max, 0) : Def.y);
                    break;
                case DisplayModeInfo.RangeType.zerodown:
                    CurrentRange = new Vector2(Any ? Mathf.Min(Min, 0) : Def.x, 0);
                    break;
                case DisplayModeInfo.RangeType.zerocenter:
                    {
                        // Values -5 and 3 give (-5, 5); with no values the default top sets both
                        // ends.
                        float M = Any ? Mathf.Max(Mathf.Abs(Min), Mathf.Abs(Max)) : Def.y;
                        CurrentRange = new Vector2(-M, M);
                    }
                    break;
                default:
                    // Floating: values 3 and 7 give (3, 7).
                    CurrentRange = Any ? new Vector2(Min, Max) : Def;
                    break;
            }
        }

        Texture2D Scale = null;
        if (Current != null)
            Scale = m_Differential ? Current.DifferentialScaleImage : Current.ScaleImage;

        foreach (BoundAsset B in Bound)
        {
            Color C = ColourFor(B.Value, Scale);
            Vector3 P = CalcValue(B.Value);
            // These are the per-renderer copies made in Apply, so setting colour here only affects
            // this renderer.
            foreach (Renderer R in B.Renderers)
            foreach (Material M in R != null ? R.sharedMaterials : new Material[0])
            {
                M.color = C;
                M.SetFloat("_Value", P.x);
                if (Current != null && Current.Slide == DisplayModeInfo.TextureSlide.xaxis)
                    M.mainTextureOffset = new Vector2(B.Value * Current.SlideScale, 0);
                if (Current != null && Current.Slide == DisplayModeInfo.TextureSlide.yaxis)
                    M.mainTextureOffset = new Vector2(0, B.Value * Current.SlideScale);
            }
        }

        foreach (DisplayComplexData DCD in ActiveComplex)
        {
            DCD.ViewMinimum = CurrentRange.x;
            DCD.ViewMaximum = CurrentRange.y;
            DCD.UpdateRequired();
        }
    }

    //colour of a value: the lookup table for discrete modes, else its place on the scale
    Color ColourFor(float Value, Texture2D Scale)
    {
        // Unreadable values are grey with the fade alpha.
        if (float.IsNaN(Value))
            return new Color(0.5f, 0.5f, 0.5f, DefaultOtherAlpha);
        if (m_Differential)
            return Mathf.Abs(Value) < 0.0001f ? Color.green : Color.red;
        if (Current != null && Current.Special == DisplayModeInfo.SpecialMode.discretefocus)
            return Color.yellow;
        if (Current != null && Current.ColourLookup != null)
        {
            try
            {
                // The value is rounded to a table key, e.g. 2.6 looks up 3; a key not in the table
                // falls back to grey.
                return Current.ColourLookup.Get(Mathf.RoundToInt(Value));
            }
            catch (KeyNotFoundException)
            {
                return Color.grey;
            }
        }
        float T = CalcValue(Value).x;
        if (Scale != null && Scale.width > 0)
            return Scale.GetPixelBilinear(T, 0.5f);
        //blue (low) to red (high) when there's no scale image
        return Color.Lerp(Color.blue, Color.red, T);
    }

    void UpdateLegends()
    {
        foreach (DisplayModeLegend L in Legends)
        {
            if (L.LegendBase == null)
                continue;
            L.Differential = m_Differential;
            // With no mode the legends are emptied rather than skipped, so old tables don't
            // linger.
            if (!m_Active)
            {
                L.Tables = new ColourLookupTable[0];
                continue;
            }
            if (CustomSampler != null)
                L.Tables = CustomSampler.GetColourLookupTables(this);
            else
                L.Tables = Current != null && Current.ColourLookup != null ? new ColourLookupTable[] { Current.ColourLookup } : new ColourLookupTable[0];
        }
    }

    #endregion
}
