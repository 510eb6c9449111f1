/*
 * Fades scene objects to a target alpha over one second and back again, swapping their shaders
 * through ShaderHistory while they are see-through. FadeItem stores each object's original shaders
 * and per-slot alpha property names in AllItems and queues it in ActiveItems. Each frame, Update
 * blends alpha with SmoothStep until a second has passed. It then hides items that reached 0,
 * passes items at or above 0.98 to ShaderHistory.Remove, or sets the final alpha, and takes the
 * item off ActiveItems. AllBut fades everything except exceptions, the safe layer and lights.
 * Cancel sends every recorded item back to 1, and Update ends cancelling once AllItems is empty.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Has the same three fields that FadeItem reads from each ShaderSwap entry: a shader name to
/// match, a replacement shader and a colour property name.
/// </summary>
[System.Serializable]
public class ShaderSwapOld
{
    public string OriginalShaderName;
    public Shader TargetShader;
    public string AlphaColour;
}

public class FaderSystem:MonoBehaviour
{

    /// <summary>
    /// Checked in order for each material slot. The first entry whose OriginalShaderName equals the
    /// slot's original shader name is used; with no match, DefaultShader and DefaultAlphaColour
    /// apply.
    /// </summary>
    public ShaderSwap[] Swapping;
    public Shader DefaultShader;
    public string DefaultAlphaColour;
    /// <summary>
    /// Target alpha used by AllBut for every object it fades.
    /// </summary>
    public float DefaultAlpha;

    /// <summary>
    /// Set whenever ActiveItems gains or loses members, so Update can report the change.
    /// </summary>
    private bool ActiveListChanged;
    /// <summary>
    /// Set by Cancel. While true, Update forgets items that finish at 1, then clears Exceptions and
    /// resets this flag once AllItems is empty.
    /// </summary>
    public bool Cancelling;
    /// <summary>
    /// True only when AllBut turned the main camera's skybox off, so Cancel re-enables it only in
    /// that case.
    /// </summary>
    private bool DisabledSkybox;
    public List<GameObject> Exceptions = new List<GameObject>();
    /// <summary>
    /// Holds only the latest factor given to MagnifyExcepted. Calls with 2 and then 3 scale by 6 in
    /// total, while RevertMagnification divides by 3.
    /// </summary>
    private float ExceptMagnification = 1f;
    /// <summary>
    /// Every object faded since the last completed cancel. Entries stay after their fade ends so
    /// later calls can reverse them from their stored state.
    /// </summary>
    private Dictionary<GameObject, FadedItem> AllItems = new Dictionary<GameObject, FadedItem>();
    /// <summary>
    /// The animating subset of AllItems; Update drops entries whose second has run out.
    /// </summary>
    private List<GameObject> ActiveItems = new List<GameObject>();
    /// <summary>
    /// AllBut leaves objects on this layer untouched.
    /// </summary>
    public int SafeLayer = 13;

    /// <summary>
    /// Per-object fade state: alpha moves from Initial to Amount starting at Timestamp. Shaders and
    /// AlphaColours are indexed by material slot and are captured when the record is first created.
    /// </summary>
    private class FadedItem
    {
        public Shader[] Shaders;
        public Color[] InitialColours;
        /// <summary>
        /// Target alpha. A value of 1 means fully restored, and 0 means the object is hidden when
        /// the fade ends.
        /// </summary>
        public float Amount = .1f;
        public float Initial = 1;
        public float Timestamp;
        public int Priority = 20;
        public string[] AlphaColours;
        public bool RendererDisabled;
        public bool ObjectDisabled;
    }

    void Start()
    {
    }

    /// <summary>
    /// Walks G and all its descendants recursively. Only objects with a Renderer are added, but
    /// children of renderer-less objects are still visited; calling it twice adds duplicates.
    /// </summary>
    public void ExceptAll(GameObject G)
    {
        if (G.GetComponent<Renderer>() != null)
            Exceptions.Add(G);
        for (int child = 0; child < G.transform.childCount; child++)
        {
            ExceptAll(G.transform.GetChild(child).gameObject);
        }
    }

    /// <summary>
    /// List.Add does not check for duplicates, so each call adds the parts again, and each
    /// RemoveException call drops one occurrence per part.
    /// </summary>
    public void AddException(GameObject G)
    {
        GameObject[] parts = ShaderHistory.FindParts(G, true);
        foreach (GameObject part in parts)
        {
            Exceptions.Add(part);
        }
    }

    public void RemoveException(GameObject G)
    {
        GameObject[] parts = ShaderHistory.FindParts(G, true);
        foreach (GameObject part in parts)
        {
            Exceptions.Remove(part);
        }
    }

    public void MagnifyExcepted(float Amount)
    {
        foreach (GameObject excepted in Exceptions)
        {
            excepted.transform.localScale *= Amount;
        }
        ExceptMagnification = Amount;
    }

    public void RevertMagnification()
    {
        foreach (GameObject excepted in Exceptions)
        {
            excepted.transform.localScale /= ExceptMagnification;
        }
    }

    /// <summary>
    /// Returns a name only when G carries a Secondary Identity and some ancestor has a
    /// non-secondary Identity. It returns empty when G has no Identity, when G's Identity is
    /// primary, or when no primary is found, because primary then stays G.
    /// </summary>
    private string GetPrimaryID(GameObject G)
    {
        Identity identity = G.GetComponent<Identity>();
        GameObject primary = G;
        if (identity == null)
            return string.Empty;

        if (identity.Secondary)
        {
            // The walk starts at G itself, but G is secondary here, so it always moves on to the
            // parents.
            for (Transform current = G.transform; current != null; current = current.parent)
            {
                identity = current.gameObject.GetComponent<Identity>();
                if (identity != null && !identity.Secondary)
                    break;
            }
            if (identity != null && !identity.Secondary)
                primary = identity.gameObject;
        }

        if (G == primary)
            return string.Empty;
        return identity.Name;
    }

    void Update()
    {
        if (ActiveListChanged)
        {
            Debug.Log("Fade List Change Detected @ " + Time.time);
            DebugList();
        }

        // Finished items are collected and removed after the loop, because removing from
        // ActiveItems while enumerating it would break the enumerator.
        List<GameObject> finished = new List<GameObject>();
        ActiveListChanged = false;

        foreach (GameObject item in ActiveItems)
        {
            FadedItem faded = null;
            try
            {
                // The indexer throws when the item is no longer recorded. The catch removes it
                // from the list being enumerated, so the loop must break at once, and the
                // remaining items wait until the next frame.
                faded = AllItems[item];
            }
            catch
            {
                ActiveItems.Remove(item);
                break;
            }

            float elapsed = Time.time - faded.Timestamp;
            // SmoothStep clamps its third argument to 0..1, so every fade takes one second of
            // Time.time.
            if (elapsed >= 1f)
            {
                // Exact comparison: only a target of exactly 0 hides the object. RendererDisabled
                // is set only if the renderer was still on, so repeated finishes do not mark it
                // again.
                if (faded.Amount == 0f)
                {
                    try
                    {
                        Renderer rend = item.GetComponent<Renderer>();
                        if (rend != null && rend.enabled)
                        {
                            ShaderHistory.Hide(item, this, true, faded.Priority);
                            Collider col = item.GetComponent<Collider>();
                            if (col != null)
                                col.enabled = false;
                            AllItems[item].RendererDisabled = true;
                        }
                    }
                    catch
                    {
                        // Any failure, such as a destroyed object, forgets the item completely
                        // instead of retrying it.
                        AllItems.Remove(item);
                        finished.Add(item);
                        ActiveListChanged = true;
                        continue;
                    }
                }
                else if (faded.Amount >= 0.98f)
                {
                    // Targets at or above 0.98 count as fully restored and go to
                    // ShaderHistory.Remove with this fader as owner, instead of receiving a final
                    // alpha.
                    try
                    {
                        ShaderHistory.Remove(item, this, false);
                    }
                    catch (Exception)
                    {
                        AllItems.Remove(item);
                        finished.Add(item);
                        ActiveListChanged = true;
                        continue;
                    }
                }
                else
                {
                    try
                    {
                        Renderer rend = item.GetComponent<Renderer>();
                        if (rend != null)
                        {
                            for (int m = 0; m < rend.materials.Length; m++)
                            {
                                // AlphaColours has one entry per material slot recorded at first
                                // fade. If the renderer now has more materials, the index throws
                                // and the catch forgets the item.
                                rend.materials[m].SetColor(faded.AlphaColours[m], new Color(1f, 1f, 1f, faded.Amount));
                            }
                        }
                    }
                    catch
                    {
                        AllItems.Remove(item);
                        finished.Add(item);
                        ActiveListChanged = true;
                        continue;
                    }
                }

                // During a cancel, items that end at 1 are removed so AllItems can empty.
                // Otherwise records are kept for later fades.
                if (Cancelling && faded.Amount == 1f)
                    AllItems.Remove(item);
                finished.Add(item);
                ActiveListChanged = true;
            }
            else
            {
                // Example: Initial 1, Amount 0, elapsed 0.25 gives 1 - 0.25²·(3 - 0.5) ≈ 0.84;
                // elapsed 0.5 gives 0.5.
                float alpha = Mathf.SmoothStep(faded.Initial, faded.Amount, elapsed);
                try
                {
                    Renderer rend = item.GetComponent<Renderer>();
                    if (rend != null)
                    {
                        for (int m = 0; m < rend.materials.Length; m++)
                        {
                            rend.materials[m].SetColor(faded.AlphaColours[m], new Color(1f, 1f, 1f, alpha));
                        }
                    }
                }
                catch
                {
                }
            }
        }

        foreach (GameObject done in finished)
        {
            ActiveItems.Remove(done);
        }

        // Cancelling ends only once every record has either finished at 1 or been dropped after an
        // error.
        if (Cancelling && AllItems.Count == 0)
        {
            Cancelling = false;
            Exceptions.Clear();
        }

        // ActiveListChanged was reset at the top of the frame, so this reflects only changes made
        // during this Update.
        if (ActiveListChanged)
        {
            ActiveListChanged = false;
            DebugList();
        }
    }

    private void DebugList()
    {
    }

    /// <summary>
    /// For recorded parts, everything is switched back on and the target becomes 1. The reversal
    /// starts from the previous target, not from the current alpha: a part halfway through a fade
    /// to 0 restarts at 0 and goes up to 1.
    /// </summary>
    public void UnFadeItem(GameObject Gx, bool Children = true)
    {
        GameObject[] parts = ShaderHistory.FindParts(Gx, true);
        foreach (GameObject part in parts)
        {
            if (AllItems.ContainsKey(part))
            {
                if (part.GetComponent<Renderer>() != null)
                    part.GetComponent<Renderer>().enabled = true;
                if (!part.activeSelf)
                    part.SetActive(true);
                Collider col = part.GetComponent<Collider>();
                if (col != null)
                    col.enabled = true;

                FadedItem faded = AllItems[part];
                if (faded.Amount != 1f)
                {
                    faded.Initial = faded.Amount;
                    faded.Amount = 1f;
                    // A fade that started in this same frame is cancelled outright. The timestamp
                    // is moved back one second so the next Update finishes the item at 1 straight
                    // away.
                    if (faded.Timestamp == Time.time)
                    {
                        Debug.Log("Reversing Fade On Asset " + Gx.name);
                        faded.Timestamp = Time.time - 1f;
                        faded.Amount = 1f;
                        faded.Initial = 1f;
                    }
                    else
                    {
                        faded.Timestamp = Time.time;
                        // Always true here, since Initial holds the old target, which differed
                        // from 1.
                        if (faded.Amount != faded.Initial)
                        {
                            ActiveItems.Add(part);
                            ActiveListChanged = true;
                        }
                    }
                }
            }

            // Recorded parts were already switched on above, so reveals happen here only for
            // unrecorded parts that were hidden. Parts shown only in alternate mode are skipped
            // entirely, collider included.
            bool rendererDisabled = false;
            bool objectDisabled = false;
            Renderer rend = part.GetComponent<Renderer>();
            bool revealed = false;
            if (rend != null && !rend.enabled)
            {
                DisplayMode mode = part.GetComponent<DisplayMode>();
                if (mode != null && mode.Visible == DisplayMode.Visibility.alternateonly && !rend.enabled)
                    continue;
                rend.enabled = true;
                revealed = true;
                rendererDisabled = true;
            }
            if (!part.activeSelf)
            {
                part.SetActive(true);
                revealed = true;
                rendererDisabled = false;
            }
            if (part.GetComponent<Collider>() != null)
                part.GetComponent<Collider>().enabled = true;

            if (revealed)
            {
                // FadeItem creates a fresh record, and the next lines turn it into a fade-in from
                // 0 to 1 that starts now.
                FadeItem(part, 0f, Children, false, 250);
                AllItems[part].Amount = 1f;
                AllItems[part].Initial = 0f;
                AllItems[part].RendererDisabled = rendererDisabled;
                AllItems[part].ObjectDisabled = objectDisabled;
            }
        }
    }

    /// <summary>
    /// Children is passed as false because every object in the scene is visited separately.
    /// FadeItem itself skips objects without a Renderer.
    /// </summary>
    public void AllBut(bool DisableSky = true)
    {
        bool alreadyFading = false;
        if (AllItems.Count > 0)
            alreadyFading = true;

        // FindObjectsOfType returns only active objects, so inactive ones are never faded here.
        GameObject[] everything = (GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
        foreach (GameObject obj in everything)
        {
            if (Exceptions.Contains(obj))
                continue;
            if (obj.layer == SafeLayer)
                continue;
            if (obj.GetComponent<Light>() != null)
                continue;
            FadeItem(obj, DefaultAlpha, false, false, 250);
        }

        if (DisableSky)
        {
            Skybox sky = Camera.main.GetComponent<Skybox>();
            if (sky != null)
            {
                DisabledSkybox = true;
                sky.enabled = false;
            }
        }
    }

    /// <summary>
    /// Only the FadedItem instances change, not the dictionary, so changing them while enumerating
    /// AllItems is allowed. Renderers and objects are re-enabled only if this fader recorded
    /// disabling them; colliders are always turned back on.
    /// </summary>
    public void Cancel()
    {
        foreach (KeyValuePair<GameObject, FadedItem> entry in AllItems)
        {
            try
            {
                if (AllItems[entry.Key].Amount != 1f)
                {
                    AllItems[entry.Key].Initial = AllItems[entry.Key].Amount;
                    AllItems[entry.Key].Amount = 1f;
                }
                AllItems[entry.Key].Timestamp = Time.time;
                if (entry.Key.GetComponent<Renderer>() != null && entry.Value.RendererDisabled)
                    entry.Key.GetComponent<Renderer>().enabled = true;
                if (!entry.Key.activeSelf && entry.Value.ObjectDisabled)
                    entry.Key.SetActive(true);
                if (entry.Key.GetComponent<Collider>() != null)
                    entry.Key.GetComponent<Collider>().enabled = true;
                ActiveItems.Add(entry.Key);
                ActiveListChanged = true;
            }
            catch
            {
            }
        }

        // Runs once after every item has been queued to return to 1.
        ShaderHistory.RemoveAllHistoryFor(this);

        if (DisabledSkybox)
        {
            Skybox sky = Camera.main.GetComponent<Skybox>();
            if (sky != null)
                sky.enabled = true;
            DisabledSkybox = false;
        }
        // Update now forgets items as they reach 1 and finishes the cancel when AllItems is empty.
        Cancelling = true;
    }

    /// <summary>
    /// Moves every active fade two seconds into the past, so the next Update finishes them all at
    /// their targets in a single frame.
    /// </summary>
    public void Commit()
    {
        foreach (GameObject item in ActiveItems)
        {
            AllItems[item].Timestamp = Time.time - 2f;
        }
    }

    /// <summary>
    /// Needs a Renderer on G. There are three cases. An existing record resting at 1 starts a new
    /// fade and has its shaders reassigned. An existing record at a different target jumps straight
    /// to the new Amount. A missing record is created with the original shaders stored.
    /// </summary>
    public void FadeItem(GameObject G, float Amount, bool Children = true, bool RetainCollider = false, int Priority = 250)
    {
        Renderer rootRenderer = G.GetComponent<Renderer>();
        if (rootRenderer == null)
            return;

        DisplayMode mode = G.GetComponent<DisplayMode>();
        if (mode != null && mode.Visible == DisplayMode.Visibility.alternateonly && !rootRenderer.enabled)
            return;

        if (!RetainCollider)
        {
            Collider col = G.GetComponent<Collider>();
            if (col != null)
                col.enabled = false;
        }

        Texture diffuse = null;

        if (AllItems.ContainsKey(G))
        {
            FadedItem existing = AllItems[G];
            if (existing.Amount == 1f)
            {
                existing.Timestamp = Time.time;
                existing.Initial = existing.Amount;
                existing.Amount = Amount;
                if (existing.Priority != Priority)
                    existing.Priority = Priority;
                if (!ActiveItems.Contains(G))
                {
                    ActiveItems.Add(G);
                    ActiveListChanged = true;
                }

                Renderer rend = G.GetComponent<Renderer>();
                if (rend != null)
                {
                    for (int m = 0; m < rend.materials.Length; m++)
                    {
                        bool swapped = false;
                        foreach (ShaderSwap swap in Swapping)
                        {
                            // Matching uses the originals stored at first fade, because the
                            // material's current shader may already be a replacement.
                            if (swap.OriginalShaderName == existing.Shaders[m].name)
                            {
                                diffuse = null;
                                // The _Diffuse texture is read from the shared material before the
                                // swap and copied into _MainTex afterwards, so the replacement
                                // shader still shows the object's texture.
                                if (rend.sharedMaterials[m].HasProperty("_Diffuse"))
                                    diffuse = rend.sharedMaterials[m].GetTexture("_Diffuse");
                                // AssignShader receives the whole object rather than slot m, and
                                // it is called once for each slot.
                                ShaderHistory.AssignShader(G, swap.TargetShader, this, false, Priority, false);
                                if (diffuse != null)
                                    rend.materials[m].SetTexture("_MainTex", diffuse);
                                swapped = true;
                                break;
                            }
                        }
                        if (!swapped)
                        {
                            diffuse = null;
                            if (rend.sharedMaterials[m].HasProperty("_Diffuse"))
                                diffuse = rend.sharedMaterials[m].GetTexture("_Diffuse");
                            ShaderHistory.AssignShader(G, DefaultShader, this, false, Priority, false);
                            if (diffuse != null)
                                rend.materials[m].SetTexture("_MainTex", diffuse);
                        }
                    }
                }
            }
            else if (existing.Amount != Amount)
            {
                Renderer rend = G.GetComponent<Renderer>();
                if (rend != null && !rend.enabled)
                    rend.enabled = true;
                existing.Timestamp = Time.time;
                // With Initial equal to Amount, SmoothStep returns Amount throughout, so the
                // change shows at once, and the item leaves ActiveItems after a second.
                existing.Initial = Amount;
                existing.Amount = Amount;
                if (!ActiveItems.Contains(G))
                {
                    ActiveItems.Add(G);
                    ActiveListChanged = true;
                }
            }

            if (Children)
            {
                GameObject[] parts = ShaderHistory.FindParts(G, true);
                foreach (GameObject part in parts)
                {
                    if (part == G)
                        continue;
                    // Parts are faded with Children false so each one is handled once, always at
                    // priority 250.
                    FadeItem(part, Amount, false, RetainCollider, 250);
                }
            }
            return;
        }

        FadedItem item = new FadedItem();
        item.Amount = Amount;
        item.Timestamp = Time.time;
        // Starts from opaque unless the renderer was off. In that case Initial is 0, and enabling
        // the renderer lets the object fade in from invisible.
        item.Initial = 1f;
        item.Priority = Priority;

        Renderer renderer = G.GetComponent<Renderer>();
        if (renderer != null)
        {
            if (!renderer.enabled)
            {
                item.Initial = 0f;
                renderer.enabled = true;
            }
            item.AlphaColours = new string[renderer.materials.Length];
            item.Shaders = new Shader[renderer.materials.Length];
            // Original shaders are all captured before any swap, so later matches and
            // ShaderHistory calls see the true originals.
            for (int m = 0; m < renderer.materials.Length; m++)
            {
                item.Shaders[m] = renderer.sharedMaterials[m].shader;
            }
            for (int m = 0; m < renderer.materials.Length; m++)
            {
                bool swapped = false;
                foreach (ShaderSwap swap in Swapping)
                {
                    if (swap.OriginalShaderName == item.Shaders[m].name)
                    {
                        diffuse = null;
                        if (renderer.sharedMaterials[m].HasProperty("_Diffuse"))
                            diffuse = renderer.sharedMaterials[m].GetTexture("_Diffuse");
                        ShaderHistory.AssignShader(G, swap.TargetShader, this, false, Priority, false);
                        if (diffuse != null)
                            renderer.materials[m].SetTexture("_MainTex", diffuse);
                        item.AlphaColours[m] = swap.AlphaColour;
                        swapped = true;
                        break;
                    }
                }
                if (!swapped)
                {
                    diffuse = null;
                    if (renderer.sharedMaterials[m].HasProperty("_Diffuse"))
                        diffuse = renderer.sharedMaterials[m].GetTexture("_Diffuse");
                    ShaderHistory.AssignShader(G, DefaultShader, this, false, Priority, false);
                    if (diffuse != null)
                        renderer.materials[m].SetTexture("_MainTex", diffuse);
                    item.AlphaColours[m] = DefaultAlphaColour;
                }
            }
        }

        AllItems.Add(G, item);
        ActiveItems.Add(G);
        ActiveListChanged = true;

        if (Children)
        {
            GameObject[] parts = ShaderHistory.FindParts(G, true);
            foreach (GameObject part in parts)
            {
                if (part == G)
                    continue;
                FadeItem(part, Amount, false, false, 250);
            }
        }

        // Fading G directly removes its first occurrence from Exceptions; any duplicate entries
        // stay.
        for (int e = 0; e < Exceptions.Count; e++)
        {
            if (Exceptions[e] == G)
            {
                Exceptions.Remove(G);
                break;
            }
        }
    }

}
