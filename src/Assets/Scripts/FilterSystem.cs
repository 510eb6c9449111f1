/*
 * Keeps a list of visibility filters (tags, relationships to an anchor asset, and local
 * relationship neighbourhoods) and, after each change, recomputes which Identity-bearing objects
 * pass them. It then tells the core FaderSystem to keep those objects visible and fade the rest.
 * Each Add method appends FilterDef entries, sets the fader's DefaultAlpha to 0, calls Reprocess
 * and registers with Escapable, so the escape action can undo the newest filter. Local
 * relationship filters expand into individual entries whose Parent points back at them, so the
 * group is removed together. When no filters remain, Reprocess cancels the fade and hides the
 * filter UI.
 */
using System.Collections.Generic;
using UnityEngine;

public class FilterSystem : MonoBehaviour, EscapableAction
{
    public List<FilterDef> Filters = new List<FilterDef>();
    /// <summary>
    /// True once AllBut has been applied; later passes fade and unfade objects one by one instead.
    /// </summary>
    bool Active = false;

    public GameObject FilterUIControl;

    public ToggleSet Toggler;

    /// <summary>
    /// One filter entry. Key identifies tag, relationship and local relationship entries for
    /// RemoveFilter; individual entries carry only _asset and the Parent that generated them; Param
    /// holds a local relationship's hop count.
    /// </summary>
    public class FilterDef
    {
        public enum FilterStyle { tag, relationship, localrelationship, individual };
        public FilterStyle Style;
        public string Key;
        public int Param;
        public FilterDef Parent;
        public GameObject _asset;
        public string _relationship = string.Empty;
        public enum FilterRelDir { both, up, down };
        public FilterRelDir _dir = FilterRelDir.both;
    }

    public void AddTagFilter(string Tag)
    {
        // The escapable name is "T" plus the tag, so tag "pump" registers "Tpump"; RemoveFilter
        // rebuilds the same name.
        string NType = "T";

        FilterDef NF = new FilterDef();
        NF.Style = FilterDef.FilterStyle.tag;
        NF.Key = Tag;
        Filters.Add(NF);

        NType += Tag;

        FaderSystem S = DataCore.GetCore().GetComponent<FaderSystem>();
        S.DefaultAlpha = 0.0f;
        Reprocess();
        Escapable.AddEscapable(this, NType);
    }

    public void AddRelationshipFilter(int ID, string Relationship, string Direction)
    {
        string NType = "R";
        // Joins ID, relationship and direction, so 42, "feeds", "up" gives "42_feeds_up" and the
        // escapable name "R42_feeds_up". Directions other than "up" and "down" leave both.
        string Key = ID.ToString() + "_" + Relationship + "_" + Direction;
        FilterDef NF = new FilterDef();
        NF.Style = FilterDef.FilterStyle.relationship;
        NF.Key = Key;
        if (Direction == "up") { NF._dir = FilterDef.FilterRelDir.up; }
        if (Direction == "down") { NF._dir = FilterDef.FilterRelDir.down; }
        // The first GameObject whose Identity.ARDIID equals ID becomes the anchor; if none
        // matches, _asset stays null.
        UnityEngine.Object[] allObjects = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
        foreach (UnityEngine.Object ob in allObjects)
        {
            GameObject G = (GameObject)ob;
            Identity i = G.GetComponent<Identity>();
            if (i != null)
            {
                if (i.ARDIID == ID)
                {

                    NF._asset = G;
                    break;
                }
            }
        }
        NF._relationship = Relationship;
        Filters.Add(NF);

        NType += Key;

        FaderSystem S = DataCore.GetCore().GetComponent<FaderSystem>();
        S.DefaultAlpha = 0.0f;
        Reprocess();
        Escapable.AddEscapable(this, NType);
    }

    public void AddLocalRelationshipFilter(GameObject G, string Relationship, int Distance)
    {

        // Unlike the other filters, the escapable name here is just "LR", without the key.
        string NType = "LR";
        string Key = G.name + Relationship;
        FilterDef NF = new FilterDef();
        NF.Style = FilterDef.FilterStyle.localrelationship;
        NF._asset = G;
        NF._relationship = Relationship;
        NF.Param = Distance;
        NF.Key = "LR" + Key;
        Filters.Add(NF);


        // G and every object reached by AddLRExceptions become individual entries parented to NF,
        // so removing NF removes them all.
        FilterDef I = new FilterDef();
        I.Style = FilterDef.FilterStyle.individual;
        I._asset = G;
        I.Parent = NF;
        Filters.Add(I);

        AddLRExceptions(G, Relationship, Distance, 0, NF);




        FaderSystem S = DataCore.GetCore().GetComponent<FaderSystem>();
        S.DefaultAlpha = 0.0f;
        Reprocess();
        Escapable.AddEscapable(this, NType);
    }

