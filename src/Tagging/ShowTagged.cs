/*
 * Shows Tagged objects according to a list of tag and mode pairs. Display switches the view on or
 * off. Switching on records the materials of matching objects, Immune objects and this object or
 * its siblings in SwapItems, hides objects whose tag mode is disabled, and asks the
 * DisplayModeBase to change the scene. Update waits until that DisplayModeBase stops
 * transitioning, then gives the recorded objects HighlightMaterial, or takes the effect away if
 * the view was switched off. Add, Remove and Toggle edit the tag list, and Cancel and Escaped undo
 * hidden objects before switching off.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ShowTagged : MonoBehaviour, EscapableAction {

    /// <summary>
    /// Update compares this with OldTag, so any change to Tag toggles Display once.
    /// </summary>
    public string Tag = string.Empty;
    private string OldTag = string.Empty;

    public Material OtherObjectMaterial;
    public Material HighlightMaterial;
    public bool KeepSiblings;
    public Texture2D KeyboardOverlay;
    public Texture2D TouchOverlay;
    public GUISkin Skin;
    public Texture2D DetailPointer;

    public List<TagVis> ActiveTags = new List<TagVis>();
  
    /// <summary>
    /// Holds the original HighlightMaterial while a faded tag has swapped OtherObjectMaterial into
    /// its place; non-null means that swap must be undone.
    /// </summary>
    private Material BackupMaterial;

    private bool Active = false;
    private bool DoubleTapAvoid = false;

    /// <summary>
    /// Name and target of a label that OnGUI draws above an object while the view is active.
    /// </summary>
    private class IsolationPointInfo
    {
        public string Name;
        public GameObject Target;
        public IsolationPointInfo(string N, GameObject T)
        {
            Name = N;
            Target = T;
        }
    }
    
    /// <summary>
    /// Records the current materials of G and of every descendant that has a Renderer. The Immune
    /// flag passes down, so a whole Immune subtree keeps its original materials in ApplyVision.
    /// </summary>
    void Backup(GameObject G, bool Immune = false)
    {
        if (G.GetComponent<Renderer>() != null)
        {
            SwapItems.Add(new MaterialSwap(G));
            if (Immune)
            {
                SwapItems[SwapItems.Count - 1].KeepOriginal = true;
            }
        }
        
        for (int i = 0; i < G.transform.childCount; i++)
        {
            Backup(G.transform.GetChild(i).gameObject, Immune);
        }
    }

    /// <summary>
    /// Puts back the materials recorded for G and its descendants. Objects without a SwapItems
    /// entry are left as they are.
    /// </summary>
    void Restore(GameObject G)
    {
        for (int i = 0; i < SwapItems.Count; i++)
        {
            if (SwapItems[i].GO == G)
            {
                G.GetComponent<Renderer>().materials = SwapItems[i].Normal;
            }
        }

        for (int i = 0; i < G.transform.childCount; i++)
        {
            Restore(G.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Fills every material slot with M while keeping the slot count; for example, a renderer with
    /// three materials gets [M, M, M]. This is applied to the whole subtree.
    /// </summary>
    void Swap(GameObject G, Material M)
    {
        if (G.GetComponent<Renderer>() != null)
        {
            Material[] Mats = new Material[G.GetComponent<Renderer>().materials.Length];
            for (int i = 0; i < Mats.Length; i++)
            {
                Mats[i] = M;
            }

            G.GetComponent<Renderer>().materials = Mats;
        }

        for (int i = 0; i < G.transform.childCount; i++)
        {
            Swap(G.transform.GetChild(i).gameObject, M);
        }
    }

    /// <summary>
    /// Assigns the same array to G and to every descendant renderer. Backup adds a parent before
    /// its descendants, so in ApplyVision a descendant's own entry comes later and overwrites what
    /// this recursion gave it.
    /// </summary>
    void Swap(GameObject G, Material[] M)
    {
        if (G.GetComponent<Renderer>() != null)
        {
            G.GetComponent<Renderer>().materials = M;
        }

        for (int i = 0; i < G.transform.childCount; i++)
        {
            Swap(G.transform.GetChild(i).gameObject, M);
        }
    }

    public void Apply()
    {
        Display();
    }

    /// <summary>
    /// Set by Display. While it is non-null, Update waits for its transition to end before applying
    /// or removing the material changes, and then clears it.
    /// </summary>
    DisplayModeBase Monitor = null;

    private List<IsolationPointInfo> IPO = new List<IsolationPointInfo>();
    void Update()
    {
        if (Monitor != null)
        {
            if (!Monitor.Transitioning)
            {
                if (Active)
                {
                    ApplyVision();
                }
                else
                {
                    RemoveVision();
                }

                Monitor = null;
            }
        }

        if (OldTag != Tag)
        {
            OldTag = Tag;
            Display();
        }

    }

    void OnGUI()
    {
        if (Active)
        {

            DoubleTapAvoid = false;
            // && binds tighter than ||, so Escape toggles the view on its own and E toggles it
            // only together with the DoubleTapAvoid check.
            if (Input.GetKeyDown(KeyCode.E) && !DoubleTapAvoid || Input.GetKeyDown(KeyCode.Escape))
            {
                DoubleTapAvoid = true;
                this.Display();
            }

            if (Skin != null)
            {
                GUI.skin = Skin;
            }

            for (int i = 0; i < IPO.Count; i++)
            {
                // WorldToScreenPoint measures y from the bottom of the screen, and z > 0 means the
                // point is in front of the camera; only points inside the screen are labelled.
                Vector3 S = Camera.main.WorldToScreenPoint(IPO[i].Target.transform.position);
                if (S.x > 0 && S.x < Screen.width && S.y > 0 && S.y < Screen.height && S.z > 0)
                {
                    GUI.color = Color.black;

                    Vector2 Siz = GUI.skin.GetStyle("IsolationPoint").CalcSize(new GUIContent(IPO[i].Name));

                    // GUI rectangles measure y from the top, so y is flipped with Screen.height.
                    // The label sits above a 30 by 20 pointer that spans the 20 pixels above the
                    // target point.
                    GUI.Label(new Rect(S.x - Siz.x / 2, Screen.height - (S.y + 20 + Siz.y), Siz.x, Siz.y), IPO[i].Name, GUI.skin.GetStyle("IsolationPoint"));
                    GUI.DrawTexture(new Rect(S.x - 15, Screen.height - (S.y + 20), 30, 20), DetailPointer);
                }
            }
        }
    }
   
    /// <summary>
    /// Holds the material array a renderer had when it was recorded, and whether ApplyVision must
    /// keep those materials instead of highlighting.
    /// </summary>
    private class MaterialSwap
    {
        public GameObject GO;
        public Material[] Normal;
        public bool KeepOriginal = false;
        public MaterialSwap(GameObject G)
        {
            GO = G;
            Normal = G.GetComponent<Renderer>().materials;            
        }
    }

    private List<MaterialSwap> SwapItems = new List<MaterialSwap>();

    /// <summary>
    /// First returns this object, or all children of its parent when KeepSiblings is set, to their
    /// recorded materials. Then it gives every recorded object HighlightMaterial unless the entry
    /// is marked KeepOriginal.
    /// </summary>
    void ApplyVision()
    {
        if (KeepSiblings)
        {
            if (transform.parent != null)
            {
                for (int i = 0; i < transform.parent.childCount; i++)
                {
                    Restore(transform.parent.GetChild(i).gameObject);
                }
            }
        }
        else
        {
            Restore(gameObject);
        }

        foreach (MaterialSwap S in SwapItems)
        {
            if (S.KeepOriginal)
            {
                Swap(S.GO, S.Normal);
            }
            else
            {
                Swap(S.GO, HighlightMaterial);
            }
        }

    }

    void RemoveVision()
    {
        // Resets the DisplayModeBase only when an OtherObjectMaterial is set and the component
        // exists.
        if (OtherObjectMaterial != null)
        {
            
            DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
            if (DMB != null)
            {
                DMB.ResetEverything();
            }
        }
    }
    /// <summary>
    /// Switches only Renderer.enabled across the subtree, so the GameObjects and their other
    /// components stay active.
    /// </summary>
    void SetActive(GameObject G, bool Mode)
    {
        if (G.GetComponent<Renderer>() != null)
        {
            G.GetComponent<Renderer>().enabled = Mode;
        }
        for (int i = 0; i < G.transform.childCount; i++)
        {
            SetActive(G.transform.GetChild(i).gameObject, Mode);
        }
    }
    bool UpdateRequired = false;
    /// <summary>
    /// Removes the tag if it is already listed in any mode; otherwise adds it with Mode.
    /// </summary>
    public void Toggle(string Tag, TagVis.VisMode Mode)
    {
        foreach (TagVis T in ActiveTags)
        {
            if (T.Tag == Tag)
            {
                Remove(Tag);
                return;
            }
        }
        Add(Tag, Mode);
    }

    public void Add(string Tag, TagVis.VisMode Mode)
    {


        // Duplicate tags are ignored, so each tag appears once.
        foreach (TagVis T in ActiveTags)
        {
            if (T.Tag == Tag)
            {
                return;
            }
        }
        
        TagVis TV = new TagVis();
        TV.Tag = Tag;
        TV.Mode = Mode;
        ActiveTags.Add(TV);

        // Display runs only when the list goes from empty to one entry; later tags are stored and
        // apply on the next switch-on pass.
        if (ActiveTags.Count == 1)
        {
            Debug.Log("Single Tag");
            Display();
        }
        else
        {
            Debug.Log("Multiple Tags");
        }
    }

    public void Remove(string Tag)
    {
        TagVis TV = null;

        foreach (TagVis T in ActiveTags)
        {
            if (T.Tag == Tag)
            {
                TV = T;
                break;
            }
        }
        if (TV == null)
        {
            return;
        }


        // Undoes this tag's effect on every matching object, either by restoring recorded
        // materials or by re-enabling renderers that were hidden.
        UnityEngine.Object[] Obj = GameObject.FindObjectsOfType(typeof(GameObject));
        foreach (GameObject G in Obj)
        {
            Tagged T = G.GetComponent<Tagged>();
            if (T != null)
            {
                if (T.IsTagged(TV.Tag))
                {
                    if (TV.Mode == TagVis.VisMode.highlighted || TV.Mode == TagVis.VisMode.faded)
                    {
                        Restore(T.gameObject);
                    }
                    if (TV.Mode == TagVis.VisMode.disabled)
                    {
                        SetActive(T.gameObject, true);
                    }
                    if (TV.Mode == TagVis.VisMode.shown)
                    {
                        Restore(T.gameObject);
                    }
                }
            }
        }
        ActiveTags.Remove(TV);

        // Removing the last tag calls Display again, which switches the view off.
        if (ActiveTags.Count == 0)
        {
            Display();
        }
    }
    void Display()
    {
        Monitor = DataCore.GetCore().gameObject.GetComponent<DisplayModeBase>();
        // Records are rebuilt from scratch on each call, in both directions.
        SwapItems.Clear();
        if (Active)
        {
            Active = false;
            IPO.Clear();

            // This check runs before the swap-back below; after a faded pass OtherObjectMaterial
            // is null, so ResetEverything is not called here.
            if (OtherObjectMaterial != null)
            {
                Monitor.ResetEverything();
            }
            // Example: starting with Highlight H and Other O, a faded pass leaves Backup H,
            // Highlight O and Other null; this block restores Other O and Highlight H and clears
            // Backup.
            if (BackupMaterial != null)
            {
                OtherObjectMaterial = HighlightMaterial;
                HighlightMaterial = BackupMaterial;
                BackupMaterial = null;
            }

            Escapable.RemoveEscapable(this);
        }
        else
        {
            Active = true;        
            bool Highs = false;

            UnityEngine.Object[] Obj = GameObject.FindObjectsOfType(typeof(GameObject));
            foreach (GameObject G in Obj)
            {
                Tagged T = G.GetComponent<Tagged>();
                if (T != null)
                {
                    if (T.Immune)
                    {
                        Backup(T.gameObject, true);
                    }
                    else
                    {
                        foreach (TagVis TV in ActiveTags)
                        {
                            if (T.IsTagged(TV.Tag))
                            {
                                if (TV.Mode == TagVis.VisMode.highlighted)
                                {
                                    Backup(T.gameObject);
                                    Highs = true;
                                }
                                if (TV.Mode == TagVis.VisMode.faded)
                                {
                                    Backup(T.gameObject);
                                    Highs = true;
                                    // The null guard makes the swap happen only once per pass,
                                    // even when several objects match faded tags.
                                    if (OtherObjectMaterial != null)
                                    {
                                        BackupMaterial = HighlightMaterial;
                                        HighlightMaterial = OtherObjectMaterial;
                                        OtherObjectMaterial = null;
                                    }
                                }
                                // Disabled objects are hidden at once and not recorded, so later
                                // passes do not give them new materials.
                                if (TV.Mode == TagVis.VisMode.disabled)
                                {
                                    SetActive(T.gameObject, false);
                                }
                                if (TV.Mode == TagVis.VisMode.shown)
                                {
                                    Backup(T.gameObject);
                                    Highs = true;
                                }
                            }
                        }
                    }
                }
            }
            
            // The object or objects this component belongs to are always recorded too, so
            // ApplyVision can handle them.
            if (KeepSiblings)
            {
                if (transform.parent != null)
                {

                    for (int i = 0; i < transform.parent.childCount; i++)
                    {
                        Backup(transform.parent.GetChild(i).gameObject);
                    }
                }
            }
            else
            {
                Backup(gameObject);
            }

            // The scene-wide change is requested only when something was recorded and
            // OtherObjectMaterial is still set, which is never the case after a faded swap.
            if (OtherObjectMaterial != null)
            {
                if (Highs)
                {
                    Monitor.SetEverything("");
                }
            }

            Escapable.AddEscapable(this, true);
        }
    }

    /// <summary>
    /// Re-enables renderers hidden by disabled tags. It reads ActiveTags, so it must run before
    /// that list is cleared.
    /// </summary>
    private void EnableDisabled()
    {
        UnityEngine.Object[] Obj = GameObject.FindObjectsOfType(typeof(GameObject));
        foreach (GameObject G in Obj)
        {
            Tagged T = G.GetComponent<Tagged>();
            if (T != null)
            {
                foreach (TagVis TV in ActiveTags)
                {
                    if (TV.Mode == TagVis.VisMode.disabled && T.IsTagged(TV.Tag))
                    {
                        SetActive(T.gameObject, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Order matters: hidden renderers come back first, Display switches the view off while
    /// ActiveTags still holds the tags, and only then is the list cleared.
    /// </summary>
    public void Cancel()
    {
        if (Active)
        {
            EnableDisabled();
            Display();
            ActiveTags.Clear();

            Escapable.RemoveEscapable(this);
        }
    }

    /// <summary>
    /// Runs the same sequence as Cancel, and only while the view is active.
    /// </summary>
    public void Escaped()
    {
        if (Active)
        {
            EnableDisabled();
            Display();
            ActiveTags.Clear();
            Escapable.RemoveEscapable(this);
        }
    }
}
