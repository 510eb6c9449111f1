/*
 * Fades renderers by swapping each material to a replacement shader and driving one colour
 * property's alpha. It keeps a record per faded object in AllItems and, in ActiveItems, the
 * positions of records still transitioning. FadeItem, UnFadeItem, AllBut and Cancel only set a
 * record's start alpha, target alpha and timestamp. Update then animates each active record over
 * one second and, on completion, either hides objects that reached zero or restores original
 * shaders for those that reached full opacity. Because ActiveItems holds positions in AllItems,
 * every removal from AllItems must shift the larger indices down by one.
 */
using System.Collections.Generic;
using UnityEngine;

public class FaderSystemOld : MonoBehaviour
{
    /// <summary>
    /// Objects AllBut skips; filled by ExceptAll, an entry is dropped when FadeItem creates a new
    /// record for that object, and the whole list is cleared once a cancel has emptied AllItems.
    /// </summary>
    public List<GameObject> Exceptions = new List<GameObject>();
    /// <summary>
    /// Per-shader replacements: a material whose original shader name equals an entry's
    /// OriginalShaderName gets that entry's TargetShader and alpha colour property.
    /// </summary>
    public ShaderSwapOld[] Swapping;
    /// <summary>
    /// Fallback replacement shader and alpha colour property for materials that match no Swapping
    /// entry.
    /// </summary>
    public Shader DefaultShader;
    public string DefaultAlphaColour;
    /// <summary>
    /// Target alpha that AllBut gives every object it fades.
    /// </summary>
    public float DefaultAlpha;
    /// <summary>
    /// One record per object faded; records stay after a transition ends, so later fades and
    /// fade-ins can still find the original shaders.
    /// </summary>
    private List<FadedItem> AllItems = new List<FadedItem>();
    /// <summary>
    /// Positions in AllItems of records still transitioning; Update walks this list backwards so
    /// removals don't shift entries it has yet to visit.
    /// </summary>
    private List<int> ActiveItems = new List<int>();
    /// <summary>
    /// Set whenever ActiveItems changes, so Update can log the list.
    /// </summary>
    private bool ActiveListChanged;
    /// <summary>
    /// Objects on this layer are never faded by AllBut.
    /// </summary>
    public int SafeLayer = 13;
    /// <summary>
    /// While true, Update deletes records that finish at full opacity; Update resets it once
    /// AllItems is empty.
    /// </summary>
    public bool Cancelling = false;
    /// <summary>
    /// Remembers whether AllBut turned off the main camera's Skybox, so Cancel only re-enables one
    /// it disabled.
    /// </summary>
    private bool DisabledSkybox = false;

    /// <summary>
    /// Per-object fade state. Shaders, AlphaColours and InitialColours are indexed by material slot
    /// and sized from the renderer's material count when the record is created. A transition runs
    /// from Initial to Amount, starting at Timestamp, and lasts one second.
    /// </summary>
    private class FadedItem
    {
        public GameObject Obj;
        public Shader[] Shaders;
        public string[] AlphaColours;
        public Color[] InitialColours;
        public float Amount = 0.1f;
        public float Initial = 1.0f;
        public float Timestamp;
        public bool RendererDisabled = false;
        public bool ObjectDisabled = false;
    }

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Adds G and every descendant that has a Renderer to Exceptions; objects without one are still
    /// descended into, and duplicates are not checked.
    /// </summary>
    public void ExceptAll(GameObject G)
    {
        if (G.GetComponent<Renderer>() != null)
        {
            Exceptions.Add(G);
        }

        for (int i = 0; i < G.transform.childCount; i++)
        {
            ExceptAll(G.transform.GetChild(i).gameObject);
        }
    }


