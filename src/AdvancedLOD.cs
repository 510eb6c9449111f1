/*
 * Drives distance-based level of detail for registered objects through one scene-wide instance
 * whose static methods the registration components call. Each registration becomes an LODItem in
 * LODs, indexed per base GameObject through Lookup, and swap tiers on the same renderer are
 * chained through PreviousLOD and NextLOD. Each frame Update groups items by base and turns the
 * camera distance, scaled by object size, into a bucket from 0 to 3 against Thresholds. When a
 * group's bucket changes it runs LODChange on each item, which either swaps mesh and main texture
 * or hides and shows renderers through ShaderHistory. Instance is only set in Start, so
 * registrations made before it are dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdvancedLOD : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start. The static accessors, GlobalRefresh, UpdateBaseMaterial and IsHidden
    /// dereference it without checking, while the Register methods return early when it is null.
    /// </summary>
    private static AdvancedLOD Instance;

    /// <summary>
    /// The values 0 to 3 are the same buckets the distance checks produce, so a CullLevel or
    /// LockDistance can be written as one of these.
    /// </summary>
    public enum LODLevel { zero, near, medium, far };

    /// <summary>
    /// Resolved lazily in Update when null, falling back to Camera.main and then to the first
    /// camera in Camera.allCameras.
    /// </summary>
    public Camera Cam;
    /// <summary>
    /// Used by Update only when Cam is disabled, and only if this camera is enabled.
    /// </summary>
    public Camera AlternateCam;

    /// <summary>
    /// Maps a base GameObject to entries whose LODIndexes are positions in LODs; RecalcObjectLOD
    /// walks it to reach every item of one base. A position is recorded when its item is appended,
    /// so it points at that item only while LODs keeps its order.
    /// </summary>
    private Dictionary<GameObject, List<BaseData>> Lookup = new Dictionary<GameObject, List<BaseData>>();

    private class BaseData
    {
        public List<int> LODIndexes = new List<int>();
        public List<int> Exceptions = new List<int>();
    }

    /// <summary>
    /// Keyed by culling group sphere index; SphereChanged reads it to find the base GameObject for
    /// an event.
    /// </summary>
    private Dictionary<int, GameObject> LookupR = new Dictionary<int, GameObject>();

    public string Summary;
    /// <summary>
    /// Also the default for the saved "LODDistance" preference read in Start, which derives
    /// Thresholds from it.
    /// </summary>
    public int MaxDistance = 50;

    /// <summary>
    /// -1 means no lock; any other value replaces the computed bucket in LODChange and
    /// GlobalRefresh, so for example 3 keeps every item in its far state.
    /// </summary>
    public int LockDistance = -1;

    /// <summary>
    /// Setting it reapplies every item at once through GlobalRefresh instead of waiting for a
    /// bucket change in Update.
    /// </summary>
    public static int DistanceLock { get { return Instance.LockDistance;} set { Instance.LockDistance = value; GlobalRefresh(); } }

    /// <summary>
    /// One rule for one renderer: either a replacement mesh and texture that applies from CullLevel
    /// outward, or a hide mode that hides at CullLevel and beyond.
    /// </summary>
    public class LODItem
    {
        /// <summary>
        /// The grouping object from DetermineBase; its position decides the distance for every item
        /// sharing it.
        /// </summary>
        public GameObject Base;
        public Renderer R;
        /// <summary>
        /// Restored together with OriginalTexture when the bucket is below this tier and below any
        /// previous tier.
        /// </summary>
        public Mesh OriginalModel;
        public Mesh LODModel;
        public Texture OriginalTexture;
        public Texture LODTexture;
        public HideMode Mode;
        /// <summary>
        /// Squared bounds diagonal from GetSize; Update divides the squared camera distance by it
        /// when positive, so larger objects switch farther away.
        /// </summary>
        public float Sz = 1.0f;
        /// <summary>
        /// Bucket at or beyond which this rule takes effect; defaults to far (3).
        /// </summary>
        public int CullLevel = (int)LODLevel.far;
        /// <summary>
        /// hide acts on R's own object, hidecontents on every child renderer except R,
        /// hidewithcontents on R and all its child renderers, and replace swaps the mesh.
        /// </summary>
        public enum HideMode { replace, hide, hidecontents, hidewithcontents };
        /// <summary>
        /// Neighbouring swap tiers on the same renderer with lower and higher CullLevel, linked at
        /// registration; LODChange reads them to decide which tier's mesh shows.
        /// </summary>
        public LODItem PreviousLOD;
        public LODItem NextLOD;
        /// <summary>
        /// Bucket last applied; LODChange skips work when the new bucket equals it, so callers set
        /// 999 to force a reapply.
        /// </summary>
        public int LastRange;
        public bool HideOverride;

    }

    private List<LODItem> LODs = new List<LODItem>();


    /// <summary>
    /// Lists only items whose renderer sits on G itself, not every item of G's base, as lines such
    /// as "  3 - Hide ( hide )". The try/catch skips an item whose renderer or LOD mesh can't be
    /// read, and the text is also written to the Unity log.
    /// </summary>
    public string GetSummary(GameObject G)
    {
        System.Text.StringBuilder SB = new System.Text.StringBuilder();

        GameObject b = DetermineBase(G);

        if (b == null)
            return string.Empty;

        SB.Append("LOD Rules:\r\n");

        foreach (LODItem NI in LODs)
        {
            try
            {
                if (NI.R.gameObject == G)
                {
                    SB.Append("  " + NI.CullLevel + " - ");
                    if (NI.Mode == LODItem.HideMode.replace)
                    {
                        SB.Append("Replace Mesh w/ " + NI.LODModel.name + "\r\n");
                    }
                    else
                        SB.Append("Hide ( " + NI.Mode.ToString() + " )\r\n");
                }
            }
            catch
            {
            }
        }
        Debug.Log(SB.ToString());

        return SB.ToString();
    }

    public static int MaxDist { get { return Instance.MaxDistance; } }

    /// <summary>
    /// Copies texture property Name from R's shared material onto the material of every item whose
    /// base is R's object or whose renderer is R. For _MainTex both cached textures are overwritten
    /// too, so a later swap in LODChange puts back the new texture and not the one captured at
    /// registration.
    /// </summary>
    public static void UpdateBaseMaterial(string Name,Renderer R)
    {
        LODItem LI;

        // propagate the material update to LOD items from base
        for (int i = 0; i < Instance.LODs.Count; i++)
        {
            LI = Instance.LODs[i];

            if (LI.R != null)
            {

                if (LI.Base == R.gameObject)
                {
                    if (Name == "_MainTex") // this property has to be cached to prevent dynamicly changing props from being treated as the default
                    {
                        LI.OriginalTexture = R.sharedMaterial.GetTexture(Name);
                        LI.LODTexture = R.sharedMaterial.GetTexture(Name);
                    }

                    LI.R.material.SetTexture(Name, R.sharedMaterial.GetTexture(Name));
                }

                if (LI.R == R)
                {
                    if (Name == "_MainTex") // this property has to be cached to prevent dynamicly changing props from being treated as the default
                    {
                        LI.OriginalTexture = R.sharedMaterial.GetTexture(Name);
                        LI.LODTexture = R.sharedMaterial.GetTexture(Name);
                    }

                    LI.R.material.SetTexture(Name, R.sharedMaterial.GetTexture(Name));
                }

            }
        }
    }

    public static void Hide(GameObject G, bool Children = true)
    {

    }

    public static void Show(GameObject G, bool Children = true)
    {

     }

    /// <summary>
    /// Called with only G, it expands through Lookup to every item index of that base and recurses
    /// with each; a G with no Lookup entry does nothing. With an item it buckets G's plain camera
    /// distance, not the size-scaled one: 20 with Thresholds (4,16,32) gives 2, and LastRange 999
    /// forces the change through.
    /// </summary>
    public void RecalcObjectLOD(GameObject G, LODItem I = null)
    {
        float Distance;
        int CVal = 0;

        if (I == null)
        {
            if (Lookup.ContainsKey(G))
            {
                foreach (BaseData BD in Lookup[G])
                {
                    foreach (int i in BD.LODIndexes)
                    {
                        RecalcObjectLOD(G, Instance.LODs[i]);
                    }
                }
            }
            return;
        }
        else
        {
            Vector3 dir = (G.transform.position - Cam.transform.position);

            Distance = dir.magnitude;
            if (Distance > Thresholds.z)
                CVal = 3;
            else if (Distance > Thresholds.y)
                CVal = 2;
            else if (Distance > Thresholds.x)
                CVal = 1;
            I.LastRange = 999;

            LODChange(I, CVal);
        }

    }

    public static void ChangeThresholdBase(int I)
    {
        PlayerPrefs.SetInt("LODDistance", I);
        Instance.Thresholds = new Vector3((I / 10), (I / 2), I);
        GlobalRefresh();
    }

    /// <summary>
    /// Recomputes each item from its base's plain camera distance, or takes LockDistance when set,
    /// then forces LODChange by resetting LastRange.
    /// </summary>
    public static void GlobalRefresh()
    {
        LODItem LI;

        for (int i = 0; i < Instance.LODs.Count; i++)
        {
            LI = Instance.LODs[i];

                int CVal = 0;

                if (Instance.LockDistance != -1)
                    CVal = Instance.LockDistance;
                else
                {
                    Vector3 dir = (LI.Base.transform.position - Instance.Cam.transform.position);
                    float Distance = dir.magnitude;
                    if (Distance > Instance.Thresholds.z)
                        CVal = 3;
                    else if (Distance > Instance.Thresholds.y)
                        CVal = 2;
                    else if (Distance > Instance.Thresholds.x)
                        CVal = 1;
                }
                LI.LastRange = 999;
                Instance.LODChange(LI, CVal);
            
        }
    }

    /// <summary>
    /// If any item shares G's base, the first such item's HideOverride decides alone. Otherwise G
    /// counts as hidden when inactive in the hierarchy or when no renderer is enabled, looking at
    /// G's own renderer or, with Children true, G's and its children's; finding no renderers
    /// returns true.
    /// </summary>
    public static bool IsHidden(GameObject G,bool Children = true)
    {
        GameObject B = DetermineBase(G);

        foreach(LODItem NI in Instance.LODs)
        {
            if (NI.Base == B)
                return NI.HideOverride;
        }

        if (!G.activeInHierarchy)
            return true;

        Renderer[] ra = null;
        if (!Children)
        {
            ra = new Renderer[1];
            ra[0] = G.GetComponent<Renderer>();
        }
        else
            ra = G.GetComponentsInChildren<Renderer>();

        foreach(Renderer r in ra)
        {
            if (r.enabled)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Climbs to the root; the root is returned only if it has a MeshRenderer, otherwise the root's
    /// direct child on the path. For a root A without one over B over C, C yields B; a G with no
    /// parent yields itself.
    /// </summary>
    public static GameObject DetermineBase(GameObject G)
    {
        Transform T;
        Transform LastMatch;

        // find the topmost parent with a material

        T = G.transform;
        LastMatch = G.transform;
        while (T.parent != null)
        {
            LastMatch = T;
            T = T.parent;
        }

        // if the parent itself has a match..

        if (T.gameObject.GetComponent<MeshRenderer>() != null)
            return T.gameObject;
         return LastMatch.gameObject;
    }

    /// <summary>
    /// Reapplies every item of G's base through the instance, so it needs Start to have run.
    /// </summary>
    public static void Refresh(GameObject G)
    {
        Instance.RecalcObjectLOD(AdvancedLOD.DetermineBase(G));
    }
    /// <summary>
    /// Unions the world bounds of every MeshRenderer under G and returns the squared diagonal: a
    /// union sized (2,2,1) gives 9. Returns 0 when there are no mesh renderers, which Update treats
    /// as no scaling.
    /// </summary>
    public static float GetSize(GameObject G)
    {
        MeshRenderer[] M = G.GetComponentsInChildren<MeshRenderer>();
        if (M.Length == 0) return 0;
        Bounds B = M[0].bounds;
        Bounds B2 = new Bounds(B.center, M[0].bounds.size);
        foreach (MeshRenderer m in M)
        {
            B2.Encapsulate(m.bounds);
        }
        return B2.size.sqrMagnitude;
    }

    /// <summary>
    /// Registers G's renderer to hide itself at level and beyond; ApplyHideMode may merge it into
    /// an existing rule.
    /// </summary>
    public static void RegisterVanishing(GameObject G, int level=(int)LODLevel.far)
    {
        if (Instance == null)
            return;
        LODItem NI = new LODItem();

        NI.R = G.GetComponent<Renderer>();
        NI.CullLevel = level;
        NI.Mode = LODItem.HideMode.hide;
        NI.Base = AdvancedLOD.DetermineBase(G);
        NI.Sz = AdvancedLOD.GetSize(NI.Base);

        ApplyHideMode(NI);
    }

    /// <summary>
    /// Like RegisterVanishing but with a chosen hide mode; a null G or a missing instance is
    /// ignored.
    /// </summary>
    public static void RegisterHideContents(GameObject G, LODItem.HideMode Mode = LODItem.HideMode.hidecontents, int level = (int)LODLevel.far)
    {

        if (G==null)
            return;
        if (Instance == null)
            return;
        LODItem NI = new LODItem();

        NI.R = G.GetComponent<Renderer>();
        NI.CullLevel = level;
        NI.Mode = Mode;
        NI.Base = AdvancedLOD.DetermineBase(G);
        NI.Sz = AdvancedLOD.GetSize(NI.Base);
        ApplyHideMode(NI);
    }

    /// <summary>
    /// When the base already has items and the new rule is hide or hidewithcontents, an existing
    /// non-replace item on the same renderer absorbs it: it keeps the lower CullLevel, so it hides
    /// nearer, takes hidewithcontents if asked, and nothing is added. Otherwise the item is
    /// appended, and its index is recorded as LODs.Count before the Add at the end, which equals
    /// its position after it.
    /// </summary>
    private static void ApplyHideMode(LODItem NI)
    {
        if (Instance.Lookup.ContainsKey(NI.Base)) // is there an existing Base?
        {
            List<BaseData> BD = Instance.Lookup[NI.Base];
            if (NI.Mode == LODItem.HideMode.hidewithcontents || NI.Mode == LODItem.HideMode.hide) // does the new one have hide rules?
            {
                foreach (BaseData BD2 in BD)
                {
                    foreach (int i in BD2.LODIndexes)
                    {
                        if (Instance.LODs[i].R == NI.R && Instance.LODs[i].Mode != LODItem.HideMode.replace)
                        {
                            if (Instance.LODs[i].CullLevel > NI.CullLevel)
                                Instance.LODs[i].CullLevel = NI.CullLevel;
                            if (NI.Mode == LODItem.HideMode.hidewithcontents)
                                Instance.LODs[i].Mode = NI.Mode; //upgrade hidecontents on a mesh renderer to hidewithcontents.. Note Concurrency cannot allow this on other types of renders.
                            Instance.ChangesMade = true;

                            return; // the existing rule covers this renderer
                        }
                    }
                }
            }

            // create a BaseData for the new LODItem.
            BaseData NBD = new BaseData();
            NBD.LODIndexes.Add(Instance.LODs.Count);
            Instance.Lookup[NI.Base].Add(NBD);
        }
        else
        {
            // start with a new BaseData list
            Instance.Lookup.Add(NI.Base, new List<BaseData>());

            // create a BaseData for the new LODItem.
            BaseData NBD = new BaseData();
            NBD.LODIndexes.Add(Instance.LODs.Count);
            Instance.Lookup[NI.Base].Add(NBD);
        }

        // Makes Update rebuild its per-base grouping before the next distance pass.
        Instance.ChangesMade = true;
        Instance.LODs.Add(NI);
    }

    /// <summary>
    /// Makes G's renderer show T's mesh and main texture from bucket level on, then destroys T
    /// after taking them. Unlike Register, the level is clamped to 3.
    /// </summary>
    public static void RegisterSwap(GameObject G, GameObject T, int level= (int)LODLevel.far)
    {
        LODItem NI = new LODItem();

        NI.R = G.GetComponent<Renderer>();

        if (Instance == null)
            return;

            MeshFilter M = T.GetComponent<MeshFilter>();
            if (M != null)
            {
                // sharedMesh is read first; mesh is only a fallback when it is null.
                NI.LODModel = M.sharedMesh;

                if (NI.LODModel == null)
                    NI.LODModel = M.mesh;

                NI.LODTexture = M.gameObject.GetComponent<MeshRenderer>().material.GetTexture("_MainTex");


                MeshFilter MM = G.GetComponent<MeshFilter>();
                if (MM != null)
                {
                    NI.OriginalModel = MM.sharedMesh;

                    if (NI.OriginalModel == null)
                        NI.OriginalModel = MM.mesh;

                    MeshRenderer MRO = G.GetComponent<MeshRenderer>();
                    NI.OriginalTexture = MRO.material.GetTexture("_MainTex");
                }

            }

        NI.Base = AdvancedLOD.DetermineBase(G);
        NI.Sz = AdvancedLOD.GetSize(NI.Base);

        // Levels above 3 can't be reached by computed buckets, so LODTree's 4 - 0 for an "LOD_0"
        // child becomes 3.
        if (level >= 4)
            level = 3;

        NI.CullLevel = level;

        // Links NI with every existing item on the same renderer: one with a higher CullLevel gets
        // NI as its PreviousLOD, an equal or lower one gets NI as its NextLOD, and the last match
        // in list order sets NI's own links. With tiers at 1 and 3 and a new one at 2, NI ends up
        // between them in either order.
        for (int i = 0; i < (Instance.LODs.Count); i++)
        {
            if (Instance.LODs[i].R == NI.R)
            {
                if (Instance.LODs[i].CullLevel > NI.CullLevel)
                {
                    Instance.LODs[i].PreviousLOD = NI;
                    NI.NextLOD = Instance.LODs[i];
                }
                else
                {
                    NI.PreviousLOD = Instance.LODs[i];
                    NI.PreviousLOD.NextLOD = NI;
                }

            }
        }

        Instance.ChangesMade = true;
        Instance.LODs.Add(NI);

        // create a new list for this LOD base if it doesn't exist.
        if (Instance.Lookup.ContainsKey(NI.Base))
        {
            // create a BaseData for the new LODItem.
            BaseData NBD = new BaseData();
            // Count - 1 because the item was already added above, unlike ApplyHideMode which
            // records the index before adding.
            NBD.LODIndexes.Add(Instance.LODs.Count - 1);
            Instance.Lookup[NI.Base].Add(NBD);

        }
        else
        {
            // start with a new BaseData list
            Instance.Lookup.Add(NI.Base, new List<BaseData>());

            // create a BaseData for the new LODItem.
            BaseData NBD = new BaseData();
            NBD.LODIndexes.Add(Instance.LODs.Count - 1);
            Instance.Lookup[NI.Base].Add(NBD);
        }

            Destroy(T); // clean up LOD meshes that aren't legit.
    }
    /// <summary>
    /// Skipped for objects with a LODTree, which does its own registration. Otherwise direct
    /// children whose names start with "LOD" and carry a number after the first underscore become
    /// swap tiers on G's own renderer: "LOD_2" gives key 2, and a missing or non-numeric part gives
    /// 0.
    /// </summary>
    public static void Register(GameObject G)
    {
        LODTree LODT = G.GetComponent<LODTree>();
        if (LODT != null)
        {
            // LODTree will Register this object when it's time..
            return;
        }


        if (Instance == null)
            return;

        // make a lookup for potential LOD Systems to attach..
        Dictionary<int, Renderer> LODRenderers = new Dictionary<int, Renderer>();

        // scan for LOD nodes in the object
        int cnt = G.transform.childCount;

        for (int i = 0; i < cnt; i++)
        {
            string Nm = G.transform.GetChild(i).name;

            if (Nm.Length >= 3)
            {
                if (Nm.Substring(0, 3) == "LOD")
                {
                    int LODn = 0;
                    string[] arr = Nm.Split('_');
                    string L;

                    try
                    {
                        L = arr[1];
                        LODn = int.Parse(L);
                    }
                    catch
                    {
                        LODn = 0;
                    }

                    Renderer R = G.transform.GetChild(i).GetComponent<Renderer>();
                    if (R != null)
                    {
                        try
                        {
                            // A second child with the same number makes Add throw; the catch drops
                            // it, so the first one wins and the later child is neither registered
                            // nor destroyed.
                            LODRenderers.Add(LODn, R);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        foreach (KeyValuePair<int, Renderer> K in LODRenderers)
        {
            LODItem NI = new LODItem();

            NI.R = G.GetComponent<Renderer>();

                int k = K.Key;

                MeshFilter M = K.Value.GetComponent<MeshFilter>();
                if (M != null)
                {
                    NI.LODModel = M.sharedMesh;

                    if (NI.LODModel == null)
                        NI.LODModel = M.mesh;

                    MeshRenderer MR = M.gameObject.GetComponent<MeshRenderer>();
                    if (MR.sharedMaterial != null)
                        NI.LODTexture = MR.sharedMaterial.GetTexture("_MainTex");
                    else
                        NI.LODTexture = MR.material.GetTexture("_MainTex");

                    MeshFilter MM = G.GetComponent<MeshFilter>();
                    if (MM != null)
                    {
                        NI.OriginalModel = MM.sharedMesh;

                        if (NI.OriginalModel == null)
                            NI.OriginalModel = MM.mesh;

                        MeshRenderer MRO = G.GetComponent<MeshRenderer>();


                        if (MRO.sharedMaterial != null)
                            NI.OriginalTexture = MRO.sharedMaterial.GetTexture("_MainTex");
                        else
                            NI.OriginalTexture = MRO.material.GetTexture("_MainTex");
                    }

                }
                // No clamp here: LOD_1 gives 3 and LOD_3 gives 1, while key 0 gives 4, which
                // computed buckets never reach, so that tier's mesh never shows from a computed
                // bucket.
                NI.CullLevel = 4 - K.Key; // LOD_1 = first high detail mesh.
                NI.Base = AdvancedLOD.DetermineBase(G);
                NI.Sz = AdvancedLOD.GetSize(NI.Base);

            // create previous LOD mesh chains
            for (int i = 0; i < (Instance.LODs.Count); i++)
            {
                if (Instance.LODs[i].R == NI.R)
                {
                    if (Instance.LODs[i].CullLevel > NI.CullLevel)
                    {
                        Instance.LODs[i].PreviousLOD = NI;
                        NI.NextLOD = Instance.LODs[i];
                    }
                    else
                    {
                        NI.PreviousLOD = Instance.LODs[i];
                        Instance.LODs[i].NextLOD = NI;
                    }

                }
            }

            Instance.ChangesMade = true;
            Instance.LODs.Add(NI);

            // create a new list for this LOD base if it doesn't exist.
            if (Instance.Lookup.ContainsKey(NI.Base))
            {
                // create a BaseData for the new LODItem.
                BaseData NBD = new BaseData();
                NBD.LODIndexes.Add(Instance.LODs.Count - 1);
                Instance.Lookup[NI.Base].Add(NBD);

            }
            else
            {
                // start with a new BaseData list
                Instance.Lookup.Add(NI.Base, new List<BaseData>());

                // create a BaseData for the new LODItem.
                BaseData NBD = new BaseData();
                NBD.LODIndexes.Add(Instance.LODs.Count - 1);
                Instance.Lookup[NI.Base].Add(NBD);
            }

            // The LOD child is destroyed only after its mesh and texture have been taken.
            Destroy(K.Value.gameObject); // clean up LOD meshes that aren't legit.
        }

    }

    /// <summary>
    /// The saved distance, or MaxDistance when none is saved, sets the edges with integer division:
    /// 50 gives (5,25,50).
    /// </summary>
    void Start()
	{
        Instance = this;

        int D = PlayerPrefs.GetInt("LODDistance", MaxDistance);
        Thresholds = new Vector3(D / 10, D / 2, D);
	}

    void OnDisable()
    {
    }

    /// <summary>
    /// Distance is a bucket, replaced by LockDistance when one is set, and an item without a
    /// renderer is ignored. Hide rules act only when the bucket differs from LastRange: at or
    /// beyond CullLevel their renderers are hidden through ShaderHistory, and below it they are
    /// shown again. LastRange is then updated even when nothing changed.
    /// </summary>
    private void LODChange(LODItem Ix, int Distance)
    {
        LODItem I = Ix;

        if (Ix.R == null)
            return;

        if (LockDistance != -1)
            Distance = LockDistance;

        if (I.Mode != LODItem.HideMode.replace) // we're working with objects that vanish instead of swap meshes
        {
            if (Distance != Ix.LastRange)
            {
                if (Distance >= I.CullLevel)
                {
                    if (I.Mode == LODItem.HideMode.hide)
                    {
                        ShaderHistory.Hide(I.R.gameObject, this, false, 9000);
                    }

                    if (I.Mode == LODItem.HideMode.hidecontents)
                    {
                        Renderer[] Levz = I.R.gameObject.GetComponentsInChildren<Renderer>();
                        foreach (Renderer RR in Levz)
                        {
                            if (RR == I.R)
                                continue; // intentionally leave out the base..
                            ShaderHistory.Hide(RR.gameObject, this, false, 9000);
                        }
                    }

                    if (I.Mode == LODItem.HideMode.hidewithcontents) // we can't just use renderer.enabled for concurrency
                    {
                        Renderer[] Levz = I.R.gameObject.GetComponentsInChildren<Renderer>();
                        foreach (Renderer RR in Levz)
                        {
                            ShaderHistory.Hide(RR.gameObject, this, false,9000);
                        }
                    }


             }
                    // otherwise distance is now less than cullevel - we need to show vanished items..
                else
                {
                    if (I.Mode == LODItem.HideMode.hide)
                    {

                        ShaderHistory.Show(I.R.gameObject, this, false, 0);
                    }

                    if (I.Mode == LODItem.HideMode.hidecontents)
                    {
                        Renderer[] Levz = I.R.gameObject.GetComponentsInChildren<Renderer>();
                        foreach (Renderer RR in Levz)
                        {
                        if (RR == I.R)
                            continue; // intentionally leave out the base..
                            ShaderHistory.Show(RR.gameObject, this, false, 0);
                        }
                    }

                    if (I.Mode == LODItem.HideMode.hidewithcontents) // we can't just use renderer.enabled for concurrency
                    {
                        Renderer[] Levz = I.R.gameObject.GetComponentsInChildren<Renderer>();
                        foreach (Renderer RR in Levz)
                        {
                            ShaderHistory.Show(RR.gameObject, this, false, 0);
                }
                    }

                }
            }
            Ix.LastRange = Distance;

            return;
        }

        // the remainder of this code is for meshswap items..

        if (Distance == Ix.LastRange)
            return;


        // Below its own level this tier is inactive and shows the original mesh, or the previous
        // tier's mesh when the bucket reaches that tier's level. With tiers A at 1 and B at 3, at
        // bucket 2 B picks A's mesh, matching what A picks for itself; at 0 both pick the
        // original.
        if (Distance < Ix.CullLevel) //Deactivate this LOD tier is cullevel less than cutoff.
        {
            Texture T = I.OriginalTexture;
            Mesh LM = I.OriginalModel;

            if (I.PreviousLOD != null)
                if (Distance >= I.PreviousLOD.CullLevel)
                {
                    T = I.PreviousLOD.LODTexture;
                    LM = I.PreviousLOD.LODModel;
                }


            // Sets sharedMesh on the renderer's MeshFilter, and sets the texture on the renderer's
            // own material instance instead of the shared one.
            Ix.R.GetComponent<MeshFilter>().sharedMesh = LM;
            MeshRenderer MR = Ix.R.gameObject.GetComponent<MeshRenderer>();
            MR.material.SetTexture("_MainTex", T);
            Ix.LastRange = Distance;

            return;
        }

        // enable or swap in otherwise - depending on the range or next LOD Optimal Range..
        Mesh M = I.LODModel;
        // At or past its level the tier shows its own mesh unless the next tier's level is also
        // reached, so at bucket 3 A defers to B. Both items run in the same Update pass, and these
        // rules make them write the same mesh.
        Texture Tx = I.LODTexture;

        if (Ix.NextLOD != null)
            if (Distance >= Ix.NextLOD.CullLevel)
            {
                Tx = I.NextLOD.LODTexture;
                M = I.NextLOD.LODModel;
            }

        MeshRenderer MRz = Ix.R.gameObject.GetComponent<MeshRenderer>();
        MRz.material.SetTexture("_MainTex", Tx);
        Ix.R.GetComponent<MeshFilter>().sharedMesh = M;
        Ix.LastRange = Distance;

    }

    /// <summary>
    /// Only the first material's shader name is checked, for either substring.
    /// </summary>
    private bool IsStandard(MeshRenderer R)
    {
        if (R.materials[0].shader.name.Contains("Standard") || R.materials[0].shader.name.Contains("Asset"))
            return true;

        return false;
    }

    public void UpdateLODMaterials()
    {
    }

    /// <summary>
    /// Passes the culling group's current distance band straight in as the bucket for every item of
    /// the sphere's base.
    /// </summary>
    private void SphereChanged(CullingGroupEvent e)
    {
        GameObject G = LookupR[e.index];

        // deal with updating LODs first..?
        foreach (LODItem I in LODs)
        {
            if (I.Base == G)
            {
                LODChange(I, e.currentDistance);
                I.LastRange = e.currentDistance;
            }
        }
    }


    /// <summary>
    /// Bucket edges: above z is 3, above y is 2, above x is 1, otherwise 0. Update compares them
    /// with size-scaled squared distance, and the refresh methods with plain distance. Start
    /// overwrites this default.
    /// </summary>
    public Vector3 Thresholds= new Vector3(4,16,32);
    /// <summary>
    /// Set by registration and removal; while true, Update rebuilds Bases from LODs.
    /// </summary>
    bool ChangesMade = true;

    // Update is called once per frame
    void Update()
    {
        if (LODs.Count == 0)
            return;

        if (Cam == null)
        {
            Cam = Camera.main;
            if (Cam == null)
                if (Camera.allCamerasCount != 0)
                    Cam = Camera.allCameras[0];
        }

        if (Cam == null)
            return;

        // A disabled camera is replaced by AlternateCam when that one is enabled, else by the
        // first listed camera.
        if (!Cam.enabled)
        {
            if (AlternateCam != null && AlternateCam.enabled)
                Cam = AlternateCam;
            else if (Camera.allCamerasCount != 0)
                Cam = Camera.allCameras[0];
        }

        Vector3 dir;
        int CVal;

       Vector3 camPos = Cam.transform.position;
       // Rebuilt only after changes, grouping items by base in LODs order, so each group's first
       // item is the earliest registered.
       if (ChangesMade)
        {

                Bases.Clear();
            foreach (LODItem I in LODs)
            {
                if (!Bases.ContainsKey(I.Base))
                    Bases.Add(I.Base, new List<LODItem>());
                Bases[I.Base].Add(I);
            }

            ChangesMade = false;
        }
        // go through objects and detect visibility


        // check distance against a worldposition only hundreds of times per frame
        // and proportion v3 against size - reducing world matrix calcs..

        // sending them through the pipeline at once..
        foreach(KeyValuePair<GameObject,List<LODItem>> kvl in Bases)
        {
            // The first item stands for the whole group: its base position, size and LastRange
            // decide whether any item in the group is updated.
            LODItem First = kvl.Value[0];

            CVal = 0;

            try {
                dir = (First.Base.transform.position - camPos);
                // A base 30 units away has squared distance 900; with Sz 9 that is 100, above a z
                // of 50, so bucket 3, while Sz 0 leaves 900 unscaled.
                float sqmag = First.Sz > 0 ? dir.sqrMagnitude/First.Sz : dir.sqrMagnitude;


                if (sqmag > Thresholds.z)
                    CVal = 3;
                else if (sqmag > Thresholds.y)
                    CVal = 2;
                else if (sqmag > Thresholds.x)
                    CVal = 1;
            } catch {
                    // If reading the base transform throws, for example once the base is
                    // destroyed, the group falls back to bucket 0.
                    CVal = 0x0;
            }

            if (First.LastRange != CVal)
            {
                foreach (LODItem I in kvl.Value)
                {
                    LODChange(I, CVal);
                }
            }
            // Set here as well because LODChange returns early for an item without a renderer and
            // leaves LastRange unchanged.
            First.LastRange = CVal;
        }

        // check for removed LOD items.
        if (Trim.Count > 0)
        {
            // Removes items whose renderer is in Trim; x-- re-examines the slot the next item has
            // shifted into.
            for (int x = 0; x < LODs.Count; x++)
            {
                foreach (MeshRenderer T in Trim)
                {
                    if (LODs[x].R == T)
                    {
                        LODs.RemoveAt(x);
                        x--;
                        ChangesMade = true;
                        break;
                    }
                }
            }
        }

    }

    private List<MeshRenderer> Trim = new List<MeshRenderer>();
    private Dictionary<GameObject,List<LODItem>> Bases = new Dictionary<GameObject, List<LODItem>>(); 
}
