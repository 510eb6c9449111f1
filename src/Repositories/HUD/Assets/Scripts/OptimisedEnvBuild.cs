/*
 * Downloads textures and tint colours for built scene objects, rebuilds single assets in place
 * from the server, picks connection anchors on objects, and turns relationship feeds into pipe
 * chains and isolation components. Build steps fill shared collections: CopyProperties files each
 * object into TextureList by skin ID, SimpleTextures holds objects keyed by image path, and
 * Created indexes made objects by ID. LoadTextures later walks TextureList and SimpleTextures,
 * starting one download coroutine per skin or path. UpdateInPlace serialises rebuilds through
 * UpdateQueue and the Updating flag, so one UpdateAssetInPlace coroutine drains the queue.
 * FetchRelationships parses the server XML into Relations and a RelationshipPathCollection, then
 * hands over to AddRelationships whether the feed was read, unreadable, or the request failed.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;

public partial class OptimisedEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Coroutine started by LoadTextures with para holding { skin ID, list of TextureDetail };
    /// downloads that skin's diffuse PNG and sets it as _MainTex on the renderers under each listed
    /// object.
    /// </summary>
    private IEnumerator RequestSkinDiffuse(object[] para)
    {
        // The casts rely on the two-element array built in LoadTextures; any other layout throws
        // an InvalidCastException.
        int ID = (int)para[0];
        List<TextureDetail> G = (List<TextureDetail>)para[1];

        Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");

        WWW www = new WWW("http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");

        // Suspends until the download finishes; Unity resumes the coroutine on a later frame.
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            Texture2D Asset = www.texture;
			// Compress(false) picks the lower-quality compression, unlike the surface and board
			// textures, which pass true.
			Asset.Compress(false);
            Asset.name = "Diffuse " + ID;
            // One texture instance is shared by every object using this skin, so each skin ID is
            // downloaded once per LoadTextures call.
            foreach(TextureDetail o in G)
            {
                // The try is per object, so an exception on one object skips its remaining
                // renderers but the next object is still processed.
                try
                {
                    Renderer[] Renderers = o.Ob.GetComponentsInChildren<Renderer>();
                    foreach (Renderer r in Renderers)
                    {
                        // Renderers on layer 14 keep their material untouched.
                        if (r.gameObject.layer == 14) continue;
                        // Reading r.material gives the renderer its own material instance, so
                        // other objects sharing the original material are not changed.
                        r.material.SetTexture("_MainTex", Asset);
                        // Both helpers run after SetTexture and receive the property name just
                        // set, so what they hold for this renderer matches the edited material.
                        ShaderHistory.UpdateBaseMaterials(r.gameObject, false);
                        AdvancedLOD.UpdateBaseMaterial("_MainTex", r);
                    }
                }
                catch
                {

                }
            }
        }
        else
        {
            // A failed download leaves the objects with their current textures; the failure is
            // logged and also raised as a minor alarm.
            Debug.LogWarning("Failed To Load Texture http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
            AlarmManager.AddError("Failed To Load Texture http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png", Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
		}
    }

    /// <summary>
    /// Downloads an image at Path relative to the server root and sets it as _MainTex on the
    /// renderers under each object in G, skipping layer 14; nothing is logged when the request
    /// fails.
    /// </summary>
    private IEnumerator LoadBoardTexture(GameObject[] G, string Path)
    {
        Debug.Log("Loading Simple Object Texture: http://" + ServerName + "/" + Path);

        WWW www = new WWW("http://" + ServerName + "/" + Path);

        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            Texture2D Asset = www.texture;
            Asset.Compress(true);
            foreach (GameObject o in G)
            {
                Renderer[] Renderers = o.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in Renderers)
                {
                    if (r.gameObject.layer == 14) continue;
                    r.material.SetTexture("_MainTex", Asset);
                    ShaderHistory.UpdateBaseMaterials(r.gameObject, false);
                    AdvancedLOD.UpdateBaseMaterial("_MainTex", r);
                }
            }
        }
    }

    /// <summary>
    /// Surface counterpart of RequestSkinDiffuse: same para layout and URL scheme under
    /// skins/surface, but it sets _Surfacing, compresses with high quality and reports no failed
    /// download.
    /// </summary>
    private IEnumerator RequestSkinSurface(object[] para)
    {
        int ID = (int)para[0];
        List<TextureDetail> G = (List<TextureDetail>)para[1];

        Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/surface/" + ID + ".png");

        WWW www = new WWW("http://" + ServerName + "/media/models/skins/surface/" + ID + ".png");

        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            Texture2D Asset = www.texture;
            Asset.Compress(true);
            Asset.name = "Surface " + ID;
            // Here one try covers the whole list, so an exception on any object stops the objects
            // after it from receiving the surface texture.
            try
            {
                foreach (TextureDetail o in G)
                {
                    Renderer[] Renderers = o.Ob.GetComponentsInChildren<Renderer>();
                    foreach (Renderer r in Renderers)
                    {
                        if (r.gameObject.layer == 14) continue;
                        r.material.SetTexture("_Surfacing", Asset);
                        ShaderHistory.UpdateBaseMaterials(r.gameObject, false);
                        AdvancedLOD.UpdateBaseMaterial("_Surfacing", r);
                    }
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Loads all required object textures for given textured assets in the scene
    /// </summary>
    private void LoadTextures()
    {
        // Board textures are requested first, then per-skin colours are applied and skin downloads
        // are started.
        Debug.Log("Loading Textures for Objects");

        // One download per distinct path; every object listed under that path receives the same
        // texture.
        foreach (KeyValuePair<string, List<GameObject>> kv in SimpleTextures)
        {
            StartCoroutine(LoadBoardTexture(kv.Value.ToArray(), kv.Key));
        }

        foreach (KeyValuePair<int, List<TextureDetail>> kv in TextureList)
        {
            // Skin 0 is where CopyProperties files objects whose skin attribute is missing or not
            // an integer, and nothing is applied to them, not even colour.
            if (kv.Key == 0) continue;
            // For skin -1 in editing mode each object's own renderer gets EditorInvisibleMaterial
            // and the group is skipped; outside editing mode -1 is handled like any other skin ID,
            // download requests included.
            if (kv.Key == -1)
            {
                foreach (TextureDetail o in kv.Value)
                {
                    if (Mode == BuildMode.Editing)
                    {
                        o.Ob.GetComponent<Renderer>().material = EditorInvisibleMaterial;
                        continue;
                    }
                }
                if (Mode == BuildMode.Editing) continue;
            }
            // Colours are set before the downloads start, so the tint shows while textures are
            // still loading.
            try
            {
                foreach (TextureDetail GO in kv.Value)
                {
                    Renderer[] Renderers = GO.Ob.GetComponentsInChildren<Renderer>();
                    foreach (Renderer r in Renderers)
                    {
                        // _Colour and _Paint both receive the TextureDetail colour; materials
                        // lacking a property are left alone for it.
                        if (r.material.HasProperty("_Colour"))
                        {
                            r.material.SetColor("_Colour", GO.Colour);
                        }
                        if (r.material.HasProperty("_Paint"))
                        {
                            r.material.SetColor("_Paint", GO.Colour);
                        }
                    }
                }

                // Both coroutines get the same list instance; they set different properties, so
                // they may finish in any order.
                StartCoroutine(RequestSkinDiffuse(new object[] { kv.Key, kv.Value }));
                StartCoroutine(RequestSkinSurface(new object[] { kv.Key, kv.Value }));
            }
            catch
            {
                Debug.Log("Unable To Load Texture for Item");
            }
        }
    }

    /// <summary>
    /// Linear search of Created returning the first object with a matching ID, or null when none
    /// matches.
    /// </summary>
    public GameObject GetObjectForID(int ID)
    {
        foreach (ObjectIndex OI in Created)
        {
            if (OI.ID == ID) return OI.G;
        }
        return null;
    }

    /// <summary>
    /// Matches by exact GameObject name and returns the first match's ID, or -1 when no created
    /// object has that name.
    /// </summary>
    public int GetIDForName(string Name)
    {
        foreach (ObjectIndex OI in Created)
        {
            if (OI.G.name == Name) return OI.ID;
        }
        return -1;
    }

    //
    // InPlace
    //
    private IEnumerator UpdateAssetInPlace(GameObject G, int AssetID)
    {
        // Drains UpdateQueue one asset at a time: unlinks and destroys the old object, fetches the
        // asset's data, rebuilds it, reapplies behaviours, fixes its position and reloads its
        // textures. Updating is set here too, so a direct start also holds the flag.
        Updating = true;
        // The starting request joins the queue, so the loop treats it like requests appended later
        // by UpdateInPlace.
        UpdateQueue.Add(new UpdateQueueItem(AssetID, G));
        // The head item is removed only at the end of each pass, so requests added while one is
        // being processed are handled by this same coroutine.
        while (UpdateQueue.Count > 0)
        {
            // AssetID and G are overwritten from the head item; on the first pass they read back
            // the values just added.
            AssetID = UpdateQueue[0].AssetID;
            G = UpdateQueue[0].Asset;
            Debug.LogWarning("Updating Asset " + AssetID + " In Place!");

            // With Reloaded set, LoadRelationships and FetchRelationships skip their "Connecting
            // Assets" status messages.
            Reloaded = true;

            List<BURel> BackupRels = new List<BURel>();

            // A null G yields no relationships and skips the destroy step, so the asset is simply
            // built fresh.
            RelatedTo[] Relationships = G != null ? G.GetComponents<RelatedTo>() : new RelatedTo[0];
            foreach(RelatedTo r in Relationships)
			{
                BURel br = new BURel();
                br.Obj = r.Target;
                br.Name = r.Relationship;
                br.Upstream = !r.Forwards;
                GameObject Other = r.Target;
                // Each partner's RelatedTo components pointing back at G are destroyed, so no
                // partner keeps a link to the object about to be removed.
                RelatedTo[] Others = Other.GetComponents<RelatedTo>();
                foreach(RelatedTo ot in Others)
			    {
                    if (ot.Target == G)
                    {
                        Destroy(ot);
                    }
                }
                BackupRels.Add(br);
			}

            if (G != null)
            {
				Debug.LogWarning("Destroy Existing Item");
				// Destroy is deferred to the end of the frame, so G can still be matched in
				// Created below and its entry removed.
				Destroy(G);
                ObjectIndex Remove = null;
                // The loop keeps the last matching entry, so only one entry is removed even if G
                // was listed more than once.
                foreach (ObjectIndex io in Created)
                {
                    if (io.G == G)
                    {
                        Remove = io;
                    }
                }
                if (Remove != null)
                {
                    Created.Remove(Remove);
                }
            }

            GameObject GO = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Destroy(GO);

            // Yielding lets a frame pass so the deferred Destroy calls take effect before the
            // replacement is built.
            yield return true;

            // Fetches detail for this one asset within EnvironmentAsset, with rels=no and val=yes
            // in the query.
            WWW SubdataFetcher = new WWW("http://" + ServerName + "/api/getvedetail?rels=no&val=yes&onlyid=" + AssetID + "&inenv=" + EnvironmentAsset);

            yield return SubdataFetcher;

            // The shared build collections are emptied so that StartConstruction and the later
            // LoadTextures work only on this asset's data; anything another build left in them is
            // discarded.
            Behaviours.Clear();
            CachedModels.Clear();
            ObjectsPresent.Clear();
            ToBind.Clear();
            SimpleTextures.Clear();
            TextureList.Clear();

            // InPlaceLoading is set to the asset being rebuilt before construction starts and is
            // not reset in this method.
            InPlaceLoading = AssetID;
			
            // Construction runs only when the response contains an "<asset " element; otherwise
            // the queue item is dropped without a rebuild, after G has already been destroyed.
            int pX = SubdataFetcher.text.IndexOf("<asset ");

            if (pX != -1)
            {
                StartConstruction(SubdataFetcher.text);

                if (ObjectsPresent != null)
                {
                    if (ObjectsPresent.Count > 0)
                    {
                        ObjectDetail OD = ObjectsPresent[0];
                        // The Created count is captured before GetObjectModel, and the loop yields
                        // frame by frame until Created grows, which is how the end of the model
                        // load is detected; it keeps waiting as long as the count is unchanged.
                        int CreatedPoints = Created.Count;
                        GetObjectModel(ObjectsPresent[0]);
                        while (CreatedPoints == Created.Count)
                        {
                            yield return true;
                        }
                    }
                }

                // Takes the newest entry in Created as the rebuilt asset, which holds only if
                // nothing else appended to Created while waiting.
                GameObject NewCreation = Created[Created.Count - 1].G;

                // Behaviours are applied in full before the object is activated; Relations is
                // cleared afterwards.
                yield return StartCoroutine(ApplyBehaviours());
                Relations.Clear();

                Reloaded = true;

                NewCreation.SetActive(true);

                Debug.LogWarning("Updating In-Place Asset...");

                // Each system that lists scene objects is refreshed so it includes the new object.
                InteractionSystem Sys = DataCore.GetCore().GetComponent<InteractionSystem>();

                if (Sys != null)
                {
                    Sys.UpdateList();
                }

                DynamicServerSource Src = DataCore.GetCore().GetComponent<DynamicServerSource>();
                DataCore.GetCore().GetComponent<DisplayModeBase>().ReloadObjectList();
                SearchIndex.Refresh();

                // The y and z components are swapped before conversion, e.g. a position (1, 2, 3)
                // is passed to EnvironmentConstraints.ARDIToUnity as (1, 3, 2).
                Vector3 Vv = NewCreation.transform.position;
                Vector3 UnInverted = new Vector3(Vv.x, NewCreation.transform.position.z, NewCreation.transform.position.y);

                Vector3 IdealPos = EnvironmentConstraints.ARDIToUnity(UnInverted);
                NewCreation.transform.position = IdealPos;

                // LoadTextures works on the collections just refilled, so only the rebuilt asset's
                // textures and colours are requested.
                LoadTextures();
                Debug.Log("Placement Complete");
            }
            // Removing the head only now keeps the queue non-empty during processing, so
            // UpdateInPlace keeps appending instead of starting a second coroutine.
            UpdateQueue.RemoveAt(0);
        }
        Updating = false;
    }

    /// <summary>
    /// Starts the draining coroutine when idle, otherwise appends to UpdateQueue for the running
    /// coroutine. Updating is set before StartCoroutine, so a second call in the same frame queues;
    /// repeated requests for one asset are each processed.
    /// </summary>
    public void UpdateInPlace(GameObject G, int AssetID)
    {
        if (!Updating)
        {
            Updating = true;
            StartCoroutine(UpdateAssetInPlace(G, AssetID));
        }
        else
        {
            UpdateQueue.Add(new UpdateQueueItem(AssetID, G));
        }
    }

    //
    // Environment
    //

    private GameObject GetAnchor(GameObject To, bool Forwards, string Relationship)
    {
        // Picks the child of To used as a connection point for a relationship. Only the first word
        // of the relationship name is the search key, upper-cased like the child names, e.g.
        // "Water supply" searches for "WATER".
        string t = Relationship.ToUpper().Split(' ')[0];

        // To itself is returned when no child has a suitable direction.
        GameObject BackupOption = To;

        for (int i = 0; i < To.transform.childCount; i++)
        {
            string cName = To.transform.GetChild(i).name.ToUpper();

            string[] cnames = cName.Split(' ');

            // Direction is 1 for an inlet-type word, -1 for an outlet-type word and 0 otherwise;
            // when a name holds both kinds, the last such word decides.
            int Direction = 0;

            foreach (string cn in cnames)
            {
                if (cn != null)
                {
                    if (AnchorDirectionWords == null)
                    {
                        // The word table is built once on first use and kept in
                        // AnchorDirectionWords.
                        AnchorDirectionWords = new Dictionary<string, int>(11)
                        {
                            {"IN",0},
                            {"INLET",0},
                            {"ENTRY",0},
                            {"SOURCE",0},
                            {"SUPPLY",0},
                            {"INPUT",0},
                            {"OUT",1},
                            {"OUTLET",1},
                            {"EXIT",1},
                            {"OUTPUT",1},
                            {"REGULATED",1}
                        };
                    }
                    int opMapping;
                    if (AnchorDirectionWords.TryGetValue(cn, out opMapping))
                    {
                        switch (opMapping)
                        {
                            case 0:
                                Direction = 1;
                                break;
                            case 1:
                                Direction = -1;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // A child whose name contains the key and whose direction fits is returned at once:
            // Forwards rejects outlet-marked children, backwards rejects inlet-marked ones, and
            // unmarked children fit either.
            if (cName.IndexOf(t) != -1)
            {
                if ((Forwards && Direction != -1) || (!Forwards && Direction != 1))
                {
                    return To.transform.GetChild(i).gameObject;
                }
            }

            // Otherwise a fitting child becomes the fallback and later ones overwrite it; e.g.
            // Forwards with key "WATER" and children "PUMP INLET", "VALVE OUTLET" returns "PUMP
            // INLET", since the outlet is rejected.
            if ((Forwards && Direction != -1) || (!Forwards && Direction != 1))
            {
                BackupOption = To.transform.GetChild(i).gameObject;
            }
        }
        return BackupOption;
    }

    /// <summary>
    /// An ardiid of 0 stands for the whole environment (EnvironmentAsset); any other ID is passed
    /// to FetchRelationships as an individual asset.
    /// </summary>
    private void LoadRelationships(int ardiid = 0)
    {
        if (ardiid == 0)
        {
            ardiid = EnvironmentAsset;
        }
        // The status text is shown only during the initial load, not after an in-place reload.
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Connecting Assets");
            VEText.text = "Connecting Assets";
        }
        Debug.Log("Loading All Relationships...");

        StartCoroutine(FetchRelationships(ardiid));
    }

    private IEnumerator FetchRelationships(int ardiid)
    {
        Debug.LogWarning("Fetching");
        // Every created object is passed to SimplifyBundleObject before relationship data is
        // requested.
        foreach (ObjectIndex Obj in Created)
        {
            SimplifyBundleObject(Obj.G);
        }

        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Connecting Assets");
            VEText.text = "Connecting Assets";
        }

        string URL = "http://" + ServerName + "/api/getverelationships?id=" + ardiid;

        // IDs other than the environment add individual=true to the query.
        if (ardiid != EnvironmentAsset)
        {
            URL += "&individual=true";
        }

        Debug.Log("Querying... " + URL);

        WWW Query = new WWW(URL);

        yield return Query;

        // The RelationshipPathCollection lives on the DataCore object and is added on first need
        // with DrawnIn as its pipe material; later runs reuse it.
        RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        if (RPC == null)
        {
            RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
            RPC.PipeMaterial = DrawnIn;
        }

        XmlDocument Feed;
        if (string.IsNullOrEmpty(Query.error))
        {
            Feed = new XmlDocument();
            try
            { 
                Feed.LoadXml(Query.text);
            }
            catch
            {
                // On unreadable XML, AddRelationships still runs with whatever Relations already
                // holds.
                Debug.LogError("Failed To Read XML Feed: " + Query.text);
                StartCoroutine(AddRelationships());
                yield break;
            }

            XmlNodeList AssetList = Feed.GetElementsByTagName("asset");

            foreach (XmlNode Asset in AssetList)
            {
                GameObject Ass = null;
                // Each <asset> needs an integer id; its object is looked up in Created, then in
                // IDMapping, and if neither knows it Ass stays null while its relationships are
                // still recorded.
                int ID = int.Parse(Asset.Attributes["id"].Value);

                foreach (ObjectIndex oi in Created)
                {
                    if (oi.ID == ID)
                    {
                        Ass = oi.G;
                        break;
                    }
                }

                if (Ass == null)
                {
                    if (IDMapping.ContainsKey(ID)) Ass = IDMapping[ID];
                }

                // AddIso limits each <asset> element to one ShowIsolation component, however many
                // energy relationships it has.
                bool AddIso = false; ;

                foreach (XmlNode n in Asset.ChildNodes)
				{
                    if (n.Name == "relationship")
                    {
                        RelInfo i = new RelInfo();

                        // A "to" attribute makes the current asset the source; without it, "from"
                        // names the source, the current asset is the target, and only this form is
                        // read for chain geometry.
                        XmlAttribute To = n.Attributes["to"];

                        if (To == null)
                        {
                            i.from = int.Parse(n.Attributes["from"].Value);
                            i.to = ID;
                            i.type = int.Parse(n.Attributes["rel"].Value);
                            if (n.ChildNodes.Count > 0)
                            {
                                foreach (XmlNode o in n.ChildNodes)
                                {
                                    // An exception abandons the rest of that chain, including its
                                    // Solidify call, but the following child nodes are still
                                    // processed.
                                    try
                                    {
                                        string CargoString = null;
                                        // Points are read in order: the first becomes an output
                                        // attached to Ass, the last an input (anchored when it has
                                        // an anchor object, otherwise a free point), and each
                                        // middle point links to the id of the next.
                                        if (o.Name == "chain")
                                        {
                                            int Count = -1;
                                            int[] PointIDs = new int[o.ChildNodes.Count];
                                            foreach (XmlNode op in o.ChildNodes)
                                            {
                                                Count++;
                                                string Anchor = op.Attributes["anchor"].Value;
                                                GameObject Relso = null;
                                                int Anchorrer = -1;
                                                Vector3 p = new Vector3(0f, 0f, 0f);
                                                int PointID = int.Parse(op.Attributes["id"].Value);
                                                PointIDs[Count] = PointID;

                                                // Options come from the chain's first point, so
                                                // every point of a chain carries the same cargo
                                                // string.
                                                XmlNode Cargo = o.ChildNodes[0].Attributes.GetNamedItem("options");
                                                if (Cargo != null)
                                                {
                                                    CargoString = Cargo.Value;
                                                }

                                                // A blank anchor means pos is an absolute position;
                                                // an anchor "A:<id>" means pos is local to that
                                                // asset and is converted with TransformPoint; any
                                                // other anchor leaves p at zero.
                                                if (Anchor.Trim() == string.Empty)
                                                {
                                                    p = StrToVector(op.Attributes["pos"].Value);
                                                }
                                                else
                                                {
                                                    string[] AnchorDetails = Anchor.Split(':');
                                                    if (AnchorDetails[0] == "A")
                                                    {
                                                        GameObject GO = null;
                                                        Anchorrer = int.Parse(AnchorDetails[1]);
                                                        // An anchor naming the current asset reuses Ass;
                                                        // other IDs are looked up only in Created, not in
                                                        // IDMapping.
                                                        if (Anchorrer != ID)
                                                        {
                                                            foreach (ObjectIndex oi in Created)
                                                            {
                                                                if (oi.ID == Anchorrer)
                                                                {
                                                                    GO = oi.G;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            GO = Ass;
                                                        }
                                                        if (GO != null)
                                                        {
                                                            p = GO.transform.TransformPoint(StrToVector(op.Attributes["pos"].Value));
                                                        }
                                                        else
                                                        {
                                                            Debug.LogError("ERROR - Unable To Add Relative Chain Link - Parent Object ( " + AnchorDetails[1] + " ) Not Found");
                                                        }
                                                        Relso = GO;
                                                    }
                                                }

                                                // The first point's target is the second point's id;
                                                // a chain with a single point fails here and is
                                                // logged instead of added.
                                                if (Count == 0)
                                                {
                                                    try
                                                    {
                                                        int TID = int.Parse(o.ChildNodes[Count + 1].Attributes["id"].Value);
                                                        RPC.AddOutput(PointID, i.type, p, TID, Ass, CargoString);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Debug.LogError("Cound Not Add First Point - " + e.Message + " / " + e.StackTrace);
                                                        Debug.Log(o.InnerXml);
                                                    }
                                                }
                                                else if (Count == o.ChildNodes.Count - 1)
                                                {

                                                    // Relso is only set for "A:"-anchored points, so a
                                                    // freely positioned last point becomes a plain point
                                                    // with target 0.
                                                    if (Relso != null)
                                                    {
                                                        RPC.AddInput(PointID, i.type, p, Anchorrer, Relso, CargoString);
                                                    }
                                                    else
                                                    {
                                                        RPC.AddPoint(PointID, i.type, p, 0, CargoString);
                                                    }
                                                }
                                                else
                                                {
                                                    int TID = int.Parse(o.ChildNodes[Count + 1].Attributes["id"].Value);
                                                    RPC.AddPoint(PointID, i.type, p, TID, CargoString);
                                                }
                                            }

                                            // Solidify receives the point IDs in chain order once
                                            // every point has been added.
                                            RPC.Solidify(PointIDs, string.Empty);
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                        else
                        {
                            i.from = ID;
                            i.to = int.Parse(To.Value);
                            i.type = int.Parse(n.Attributes["rel"].Value);
                        }

                        // Every relationship element is recorded in Relations, whether or not its
                        // object was found.
                        Relations.Add(i);

                        if (Ass != null)
                        {
                            if (!AddIso)
                            {
                                // The relationship type is matched by ID against Relationships; an
                                // Energy type adds a ShowIsolation component named "Show Isolation
                                // Points".
                                foreach (RelationInfo r in Relationships)
                                {
                                    if (r.ID == i.type)
                                    {
                                        if (r.Energy)
                                        {
                                            ShowIsolation SI = Ass.AddComponent<ShowIsolation>();
                                            SI.Name = "Show Isolation Points";
                                            AddIso = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Each child of an <isolationpoint> element adds one IsolationPoint; its
                    // Relationship becomes the name of the type whose ID equals the child's text,
                    // or stays empty if the text is not an integer or matches none.
                    if (Ass != null && n.Name == "isolationpoint")
                    {
                        foreach (XmlNode xi in n.ChildNodes)
                        {
                            IsolationPoint p = Ass.AddComponent<IsolationPoint>();
                            p.Relationship = string.Empty;
                            try
                            {
                                int relID = int.Parse(xi.InnerText);
                                foreach (RelationInfo r in Relationships)
                                {
                                    if (r.ID == relID)
                                    {
                                        p.Relationship = r.Name;
                                        break;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }
        else
        {
            Debug.LogError("Failed To Get Data");
        }
        StartCoroutine(AddRelationships());
    }

    /// <summary>
    /// Checks G, then each direct child, then recurses into the children in order, so a direct
    /// child's MeshRenderer wins over a deeper one; returns null when the hierarchy has none.
    /// </summary>
    private MeshRenderer FindFirstRenderer(GameObject G)
    {
        MeshRenderer Found = G.GetComponent<MeshRenderer>();
        if (Found != null) return Found;
        for (int i = 0; i < G.transform.childCount; i++)
        {
            GameObject O = G.transform.GetChild(i).gameObject;
            Found = O.GetComponent<MeshRenderer>();
            if (Found != null) return Found;
        }
        for (int i = 0; i < G.transform.childCount; i++)
        {
            GameObject O = G.transform.GetChild(i).gameObject;
            MeshRenderer localFound = FindFirstRenderer(O);
            if (localFound != null) return localFound;
        }
        return null;
    }

    /// <summary>
    /// Calls ApplyGOValues on G itself with the asset's XML child nodes; the binding loop adds no
    /// IDs, so the property list passed is empty.
    /// </summary>
    private void BindLeftoverValuesToBase(GameObject G, ObjectDetail OD)
    {
        List<int> PropertyNames = new List<int>();
        foreach (BindingInstructions BI in ToBind)
        {
            if (BI.AssetID == OD.ID)
            {
                if (BI.BP != null)
                {
                    foreach (BindingProperty BP in BI.BP)
                    {
                    }
                }
            }
        }

        string Define = string.Empty;
        foreach (int id in PropertyNames)
        {
            Define += " - " + id;
        }

        ApplyGOValues(G, OD.Data.ChildNodes, OD.ID.ToString(), PropertyNames);
    }
    /// <summary>
    /// Like BindLeftoverValuesToBase but applies to the object found by FindFirstRenderer, passing
    /// the ARDIProperty of each BindingProperty for this asset ID; does nothing when no
    /// MeshRenderer exists.
    /// </summary>
    private void BindLeftoverValuesToFirstRenderer(GameObject G, ObjectDetail OD)
    {
        MeshRenderer MR = FindFirstRenderer(G);
        if (MR == null) return;
        List<int> PropertyNames = new List<int>();
        foreach (BindingInstructions BI in ToBind)
        {
            if (BI.AssetID == OD.ID)
            {
                if (BI.BP != null)
                {
                    foreach (BindingProperty BP in BI.BP)
                    {
                        PropertyNames.Add(BP.ARDIProperty);
                    }
                }
            }
        }

        string Define = string.Empty;
        foreach (int id in PropertyNames)
        {
            Define += " - " + id;
        }

        ApplyGOValues(MR.gameObject, OD.Data.ChildNodes, OD.ID.ToString(), PropertyNames);
    }
	
	/// <summary>
	/// Binds values to G, then gives it an Identity (reusing an existing one) carrying OD's ID,
	/// name and ERN, plus new FocusOn and ShowDashboard components whose ItemID is the raw id
	/// attribute; each call adds another FocusOn and ShowDashboard.
	/// </summary>
	private void PrepareOriginalProperties(GameObject G, ObjectDetail OD)
    {
        BindLeftoverValuesToBase(G, OD);

        Identity ID = G.GetComponent<Identity>();
        if (ID == null)
        {
            ID = G.AddComponent<Identity>();
        }
        string OLDName = ID.Name;

        ID.ARDIID = OD.ID;
        ID.Name = OD.Name;
        ID.TagName = OD.ERN;

        FocusOn FO = G.AddComponent<FocusOn>();
        FO.Name = "Focus";

        XmlNode Data = OD.Data;

        ShowDashboard SO = G.AddComponent<ShowDashboard>();
        SO.ItemID = Data.Attributes["id"].Value;
        SO.Name = "Show Dashboard";
    }
    /// <summary>
    /// Files G under its skin for LoadTextures, then either only binds leftover values, or resets
    /// G's interaction components and rebuilds its identity, focus, dashboard and values.
    /// </summary>
    private void CopyProperties(GameObject G, ObjectDetail OD)
    {
        XmlNode Data = OD.Data;
        TextureDetail TD = new TextureDetail();
        XmlNode ColourNode = Data.Attributes.GetNamedItem("colour");
        string value = "#FFFFFF";
        if (ColourNode != null)
        {
            value = ColourNode.Value;
        }
        // Colour defaults to white when the colour attribute is absent; the hex string is
        // upper-cased before HexToRGB.
        TD.Colour = HexToRGB(value.ToUpper());
        TD.Ob = G;
        int SkinID;
        try
        {
            // A missing or non-integer skin attribute files the object under skin 0, which
            // LoadTextures skips.
            SkinID = 0;
            try
            {
                SkinID = int.Parse(Data.Attributes["skin"].Value);
            }
            catch
            { }
            if (TextureList.ContainsKey(SkinID))
            {
                TextureList[SkinID].Add(TD);
            }
            else
            {
                TextureList.Add(SkinID, new List<TextureDetail>());
                TextureList[SkinID].Add(TD);
            }
        }
        catch
        { }

        bool ApplyValues = false;

        // If any binding for this asset copies identity from a different asset (BoundTo differs
        // from AssetID), only leftover values are bound and G's existing components are kept.
        foreach (BindingInstructions bi in ToBind)
        {
            if (bi.AssetID == OD.ID)
            {
                if (bi.CopyIdentity && bi.BoundTo != bi.AssetID)
                {
                    ApplyValues = true;
                    break;
                }
            }
        }

        if (ApplyValues)
        {
            BindLeftoverValuesToBase(G, OD);
            return;
        }

        // DestroyImmediate removes the old SharedVariable, Interaction, IsolationPoint and
        // NonReturnPoint components at once, so they are gone before the new values are applied in
        // this same frame.
        SharedVariable[] SVs = G.GetComponents<SharedVariable>();
        foreach (SharedVariable SV in SVs)
        {
            DestroyImmediate(SV);
        }
        Interaction[] Interactions = G.GetComponents<Interaction>();
        foreach (Interaction i in Interactions)
        {
            DestroyImmediate(i);
        }
        IsolationPoint[] Isolations = G.GetComponents<IsolationPoint>();
        foreach (IsolationPoint I in Isolations)
        {
            DestroyImmediate(I);
        }
        NonReturnPoint[] NonReturns = G.GetComponents<NonReturnPoint>();
        foreach (NonReturnPoint NR in NonReturns)
        {
            DestroyImmediate(NR);
        }

        // RingThing is cleared rather than destroyed.
        RingThing IO = G.GetComponent<RingThing>();
        if (IO != null)
        {
            IO.Clear();
        }

        Identity ID = G.GetComponent<Identity>();
        if (ID == null)
        {
            ID = G.AddComponent<Identity>();
        }
        string OLDName = ID.Name;

        ID.ARDIID = OD.ID;
        ID.Name = OD.Name;
        ID.TagName = OD.ERN;

        FocusOn FO = G.AddComponent<FocusOn>();
        FO.Name = "Focus";

        ShowDashboard SO = G.AddComponent<ShowDashboard>();
        SO.ItemID = Data.Attributes["id"].Value;
        SO.Name = "Show Dashboard";

        // Values go onto G with a null property list, unlike the bind helpers, which pass a list.
        ApplyGOValues(G, Data.ChildNodes, Data.Attributes["id"].Value, null);
    }
}