    /// <summary>
    /// Returns the Identity name of G's primary ancestor, or empty when G has no Identity, is
    /// itself primary, or has no non-secondary Identity above it. For example, a secondary part
    /// under an object whose Identity is not Secondary yields that object's Name.
    /// </summary>
    string GetPrimaryID(GameObject G)
    {
        Identity G_Identity = G.GetComponent<Identity>();
        GameObject Primary = G;
        if (G_Identity == null) { return string.Empty; }

        if (G_Identity.Secondary == true)
        {
            Transform P = G.transform;
            for (; P != null; P = P.parent)
            {
                G_Identity = P.gameObject.GetComponent<Identity>();
                if (G_Identity != null)
                {
                    // The walk stops at the first Identity that is not Secondary; Transforms
                    // without an Identity are passed over.
                    if (G_Identity.Secondary == false) { break; }
                }
            }
            // If the loop ran past the root, G_Identity is the root's component, which may be null
            // or secondary, so Primary stays G and the result is empty.
            if (G_Identity != null)
            {
                if (G_Identity.Secondary == false)
                {
                    Primary = G_Identity.gameObject;
                }
            }
        }


        if (G == Primary) { return string.Empty; }
        return G_Identity.Name;

    }

    // Update is called once per frame
    void Update()
    {

        // Reports changes made since the previous Update, for example by FadeItem or Cancel.
        if (ActiveListChanged == true)
        {
            Debug.Log("Fade List Change Detected @ " + Time.time);
            DebugList();
        }
        // Logs the active list every frame while between 1 and 19 items are transitioning.
        if ((ActiveItems.Count > 0) && (ActiveItems.Count < 20))
                {
            DebugList();
        }


        // Reset before the loop, so only changes made during this pass are reported at the end.
        ActiveListChanged = false;
        for (int i = ActiveItems.Count - 1; i >= 0; i--)
        {

            FadedItem G = AllItems[ActiveItems[i]];
            // Seconds since the transition started; one second or more means it is complete.
            float Delta = Time.time - G.Timestamp;
            if (Delta >= 1)
            {
                // A target of zero hides the object outright by disabling its Renderer;
                // RendererDisabled records this so Cancel can turn the renderer back on. The
                // material shaders stay swapped.
                if (G.Amount == 0)
                {


                    try
                    {
                        if (G.Obj.GetComponent<Renderer>() != null)
                        {
                            
                            if (G.Obj.GetComponent<Renderer>().enabled == true)
                            {
                                G.Obj.GetComponent<Renderer>().enabled = false;
                                G.RendererDisabled = true;
                             }

                            // The Collider is only switched off for objects that also have a
                            // Renderer.
                            if (G.Obj.GetComponent<Collider>() != null)
                            {
                                G.Obj.GetComponent<Collider>().enabled = false;
                            }
                        }
                    }
                    catch
                    {
                        // Any exception while touching the object discards its record: it is
                        // removed from AllItems, every active index above it shifts down by one,
                        // then its own active entry is removed.
                        AllItems.RemoveAt(ActiveItems[i]);
                        for (int j = 0; j < ActiveItems.Count; j++)
                        {
                            if (ActiveItems[j] > ActiveItems[i])
                            {
                                ActiveItems[j]--;
                            }
                        }
                        ActiveItems.RemoveAt(i);
                        ActiveListChanged = true;
                        continue;
                    }
                }
                else if (G.Amount >= 0.98f)
                {
                    Debug.Log("Completing FadeIn For " + AllItems[ActiveItems[i]].Obj.name);
                    try { 
                        if (G.Obj.GetComponent<Renderer>() != null)
                        {

                            // Walks the renderer's current material slots against the arrays
                            // captured in FadeItem; a slot beyond those arrays throws into the
                            // catch below.
                            for (int j = 0; j < G.Obj.GetComponent<Renderer>().materials.Length; j++)
                            {
                                Debug.Log("   Restoring Original Shader " + G.Shaders[j].name);
                                G.Obj.GetComponent<Renderer>().materials[j].shader = G.Shaders[j];
                                G.Obj.GetComponent<Renderer>().materials[j].SetColor(G.AlphaColours[j], G.InitialColours[j]);
                            }
                            
                        }
                    }
                    catch(System.Exception E)
                {
                        Debug.LogWarning("Fade Restore Incomplete Due To Exception: " + E.Message);
                        AllItems.RemoveAt(ActiveItems[i]);
                        for (int j = 0; j < ActiveItems.Count; j++)
                        {
                            if (ActiveItems[j] > ActiveItems[i])
                            {
                                ActiveItems[j]--;
                            }
                        }
                        ActiveItems.RemoveAt(i);
                        ActiveListChanged = true;
                        continue;

                    }

                }
                else
                {
                    // Any other target keeps the replacement shader and sets the alpha colour
                    // property to white with alpha Amount.
                    try
                    {
                        if (G.Obj.GetComponent<Renderer>() != null)
                        {
                            for (int j = 0; j < G.Obj.GetComponent<Renderer>().materials.Length; j++)
                            {
                                G.Obj.GetComponent<Renderer>().materials[j].SetColor(G.AlphaColours[j], new Color(1, 1, 1, G.Amount));
                            }


                        }
                    }
                    catch
                    {
                        AllItems.RemoveAt(ActiveItems[i]);
                        for (int j = 0; j < ActiveItems.Count; j++)
                        {
                            if (ActiveItems[j] > ActiveItems[i])
                            {
                                ActiveItems[j]--;
                            }
                        }
                        ActiveItems.RemoveAt(i);
                        ActiveListChanged = true;
                        continue;
                    }

                }
                // During a cancel, a record that has just finished at full opacity is deleted from
                // AllItems with the same index shift; its active entry is removed in the next step
                // either way.
                if((Cancelling == true) && (G.Amount == 1))
                {
                    AllItems.RemoveAt(ActiveItems[i]);
                    for (int j = 0; j < ActiveItems.Count; j++)
                    {
                        if (ActiveItems[j] > ActiveItems[i])
                        {
                            ActiveItems[j]--;
                        }
                    }
                }
                // Finished transitions always leave the active list, whether or not their record
                // is kept.
                ActiveItems.RemoveAt(i);
                ActiveListChanged = true;


            }
            else
            {
                // Mid-transition, SmoothStep eases from Initial to Amount with Delta as the 0 to 1
                // parameter. For example, Initial 1, Amount 0.1 and Delta 0.5 give 0.55.
                Delta = Mathf.SmoothStep(G.Initial, G.Amount, Delta);
                try { 
                if (G.Obj.GetComponent<Renderer>() != null)
                {
                    for (int j = 0; j < G.Obj.GetComponent<Renderer>().materials.Length; j++)
                    {
                        G.Obj.GetComponent<Renderer>().materials[j].SetColor(G.AlphaColours[j], new Color(1, 1, 1, Delta));
                    }


                }
                }
                catch
                {
                    // On an exception the record stays active and is tried again next frame.
                    continue;
                }



            }
        }

        // A cancel is complete once every record has been removed; Exceptions is cleared at the
        // same time.
        if((Cancelling == true) && (AllItems.Count == 0))
        {
            Cancelling = false;
            Exceptions.Clear();
        }

        if (ActiveListChanged == true)
        {
            Debug.Log("Active List Changed By Update Process...");
            ActiveListChanged = false;
            DebugList();
        }
    }


