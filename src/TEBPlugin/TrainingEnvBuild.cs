/*
 * Loads remote textures, relationship chains and tags over HTTP for objects already listed in
 * Created, and rebuilds single assets in place. LoadTextures applies colours at once and starts
 * one download coroutine per texture path and per non-zero skin id. UpdateInPlace runs rebuilds
 * one at a time through UpdateQueue, guarded by the Updating flag. FetchRelationships parses the
 * relationship XML, matches asset ids against Created, and feeds chain points into
 * RelationshipPathCollection before starting AddRelationships. LoadTags attaches Tagged and
 * DependentVariable components. All of these share the collections Created, TextureList,
 * SimpleTextures, ToBind and Relations, plus the Reloaded flag.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml;
using UnityEngine;

public partial class TrainingEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Downloads the image at Path on ServerName and sets it as _MainTex on every renderer under
    /// each object in G. If the request reports an error, nothing is applied and nothing is logged.
    /// </summary>
    private IEnumerator LoadBoardTexture(GameObject[] G, string Path)
    {
        Debug.Log("Loading Simple Object Texture: http://" + ServerName + "/" + Path);

        WWW www = new WWW("http://" + ServerName + "/" + Path);
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            var targetTexture = www.texture;
            // Compress(true) compresses the downloaded texture in place at high quality. One
            // texture object is then shared by every renderer assigned below.
            targetTexture.Compress(true);

            foreach (GameObject g in G)
            {
                Renderer[] MR = g.GetComponentsInChildren<Renderer>();

                foreach (Renderer r in MR)
                {
                    // Renderers on layer 14 are skipped, so their materials keep their existing
                    // texture.
                    if (r.gameObject.layer == 14)
                        continue;
                    // Renderer.material gives each renderer its own material instance, so other
                    // renderers that share the original material are not changed.
                    r.material.SetTexture("_MainTex", targetTexture);
                }
            }
        }
    }

    /// <summary>
    /// para must be { int skin id, List&lt;TextureDetail&gt; } in that order, as LoadTextures
    /// builds it. A different layout throws an InvalidCastException before any request is made.
    /// </summary>
    private IEnumerator RequestSkinSurface(object[] para)
    {
        var ID = (int)para[0];
        var G = (List<TextureDetail>)para[1];

        Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/surface/" + ID + ".png");

        // The file name comes from the skin id alone; for example, id 7 requests
        // /media/models/skins/surface/7.png.
        WWW www = new WWW("http://" + ServerName + "/media/models/skins/surface/" + ID + ".png");
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            var targetTexture = www.texture;
            targetTexture.Compress(true);

            // Any exception while assigning textures ends the loop silently, so objects later in
            // the list get no surface texture.
            try
            {
                foreach (TextureDetail g in G)
                {
                    Renderer[] MR = g.Ob.GetComponentsInChildren<Renderer>();

                    foreach (Renderer r in MR)
                    {
                        if (r.gameObject.layer == 14)
                            continue;
                        r.material.SetTexture("_Surfacing", targetTexture);
                    }
                }
            }
            catch
            {

            }
        }
    }
    /// <summary>
    /// Called after the build collections are filled. The downloads it starts finish in later
    /// frames, so textures appear after this method returns.
    /// </summary>
    private void LoadTextures()
    {
        Debug.Log("Loading Textures for Objects");

        foreach (KeyValuePair<string, List<GameObject>> de in SimpleTextures)
        {
            // ToArray takes a snapshot, so later changes to the list do not reach the running
            // download.
            StartCoroutine(LoadBoardTexture(de.Value.ToArray(), de.Key));
        }

        foreach (KeyValuePair<int, List<TextureDetail>> de in TextureList)
        {
            // Key 0 is where CopyProperties files objects with no usable skin attribute, so those
            // objects get neither a colour nor a skin download here.
            if (de.Key == 0)
                continue;

            try
            {
                foreach (TextureDetail g in de.Value)
                {
                    Renderer[] MR = g.Ob.GetComponentsInChildren<Renderer>();

                    foreach (Renderer r in MR)
                    {
                        // HasProperty checks keep shaders without these properties untouched; both
                        // properties receive the same colour.
                        if (r.material.HasProperty("_Colour"))
                            r.material.SetColor("_Colour", g.Colour);

                        if (r.material.HasProperty("_Paint"))
                            r.material.SetColor("_Paint", g.Colour);
                    }

                }

                // The diffuse and surface downloads get the same id and the same list object, and
                // may finish in either order. Clearing TextureList later removes only the
                // dictionary entry, not the list these coroutines hold.
                StartCoroutine(RequestSkinDiffuse(new object[] { de.Key, de.Value }));

                StartCoroutine(RequestSkinSurface(new object[] { de.Key, de.Value }));
            }
            catch
            {
                // This catch covers the colour loop above; one failing skin group is logged and
                // the remaining groups still load.
                Debug.Log("Unable To Load Texture for Item");
            }
        }
    }

    /// <summary>
    /// Linear scan of Created that returns the first matching object, or null when the id is
    /// absent.
    /// </summary>
    public GameObject GetObjectForID(int ID)
    {
        foreach (ObjectIndex OI in Created)
            if (OI.ID == ID)
                return OI.G;
        return null;
    }

    /// <summary>
    /// Matches by GameObject name. With duplicate names the earliest entry in Created wins, and -1
    /// means no match.
    /// </summary>
    public int GetIDForName(string Name)
    {
        foreach (ObjectIndex OI in Created)
            if (OI.G.name == Name)
                return OI.ID;
        return -1;
    }

    /// <summary>
    /// Works through UpdateQueue until it is empty, taking the oldest item each pass. Requests
    /// added by UpdateInPlace while this coroutine waits are handled in arrival order in the same
    /// run.
    /// </summary>
    private IEnumerator UpdateAssetInPlace(GameObject G, int AssetID)
    {
        // While this is true, UpdateInPlace queues new requests instead of starting a second
        // coroutine.
        Updating = true;
        // The starting request is queued too, so the loop treats it like any other; it is removed
        // at the end of its own pass.
        UpdateQueue.Add(new UpdateQueueItem(AssetID, G));

        while (UpdateQueue.Count > 0)
        {
            UpdateQueueItem NextUpdate = UpdateQueue[0];
            AssetID = NextUpdate.AssetID;
            G = NextUpdate.Asset;

            Debug.LogWarning("Updating Asset " + AssetID + " In Place!");
            Reloaded = true;

            var BackupRels = new List<BURel>();

            // A null G yields no relationships and skips the destroy step, but the asset is still
            // fetched and built by id.
            RelatedTo[] Relationships = G != null ? G.GetComponents<RelatedTo>() : new RelatedTo[0];
            foreach (RelatedTo RT in Relationships)
            {
                var BUR = new BURel();
                BUR.Obj = RT.Target;
                BUR.Name = RT.Relationship;
                BUR.Upstream = !RT.Forwards;

                GameObject BackRef = RT.Target;
                // Removes RelatedTo components on each target that point back at G, so no target
                // keeps a link to the object about to be destroyed.
                RelatedTo[] BOsRelationships = BackRef.GetComponents<RelatedTo>();
                foreach (RelatedTo BUrT in BOsRelationships)
                    if (BUrT.Target == G)
                        Destroy(BUrT);

                BackupRels.Add(BUR);
            }

            if (G != null)
            {
                Debug.LogWarning("Destroy Existing Item");
                // Destroy is deferred by Unity to the end of the frame; the Created entry is
                // removed immediately below. If several entries hold G, the last one found is
                // removed.
                Destroy(G);

                ObjectIndex Index = null;
                foreach (ObjectIndex OI in Created)
                {
                    if (OI.G == G)
                        Index = OI;
                }

                if (Index != null)
                    Created.Remove(Index);
            }

            GameObject GO = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Destroy(GO);

            // Yielding a frame lets the deferred Destroy calls above take effect before the
            // rebuild starts.
            yield return true;

            WWW www = new WWW("http://" + ServerName + "/api/getvedetail?rels=no&val=yes&onlyid=" + AssetID + "&inenv=" + EnvironmentAsset);
            yield return www;

            // The shared build collections are emptied so construction fills them with this asset
            // only. LoadTextures at the end of the pass then touches only the rebuilt objects.
            Behaviours.Clear();
            CachedModels.Clear();
            ObjectsPresent.Clear();
            ToBind.Clear();
            SimpleTextures.Clear();
            TextureList.Clear();

            InPlaceLoading = AssetID;

            int px = www.text.IndexOf("<asset ");
            // Only a response containing an "<asset " element is rebuilt. Otherwise the item is
            // dropped from the queue, and the old object has already been destroyed.
            if (px != -1)
            {
                StartConstruction(www.text);

                if (ObjectsPresent != null && ObjectsPresent.Count > 0)
                {
                    // Waits one frame at a time until GetObjectModel changes the size of Created,
                    // which signals that the model has been added.
                    int CreatedPoints = Created.Count;

                    GetObjectModel(ObjectsPresent[0]);
                    while (CreatedPoints == Created.Count)
                        yield return true;
                }

                // Takes the newest entry in Created to be the rebuilt object.
                GameObject NewCreation = Created[Created.Count - 1].G;
                ApplyBehaviours();

                Relations.Clear();
                // Reloaded being true makes LoadRelationships and FetchRelationships skip their
                // status messages on later calls.
                Reloaded = true;
                NewCreation.SetActive(true);

                Debug.LogWarning("Updating In-Place Asset...");
                InteractionSystem Sys = DataCore.GetCore().GetComponent<InteractionSystem>();
                if (Sys != null)
                    Sys.UpdateList();

                DataCore.GetCore().GetComponent<DisplayModeBase>().ReloadObjectList();

                SearchIndex.Refresh();

                // Swaps y and z before conversion; for example, a position of (1, 2, 3) becomes
                // (1, 3, 2), and ARDIToUnity then gives the final position.
                Vector3 UnInverted = new Vector3(NewCreation.transform.position.x, NewCreation.transform.position.z, NewCreation.transform.position.y);
                Vector3 IdealPos = EnvironmentConstraints.ARDIToUnity(UnInverted);

                NewCreation.transform.position = IdealPos;

                LoadTextures();
                Debug.Log("Placement Complete");
            }

            // Removal happens only after the pass, so UpdateQueue[0] stays the item being worked
            // on throughout.
            UpdateQueue.RemoveAt(0);
        }

        Updating = false;
    }

    /// <summary>
    /// Public entry for in-place rebuilds. Only one UpdateAssetInPlace coroutine runs at a time;
    /// later calls just append to the queue it drains.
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

    /// <summary>
    /// Picks a child of To to attach a relationship end. Type is the first word of the
    /// relationship, upper-cased; for example, "Steam Line" gives "STEAM". Each child name is split
    /// into words, and direction words mark it as input (Condition 1) or output (Condition -1); the
    /// last such word wins. The method returns the first allowed child whose name contains Type,
    /// otherwise the last allowed child, otherwise To itself. Example: forwards, children "STEAM
    /// OUTLET" and "STEAM INLET": the first is output and rejected, so the second is returned.
    /// </summary>
    private GameObject GetAnchor(GameObject To, bool Forwards, string Relationship)
    {
        string Type = Relationship.ToUpper().Split(' ')[0];

        GameObject BackupGo = To;

        for (int a = 0; a < To.transform.childCount; a++)
        {
            string Name = To.transform.GetChild(a).name.ToUpper();
            string[] Segs = Name.Split(' ');

            int Condition = 0;
            foreach (string S in Segs)
            {
                if (S == null)
                    continue;

                // The direction-word table is built on first use and kept in the
                // AnchorDirectionWords field for every later call.
                if (AnchorDirectionWords == null)
                {
                    AnchorDirectionWords = new Dictionary<string, int>(11)
                    {
                      { "IN",      0 },
                      { "INLET",   0 },
                      { "ENTRY",   0 },
                      { "SOURCE",  0 },
                      { "SUPPLY",  0 },
                      { "INPUT",   0 },

                      { "OUT",     1 },
                      { "OUTLET",  1 },
                      { "EXIT",    1 },
                      { "OUTPUT",  1 },
                      { "REGULATED", 1 },
                    };
                }

                int _res;
                if (AnchorDirectionWords.TryGetValue(S, out _res))
                {
                    switch(_res)
                    {
                        case 0:
                            Condition = 1;
                            break;

                        case 1:
                            Condition = -1;
                            break;
                    }
                }
            }

            // IndexOf is a substring test, so Type can match part of a longer word in the child
            // name.
            if (Name.IndexOf(Type) != -1)
            {
                // Forwards ends accept children not marked as output, and backwards ends accept
                // children not marked as input; unmarked children pass either way.
                if ((Forwards && Condition != -1) || (!Forwards && Condition != 1))
                    return To.transform.GetChild(a).gameObject;
            }

            // Remembers the last allowed child as the fallback, even when its name lacks Type.
            if ((Forwards && Condition != -1) || (!Forwards && Condition != 1))
                BackupGo = To.transform.GetChild(a).gameObject;
        }
        return BackupGo;
    }

    /// <summary>
    /// An ardiid of 0 stands for the whole environment, using EnvironmentAsset.
    /// </summary>
    private void LoadRelationships(int ardiid = 0)
    {
        if (ardiid == 0)
            ardiid = EnvironmentAsset;

        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Connecting Assets");
            VEText.text = "Connecting Assets";
        }

        Debug.Log("Loading All Relationships...");
        StartCoroutine(FetchRelationships(ardiid));
    }

    /// <summary>
    /// Fetches the relationships for ardiid and builds pipe chains and isolation components on
    /// matching objects. It starts AddRelationships whether the request succeeds, fails, or returns
    /// XML that cannot be parsed.
    /// </summary>
    private IEnumerator FetchRelationships(int ardiid)
    {
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Connecting Assets");
            VEText.text = "Connecting Assets";
        }
        string URL = "http://" + ServerName + "/api/getverelationships?id=" + ardiid;
        // Any id other than the environment asset is requested with individual=true.
        if (ardiid != EnvironmentAsset)
            URL += "&individual=true";

        Debug.Log("Querying... " + URL);
        WWW www = new WWW(URL);
        yield return www;

        RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        // The collection is created on DataCore when missing, and PipeMaterial is set only in that
        // case.
        if (RPC == null)
        {
            RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
            RPC.PipeMaterial = DrawnIn;
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Failed To Get Data");
        }
        else
        {
            var tDoc = new XmlDocument();
            // A null XmlResolver stops XmlDocument from resolving external DTDs or entities while
            // parsing the feed.
            tDoc.XmlResolver = null;
            try
            {
                tDoc.LoadXml(www.text);
            }
            catch
            {
                Debug.LogError("Failed To Read XML Feed: " + www.text);
                // On unreadable XML the relationship step still runs, then this coroutine ends.
                StartCoroutine(AddRelationships());
                yield break;
            }

            XmlNodeList tNodes = tDoc.GetElementsByTagName("asset");
            foreach (XmlNode Node in tNodes)
            {
                GameObject node_model = null;
                int ID = int.Parse(Node.Attributes["id"].Value.ToString());

                foreach (ObjectIndex i in Created)
                {
                    if (i.ID == ID)
                    {
                        node_model = i.G;
                        break;
                    }
                }

                // Assets not built in this scene are skipped, including their chains and isolation
                // points.
                if (node_model == null)
                    continue;

                // Ensures at most one ShowIsolation component is added per asset while processing
                // this response.
                bool EnergySet = false;
                foreach (XmlNode n in Node.ChildNodes)
                {
                    if (n.Name == "relationship")
                    {
                        RelInfo RI = new RelInfo();
                        XmlAttribute _to = n.Attributes["to"];
                        // Only entries without a "to" attribute are filled in, with from taken
                        // from the XML and to set to this asset. Entries that do have "to" are
                        // still added to Relations, but with their fields left unset.
                        if (_to == null)
                        {
                            RI.from = int.Parse(n.Attributes["from"].Value);
                            RI.to = ID;
                            RI.type = int.Parse(n.Attributes["rel"].Value);

                            if (n.ChildNodes.Count > 0)
                            {
                                foreach(XmlNode N in n.ChildNodes)
                                {
                                    try
                                    {
                                        if (N.Name == "chain")
                                        {
                                            // Processed starts at -1 and is incremented first, so
                                            // the first link gets index 0.
                                            int Processed = -1;
                                            int[] IDs = new int[N.ChildNodes.Count];
                                            foreach(XmlNode NN in N.ChildNodes)
                                            {
                                                Processed++;
                                                string Anchor = NN.Attributes["anchor"].Value;
                                                GameObject Parent = null;
                                                int ParentID = -1;
                                                Vector3 Pos = new Vector3(0, 0, 0);
                                                int PID = int.Parse(NN.Attributes["id"].Value.ToString());
                                                IDs[Processed] = PID;

                                                string opt = null;
                                                // Options are always read from the chain's first
                                                // link, so every link in the chain uses those
                                                // options.
                                                XmlNode optN = N.ChildNodes[0].Attributes.GetNamedItem("options");
                                                if (optN != null)
                                                {
                                                    opt = optN.Value;
                                                }

                                                // An empty anchor uses "pos" unchanged as the point
                                                // position.
                                                if (Anchor.Trim() == string.Empty)
                                                {
                                                    Pos = StrToVector(NN.Attributes["pos"].Value);
                                                }
                                                else
                                                {
                                                    // An anchor of the form "A:<id>" treats "pos" as
                                                    // local to that asset and converts it to world
                                                    // space. Other prefixes leave Pos at zero with no
                                                    // parent.
                                                    string[] Anchors = Anchor.Split(':');
                                                    if (Anchors[0] == "A")
                                                    {
                                                        GameObject pParent = null;
                                                        ParentID = int.Parse(Anchors[1]);
                                                        if (ParentID != ID)
                                                        {
                                                            foreach (ObjectIndex i in Created)
                                                            {
                                                                if (i.ID == ParentID)
                                                                {
                                                                    pParent = i.G;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        else
                                                            pParent = node_model;

                                                        if (pParent != null)
                                                        {
                                                            Pos = pParent.transform.TransformPoint(StrToVector(NN.Attributes["pos"].Value));
                                                        }
                                                        else
                                                            Debug.LogError("ERROR - Unable To Add Relative Chain Link - Parent Object ( " + Anchors[1] + " ) Not Found");

                                                        Parent = pParent;
                                                    }
                                                }
                                                // Worked example for links with ids 10, 11 and 12:
                                                // link 10 goes to AddOutput with next 11, link 11
                                                // goes to AddPoint with next 12, and link 12 goes to
                                                // AddInput, or to AddPoint with next 0 when
                                                // unanchored; then Solidify receives [10, 11, 12]. A
                                                // one-link chain has no next node, so the
                                                // first-point call fails and is logged.
                                                if (Processed == 0)
                                                {
                                                    try
                                                    {
                                                        int ID_Next = int.Parse(N.ChildNodes[Processed + 1].Attributes["id"].Value.ToString());
                                                        RPC.AddOutput(PID, RI.type, Pos, ID_Next, node_model, opt);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Debug.LogError("Cound Not Add First Point - " + ex.Message + " / " + ex.StackTrace);
                                                        Debug.Log(N.InnerXml);
                                                    }
                                                }
                                                else
                                                {
                                                    // The last link ends at its anchor asset through
                                                    // AddInput when it has one, or is a free point with
                                                    // next id 0.
                                                    if (Processed == N.ChildNodes.Count - 1)
                                                    {
                                                        if (Parent != null)
                                                        {
                                                            RPC.AddInput(PID, RI.type, Pos, ParentID, Parent, opt);
                                                        }
                                                        else
                                                        {
                                                            RPC.AddPoint(PID, RI.type, Pos, 0, opt);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        int ID_Next = int.Parse(N.ChildNodes[Processed + 1].Attributes["id"].Value.ToString());
                                                        RPC.AddPoint(PID, RI.type, Pos, ID_Next, opt);
                                                    }
                                                }
                                            }

                                            // Runs once per chain, after all links are added, with
                                            // the ids in document order.
                                            RPC.Solidify(IDs, string.Empty);
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }

                        Relations.Add(RI);
                        if (!EnergySet)
                        {
                            // The first relationship whose type is flagged Energy in Relationships
                            // adds the ShowIsolation action to this asset.
                            foreach (RelationInfo RIE in Relationships)
                            {
                                if (RIE.ID == RI.type && RIE.Energy)
                                {
                                    ShowIsolation SIE = node_model.AddComponent<ShowIsolation>();
                                    SIE.Name = "Show Isolation Points";
                                    EnergySet = true;
                                }
                            }
                        }
                    }

                    if (n.Name == "isolationpoint")
                    {
                        foreach (XmlNode on in n.ChildNodes)
                        {
                            // Each child adds one IsolationPoint. Its Relationship stays empty
                            // when the inner text is not an integer or matches no RelationInfo id.
                            IsolationPoint IP = node_model.AddComponent<IsolationPoint>();
                            IP.Relationship = string.Empty;
                            try
                            {
                                int rel = int.Parse(on.InnerText);
                                foreach (RelationInfo RIE in Relationships)
                                {
                                    if (RIE.ID == rel)
                                    {
                                        IP.Relationship = RIE.Name;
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
        StartCoroutine(AddRelationships());
    }

    /// <summary>
    /// Search order is the object itself, then all direct children, then each child's subtree in
    /// turn. A direct child's renderer therefore beats a grandchild's, even when the grandchild
    /// sits under an earlier child.
    /// </summary>
    MeshRenderer FindFirstRenderer(GameObject G)
    {
        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        if (MR != null)
            return MR;

        for (int a = 0; a < G.transform.childCount; a++)
        {
            GameObject GO = G.transform.GetChild(a).gameObject;
            MR = GO.GetComponent<MeshRenderer>();
            if (MR != null)
                return MR;
        }

        for (int a = 0; a < G.transform.childCount; a++)
        {
            GameObject GO = G.transform.GetChild(a).gameObject;
            MeshRenderer _x = FindFirstRenderer(GO);
            if (_x != null)
                return _x;
        }

        return null;
    }

    /// <summary>
    /// Collects the ARDIProperty ids from every binding instruction for this asset, duplicates
    /// included, and passes them to ApplyGOValues with the asset's XML children, applied on G
    /// itself.
    /// </summary>
    void BindLeftoverValuesToBase(GameObject G, ObjectDetail OD)
    {
        var Props = new List<int>();
        foreach (BindingInstructions BI in ToBind)
        {
            if (BI.AssetID == OD.ID)
            {
                if (BI.BP != null)
                {
                    foreach (BindingProperty BP in BI.BP)
                        Props.Add(BP.ARDIProperty);
                }
            }
        }

        ApplyGOValues(G, OD.Data.ChildNodes, OD.ID.ToString(), Props);
    }

    /// <summary>
    /// Same collection as BindLeftoverValuesToBase, but values go to the first MeshRenderer's
    /// object; when no renderer exists, nothing is applied.
    /// </summary>
    void BindLeftoverValuesToFirstRenderer(GameObject G, ObjectDetail OD)
    {
        MeshRenderer MR = FindFirstRenderer(G);
        if (MR == null)
            return;

        var Props = new List<int>();
        foreach (BindingInstructions BI in ToBind)
        {
            if (BI.AssetID == OD.ID)
            {
                if (BI.BP != null)
                {
                    foreach (BindingProperty BP in BI.BP)
                        Props.Add(BP.ARDIProperty);
                }

            }
        }

        ApplyGOValues(MR.gameObject, OD.Data.ChildNodes, OD.ID.ToString(), Props);
    }

    /// <summary>
    /// Ensures a single Identity component, but FocusOn and ShowDashboard are added on every call,
    /// so repeated calls stack extra components.
    /// </summary>
    void PrepareOriginalProperties(GameObject G, ObjectDetail OD)
    {
        BindLeftoverValuesToBase(G, OD);

        Identity GOID = G.GetComponent<Identity>();
        if (GOID == null)
            GOID = G.AddComponent<Identity>();

        GOID.ARDIID = OD.ID;
        GOID.Name = OD.Name;
        GOID.TagName = OD.ERN;

        FocusOn FO = G.AddComponent<FocusOn>();
        FO.Name = "Focus";

        XmlNode N = OD.Data;
        ShowDashboard DBD = G.AddComponent<ShowDashboard>();
        DBD.ItemID = N.Attributes["id"].Value;
        DBD.Name = "Show Dashboard";
    }

    /// <summary>
    /// Files G under its skin id for LoadTextures, then sets G up from the asset XML. A binding
    /// instruction with CopyIdentity whose BoundTo differs from the asset only gets values bound,
    /// and the method returns. Otherwise it strips the existing variable, interaction and isolation
    /// components and re-adds identity, focus and dashboard before applying values.
    /// </summary>
    void CopyProperties(GameObject G, ObjectDetail OD)
    {
        XmlNode N = OD.Data;

        TextureDetail TD = new TextureDetail();

        XmlNode ColourDef = N.Attributes.GetNamedItem("colour");
        string Colour = "#FFFFFF";
        if (ColourDef != null)
            Colour = ColourDef.Value;

        // The colour defaults to white when the attribute is absent and is upper-cased first; for
        // example, "#ff8800" becomes "#FF8800".
        TD.Colour = HexToRGB(Colour.ToUpper());
        TD.Ob = G;

        int Skin;
        try
        {
            Skin = 0;
            try
            {
                // A missing or non-numeric skin leaves Skin at 0, so the object lands in the group
                // LoadTextures skips.
                Skin = int.Parse(N.Attributes["skin"].Value);
            }
            catch { }
            if (TextureList.ContainsKey(Skin))
            {
                TextureList[Skin].Add(TD);
            }
            else
            {
                TextureList.Add(Skin, new List<TextureDetail>());
                TextureList[Skin].Add(TD);
            }
        }
        catch { }


        bool TemplateBoundTo = false;
        foreach (BindingInstructions _BI in ToBind)
        {
            if (_BI.AssetID == OD.ID)
            {
                if (_BI.CopyIdentity && _BI.BoundTo != _BI.AssetID)
                {
                    TemplateBoundTo = true;
                    break;
                }
            }
        }

        if (TemplateBoundTo)
        {
            BindLeftoverValuesToBase(G, OD);
            return;
        }

        SharedVariable[] SVs = G.GetComponents<SharedVariable>();
        foreach (SharedVariable SV in SVs)
        {
            // DestroyImmediate removes shared variables at once, so GetComponents calls later in
            // this frame no longer return them. The other components use Destroy and remain until
            // the end of the frame.
            DestroyImmediate(SV);
        }
        Interaction[] Ints = G.GetComponents<Interaction>();
        foreach (Interaction i in Ints)
        {
            Destroy(i);
        }

        IsolationPoint[] IP = G.GetComponents<IsolationPoint>();
        foreach (IsolationPoint P in IP)
        {
            Destroy(P);
        }

        NonReturnPoint[] NRP = G.GetComponents<NonReturnPoint>();
        foreach (NonReturnPoint P in NRP)
        {
            Destroy(P);
        }

        RingThing RG = G.GetComponent<RingThing>();
        if (RG != null)
            RG.Clear();

        Identity GOID = G.GetComponent<Identity>();
        if (GOID == null)
            GOID = G.AddComponent<Identity>();

        GOID.ARDIID = OD.ID;
        GOID.Name = OD.Name;
        GOID.TagName = OD.ERN;

        FocusOn FO = G.AddComponent<FocusOn>();
        FO.Name = "Focus";

        ShowDashboard DBD = G.AddComponent<ShowDashboard>();
        DBD.ItemID = N.Attributes["id"].Value;
        DBD.Name = "Show Dashboard";

        ApplyGOValues(G, N.ChildNodes, N.Attributes["id"].Value, null);
    }

    /// <summary>
    /// Fills unset display-mode ranges from IncomingRange, then downloads the environment's tags
    /// and references. Tag names are appended to Tagged components, each reference becomes a
    /// DependentVariable copying limits from the referenced SharedVariable, and the search index is
    /// reloaded at the end, even on request failure.
    /// </summary>
    private IEnumerator LoadTags()
    {
        var DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        foreach (DisplayModeInfo DMI in DMB.DisplayModes)
        {
            foreach (KeyValuePair<string, Vector2> KP in IncomingRange)
            {
                if (DMI.Name == KP.Key)
                {
                    // A default range with equal x and y, such as (0, 0), counts as unset and
                    // takes the incoming range.
                    if (DMI.DefaultRange.x == DMI.DefaultRange.y)
                        DMI.DefaultRange = KP.Value;
                }
            }
        }

        WWW www = new WWW("http://" + ServerName + "/api/getenvtags?id=" + EnvironmentAsset);
        yield return www;

        RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        if (RPC == null)
        {
            RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Failed To Get Data");
        }
        else
        {
            var tDoc = new XmlDocument();
            tDoc.XmlResolver = null;
            tDoc.LoadXml(www.text);

            XmlNodeList tNodes = tDoc.GetElementsByTagName("tag");
            foreach (XmlNode Tag in tNodes)
            {
                int Asset = int.Parse(Tag.Attributes["asset"].Value);
                GameObject Model = null;
                foreach (ObjectIndex i in Created)
                {
                    if (i.ID == Asset)
                    {
                        Model = i.G;
                        break;
                    }
                }
                if (Model != null)
                {
                    Tagged GOTag = Model.GetComponent<Tagged>();
                    if (GOTag == null)
                    {
                        GOTag = Model.AddComponent<Tagged>();
                        GOTag.Tags = new string[1];
                        GOTag.Tags[0] = Tag.Attributes["name"].Value.ToString();
                    }
                    else
                    {
                        // The tag array grows by one per tag; for example, ["A"] plus tag "B"
                        // becomes ["A", "B"].
                        string[] Tags = new string[GOTag.Tags.Length + 1];
                        for (int i = 0; i < GOTag.Tags.Length; i++)
                            Tags[i] = GOTag.Tags[i];
                        Tags[GOTag.Tags.Length] = Tag.Attributes["name"].Value.ToString();

                        GOTag.Tags = Tags;
                    }
                }
            }


            ARDIServer Svr = DataCore.GetCore().GetComponent<ARDIServer>();

            tNodes = tDoc.GetElementsByTagName("ref");
            foreach (XmlNode Ref in tNodes)
            {
                int Asset = int.Parse(Ref.Attributes["asset"].Value);
                GameObject Model = null;
                foreach (ObjectIndex i in Created)
                {
                    if (i.ID == Asset)
                    {
                        Model = i.G;
                        break;
                    }
                }

                int ChildAsset = int.Parse(Ref.Attributes["childasset"].Value);
                GameObject ChildModel = null;
                foreach (ObjectIndex i in Created)
                {
                    if (i.ID == ChildAsset)
                    {
                        ChildModel = i.G;
                        break;
                    }
                }

                // A reference whose child asset is not in Created is skipped with a warning.
                if (ChildModel == null)
                {
                    Debug.LogWarning("Unable to locate referenced asset!");
                    continue;
                }

                SharedVariable Var = null;
                // The property named in the reference is looked up on the server component, and
                // its Name is matched against SharedVariable names.
                ARDIServer.Prop P = Svr.GetPropertyFromName(Ref.Attributes["property"].Value);

                SharedVariable[] SVs = ChildModel.GetComponents<SharedVariable>();
                foreach (SharedVariable SV in SVs)
                {
                    if (SV.Name == P.Name)
                    {
                        Var = SV;
                        break;
                    }
                }
                if (Var == null)
                {
                    // Falls back to child objects when the child asset itself has no match;
                    // GetComponentsInChildren also checks the object itself again.
                    SVs = ChildModel.GetComponentsInChildren<SharedVariable>();
                    foreach (SharedVariable SV in SVs)
                    {
                        if (SV.Name == P.Name)
                        {
                            Var = SV;
                            break;
                        }
                    }
                }

                if (Var == null)
                {
                    Debug.LogWarning("Located Asset, But Could Not Find Property " + P.Name + " on " + ChildModel.name);
                    continue;
                }

                // When the owning asset is not in Created, nothing is added and no warning is
                // logged.
                if (Model != null)
                {
                    DependentVariable DV = Model.AddComponent<DependentVariable>();
                    DV.Name = Ref.Attributes["name"].Value.ToString();
                    // Parent is written as "<child object name>.<variable name>", for example
                    // "Pump1.Pressure".
                    DV.Parent = ChildModel.name + "." + Var.Name;
                    DV.Minimum = Var.Minimum;
                    DV.Maximum = Var.Maximum;
                    DV.Format = Var.Format;
                }
            }
        }

        SearchIndex IS = DataCore.GetCore().GetComponent<SearchIndex>();
        if (IS != null)
            IS.Reload();
    }
}