    /// <summary>
    /// Adds an individual entry for G and, recursively, for each descendant, all sharing the same
    /// Parent.
    /// </summary>
    void AddChildExceptions(GameObject G, FilterDef Parent = null)
    {
        FilterDef I = new FilterDef();
        I.Style = FilterDef.FilterStyle.individual;
        I._asset = G;
        I.Parent = Parent;
        Filters.Add(I);

        for (int i = 0; i < G.transform.childCount; i++)
        {
            GameObject C = G.transform.GetChild(i).gameObject;
            AddChildExceptions(C, Parent);
        }
    }

    /// <summary>
    /// Walks RelatedTo links of the given relationship for up to Remaining hops. dir is 0 at the
    /// start; the first link taken fixes it to 1 for Forwards links or -1 otherwise, and later hops
    /// follow only links in that direction. For example, Distance 2 from A goes forwards from A to
    /// B, then only along B's forward links to C, whose subtree is added before the walk stops.
    /// </summary>
    void AddLRExceptions(GameObject G, string Relationship, int Remaining, int dir = 0, FilterDef Parent = null)
    {
        AddChildExceptions(G, Parent);

        if (Remaining <= 0)
        { return; }

        RelatedTo[] linktor = G.GetComponents<RelatedTo>();
        foreach (RelatedTo R in linktor)
        {
            if (R.Relationship == Relationship)
            {
                int ndir = dir;
                if ((dir == -1) && (R.Forwards == true))
                { continue; }
                if ((dir == 1) && (R.Forwards == false))
                { continue; }
                if (ndir == 0)
                {
                    if (R.Forwards == true)
                    {
                        ndir = 1;
                    }
                    else
                    {
                        ndir = -1;
                    }
                }
                AddLRExceptions(R.Target, Relationship, Remaining - 1, ndir, Parent);
            }
        }
    }

    /// <summary>
    /// Searches from A for a link of relationship Rel whose Target is B and returns that link. It
    /// follows non-Forwards links when Dir is down or both and Forwards links when Dir is up or
    /// both, and once a direction is taken the recursion keeps it. Returns null if nothing is
    /// found.
    /// </summary>
    RelatedTo FindLinkBetween(GameObject A, GameObject B, FilterDef.FilterRelDir Dir, string Rel)
    {

        RelatedTo[] linktor = A.GetComponents<RelatedTo>();
        foreach (RelatedTo R in linktor)
        {
            if (R.Relationship == Rel)
            {
                if (R.Target == A) { continue; /* Linking to self?*/ }
                if (R.Target == B) { return R; }
                // Exceptions from a branch are swallowed and the search goes on with the next
                // link.
                try
                {
                    if ((R.Forwards == false) && ((Dir == FilterDef.FilterRelDir.down) || (Dir == FilterDef.FilterRelDir.both)))
                    {
                        RelatedTo IsIt = FindLinkBetween(R.Target, B, FilterDef.FilterRelDir.down, Rel);
                        if (IsIt != null)
                        {
                            return IsIt;
                        }
                    }
                    if ((R.Forwards == true) && ((Dir == FilterDef.FilterRelDir.up) || (Dir == FilterDef.FilterRelDir.both)))
                    {
                        RelatedTo IsIt = FindLinkBetween(R.Target, B, FilterDef.FilterRelDir.up, Rel);
                        if (IsIt != null)
                        {
                            return IsIt;
                        }
                    }
                }
                catch { }
            }

        }

        return null;

    }