    /// <summary>
    /// Logs one line per active record, prefixed with its primary ancestor's name when it has one.
    /// A target of exactly 1 is reported as fading in and anything else as fading out; records that
    /// throw are left out.
    /// </summary>
    void DebugList()
    {
        System.Text.StringBuilder B = new System.Text.StringBuilder();
        foreach (int NN in ActiveItems)
        {
            try
            {
                Identity S = AllItems[NN].Obj.GetComponent<Identity>();
                string N = GetPrimaryID(AllItems[NN].Obj) +  " " +  AllItems[NN].Obj.name;

                B.Append(N);
                if (AllItems[NN].Amount == 1)
                {
                    B.Append(" is Fading In\r\n");
                }
                else
                {
                    B.Append(" is Fading Out\r\n");
                }
            }
            catch { }
        }
        Debug.LogWarning(B.ToString());
    }

    /// <summary>
    /// Logs each active record's object name with its target alpha.
    /// </summary>
    void DebugMessage()
    {
        string N = "--------------------------------------\r\n";
        foreach (int NN in ActiveItems)
        {
            N += AllItems[NN].Obj.name + "=" + AllItems[NN].Amount + "\r\n";
        }
        Debug.Log(N);
    }

    /// <summary>
    /// Unfades an Object with no transition
    /// </summary>
    /// <param name="G"></param>
    public void UnFadeItem(GameObject G, bool Children = true)
    {
        Debug.Log("UNFading " + G.name);
        // A tracked object is shown again at once, with its Renderer, GameObject and Collider
        // enabled. If its target was below 1, a one-second fade from its current target up to 1
        // starts now. Only the first matching record is handled, and Children is not used on this
        // path.
        for (int i = 0; i < AllItems.Count; i++)
        {
            if (AllItems[i].Obj == G)
            {
                if (AllItems[i].Obj.GetComponent<Renderer>() != null)
                {
                    AllItems[i].Obj.GetComponent<Renderer>().enabled = true;
                }

                if (AllItems[i].Obj.active == false)
                {
                    AllItems[i].Obj.active = true;
                }

                if (AllItems[i].Obj.GetComponent<Collider>() != null)
                {
                    AllItems[i].Obj.GetComponent<Collider>().enabled = true;
                }

                if (AllItems[i].Amount != 1)
                {
                    AllItems[i].Initial = AllItems[i].Amount;
                    AllItems[i].Amount = 1;
                    AllItems[i].Timestamp = Time.time;
                    if (AllItems[i].Amount != AllItems[i].Initial)
                    {
                        ActiveItems.Add(i);
                        ActiveListChanged = true;
                    }
                }
                return;

            }
        }
        // An untracked object is only registered if it was hidden: a disabled Renderer or an
        // inactive GameObject is turned back on and noted.
        bool disabledrenderer = false;
        bool disabledobject = false;
        bool disabled = false;
        if (G.GetComponent<Renderer>() != null)
        {
            if (G.GetComponent<Renderer>().enabled == false)
            {
                G.GetComponent<Renderer>().enabled = true;
                disabled = true;
                disabledrenderer = true;
            }
        }
        if (G.activeSelf == false)
        {
            G.SetActive(true);
            disabled = true;
            // An inactive object leaves disabledrenderer false, so RendererDisabled is only set
            // when the renderer alone was off.
            disabledrenderer = false;
        }
        if (G.GetComponent<Collider>() != null)
        {
            G.GetComponent<Collider>().enabled = true;
        }

        // FadeItem creates the record, plus records for children when Children is true, with
        // target 0; G's own record is then flipped to fade from 0 up to 1. Objects that were
        // already visible get no record.
        if (disabled == true)
        {
            FadeItem(G, 0.0f, Children);
            FadedItem Added = AllItems.Find(x => x.Obj == G);
            if (Added != null)
            {
                Added.Amount = 1.0f;
                Added.Initial = 0.0f;
                Added.RendererDisabled = disabledrenderer;
                Added.ObjectDisabled = disabledobject;
            }
        }
    }



