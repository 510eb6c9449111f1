/*
 * Draws conduits from a game object to the objects its RelatedTo components point at, and manages
 * the fading, level-of-detail forcing, labels and list panel around them. ShowRelationships starts
 * a session: it registers for escape, fades everything except the focus and its relations, and
 * draws a link for each relationship the ARDIServer marks for display. Refocus moves a running
 * session to another object, and Clear or Escaped end it. CreateLink builds each conduit from a
 * RelationshipPathCollection path into a ShowLinkageSmooth tube and records it in Links, which
 * every teardown method empties. Target and Multiple carry state between calls, so Refocus falls
 * back to ShowRelationships until a session has been started.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Specialist class to show the relationships of a game object
/// </summary>
public class RelationshipVis : MonoBehaviour, EscapableAction
{
    /// <summary>
    /// The mesh to place at the end of relationship conduits
    /// </summary>
    public Mesh TerminationMesh;
    /// <summary>
    /// The mesh to place at the source of relationship conduits
    /// </summary>
    public Mesh OriginMesh;
    /// <summary>
    /// The material to use for termination/origin points
    /// </summary>
    public Material PointMaterial;
    /// <summary>
    /// The material to use for the central line
    /// </summary>
    public Material LineMaterial;
    /// <summary>
    /// The "styles" that relationship conduits can use
    /// </summary>
    public RelationshipStyle[] Styles;
    /// <summary>
    /// The skin to use for the GUI elements
    /// </summary>
    public GUISkin Skin;
    /// <summary>
    /// The GUI of Active Relationships
    /// </summary>
    public RelationshipList RelList;
    /// <summary>
    /// Cached in Start; DisplayRelationship and ShowRelationship fetch it themselves if they run
    /// while it is still null.
    /// </summary>
    private RelationshipDetails Details;
    /// <summary>
    /// Active Links
    /// </summary>
    public List<GameObject> Links;
    public bool UseConduit = true;
    /// <summary>
    /// Holds the objects forced to full detail while relationships are on screen; Clear releases
    /// all of them at once.
    /// </summary>
    private LOD_Exceptions LevelOfDetail = new LOD_Exceptions();
    private Vector3 Offset = Vector3.zero;
    /// <summary>
    /// Set to true by the first ShowRelationships or VisionModeRelationships call and never reset
    /// by Clear. It makes Refocus take the incremental path, makes later ShowRelationships calls
    /// unfade related targets at once, and lets Clear cancel the fader.
    /// </summary>
    private bool Multiple = false;
    /// <summary>
    /// The object currently in focus. Refocus reads its RelatedTo components to fade the old
    /// relations back out before replacing it.
    /// </summary>
    private GameObject Target;
    public GameObject Sidebar;
    /// <summary>
    /// Labels created by ShowRelationship. Clear takes them off the overlay and destroys them.
    /// </summary>
    public List<Alerter> Alerters = new List<Alerter>();
    private bool ShowLabels = true;
    /// <summary>
    /// Overlay component on the main camera. It is added on demand with Skin when the camera lacks
    /// one.
    /// </summary>
    private RelationshipOverlay Ovr;
    /// <summary>
    /// Should we fade non-related objects?
    /// </summary>
    [HideInInspector]
    public bool DontFade = false;
    /// <summary>
    /// Difrection of Relationship
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Both directions
        /// </summary>
        Both = 0,
        /// <summary>
        /// When "relationship flows upstream" should happen
        /// </summary>
        Upstream = 1,
        /// <summary>
        /// When "relationship flows downstream" should happen
        /// </summary>
        Downstream = 2,
    }
    /// <summary>
    /// Objects already visited by the current TraceConduit search, which keeps relationship cycles
    /// from recursing forever.
    /// </summary>
    private List<GameObject> TraceCircleAvoid = new List<GameObject>();
    private void Start()
    {
        // The core object is expected to carry a RelationshipDetails component.
        Details = DataCore.GetCore().GetComponent<RelationshipDetails>();
    }
    /// <summary>
    /// Displays the relationship-connector conduits
    /// </summary>
    /// <param name="G">The gameobject that relationships should be dspalyed for</param>
    public void ShowRelationships(GameObject G)
    {
        Target = G;
        // Registering makes the escape handler call Escaped, which unregisters and runs Clear.
        Escapable.AddEscapable(this, true);
        RelatedTo[] _R = G.GetComponents<RelatedTo>();
        FaderSystem _CoreFader = DataCore.GetCore().GetComponent<FaderSystem>();
        // Default alpha 0 and a cleared exception list mean that, after AllBut, only G and the
        // targets added below remain visible.
        _CoreFader.DefaultAlpha = 0;
        _CoreFader.Exceptions.Clear();
        _CoreFader.AddException(G);
        _CoreFader.UnFadeItem(G, true);
        LevelOfDetail.Force(G);
        RelList.gameObject.SetActive(true);
        Sidebar.SetActive(false);
        RelList.Prepare(G);
        ARDIServer _Server = this.gameObject.GetComponent<ARDIServer>();
        // Every related target becomes a fader exception. In second and later sessions the targets
        // are also unfaded immediately.
        foreach (RelatedTo R in _R)
        {
            _CoreFader.AddException(R.Target);
            if (Multiple)
            {
                _CoreFader.UnFadeItem(R.Target, true);
                LevelOfDetail.Force(G);
            }
        }
        // Fades every non-excepted object unless DontFade is set.
        if (!DontFade)
            _CoreFader.AllBut(true);
        // From now on Refocus updates this session in place instead of starting a new one.
        Multiple = true;
        // Holds "G-Target" name pairs already handled. Counting matches gives the number of
        // earlier relations between the same two objects.
        List<string> Done = new List<string>();
        Ovr = Camera.main.gameObject.GetComponent<RelationshipOverlay>();
        if (Ovr == null)
        {
            Ovr = Camera.main.gameObject.AddComponent<RelationshipOverlay>();
            Ovr.OverlaySkin = Skin;
        }
        ShowLabels = false;
        // Counts relations seen per target and is passed to CreateLink as the level. The first
        // link to a target gets 1 and the second gets 2, which gives y offsets of 0.1 and 0.2 when
        // the path is a two-point line.
        Dictionary<GameObject, int> Levels = new Dictionary<GameObject, int>();
        {
            List<GameObject> Done2 = new List<GameObject>();
            foreach (RelatedTo R in _R)
            {
                int Multiples = 0;
                string MultipleName = G.name + "-" + R.Target.name;
                foreach (string D in Done)
                {
                    if (D == MultipleName)
                        Multiples++;
                }
                // For example, the third relation between G and the same target finds two matches
                // and gives an offset of 0.4.
                Offset = new Vector3(0, Multiples * 0.2f, 0);
                ARDIServer.Rel _Rel = _Server.GetRelationshipFromName(R.Relationship);
                if (Levels.ContainsKey(R.Target))
                    Levels[R.Target]++;
                else
                    Levels.Add(R.Target, 1);
                // No link is drawn when the server does not know the relationship name or does not
                // mark it for the walker. Such targets are faded to 0.2 instead, below.
                if (_Rel != null)
                    if (_Rel.ShowInWalker)
                    {
                        // A backward relation swaps the ends, so the link always runs from the
                        // source of the flow to its receiver.
                        if (!R.Forwards)
                            CreateLink(R.Target, G, R, Levels[R.Target]);
                        else
                            CreateLink(G, R.Target, R, Levels[R.Target]);
                    }
                string Pre = R.Relationship;
                if (Pre == "Signal")
                {
                    if (R.Forwards)
                        Pre = "Output";
                    else
                        Pre = "Input";
                }
                if (R.Forwards)
                    Pre += " To";
                else
                    Pre += " From";
                Done.Add(MultipleName);
                // Hidden relationship kinds leave their target dimmed at alpha 0.2, while
                // displayed kinds make it fully visible.
                if (_Rel == null || !_Rel.ShowInWalker)
                    _CoreFader.FadeItem(R.Target, 0.2f, true, false, 250);
                else
                    if (!Done2.Contains(R.Target))
                        _CoreFader.UnFadeItem(R.Target, true);
                LevelOfDetail.Force(R.Target);
            }
        }
    }
    /// <summary>
    /// Stop showing relationships
    /// </summary>
    public void CancelRelationships()
    {
        foreach (GameObject g in Links)
        {
            GameObject.Destroy(g);
        }
        Links.Clear();
    }
    /// <summary>
    /// INTERNAL - Used by the Vision Modes!
    /// </summary>
    public GameObject[] VisionModeRelationships(GameObject G, int[] Relationships, string[] Variables, Material VisionModeMat)
    {
        // Draws links only for forward relations whose name matches one of the RelationshipDetails
        // entries at the given indices, and whose target has a SharedProperty listed both in that
        // relationship's FlowVariables and in Variables. Each index in Relationships must be valid
        // for RelationshipDetails.Relationships.
        RelationshipDetails _RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
        List<GameObject> _LinkageBits = new List<GameObject>();
        Target = G;
        RelatedTo[] _R = G.GetComponents<RelatedTo>();
        FaderSystem _CoreFader = DataCore.GetCore().GetComponent<FaderSystem>();
        // Unlike ShowRelationships, G is added to the existing fader exceptions without clearing
        // them or fading anything else.
        _CoreFader.Exceptions.Add(G);
        LevelOfDetail.Force(G);
        Multiple = true;//Allows Multiple Sets of Relationships!
        List<string> Done = new List<string>();
        ShowLabels = false;
        Dictionary<GameObject, int> Levels = new Dictionary<GameObject, int>();
        foreach (RelatedTo R in _R)
        {
            if (!R.Forwards)
                continue;
            bool Matched = false;
            int MatchedIndex = 0;
            // Takes the first listed index whose relationship name equals R.Relationship.
            foreach (int I in Relationships)
            {
                if (_RD.Relationships[I].Name == R.Relationship)
                {
                    MatchedIndex = I;
                    Matched = true;
                    break;
                }
            }
            if (!Matched)
                continue;
            SharedProperty[] _SharedProperties = R.Target.GetComponents<SharedProperty>();
            SharedProperty _SharedVar = null;
            string[] FlowVars = _RD.Relationships[MatchedIndex].FlowVariables;
            // The break inside the K loop leaves only that loop. The null check after the J loop
            // ends the search at the first property that appears in both lists.
            foreach (SharedProperty SP in _SharedProperties)
            {
                for (int J = 0; J < FlowVars.Length; J++)
                {
                    if (SP.Name == FlowVars[J])
                    {
                        for (int K = 0; K < Variables.Length; K++)
                        {
                            if (Variables[K] == SP.Name)
                            {
                                _SharedVar = SP;
                                break;
                            }
                        }
                    }
                }
                if (_SharedVar != null)
                    break;
            }
            // Relations whose target shares none of the requested variables are logged and
            // skipped.
            if (_SharedVar == null)
            {
                //Error
                Debug.Log("No Variable Found!");
                continue;
            }
            int Multiples = 0;
            string MultipleName = G.name + "-" + R.Target.name;
            foreach (string D in Done)
            {
                if (D == MultipleName)
                    Multiples++;
            }
            Offset = new Vector3(0, Multiples * 0.2f, 0);
            if (Levels.ContainsKey(R.Target))
                Levels[R.Target]++;
            else
                Levels.Add(R.Target, 1);
            GameObject LinkageBit = null;
            // Subtracting one starts each target's levels at 0, so the first link to a target gets
            // no vertical offset.
            if (!R.Forwards)
                LinkageBit = CreateLink(R.Target, G, R, Levels[R.Target] - 1);
            else
                LinkageBit = CreateLink(G, R.Target, R, Levels[R.Target] - 1);
            string Pre = R.Relationship;
            if (Pre == "Signal")
            {
                if (R.Forwards)
                    Pre = "Output";
                else
                    Pre = "Input";
            }
            if (R.Forwards)
                Pre += " To";
            else
                Pre += " From";
            LevelOfDetail.Force(R.Target);
            Done.Add(MultipleName);
            // The matched property is used as a SharedVariable. Its name, value, format and range
            // are copied onto a hidden variable on the link object.
            SharedVariable ThisVar = _SharedVar as SharedVariable;
            //Attach a shared variable of the same name to the linkage bit, and set it up for tracking
            SharedVariable NewVar = LinkageBit.AddComponent<SharedVariable>();
            NewVar.Name = ThisVar.Name;
            NewVar.Value = ThisVar.Value;
            NewVar.Format = ThisVar.Format;
            NewVar.Minimum = ThisVar.Minimum;
            NewVar.Maximum = ThisVar.Maximum;
            NewVar.Visible = false;
            PropertyFlowManager FlowManager = DataCore.GetCore().GetComponent<PropertyFlowManager>();
            // The target's variable is passed as the first argument and the link's copy as the
            // second.
            FlowManager.Flow(ThisVar, NewVar);
            // The vision-mode material replaces LineMaterial, and the Colourise that CreateLink
            // added is then destroyed.
            LinkageBit.GetComponent<Renderer>().material = VisionModeMat;
            Colourise C = LinkageBit.GetComponent<Colourise>();
            //Done with the colouring
            GameObject.Destroy(C);
            _LinkageBits.Add(LinkageBit);
        }
        // The returned links are also in Links, so Clear and CancelRelationships destroy them as
        // well.
        return _LinkageBits.ToArray();
    }
    /// <summary>
    /// Display relationship of a specific type
    /// </summary>
    public GameObject[] DisplayRelationship(GameObject G, string Name, Direction Dir)
    {
        // Draws links for every relation named Name and returns them. Upstream skips backward
        // relations, Downstream skips forward ones, and Both keeps all. It does not register for
        // escape and does not touch fading.
        List<GameObject> _LinkageBits = new List<GameObject>();
        RelatedTo[] _RT = G.GetComponents<RelatedTo>();
        if (Details == null)
            Details = DataCore.GetCore().GetComponent<RelationshipDetails>();
        RelDetail Detail_Selected = null;
        foreach (RelDetail Detail in Details.Relationships)
        {
            if (Detail.Name == Name)
            {
                Detail_Selected = Detail;
                break;
            }
        }
        foreach (RelatedTo R in _RT)
        {
            if (R.Relationship == Name)
            {
                string IndName = R.Target.name;
                if (R.SubComponent != string.Empty)
                    IndName = R.SubComponent;
                else
                {
                    Identity _ID = R.Target.GetComponent<Identity>();
                    if (_ID != null)
                        IndName = _ID.Name;
                }
                if (!R.Forwards)
                {
                    if (Dir == Direction.Upstream)
                        continue;
                    // Uses level offset 0, so links between the same pair of objects overlap.
                    _LinkageBits.Add(CreateLink(R.Target, G, R));
                }
                else
                {
                    if (Dir == Direction.Downstream)
                        continue;
                    _LinkageBits.Add(CreateLink(G, R.Target, R));
                }
            }
        }
        return _LinkageBits.ToArray();
    }

    /// <summary>
    /// Show the Relationships One At A Time
    /// </summary>
    public void ShowRelationship(GameObject G, string Name, bool IncludeLabels = true)
    {
        // Draws every relation named Name and registers for escape. When IncludeLabels is true, it
        // adds an Alerter to each target, labelled with the relationship's BackwardsString or
        // ForwardsString followed by the target's display name.
        List<GameObject> _LinkageBits = new List<GameObject>();
        Escapable.AddEscapable(this, true);
        RelatedTo[] _RT = G.GetComponents<RelatedTo>();
        ShowLabels = true;
        if (Details == null)
            Details = DataCore.GetCore().GetComponent<RelationshipDetails>();
        // Detail_Selected supplies the label wording, so when labels are on Name is expected to
        // appear in RelationshipDetails.
        RelDetail Detail_Selected = null;
        foreach (RelDetail Detail in Details.Relationships)
        {
            if (Detail.Name == Name)
            {
                Detail_Selected = Detail;
                break;
            }
        }
        foreach (RelatedTo R in _RT)
        {
            if (R.Relationship == Name)
            {
                // Display name precedence: SubComponent if it is non-empty, then Identity.Name,
                // then the object name.
                string IndName = R.Target.name;
                if (R.SubComponent != string.Empty)
                    IndName = R.SubComponent;
                else
                {
                    Identity _ID = R.Target.GetComponent<Identity>();
                    if (_ID != null)
                        IndName = _ID.Name;
                }
                if (!R.Forwards)
                {
                    CreateLink(R.Target, G, R);
                    // ShowLabels is set again for each relation from the caller's flag.
                    ShowLabels = IncludeLabels;
                    if (ShowLabels)
                    {
                        Alerter _Alerter = R.Target.AddComponent<Alerter>();
                        _Alerter.Name = Detail_Selected.BackwardsString + " " + IndName;
                        _Alerter.EvenWhenDisabled = true;
                        _Alerter.State = Alerter.AlertState.Active;
                        Alerters.Add(_Alerter);
                        // An inactive target's alerter is also handed to the AlertOverlayCamera.
                        if (!R.Target.active)
                        {
                            AlertOverlayCamera _AlertOverlay = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
                            _AlertOverlay.AddAlerter(_Alerter);
                        }
                    }
                }
                else
                {
                    CreateLink(G, R.Target, R);
                    ShowLabels = IncludeLabels;
                    if (ShowLabels)
                    {
                        Alerter _Alerter = R.Target.AddComponent<Alerter>();
                        _Alerter.Name = Detail_Selected.ForwardsString + " " + IndName;
                        _Alerter.EvenWhenDisabled = true;
                        _Alerter.State = Alerter.AlertState.Active;
                        Alerters.Add(_Alerter);
                        if (!R.Target.active)
                        {
                            AlertOverlayCamera _AlertOverlay = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
                            _AlertOverlay.AddAlerter(_Alerter);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Prepare to change relationship focus
    /// </summary>
    public void BeginRefocus(GameObject G)
    {
        foreach (GameObject g in Links)
        {
            GameObject.Destroy(g);
        }
        Links.Clear();
    }
    /// <summary>
    /// Refocus the relationships on the given object
    /// </summary>
    public void Refocus(GameObject G)
    {
        // Before any session has started there is nothing to update, so a full ShowRelationships
        // runs instead.
        if (!Multiple)
        {
            ShowRelationships(G);
            return;
        }
        RelatedTo[] _R = G.GetComponents<RelatedTo>();
        FaderSystem _CoreFader = DataCore.GetCore().GetComponent<FaderSystem>();
        foreach (GameObject g in Links)
        {
            GameObject.Destroy(g);
        }
        Links.Clear();
        List<string> Done = new List<string>();
        Ovr = Camera.main.gameObject.GetComponent<RelationshipOverlay>();
        if (Ovr == null)
        {
            Ovr = Camera.main.gameObject.AddComponent<RelationshipOverlay>();
            Ovr.OverlaySkin = Skin;
        }
        RelList.Prepare(G);
        ShowLabels = false;
        List<GameObject> Done3 = new List<GameObject>();
        List<GameObject> Done2 = new List<GameObject>();
        {
            // Relations of the previous focus, except the new focus G, fade back to the fader's
            // default alpha and lose their forced detail. The previous focus object itself is not
            // faded here.
            RelatedTo[] _R2 = Target.GetComponents<RelatedTo>();
            foreach (RelatedTo R in _R2)
            {
                if (R.Target == G)
                    continue;
                if (Done2.Contains(R.Target))
                    continue;
                _CoreFader.FadeItem(R.Target, _CoreFader.DefaultAlpha, true, false, 250);
                LevelOfDetail.UnForce(R.Target);
            }
            {
                //Now show new ones!
                ARDIServer _Server = DataCore.GetCore().GetComponent<ARDIServer>();
                // Same per-relation rules as ShowRelationships, but CreateLink gets no level
                // offset here and the server comes from the core object.
                foreach (RelatedTo R in _R)
                {
                    int Multiples = 0;
                    string MultipleName = G.name + "-" + R.Target.name;
                    foreach (string D in Done)
                    {
                        if (D == MultipleName)
                            Multiples++;
                    }
                    Offset = new Vector3(0, Multiples * 0.2f, 0);
                    ARDIServer.Rel _Rel = _Server.GetRelationshipFromName(R.Relationship);
                    if (_Rel != null)
                        if (_Rel.ShowInWalker)
                        {
                            if (!R.Forwards)
                                CreateLink(R.Target, G, R);
                            else
                                CreateLink(G, R.Target, R);
                        }
                    string Pre = R.Relationship;
                    if (Pre == "Signal")
                    {
                        if (R.Forwards)
                            Pre = "Output";
                        else
                            Pre = "Input";
                    }
                    if (R.Forwards)
                        Pre += " To";
                    else
                        Pre += " From";

                    Done.Add(MultipleName);
                    Done3.Add(R.Target);
                    if (_Rel == null || !_Rel.ShowInWalker)
                        _CoreFader.FadeItem(R.Target, 0.2f, true, false, 250);
                    else
                        if (!Done2.Contains(R.Target))
                            _CoreFader.UnFadeItem(R.Target, true);
                    LevelOfDetail.Force(R.Target);
                }
                // The new focus is unfaded and forced, and it becomes Target so that the next
                // Refocus knows which relations to fade out.
                _CoreFader.UnFadeItem(G, true);
                LevelOfDetail.Force(G);
                Target = G;
            }
        }
    }
    /// <summary>
    /// Clear the relationship links
    /// </summary>
    public void Clear()
    {
        // The fader is cancelled only after a session has started. Any exception here is swallowed
        // so that link and alerter cleanup still runs.
        try
        {
            if (Multiple)
            {
                FaderSystem _CoreFader = DataCore.GetCore().GetComponent<FaderSystem>();
                _CoreFader.Cancel();
            }
        }
        catch
        {

        }
        foreach (GameObject g in Links)
        {
            UnityEngine.Object.Destroy(g);
        }
        Links.Clear();
        // Alerters are taken off the overlay and destroyed. If this fails the list is still
        // emptied afterwards.
        try
        {
            AlertOverlayCamera _OverlaySystem = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
            foreach (Alerter A in Alerters)
            {
                _OverlaySystem.RemoveAlerter(A);
                UnityEngine.Object.Destroy(A);
            }
            _OverlaySystem.Clear();
        }
        catch { }
        Alerters.Clear();
        // Releases every object forced to full detail, then swaps the relationship list back for
        // the sidebar.
        LevelOfDetail.Clear();
        RelList.gameObject.SetActive(false);
        Sidebar.gameObject.SetActive(true);
    }
    /// <summary>
    /// Searches recursively for the first RelationshipConduit with this relationship name, starting
    /// at G. It checks G's own conduits first, then follows forward relations when Dir is Forwards
    /// or Both, and backward ones when Dir is Backwards or Both. Only the top-level Both call
    /// clears the visited list, so it persists through one search. For A-&gt;B-&gt;C with a conduit
    /// on C, a Both call on A recurses Forwards to B and then to C, and returns C's conduit.
    /// </summary>
    private RelationshipConduit TraceConduit(GameObject G, string Relationship, TraceDirection Dir)
    {
        if (Dir == TraceDirection.Both)
            TraceCircleAvoid.Clear();
        if (TraceCircleAvoid.Contains(G))
            return null;
        TraceCircleAvoid.Add(G);
        RelationshipConduit[] _RC = G.GetComponents<RelationshipConduit>();
        foreach (RelationshipConduit RC in _RC)
        {
            if (RC.Relationship == Relationship)
                return RC;
        }
        RelatedTo[] _RT = G.GetComponents<RelatedTo>();
        foreach (RelatedTo RT in _RT)
        {
            if (RT.Relationship == Relationship)
            {
                RelationshipConduit _Conduit = null;
                if (RT.Forwards)
                {
                    if (Dir == TraceDirection.Forwards || Dir == TraceDirection.Both)
                        _Conduit = TraceConduit(RT.Target, Relationship, TraceDirection.Forwards);
                }
                if (!RT.Forwards)
                {
                    if (Dir == TraceDirection.Backwards || Dir == TraceDirection.Both)
                        _Conduit = TraceConduit(RT.Target, Relationship, TraceDirection.Backwards);
                }
                if (_Conduit != null)
                    return _Conduit;
            }
        }
        return null;
    }

    private enum TraceDirection
    {
        Forwards,
        Backwards,
        Both
    }

    /// <summary>
    /// Returns the diagonal of the combined bounds of A's enabled mesh renderers divided by 16. A
    /// 1x1x1 box gives 1.732/16, about 0.108. Without enabled renderers the size stays zero and
    /// 0.075 is used.
    /// </summary>
    private float GetMaxRadius(GameObject A)
    {
        float Default = 0.075f;
        MeshRenderer[] _MRs = A.GetComponentsInChildren<MeshRenderer>();
        Bounds BigBoi = new Bounds();
        bool Set1st = true;
        foreach(MeshRenderer M in _MRs)
        {
            if (!M.enabled)
                continue;
            // The first renderer replaces the empty starting bounds. Encapsulating into it would
            // otherwise pull the world origin into the box.
            if (Set1st)
            {
                BigBoi = new Bounds(M.bounds.center, M.bounds.size);
                Set1st = false;
            }
            else
                BigBoi.Encapsulate(M.bounds);
        }
        float Out = BigBoi.size.magnitude / 16;
        if (Out == 0)
            return Default;
        return Out;
    }

    /// <summary>
    /// Builds one conduit object under R.Target and adds it to Links. A RelDetail with
    /// R.Relationship's name must exist, because its ID chooses the path and its colour tints the
    /// line.
    /// </summary>
    private GameObject CreateLink(GameObject Source, GameObject Target, RelatedTo R, float Offset = 0)
    {
        RelationshipDetails _RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
        RelDetail _RDet = null;
        foreach(RelDetail _Det in _RD.Relationships)
        {
            if(_Det.Name == R.Relationship)
            {
                _RDet = _Det;
                break;
            }
        }
        // Each unit of Offset raises the line by 0.1, so level 2 sits 0.2 higher. The shift is
        // applied only when the path is a two-point straight line.
        Vector3 OffsetPos = Vector3.zero;
        OffsetPos.y += Offset * 0.1f;
        GameObject NewConduit = new GameObject(R.Relationship + " Link");
        NewConduit.transform.parent = R.Target.transform;
        NewConduit.transform.localPosition = Vector3.zero;
        NewConduit.layer = 14;
        // The object is recorded before the tube is built, so teardown still destroys it if
        // generation fails.
        Links.Add(NewConduit);
        MeshFilter _MF = NewConduit.AddComponent<MeshFilter>();
        MeshRenderer _MR = NewConduit.AddComponent<MeshRenderer>();
        RelationshipPathCollection _Collection = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        Vector3[] PathPoints = _Collection.GetPath(Source, Target, _RDet.ID);
        if (PathPoints.Length == 2)
        {
            for (int Pathy = 0; Pathy < PathPoints.Length; Pathy++)
            {
                PathPoints[Pathy] += OffsetPos;
            }
        }
        // Any failure while building the tube is logged. The object still receives its material
        // and colour.
        try
        {
            ShowLinkageSmooth SLS = NewConduit.AddComponent<ShowLinkageSmooth>();
            SLS.BaseElement = new ShowLinkageSmooth.LinkagePoint();
            ShowLinkageSmooth.LinkagePoint _LinkagePoint = SLS.BaseElement;
            //Let's Derive the Main Point...
            bool FirstPointisHighest = false;
            RelatedTo _OppositeSide = R.OppositeSide;
            if (_OppositeSide == null)
            {
                //Cannot find Opposite Side, let's do a manual search the hard way!
                RelatedTo[] _RCollection = R.Target.GetComponents<RelatedTo>();
                foreach(RelatedTo RRelation in _RCollection)
                {
                    if(RRelation.Relationship == R.Relationship && RRelation.Target == R.gameObject)
                    {
                        _OppositeSide = RRelation;
                        break;
                    }
                }
            }
            float PathPoint1Distance = (R.gameObject.transform.position - PathPoints[0]).magnitude;
            float PathPoint2Distance = (R.Target.gameObject.transform.position - PathPoints[0]).magnitude;
            if (PathPoint2Distance < PathPoint1Distance)
                FirstPointisHighest = true;
            if (FirstPointisHighest)
                SLS.BaseElement.position = R.gameObject.transform.position;
            else
                SLS.BaseElement.position = R.Target.gameObject.transform.position;
            // The path is laid out in reverse as a singly linked chain. Pathy 0 writes the last
            // path point into the base element itself, and each later step appends one child and
            // moves to it, so three points give base=P2, then P1, then P0.
            for (int Pathy = 0; Pathy < PathPoints.Length; Pathy++)
            {
                int CorrectedI = Pathy;
                CorrectedI = (PathPoints.Length - (Pathy + 1));
                //Now let's set up the rest of the points
                if (Pathy > 0)
                {
                    _LinkagePoint.Children = new ShowLinkageSmooth.LinkagePoint[1];
                    _LinkagePoint.Children[0] = new ShowLinkageSmooth.LinkagePoint();
                    _LinkagePoint = _LinkagePoint.Children[0];
                }
                _LinkagePoint.position = PathPoints[CorrectedI];
            }
            SLS.UpdateNeeded = true;
            SLS.Faces = 6;
            // Uses the smaller of the two objects' radii.
            SLS.Radius = Mathf.Min(GetMaxRadius(Source), GetMaxRadius(Target));
            SLS.Capped = false;
            SLS.TerminationPoint = TerminationMesh;
            SLS.OriginPoint = OriginMesh;
            SLS.PointMaterial = PointMaterial;
            SLS.Label = false;
            // Links.Count already includes this conduit, so the first link gets 0.1, the second
            // 0.2, and so on.
            SLS.TexOffset = Links.Count * 0.1f;
            SLS.Generate();
        }
        catch(Exception E)
        {
            Debug.Log("Screwed Up: " + E.Message + " @ " + E.StackTrace);
        }
        // The line is tinted with the relationship's colour through the shader's _Color property.
        _MR.material = LineMaterial;
        _MR.castShadows = false;
        _MR.receiveShadows = false;
        Colourise Col = NewConduit.AddComponent<Colourise>();
        Col.ShaderProperty = "_Color";
        Col.Colour = _RDet.Colour;
        return _MR.gameObject;
    }
    /// <summary>
    /// For internal use!
    /// </summary>
    public void Escaped()
    {
        Escapable.RemoveEscapable(this);
        Clear();
    }
}