    /// <summary>
    /// Applies the current filters to every GameObject that has an Identity; objects without one
    /// are never faded.
    /// </summary>
    void Reprocess()
    {
        FaderSystem FS = DataCore.GetCore().GetComponent<FaderSystem>();
        // With no filters left, the fade is cancelled, the toggles are closed and the filter UI is
        // hidden.
        if (Filters.Count == 0)
        {
            FS.Cancel();
            Toggler.CloseAll();
            FilterUIControl.SetActive(false);
            Active = false;
            return;
        }

        FilterUIControl.SetActive(true);
        FilterUIControl.GetComponent<FilterUI>().UpdateList();
        UnityEngine.Object[] allObjects = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
        Tagged T = null;
        // Exceptions are rebuilt from scratch on each pass.
        FS.Exceptions.Clear();
        foreach (UnityEngine.Object ob in allObjects)
        {
            GameObject G = (GameObject)ob;
            T = null;
            bool Found = false;

            Identity I = G.GetComponent<Identity>();
            if (I == null) { continue; } // Only Assets Should Be Faded

            // A tag filter the object lacks sets Found to false and stops evaluation, so every tag
            // filter is required. Otherwise the object is kept if a tag matched or any individual
            // or relationship entry matches it.
            foreach (FilterDef D in Filters)
            {
                if (D.Style == FilterDef.FilterStyle.tag)
                {
                    Found = false;
                    if (T == null) { T = G.GetComponent<Tagged>(); }
                    if (T != null)
                    {
                        foreach (string S in T.Tags)
                        {
                            if (S == D.Key) { Found = true; break; }
                        }
                    }
                    if (Found == false)
                    {
                        break;
                    }

                }

                if ((D.Style == FilterDef.FilterStyle.individual) && (D._asset == G)) { Found = true; }

                if (D.Style == FilterDef.FilterStyle.relationship)
                {
                    if (D._asset == G)
                    {
                        Found = true;
                    }
                    else
                    {
                        // Objects linked to the anchor count as matches, and the link's LinkVia
                        // object, when set, is kept visible too.
                        RelatedTo R = FindLinkBetween(G, D._asset, D._dir, D._relationship);
                        if (R != null)
                        {
                            Found = true;
                            if (R.LinkVia != null)
                            {
                                FS.AddException(R.LinkVia);
                            }
                        }

                    }


                }
            }
            // Matches become fader exceptions. Once Active, matches are unfaded and the rest are
            // faded to 0 one by one, children included.
            if (Found == true)
            {
                FS.AddException(G);
                if (Active == true)
                {

                    FS.UnFadeItem(G, true);
                }
            }
            else if (Active == true)
            {
                FS.FadeItem(G, 0.0f, true, false, 250);
            }
        }
        // On the first pass only, the exceptions registered above are followed by a single call to
        // AllBut.
        if (Active == false)
        {
            FS.AllBut(false);
            Active = true;
        }
        scriptperspective.Standalone("fadeexcepted", "45deg");
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Removes the first filter with the given style and key, together with any entries whose
    /// Parent it was, then unregisters its escapable name and reprocesses. Reprocess also runs
    /// after the loop, so a found filter triggers it twice and an unknown one once.
    /// </summary>
    public void RemoveFilter(FilterDef.FilterStyle FS, string Key)
    {
        for (int i = 0; i < Filters.Count; i++)
        {
            if ((Filters[i].Style == FS) && (Key == Filters[i].Key))
            {
                FilterDef D = Filters[i];
                Filters.RemoveAt(i);

                string NType = string.Empty;
                // Rebuilds the name used at registration: "T" or "R" plus the key, or just "LR"
                // for local relationship filters.
                if (FS == FilterDef.FilterStyle.tag) { NType = "T"; }
                if (FS == FilterDef.FilterStyle.relationship) { NType = "R"; }
                NType += Key;
                if (FS == FilterDef.FilterStyle.localrelationship) { NType = "LR"; }

                for (int j = 0; j < Filters.Count; j++)
                {
                    if (Filters[j].Parent != null)
                    {
                        if (Filters[j].Parent == D)
                        {
                            Filters.RemoveAt(j);
                            // Stepping j back keeps the entry that slid into slot j from being
                            // skipped.
                            j--;
                        }
                    }
                }
                Escapable.RemoveEscapable(this, NType);
                Reprocess();

                break;
            }

        }
        Reprocess();
    }

    /// <summary>
    /// Undoes the newest filter; when the last entry is an individual generated by a local
    /// relationship filter, its parent is taken instead, so the whole group goes. For example,
    /// after AddLocalRelationshipFilter the last entry has Parent NF, so NF and all its individuals
    /// are removed.
    /// </summary>
    public void Escaped()
    {
        if (Filters.Count > 0)
        {
            FilterDef def = Filters[Filters.Count - 1];
            if (def.Parent != null) { def = def.Parent; }
            Filters.RemoveAll(f => f == def || f.Parent == def);
            Reprocess();
        }
        Escapable.RemoveEscapable(this, Escapable.EscapeKey);
    }
}