    /// <summary>
    /// Fades every GameObject in the scene to DefaultAlpha without recursion, skipping Exceptions,
    /// objects on SafeLayer, objects already tracked and lights; FadeItem itself skips objects
    /// without a Renderer. Afterwards the main camera's Skybox is switched off and remembered for
    /// Cancel.
    /// </summary>
    public void AllBut()
    {
        bool ExceptionMode = false;
        // The per-object search of AllItems is only done when AllItems has records.
        if (AllItems.Count > 0)
        {
            ExceptionMode = true;
        }

        GameObject[] allObjects = (GameObject[])GameObject.FindObjectsOfType(typeof(GameObject));

        for (int i = 0; i < allObjects.Length; i++)
        {
            if (Exceptions.Contains(allObjects[i])) { continue; }

            if (allObjects[i].layer == SafeLayer) { continue; }

            if (ExceptionMode == true)
            {
                bool Exists = false;
                foreach (FadedItem F in AllItems)
                {
                    if (F.Obj == allObjects[i])
                    {
                        Exists = true;
                        break;
                    }
                }
                if (Exists == true)
                {
                    continue;
                }
            }
            if (allObjects[i].GetComponent<Light>() != null)
            {
                continue;
            }
            FadeItem(allObjects[i], DefaultAlpha, false);
        }

        DisabledSkybox = false;
        Skybox S = Camera.main.GetComponent<Skybox>();
        if (S != null)
        {
            DisabledSkybox = true;
            S.enabled = false;
        }



    }

    /// <summary>
    /// Retargets every record to full opacity from its current target, starting now, and undoes the
    /// hiding done at target 0 so the fade-in can be seen. Setting Cancelling makes Update delete
    /// each record once its fade-in completes.
    /// </summary>
    public void Cancel()
    {
        for (int i = 0; i < AllItems.Count; i++)
        {
            try
            {
                AllItems[i].Initial = AllItems[i].Amount;
                AllItems[i].Amount = 1;
                AllItems[i].Timestamp = Time.time;

                // Renderers are only re-enabled if this system disabled them, while colliders are
                // re-enabled whenever present.
                if ((AllItems[i].Obj.GetComponent<Renderer>() != null) && (AllItems[i].RendererDisabled == true))
                {
                    AllItems[i].Obj.GetComponent<Renderer>().enabled = true;
                }
                if ((AllItems[i].Obj.activeSelf == false) && (AllItems[i].ObjectDisabled == true))
                {
                    AllItems[i].Obj.SetActive(true);
                }
                if (AllItems[i].Obj.GetComponent<Collider>() != null)
                {
                    AllItems[i].Obj.GetComponent<Collider>().enabled = true;
                }
                // The Contains check keeps an index from being queued twice.
                if (ActiveItems.Contains(i) == false)
                {
                    ActiveItems.Add(i);
                }
                ActiveListChanged = true;
            }
            catch
            {
                // A record whose object throws is dropped: its active entries are removed, higher
                // indices shift down, and i steps back so the record that slid into slot i is not
                // skipped.
                ActiveItems.RemoveAll(x => x == i);
                for (int j = 0; j < ActiveItems.Count; j++)
                {
                    if (ActiveItems[j] > i)
                    {
                        ActiveItems[j]--;
                    }
                }
                AllItems.RemoveAt(i);
                ActiveListChanged = true;
                i--;
            }
        }
        if (DisabledSkybox == true)
        {
            Skybox S = Camera.main.GetComponent<Skybox>();
            if (S != null)
            {
                S.enabled = true;
            }

            DisabledSkybox = false;
        }

        Cancelling = true;

    }

    /// <summary>
    /// Backdates every active record by two seconds, so the next Update treats each transition as
    /// already complete and applies its final state in one frame.
    /// </summary>
    public void Commit()
    {
        foreach (int i in ActiveItems)
        {
            AllItems[i].Timestamp = Time.time - 2;
        }
    }

    /// <summary>
    /// Starts a one-second fade of G toward alpha Amount and, when Children is true, of each
    /// descendant. Objects without a Renderer are skipped together with their whole subtree,
    /// because the return comes before the recursion.
    /// </summary>
    public void FadeItem(GameObject G, float Amount, bool Children = true)
    {

        Renderer R = G.GetComponent<Renderer>();
        if (R == null) { return; }
        // Count tracks the position of F in AllItems, which is the value queued in ActiveItems.
        int Count = 0;

        foreach (FadedItem F in AllItems)
        {
            if (G == F.Obj)
            {
                // A record at target 1 has either finished fading in, with its original shaders
                // restored, or is still fading in, so the replacement shaders are applied again.
                // Initial is left unchanged, so Update's ramp starts from that stored value.
                if (F.Amount == 1)
                {

                    F.Timestamp = Time.time;
                    F.Amount = Amount;
                    if (ActiveItems.Contains(Count) == false)
                    {
                        ActiveItems.Add(Count);
                        ActiveListChanged = true;
                    }

                    if (G.GetComponent<Renderer>() != null)
                    {
                        for (int i = 0; i < G.GetComponent<Renderer>().materials.Length; i++)
                        {
                            bool Swapped = false;
                            // Matches on the shader name saved when the record was created, not on
                            // the material's current shader.
                            foreach (ShaderSwapOld  SS in Swapping)
                            {
                                if (SS.OriginalShaderName == F.Shaders[i].name)
                                {
                                    G.GetComponent<Renderer>().materials[i].shader = SS.TargetShader;
                                    Swapped = true;
                                    break;
                                }
                            }
                            if (Swapped == false)
                            {
                                G.GetComponent<Renderer>().materials[i].shader = DefaultShader;
                            }
                        }
                    }


                    if (Children == true)
                    {
                        for (int i = G.transform.childCount, j = 0; j < i; j++)
                        {
                            FadeItem(G.transform.GetChild(j).gameObject, Amount, Children);
                        }
                    }
                }
                else if (F.Amount != Amount)
                {

                    // A record with a different target below 1 still has its replacement shaders,
                    // so only the target and start time change; a renderer hidden by a finished
                    // fade to 0 is shown again first.
                    Renderer X = F.Obj.GetComponent<Renderer>();
                if ((X != null) && (X.enabled == false))
                    {
                        X.enabled = true;
                    }

                    F.Timestamp = Time.time;
                    F.Amount = Amount;
                    if (ActiveItems.Contains(Count) == false)
                    {
                        ActiveItems.Add(Count);
                        ActiveListChanged = true;
                    }
                    if (Children == true)
                    {
                        for (int i = G.transform.childCount, j = 0; j < i; j++)
                        {
                            FadeItem(G.transform.GetChild(j).gameObject, Amount, Children);
                        }
                    }
                }
                else if (Children == true)
                {
                    // With the same target nothing restarts, but descendants are still visited.
                    for (int i = G.transform.childCount, j = 0; j < i; j++)
                    {
                        FadeItem(G.transform.GetChild(j).gameObject, Amount, Children);
                    }
                    return;
                }

                return;
            }
            Count++;
        }

        // A new record starts from full opacity, or from 0 when the renderer was disabled; the
        // renderer is then enabled so the object fades in from invisible.
        FadedItem NewF = new FadedItem();
        NewF.Obj = G;
        NewF.Amount = Amount;
        NewF.Timestamp = Time.time;
        NewF.Initial = 1.0f;

        if (G.GetComponent<Renderer>() != null)
        {
            if (G.GetComponent<Renderer>().enabled == false)
            {
                NewF.Initial = 0.0f;
                G.GetComponent<Renderer>().enabled = true;
            }

            // Snapshots each slot's original shader and the value of the colour property that
            // carries the alpha, so a completed fade-in can restore both.
            NewF.Shaders = new Shader[G.GetComponent<Renderer>().materials.Length];
            NewF.InitialColours = new Color[G.GetComponent<Renderer>().materials.Length];
            NewF.AlphaColours = new string[G.GetComponent<Renderer>().materials.Length];
            for (int i = 0; i < G.GetComponent<Renderer>().materials.Length; i++)
            {
                NewF.Shaders[i] = G.GetComponent<Renderer>().materials[i].shader;
                bool Swapped = false;
                foreach (ShaderSwapOld SS in Swapping)
                {
                    if (SS.OriginalShaderName == NewF.Shaders[i].name)
                    {
                        G.GetComponent<Renderer>().materials[i].shader = SS.TargetShader;
                        NewF.AlphaColours[i] = SS.AlphaColour;
                        NewF.InitialColours[i] = G.GetComponent<Renderer>().materials[i].GetColor(NewF.AlphaColours[i]);
                        Swapped = true;
                        break;
                    }
                }
                if (Swapped == false)
                {
                    G.GetComponent<Renderer>().materials[i].shader = DefaultShader;
                    NewF.AlphaColours[i] = DefaultAlphaColour;
                    NewF.InitialColours[i] = G.GetComponent<Renderer>().materials[i].GetColor(NewF.AlphaColours[i]);
                }
            }
        }

        // The new record's index is its position at the end of AllItems.
        AllItems.Add(NewF);
        ActiveItems.Add(AllItems.Count - 1);
        ActiveListChanged = true;

        if (Children == true)
        {
            for (int i = G.transform.childCount, j = 0; j < i; j++)
            {
                FadeItem(G.transform.GetChild(j).gameObject, Amount, Children);
            }
        }

        // Removes G from Exceptions once; the break ends the foreach right after the removal,
        // since changing a List while enumerating it throws.
        foreach (GameObject GG in Exceptions)
        {
            if (G == GG)
            {
                Exceptions.Remove(GG);
                break;
            }
        }
    }

}
