/*
 * Builds the scene from an XML description of a site. StartConstruction parses the document into
 * shared lists: a placeholder cube per placed asset in ObjectsPresent, binding rules in ToBind,
 * bound-property details in Assets, and behaviours in Behaviours. GetObjectModel and
 * RequestObjectModel later swap each placeholder for its model, caching models by model id and
 * copying a fetched model to every other asset that uses it. The environment loaders turn
 * downloaded level files into GameObjects that FinishEnvironmentPart registers. CorrectPlacement
 * then runs once to fill the site extents, convert root asset positions and size the camera and
 * light. ReloadAround clears all of that shared state and loads the scene again, so the next
 * construction starts from empty lists.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

// OptimisedEnvBuild and TrainingEnvBuild are two forks of one builder with the same fields: the
// members below are declared only in the TrainingEnvBuild fork and are the same code here.
public partial class OptimisedEnvBuild : MonoBehaviour
{
    // decompiler switch caches
    private static Dictionary<string, int> MobileBehaviourNames, AnchorDirectionWords;

    // DynamicEnvBuild's name for GetObjectForID
    public GameObject GetObjectByARDIID(int id) { return GetObjectForID(id); }

    /// <summary>
    /// Only the current time is stored; code that reads VEFade measures the fade from this moment.
    /// </summary>
    void FadeVEUI()
    {
        VEFade = Time.time;
    }

    /// <summary>
    /// Delegates to the TrainingEnvBuild static, so both builders measure renderer bounds the same
    /// way.
    /// </summary>
    public static Bounds GetRendererBoundsFor(GameObject G) { return TrainingEnvBuild.GetRendererBoundsFor(G); }

    /// <summary>
    /// Parsing of vector text is left entirely to DynamicEnvBuild.StrToVector.
    /// </summary>
    Vector3 StrToVector(string S) { return DynamicEnvBuild.StrToVector(S); }

    // from data/Upload/Assets/Scripts/_Environment/Synthetic/TrainingEnvBuild.cs:13
    private void LoadEnvironmentList()
    {
        // The level selector is only shown when there are at least two environment objects; with
        // zero or one, the dropdown is switched off instead.
        if(EnvironmentObjects.Count > 1)
        {	// More Than One Environment
            // LevelUI must sit on LevelControl, or the QuickHide calls below throw.
            LevelUI LI = LevelControl.GetComponent<LevelUI>();
            
            // Each name in HiddenLevels is hidden before the level UI is made active, so those
            // levels never show in the opened list.
            foreach(string S in HiddenLevels)
            {
                LI.QuickHide(S);
            }
            
            LI.gameObject.SetActive(true);
        }
        else
        {	// Disable Dropdown
            // Only LevelControl's first child, the dropdown, is deactivated; LevelControl itself
            // keeps its current active state.
            LevelControl.transform.GetChild(0).gameObject.SetActive(false);
        }
    }

    // from data/Upload/Assets/Scripts/_Environment/Synthetic/TrainingEnvBuild.cs:76
    public void ReloadAround(string AssetID, string Name)
    {
        StopAllCoroutines();    // loads still under way belong to the environment being left
        enabled = true;         // and with them the alerts load that turns Update back on once relationships are added
        // Reload the Environment
        if (AssetID == string.Empty)
        {
            // An empty AssetID means the whole site: -1 marks "no focus asset", and the dynamic
            // server source is emptied so no data from the previous site remains in it.
            AroundAsset = -1;

            DynamicServerSource S = DataCore.GetCore().GetComponent<DynamicServerSource>();

            S.Clear();

        }
        else
        {
            // A non-numeric AssetID throws FormatException here, before any of the teardown below
            // has run.
            int I = int.Parse(AssetID);

            AroundAsset = I;
        }

        Debug.LogWarning("Detected New Server Load - Switching To " + Srv.WebServerURL + " and asset " + AroundAsset);

        // Destroy takes effect at the end of the frame, but the list is emptied at once, so
        // nothing below sees the old levels.
        foreach (GameObject G2 in EnvironmentObjects)
        {
            Destroy(G2);
        }
        
        EnvironmentObjects.Clear();
        
		Environment = null;
		// This removes the occluder entries that StartConstruction added to the playlist.
		UIPlayList.Playlist.Clear();
        VEDetails = string.Empty;   // the left scene's answer is not built again: the new one is asked for
        Occluders.Clear();          // nor are its occluders' "Look Inside" added again
        // StartConstruction sets this back to true when it parses the next description.
        ConstructionStarted = false;

        // Every placed asset is parented under ObjectBase, so destroying it removes them all; the
        // null makes StartConstruction create a new base and register it again with LocalIPCServer
        // and InteractionSystem.
        Destroy(ObjectBase);
        ObjectBase = null;
        Initialised = false;
        EnvironmentsLoaded = false;
        EnvLoaded = false;
        
		// Created holds the finished models that CorrectPlacement walks; it is emptied so those
		// models are not repositioned again.
		Created.Clear();
        Behaviours.Clear();     // the last environment's behaviours and bindings are not applied again
        ToBind.Clear();
        ConfigLoaded = false;
        Complete = false;
        Assets.Clear();
        // The model cache is dropped as well, so each model is fetched again for the next site.
        CachedModels.Clear();
        IsLoading = false;
        Loading = false;
        ObjectsPresent.Clear();
        ObjectsShown = false;
        RelationshipsAdded = false;
        TextureLoading = false;

        // A zero size makes AllEnvironmentsComplete derive the extents from the new level models,
        // unless the site supplies them first.
        EnvBoundMin = Vector3.zero;
        EnvBoundSize = Vector3.zero;
        PlacementCorrected = false; // the new scene's assets are put into the site's frame too
        Faded = false;
        AwaitingFade = false;   // a fade still waiting for the left environment's live data
        Reloaded = true;
        AllDone = false;

        // Emptying ServerName stops requests from being built against the old server name until it
        // is set again.
        ServerName = string.Empty;

        // The property display is re-initialised for the new site's values.
        PDisp = DataCore.GetCore().GetComponent<PropertyDisplay>();
        PDisp.Init();

        // Passing null clears whatever the mouse UI was showing in its "Values" view.
        Camera.main.GetComponent<VEMouseUI>().InteractWith(null, "Values", true);
        
        // With no name, both texts read "Loading New Environment"; with a name, ConnectionDetails
        // gets the full phrase, while VEText gets only "Zooming In On" without the name.
        if (Name == string.Empty)
        {
            ConnectionDetails.SetMessage("Loading New Environment");
            VEText.text = "Loading New Environment";
        }
        else
        {
            ConnectionDetails.SetMessage("Zooming In On " + Name);
            VEText.text = "Zooming In On";
        }

        // InterScene carries the focus asset and the server connection details across the scene
        // load below.
        InterScene S2 = InterScene.Get();
        S2.FocusAsset = AroundAsset;
        S2.AssetNumber = AroundAsset;
        S2.Port = Srv.WebPortNumber;
        S2.ServerURL = Srv.WebServerURL;
        S2.Username = Srv.Username;
        S2.Password = Srv.Password;

        // Loading the scene by name replaces the current one; InterScene is the only carrier of
        // the settings above.
        Application.LoadLevel("Virtual Environment");
    }

    // from data/Upload/Assets/Scripts/_Environment/Synthetic/TrainingEnvBuild.cs:161
    private void StartConstruction(string S)
    {
        // Set first, so the flag is already true even when parsing below fails.
        ConstructionStarted = true;

        Debug.Log("Pre-Model Construction Started");

        // Create a new XmlDocument object.
        XmlDocument doc = new XmlDocument();
        // With no resolver, the parser fetches no external DTDs or entities referenced by the
        // text.
        doc.XmlResolver = null;

        // A parse error is logged together with the whole input and not rethrown, so the method
        // carries on with the lookups below.
        try
        {
            // Load the XML file with LoadXml.
            doc.LoadXml(S);
        }
        catch(Exception E)
        {
            Debug.Log(E.Message + " in " + S);
        }

        // Assets placed relative to another asset are parented only after every asset exists,
        // because a parent may appear later in the XML than its child.
        List<ChildObjectInfo> children_lower_priority = new List<ChildObjectInfo>();
        // Per-asset flag, reset for each asset; when true, a BindingAssetDetail is built for that
        // asset.
        bool Bindings = false;

        // Add Occluders
        XmlNodeList env = doc.GetElementsByTagName("occluder");

        // Each occluder needs id and name attributes, and its id must parse as an integer; it
        // becomes both a SubAsset playlist entry and an entry in Occluders.
        if (env != null && env.Count > 0)
        {
            foreach (XmlNode node in env)
            {
                PlayUI.PlayListItem I = new PlayUI.PlayListItem();

                I.File = node.Attributes["id"].Value;
                I.Name = node.Attributes["name"].Value;
                I.ItemType = PlayUI.PlayListItem.PlayListItemType.SubAsset;

                UIPlayList.Playlist.Add(I);

                int NID = int.Parse(I.File);

                Occluders.Add(NID);
            }
        }

        // SkipLoading is either an inclusive range or a comma list. "10-12" excludes 10, 11 and
        // 12, "3,7" excludes 3 and 7, and a lone "5" goes through the comma branch and excludes 5.
        List<int> Excluded = new List<int>();

        if (SkipLoading != string.Empty)
        {
            string[] S2 = SkipLoading.Split(new char[] { '-' });

            if (S2.Length > 1)
            {
                // Both bounds are inclusive; a start above the end excludes nothing.
                for (int I = int.Parse(S2[0]); I <= int.Parse(S2[1]); I++)
                {
                    Excluded.Add(I);
                }
            }
            else
            {
                S2 = SkipLoading.Split(new char[] { ',' });

                foreach (string S3 in S2)
                {
                    Excluded.Add(int.Parse(S3));
                }
            }
        }

        env = doc.GetElementsByTagName("asset");

        Debug.Log("Total Asset Count: " + env.Count);

		foreach(XmlNode node in env)
		{
            ObjectDetail O = new ObjectDetail();
            // Cleared for each asset so one asset's binding element does not carry over to the
            // next.
            Bindings = false;

            O.Name = node.Attributes["name"].Value;
            O.Data = node;
            // TryParse leaves O.ID at 0 when the id is not a number.
            int.TryParse(node.Attributes["id"].Value, out O.ID);

            // An excluded asset gets neither a placeholder nor a binding detail.
            if (Excluded.Contains(O.ID))
            {
                continue;
            }

            XmlNode Model = node.Attributes.GetNamedItem("model");

            // An asset is placed only when it has a non-empty model attribute and a usable
            // position; otherwise it is treated as data-only.
            bool CopyProperties = true;

            if (Model == null)
            {
                CopyProperties = false;
            }
            else if (Model.Value == null)
            {
                CopyProperties = false;
            }
            else if (Model.Value == string.Empty)
            {
                CopyProperties = false;
            }

            string AR = string.Empty;

            if (CopyProperties)
            {
                // A missing position attribute makes the indexer return null, so .Value throws and
                // the catch turns the asset into data-only.
                try
                {
                    AR = node.Attributes["position"].Value;
                }
                catch
                {
                    CopyProperties = false;
                }
            }
            else
            {
                // No model means no placeholder, but the asset still gets a BindingAssetDetail.
                Bindings = true;
            }

            // This covers assets whose model attribute is set but whose position is missing or
            // empty: they also become data-only.
            if (AR == null || AR == string.Empty)
            {
                CopyProperties = false;
                Bindings = true;
            }

            if (CopyProperties)
            {
				GameObject G = GameObject.CreatePrimitive(PrimitiveType.Cube);
                G.name = O.Name;
				G.transform.parent = null;
				
				MeshRenderer R = G.GetComponent<MeshRenderer>();
                R.material = Asset;
								
				// Extract parameters for Place
                if (AR != null && AR != string.Empty && AR [0] == '@')
                {
                    // A leading "@" marks a live-bound position. The text after the first ":" is
                    // the starting value, and a PhysicalBinding records "<id>:13:position". For
                    // example, "@p:1,2,3" leaves "1,2,3".
                    try
                    {
                        string[] B = AR.Split(new char[] { ':' });

                        AR = B[1];

                        // A position with no ":", or a second asset with the same id, throws here;
                        // the placeholder is destroyed and the continue skips the rest of this
                        // asset, binding details included.
                        PhysicalBindings.Add(O.ID,new PhysicalBinding());
                        PhysicalBindings[O.ID].Position = O.ID + ":13:position";
                    }
                    catch
                    {
                        Destroy(G);
                        continue;
                    }
                }

                string[] Components = AR.Split(new char[] { ',' });
                

                // Set Up Gameobject
                Vector3 Offset = Vector3.zero;

                // Two values are read as x and z, then divided by 10: "50,20" gives (5, 0, 2).
                // With three values the third is the height (Unity y), unscaled: "1,2,3" gives (1,
                // 3, 2).
                if (Components.Length == 2)
                {
                    float.TryParse(Components[0], out Offset.x);
                    float.TryParse(Components[1], out Offset.z);

                    Offset /= 10f;
                }
                else
                {
                    try
                    {
                        // A failed TryParse sets that component to 0. A single value makes
                        // Components[1] throw, so only x is kept, through the empty catch.
                        float.TryParse(Components[0], out Offset.x);
                        float.TryParse(Components[1], out Offset.z);
                        float.TryParse(Components[2], out Offset.y);
                    }
                    catch
                    {
                    }
                }

                Quaternion Rotation = Quaternion.identity;

                // A missing rotation attribute reads as "0,0,0".
                AR = node.Attributes["rotation"] != null ? node.Attributes["rotation"].Value : "0,0,0";

                // A bound rotation adds its key to this asset's PhysicalBinding, creating one if
                // the position was not bound.
                if (AR != null && AR != string.Empty && AR [0] == '@')
                {
                    try
                    {
                        string[] B = AR.Split(new char[] { ':' });

                        AR = B[1];

                        bool NewBinding = false;
                        PhysicalBinding PB = null;

                        if (PhysicalBindings.ContainsKey(O.ID))
                        {
                            PB = PhysicalBindings[O.ID];
                        }
                        else
                        {
                            PB = new PhysicalBinding();
                            NewBinding = true;
                        }
                        PB.Rotation = O.ID + ":13:rotation";

                        if (NewBinding)
                        {
                            PhysicalBindings.Add(O.ID, PB);
                        }
                    }
                    catch
                    {
                        // A rotation with "@" but no ":" falls back to no rotation.
                        AR = "0,0,0";
                    }
                }

                Components = AR.Split(new char[] { ',' });

                try
                {
                    // Three values are Euler angles in degrees, and four are used as raw
                    // quaternion x, y, z, w. Any other count, or a bad number, throws and falls
                    // back to identity with a warning.
                    if (Components.Length == 3)
                    {
                        Rotation = Quaternion.Euler(float.Parse(Components[0]),float.Parse(Components[1]),float.Parse(Components[2]));
                    }
                    else
                    {
                        Rotation = new Quaternion(float.Parse(Components[0]),float.Parse(Components[1]),float.Parse(Components[2]),float.Parse(Components[3]));
                    }
                        
                }
                catch
                {
                    Debug.LogWarning("Failed To Parse Euler Rotation - " + AR);
                    Rotation = Quaternion.identity;
                }

                Vector3 Scale = new Vector3(1, 1, 1);

                // A missing scale attribute throws NullReference, and the outer empty catch keeps
                // the scale at one; a present but unparsable scale is also reset to one.
                try
                {
                    AR = node.Attributes["scale"].Value;
                    Components = AR.Split(new char[] { ',' });

                    try
                    {
                        Scale = new Vector3(float.Parse(Components[0]), float.Parse(Components[1]), float.Parse(Components[2]));
                    }
                    catch
                    {
                        Scale = Vector3.one;
                    }
                }
                catch
                {
                }

                // The "Dynamic Objects" object is created once per construction; assets are not
                // parented to it here.
                if (Environment == null)
                {
                    Environment = new GameObject();
                    Environment.transform.position = new Vector3(0, 0, 00);
                    Environment.transform.rotation = Quaternion.identity;
                    Environment.transform.localScale = new Vector3(1, 1, 1);

                    Environment.name = "Dynamic Objects";
                }

                // The pose is set in world space before parenting. ObjectBase sits at the origin
                // with no rotation and unit scale, so the world values become the local ones.
                G.transform.localScale = Scale;
                G.transform.rotation = Rotation;
                G.transform.position = Offset;

                // A positive relativeto id queues the asset for parenting to that asset. A missing
                // or unparsable id leaves RTO at 0, and the asset stays where the world pose puts
                // it.
                int RTO = 0;

                try
                {
                    XmlNode RelativeTo = node.Attributes.GetNamedItem("relativeto");

                    if (RelativeTo != null)
                    {
                        RTO = int.Parse(RelativeTo.Value);
                    }
                }
                catch
                {
                }

                if (RTO > 0)
                {
                    ChildObjectInfo COI = new ChildObjectInfo();

                    COI.G = G;
                    COI.Parent = RTO;
                    // Pos, Rot and Scale are kept so they can later be applied as local values
                    // relative to the parent.
                    COI.Pos = Offset;
                    COI.Rot = Rotation;
                    COI.Scale = Scale;

                    children_lower_priority.Add(COI);
                }

                // Check for object base.
                if (ObjectBase == null)
                {
                    // One base per construction; every placed asset is parented under it, and it
                    // is handed to the IPC server and the interaction system as their base object.
                    ObjectBase = new GameObject();
                    ObjectBase.transform.position = Vector3.zero;
                    ObjectBase.transform.localScale = new Vector3(1, 1, 1);
                    ObjectBase.transform.rotation = Quaternion.identity;

                    ObjectBase.transform.name = "Dynamic Object Base";

                    LocalIPCServer.Instance.BaseObject = ObjectBase;
                    InteractionSystem.SetBaseObject(ObjectBase);
                }

                G.transform.parent = ObjectBase.transform;
                G.tag = "Visualisation";
                // Models that replace this placeholder later take the same layer and tag.
                G.layer = LayerNumber;

                try
                {
                    // Model is always present at this point, because placement requires it. A
                    // non-numeric model id becomes 0, which GetObjectModel treats as "no model"
                    // and keeps the cube as a marker; -1 gives an invisible quad.
                    if (Model != null)
                    {
                        O.ModelID = int.Parse(node.Attributes.GetNamedItem("model").Value);
                    }
                    else
                    {
                        O.ModelID = 0;
                    }
                }
                catch
                {
                    O.ModelID = 0;
                }

                O.Temporary = G;
                O.ERN = string.Empty;

                // The "tag" attribute, if present, becomes the asset's ERN, which later goes into
                // Identity.TagName.
                XmlNode ERNNode = node.Attributes.GetNamedItem("tag");
                
                if(ERNNode != null)
                {
                    O.ERN = ERNNode.Value;
                }
				
				// Only placed assets enter ObjectsPresent, so InitialTotal counts placed assets
				// only.
				ObjectsPresent.Add(O);

                // Every child element of a behaviours node becomes one BehaviourDetails, with its
                // attributes as properties and its own children kept by reference. Text or comment
                // children also become entries, named like "#comment", with no properties.
                foreach (XmlNode Node in node.ChildNodes)
                {
                    if (Node.Name == "behaviours" || Node.Name == "behaviour")
                    {
                        foreach (XmlNode BNode in Node.ChildNodes)
                        {
                            BehaviourDetails B = new BehaviourDetails();
                            B.Name = BNode.Name;
                            B.TargetAsset = O.ID;

                            if (BNode.Attributes != null)
                            {
                                foreach (XmlAttribute At in BNode.Attributes)
                                {
                                    B.Properties.Add(At.Name, At.Value);
                                }
                            }

                            if (BNode.ChildNodes != null && BNode.ChildNodes.Count > 0)
                            {
                                B.ChildNodes = BNode.ChildNodes;
                            }
                            Behaviours.Add(B);
                        }
                    }

                    if (Node.Name == "binding")
                    {
                        // A binding element makes a BindingAssetDetail get built even for a placed
                        // asset.
                        Bindings = true;

                        foreach (XmlNode Links in Node.ChildNodes)
                        {
                            try
                            {
                                BindingInstructions BI = new BindingInstructions();

                                BI.AssetID = O.ID;
                                // Every link needs a path attribute; without one, the catch below
                                // logs the generic message and skips that link only.
                                BI.SubComponent = Links.Attributes["path"].Value;
                                BI.BoundTo = 0;   // Primary Source

                                if (Links.Name == "identity")
                                {
                                    // An identity link copies the identity unless a non-empty
                                    // boundasset names another asset to bind to.
                                    try
                                    {
                                        XmlNode BoundAsset = Links.Attributes.GetNamedItem("boundasset");
                                        BI.CopyIdentity = true;

                                        if (BoundAsset != null && BoundAsset.Value != string.Empty)
                                        {
                                            BI.BoundTo = int.Parse(BoundAsset.Value);
                                            BI.CopyIdentity = false;
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    // Each child of an identity link adds one model property bound
                                    // to an asset and property id. If no boundasset was given,
                                    // BoundTo falls back to the asset of the first property that
                                    // parses.
                                    foreach (XmlNode BindNode in Links.ChildNodes)
                                    {
                                        try
                                        {
                                            BindingProperty BP = new BindingProperty();

                                            BP.ARDIAsset = int.Parse(BindNode.Attributes["boundasset"].Value);
                                            BP.ARDIProperty = int.Parse(BindNode.Attributes["boundproperty"].Value);

                                            try
                                            {
                                                BP.ModelProperty = BindNode.Attributes["fromname"].Value;
                                            }
                                            catch
                                            {
                                                BP.ModelProperty = string.Empty;
                                            }

                                            if (BI.BP == null)
                                            {
                                                BI.BP = new List<BindingProperty>();
                                            }
                                            BI.BP.Add(BP);

                                            if (BI.BoundTo == 0)
                                            {
                                                BI.BoundTo = BP.ARDIAsset;
                                            }
                                        }
                                        catch
                                        {
                                            Debug.Log("Unable To Interpret Binding Rule For " + BindNode.Attributes["fromname"].Value + " On " + O.ID + "...");
                                        }
                                    }

                                    // The identity link is queued even when none of its child
                                    // rules parsed.
                                    ToBind.Add(BI);
                                }
                                else
                                {
                                    // Any other link carries a single rule in its own attributes;
                                    // boundasset and boundproperty must be integers, while
                                    // fromname is optional and defaults to empty.
                                    BindingProperty BP = new BindingProperty();

                                    BP.ARDIAsset = int.Parse(Links.Attributes["boundasset"].Value);
                                    BP.ARDIProperty = int.Parse(Links.Attributes["boundproperty"].Value);

                                    try
                                    {
                                        BP.ModelProperty = Links.Attributes["fromname"].Value;
                                    }
                                    catch
                                    {
                                        BP.ModelProperty = string.Empty;
                                    }

                                    if (BI.BP == null)
                                    {
                                        BI.BP = new List<BindingProperty>();
                                    }
                                    BI.BP.Add(BP);

                                    if (BI.BoundTo == 0)
                                    {
                                        BI.BoundTo = BP.ARDIAsset;
                                    }
                                    ToBind.Add(BI);
                                }
                            }
                            catch
                            {
                                // A failing link is logged by its path, or with a generic message
                                // if the path itself is missing; the other links of the asset are
                                // still processed.
                                try
                                {
                                    Debug.Log("Unable To Process Binding for " + O.ID + " " + Links.Attributes["path"].Value);
                                }
                                catch
                                {
                                    Debug.Log("Invalid Binding Rule For " + O.ID + "!");
                                }
                            }
                        }
                    }
                }
            }
            #region BindingAssets

            // If HasBindings, Find Binding
            try
            {
                // Built for data-only assets and for assets with a binding element; each "value"
                // child that has an id becomes one property.
                if (Bindings)
                {
                    BindingAssetDetail BA = new BindingAssetDetail();


                    BA.ID = O.ID;
                    BA.Name = O.Name;
                    BA.ERN = O.ERN;

                    foreach (XmlNode Node in node.ChildNodes)
                    {
                        if (Node.Name == "value")
                        {
                            XmlNode Attr = Node.Attributes.GetNamedItem("id");
                            if (Attr != null)
                            {
                                BindingAssetProperty BAP = new BindingAssetProperty();

                                BAP.ID = int.Parse(Attr.Value);
                                // Every value needs a proptype attribute. A missing one throws
                                // into the outer catch, which drops the whole BindingAssetDetail
                                // of this asset.
                                string PropType = Node.Attributes["proptype"].Value;

                                // The value is taken from the first of measurement, status, state
                                // and value that exists. "status" sets the type to "STATE",
                                // "state" sets "STATUS", and "value" sets "ENUM"; a measurement
                                // keeps the given proptype.
                                Attr = Node.Attributes.GetNamedItem("measurement");
                                // Switch Type Based On Definition
                                if (Attr != null)
                                {
                                    BAP.Value = Attr.Value;
                                }
                                else
                                {
                                    Attr = Node.Attributes.GetNamedItem("status");
                                    if (Attr != null)
                                    {
                                        BAP.Value = Attr.Value;
                                        PropType = "STATE";
                                    }
                                    else
                                    {
                                        Attr = Node.Attributes.GetNamedItem("state");
                                        if (Attr != null)
                                        {
                                            BAP.Value = Attr.Value;
                                            PropType = "STATUS";
                                        }
                                        else
                                        {
                                            Attr = Node.Attributes.GetNamedItem("value");

                                            if (Attr != null)
                                            {
                                                BAP.Value = Attr.Value;
                                                PropType = "ENUM";
                                            }
                                        }
                                    }
                                }
                                // An AOE value stores radius in Range.x and cluster in Range.y,
                                // and skips the value, format and range handling below; a missing
                                // or bad number drops just this property.
                                if (PropType == "AOE")
                                {
                                    // Special Case
                                    try
                                    {
                                        BAP.Range.x = float.Parse(Node.Attributes.GetNamedItem("radius").Value);
                                        BAP.Range.y = float.Parse(Node.Attributes.GetNamedItem("cluster").Value);

                                        BA.Properties.Add(BAP);
                                    }
                                    catch
                                    {
                                    }

                                    continue;
                                }

                                // A non-AOE entry with none of the four value attributes is
                                // skipped.
                                if (BAP.Value == null)
                                {
                                    continue;
                                }

                                int Places = 2;

                                Attr = Node.Attributes.GetNamedItem("places");

                                if (Attr != null)
                                {
                                    // Places sets the decimal count used in the units format; it
                                    // defaults to 2.
                                    Places = int.Parse(Attr.Value);
                                }

                                Attr = Node.Attributes.GetNamedItem("origin");
                                // A referenced value takes its shown name from the name attribute,
                                // and adds a DynamicShowProperty behaviour on this asset pointing
                                // at the "from" asset and this property id.
                                if (Attr != null && Attr.Value == "reference")
                                {
                                    BAP.Reference = Node.Attributes["name"].Value;

                                    BehaviourDetails BD = new BehaviourDetails();
                                    BD.Name = "DynamicShowProperty";
                                    BD.TargetAsset = O.ID;
                                    BD.Properties.Add("asset", Node.Attributes["from"].Value);
                                    BD.Properties.Add("property", Node.Attributes["id"].Value);

                                    Behaviours.Add(BD);
                                }

                                Attr = Node.Attributes.GetNamedItem("units");

                                // A units attribute wins over every type: units "kW" with 2 places
                                // gives "{0:f2}kW".
                                if (Attr != null)
                                {
                                    BAP.Format = "{0:f" + Places + "}" + Attr.Value;
                                }
                                else if (PropType == "STATUS")
                                {
                                    // A STATUS value needs both off and on attributes, giving for
                                    // example "|0=Off|1=On".
                                    BAP.Format = "|0=" + Node.Attributes["off"].Value + "|1=" + Node.Attributes["on"].Value;
                                }
                                else if (PropType == "ENUM")
                                {
                                    // Build From enum
                                    string F = string.Empty;

                                    // The enum attribute is a "^"-separated list of key=label. A
                                    // key "a-b" expands to a up to b-1, so "0=Stopped^1-3=Running"
                                    // gives "|0=Stopped|1=Running|2=Running". Entries with no "="
                                    // are dropped.
                                    string S4 = Node.Attributes["enum"].Value;

                                    string[] SP = S4.Split(new char[] { '^' });

                                    foreach (string s2 in SP)
                                    {
                                        string[] E = s2.Split(new char[] { '=' });

                                        if (E.Length > 1)
                                        {
                                            string[] SR = E[0].Split(new char[] { '-' });

                                            if (SR.Length == 1)
                                            {
                                                F += "|" + SR[0] + "=" + E[1];
                                            }
                                            else
                                            {
                                                for (int A = int.Parse(SR[0]); A < int.Parse(SR[1]); A++)
                                                {
                                                    F += "|" + A + "=" + E[1];
                                                }
                                            }
                                        }
                                    }

                                    BAP.Format = F;
                                }
                                else
                                {
                                    // Any other value is shown as its raw text.
                                    BAP.Format = "{0}";
                                }

                                // The range defaults to 0 to 0, except STATUS, whose maximum
                                // defaults to 1.
                                Attr = Node.Attributes.GetNamedItem("min");
                                if (Attr != null)
                                {
                                    BAP.Range.x = float.Parse(Attr.Value);
                                }
                                else
                                {
                                    BAP.Range.x = 0;
                                }

                                Attr = Node.Attributes.GetNamedItem("max");
                                if (Attr != null)
                                {
                                    BAP.Range.y = float.Parse(Attr.Value);
                                }
                                else if (PropType == "STATUS")
                                {
                                    BAP.Range.y = 1;
                                }
                                else
                                {
                                    BAP.Range.y = 0;
                                }
                                BA.Properties.Add(BAP);
                            }
                        }
                    }
                    Assets.Add(BA);
                }
            }
            catch(Exception F)
            {
                // This catch covers the whole binding section of one asset; the asset's
                // placeholder, if any, is kept.
                Debug.LogWarning("Exception Occured When Processing Bindings: " + F.Message + " / " + F.StackTrace);
            }
            #endregion
        }

        Debug.Log("Basic Asset Info Loaded");

        // Each queued child looks for the first placed asset with its parent id. If none is found,
        // for example when the parent is excluded or data-only, the child keeps its world pose.
        foreach (ChildObjectInfo COI in children_lower_priority)
        {
            // Parent it to the nominated Asset
            // ONLY local position, rotation, scale
            ObjectDetail OD = null;
            foreach (ObjectDetail O in ObjectsPresent)
            {
                if (O.ID == COI.Parent)
                {
                    OD = O;
                    break;
                }
            }

            if (OD != null)
            {
                // After parenting, the stored values are applied as local ones. A child at "1,0,0"
                // under an unrotated, unscaled parent at (10,0,0) ends up at (11,0,0).
                COI.G.transform.parent = OD.Temporary.transform;
                COI.G.transform.localPosition = COI.Pos;
                COI.G.transform.localRotation = COI.Rot;
                COI.G.transform.localScale = COI.Scale;
            }
        }

        // InitialTotal and Loadable are set even when the document held no assets, in which case
        // InitialTotal is 0.
        InitialTotal = ObjectsPresent.Count;
        Loadable = true;
        Loading = false;
        // Build Environment

        XmlNodeList environments = doc.GetElementsByTagName("environment");
        
        // Behaviours inside an environment element use TargetAsset 0, since they belong to no
        // single asset.
        foreach(XmlNode node in environments)
        {
            // Check For Behaviours
            
            foreach(XmlNode CC in node.ChildNodes)
            {
                if (CC.Name == "behaviour" || CC.Name == "behaviours")
                {
                    foreach (XmlNode BNode in CC.ChildNodes)
                    {
                        BehaviourDetails B = new BehaviourDetails();
                        B.Name = BNode.Name;
                        B.TargetAsset = 0;

                        if (BNode.Attributes != null)
                        {
                            foreach (XmlAttribute At in BNode.Attributes)
                            {
                                B.Properties.Add(At.Name, At.Value);
                            }
                        }

                        if (BNode.ChildNodes != null && BNode.ChildNodes.Count > 0)
                        {
                            B.ChildNodes = BNode.ChildNodes;
                        }
                        Behaviours.Add(B);
                    }
                }
            }
        }

        Debug.Log("Triggering Object Loads for " + ObjectsPresent.Count + " Physical Assets");
    }

    // from data/Upload/Assets/Scripts/_Environment/Synthetic/TrainingEnvBuild.cs:902
    private void CorrectPlacement()
    {
        // Runs once per construction; ReloadAround clears the flag.
        if (PlacementCorrected)
        {
            return;
        }

        // Extents come from the level models only when nothing has set them yet.
        AllEnvironmentsComplete();

        LevelUI LU = LevelControl.GetComponent<LevelUI>();

        // Travel is the length of the site size, taken per axis along MovementDir. MovementDir
        // (0,1,0) with size (100,20,50) gives 20.
        LU.TotalTravel = new Vector3(LU.MovementDir.x * EnvBoundSize.x, LU.MovementDir.y * EnvBoundSize.y, LU.MovementDir.z * EnvBoundSize.z).magnitude;

        Debug.LogError("Rescaling Based On Zero Point Of " + EnvBoundMin);

        // Only assets whose parent has no parent, that is assets directly under ObjectBase, are
        // touched, and only while they are still at their recorded original position. Children of
        // other assets move with their parents.
        foreach (ObjectIndex OI in Created)
        {
            if (OI.G.transform.parent.parent != null)
            {
                continue; // no don't touch
            }

            if (OI.OriginalPosition == OI.G.transform.position)
            {
				Vector3 Current = OI.G.transform.position;
				// Y and z are swapped before conversion: (5,2,3) is passed as (5,3,2).
				Vector3 TestPos = new Vector3(Current.x, Current.z, Current.y);
                OI.G.transform.position = EnvironmentConstraints.ARDIToUnity(TestPos);
            }
        }
        Camera S = Camera.main;

        // The far clip plane is three times the site diagonal, but never under 1000: a diagonal of
        // 200 gives 1000, and a diagonal of 500 gives 1500.
        float MaximumDistanceFromScene = EnvBoundSize.magnitude*3.0f;
        if(MaximumDistanceFromScene < 1000)
        {
            MaximumDistanceFromScene = 1000; //Enforce a minimum far clip distance
        }
        S.farClipPlane = MaximumDistanceFromScene;
        VEMouseUI M = S.gameObject.GetComponent<VEMouseUI>();

        if (M != null)
        {
            // The mouse UI distance uses the same three times the diagonal, without the 1000
            // minimum.
            M.Distance = EnvBoundSize.magnitude*3.0f;
        }

        // The load wait timeout is measured from this call.
        LoadWaitTimeout = Time.time;

        Bounds B = scriptperspective.GetAssetBounds();

        // The light sits above the asset bounds' centre by 1/50 of their diagonal, with a range of
        // twice that diagonal: a diagonal of 100 gives 2 up and a range of 200.
        Lightbulb.transform.position = B.center + Vector3.up * (B.size.magnitude / 50f);
        Lightbulb.GetComponent<Light>().range = B.size.magnitude * 2;

        PlacementCorrected = true;
    }

    // from Assets/Scripts/TrainingEnvBuild.Requests.cs:349
    void GetObjectModel(ObjectDetail OB)
    {


        // Model id 0 keeps the cube as a position marker. FocusOn and ShowDashboard are added only
        // when no FocusOn is already there, so calling again does not add them twice.
        if (OB.ModelID == 0)  //  We've got an object without a model, well we'll still place a position marker (and a dashboard)
        {
            Debug.Log("This asset doesn't HAVE a model. Try again");

            Loading = false;
            Created.Add(new ObjectIndex(OB.ID, OB.Temporary));
            Identity IT = OB.Temporary.GetComponent<Identity>();
            if (IT == null)
                IT = OB.Temporary.AddComponent<Identity>();
            IT.ARDIID = OB.ID;
            IT.Name = OB.Name;
            IT.TagName = OB.ERN;
            FocusOn Focus = OB.Temporary.GetComponent<FocusOn>();
            if (Focus == null)
            {
                Focus = OB.Temporary.AddComponent<FocusOn>();
                Focus.Name = "Focus";


                ShowDashboard SD = OB.Temporary.AddComponent<ShowDashboard>();
                SD.ItemID = OB.ID.ToString();
                SD.Name = "Show Dashboard";
            }
            return;
        }


        // Model id -1 replaces the cube's mesh with a unit quad in the XY plane, drawn as two
        // triangles (0,1,2 and 2,3,0), and renders it with the Holographic material tinted white
        // at 0.8 alpha.
        if (OB.ModelID == -1)  //  We've got an object with no model, but we want an invisible box to interact with --- Global asset has been used..
        {
            MeshFilter MH = OB.Temporary.GetComponent<MeshFilter>();
            Mesh mesh = null;

                if (mesh == null)
            {

                mesh = new Mesh();
                Vector3[] vertices = new Vector3[4];

                vertices[0] = new Vector3(-0.5f, -0.5f, 0f);
                vertices[1] = new Vector3(0.5f, -0.5f, 0f);
                vertices[2] = new Vector3(0.5f, 0.5f, 0f);
                vertices[3] = new Vector3(-0.5f, 0.5f, 0f);

                mesh.vertices = vertices;

                Vector2[] uvs = new Vector2[4];

                uvs[0] = new Vector2(1, 0);
                uvs[1] = new Vector2(0, 0);
                uvs[2] = new Vector2(0, 1);
                uvs[3] = new Vector2(1, 1);

                mesh.uv = uvs;

                int[] tris = new int[6];

                // lower left triangle
                tris[0] = 0;
                tris[1] = 1;
                tris[2] = 2;
                // upper right triangle
                tris[3] = 2;
                tris[4] = 3;
                tris[5] = 0;

                mesh.SetTriangles(tris, 0);
                mesh.RecalculateNormals();
            }

            MH.sharedMesh = mesh;

        Created.Add(new ObjectIndex(OB.ID, OB.Temporary));
            Identity IT = OB.Temporary.GetComponent<Identity>();
            if (IT == null)
                IT = OB.Temporary.AddComponent<Identity>();


            Bounds BD = GetRendererBoundsFor(OB.Temporary);


            // Each axis of OriginalScale is one over the world size on that axis; a width of 2
            // gives 0.5.
            Vector3 OriginalScale = new Vector3(1f / (BD.extents.x * 2f), 1f / (BD.extents.y * 2f), 1f / (BD.extents.z * 2f));


            OriginalScaling OS = OB.Temporary.AddComponent<OriginalScaling>();
            OS.OriginalScale = OriginalScale;

            IT.ARDIID = OB.ID;
            IT.Name = OB.Name;
            IT.TagName = OB.ERN;

            // The asset's XML is applied to the quad directly, since no model will replace it.
            ApplyObjectXML(OB.Temporary, OB.Data);

            MeshRenderer MR = OB.Temporary.GetComponent<MeshRenderer>();
            MR.material = Holographic;


            MR.material.color = new Color(1, 1, 1, 0.8f);
            MR.material.SetColor("_TintColor", new Color(1, 1, 1, 0.8f));

            Loading = false;

            return;
        }
        

        Loading = true;
        Debug.Log("Getting Object Model " + OB.ModelID + " For Asset " + OB.ID);
        
        // A cached model is copied at the placeholder's pose, and its scale is multiplied axis by
        // axis by the cache's compensating scale. Placeholder scale (2,2,2) with compensation
        // (0.5,0.25,1) gives (1,0.5,2).
        if (CachedModels.ContainsKey(OB.ModelID))
        {
            Debug.Log("Using Cached Model");
            ModelCacheDetail MCD = CachedModels[OB.ModelID];


            GameObject model = GameObject.Instantiate(MCD.Model);
            model.transform.parent = OB.Temporary.transform.parent;
            model.transform.position = OB.Temporary.transform.position;
            model.transform.rotation = OB.Temporary.transform.rotation;
            model.transform.localScale = OB.Temporary.transform.localScale;
            
            model.name = OB.Name;

            model.transform.localScale = new Vector3(model.transform.localScale.x * MCD.CompensatingScale.x, model.transform.localScale.y * MCD.CompensatingScale.y, model.transform.localScale.z * MCD.CompensatingScale.z);

            // Child assets parented to the placeholder move to the model. The loop runs backwards
            // because each reparent removes a child and shifts the indices below it.
            for (int t = OB.Temporary.transform.childCount - 1; t >= 0; t--)
                OB.Temporary.transform.GetChild(t).transform.parent = model.transform;


            

            Destroy(OB.Temporary);
            OB.Temporary = model;
            OB.Temporary.tag = "Visualisation";
            // The model stays inactive until it is shown later; Created records it for
            // CorrectPlacement.
            model.SetActive(false);
            Loading = false;
            CopyProperties(model, OB);
            Created.Add(new ObjectIndex(OB.ID, model));
        }
        else
        {
            Debug.Log("Fetching Remote Model");
            // Loading stays true while the coroutine fetches the model.
            StartCoroutine(RequestObjectModel(new object[] { OB }));
        }
    }

    // from Assets/Scripts/TrainingEnvBuild.Requests.cs:498
    void CopyAnimations(GameObject A, GameObject B)
    {
        // Only the animation reference is copied, adding a Laminator to B when needed; if A has
        // none, nothing happens.
        Laminator sender = A.GetComponent<Laminator>();

        if (sender != null)
        {
            Laminator destination = B.GetComponent<Laminator>();
            if (destination == null)
                destination = B.AddComponent<Laminator>();
            destination.anim = sender.anim;
        }
    }

    // from Assets/Scripts/TrainingEnvBuild.Requests.cs:511
    IEnumerator RequestObjectModel(object[] para)
    {
        // para holds one ObjectDetail, the asset whose placeholder is to be replaced.
        ObjectDetail OB = (ObjectDetail)para[0];
        int IDn = OB.ModelID;
        string ID = OB.ModelID.ToString();
        XmlNode N = OB.Data;
        Loading = true;

        // The request names the model id and the Unity version, and appends the current ticks, so
        // every request URL differs.
        string url = "http://" + ServerName + "/api/getobjmodel?id=" + ID + "&ver=" + Application.unityVersion + "&ts="+ DateTime.Now.Ticks;
        Debug.Log("Fetching " + url);
        WWW www = new WWW(url);

        yield return www;

        // A missing Content-Type header gives an empty string, which matches neither text branch.
        string CT = www.responseHeaders.ContainsKey("CONTENT-TYPE") ? www.responseHeaders["CONTENT-TYPE"].ToLower() : string.Empty;

      Debug.Log("Fetched http://" + ServerName + "/api/getobjmodel?id=" + ID + "&ts=" + DateTime.Now.Ticks + " - " + CT);

        GameObject G = null;
        // An HTML reply is only logged. Being neither text/plain nor octet-stream, it then goes on
        // to the asset bundle branch like any other unknown type.
        if (CT.IndexOf("text/html") != -1)
        {
            Debug.Log("Returned HTML Content: " + www.text);
        }
        if (CT.IndexOf("text/plain") != -1)
        {
            Debug.Log("Loading Object...");
            G = LoadObject(www.text, N);

            try
            {
                // Add throws when another asset's request for the same model finished first; the
                // catch keeps that first entry.
                CachedModels.Add(IDn, new ModelCacheDetail(G, false));
            }
            catch { }
        }
        else if (CT.IndexOf("octet-stream") != -1)
        {
            Debug.Log("Loading Object...");
            G = LoadObjectBinary(www.bytes, N);
            try
            {
                CachedModels.Add(IDn, new ModelCacheDetail(G, false));
            }
            catch { }
        }
        else
        {
            // If it isn't text, it MUST BE - an asset bundle.

            Debug.Log("Loading Bundle Object!");
            G = LoadBundleObject(www.assetBundle, OB);
            if (G == null)
            {
                Debug.LogError("Bundle Object Failed To Load!");
            }
            else
            {
                // Colliders in a bundle model are made solid, and animators keep running while off
                // screen.
                Collider[] CD = G.GetComponentsInChildren<Collider>();
                foreach (Collider C in CD)
                    C.isTrigger = false;


                Animator[] A = G.GetComponentsInChildren<Animator>();
                foreach (Animator AO in A)
                {
                    AO.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                }
                try
                {
                    CachedModels.Add(IDn, new ModelCacheDetail(G, true));
                }
                catch { }
            }
        }

        Debug.Log("Finishing Model Load");

        // Without a model, a plain cube stands in, so the asset still gets an object, an Identity
        // and copies for other assets.
        if (G == null)
            G = GameObject.CreatePrimitive(PrimitiveType.Cube);

        string OriginalName = string.Empty;
        if (G != null)  // You never know..
        {
            // The model is first measured at scale one. Its scale then becomes the placeholder's
            // times one over its raw size, fitting it to a unit box times the asset scale: raw
            // size (4,2,8) gives (0.25,0.5,0.125), and asset scale 2 gives (0.5,1,0.25).
            G.transform.parent = OB.Temporary.transform.parent;
            G.transform.position = OB.Temporary.transform.position;
            G.transform.rotation = OB.Temporary.transform.rotation;
            G.transform.localScale = Vector3.one;

            Bounds B = GetRendererBoundsFor(G);
            Vector3 newscale = new Vector3(1f / (B.extents.x * 2f), 1f / (B.extents.y * 2f), 1f / (B.extents.z * 2f));
            G.transform.localScale = OB.Temporary.transform.localScale;
            if (newscale != Vector3.one)
            {
                // When the model id was never cached, as with the cube fallback, the lookup
                // throws; the "Unloaded Model Detected" branch is taken and the model keeps the
                // placeholder's scale.
                RS.Add(new RescaleInfo(G, newscale));
                try
                {
                    CachedModels[IDn].CompensatingScale = newscale;
                    try
                    {
                        G.transform.localScale = new Vector3(G.transform.localScale.x * newscale.x, G.transform.localScale.y * newscale.y, G.transform.localScale.z * newscale.z);
                    }
                    catch
                    {
                        Debug.LogError("WARNING: This model may be empty!");
                    }

                    OriginalScaling OS = G.AddComponent<OriginalScaling>();
                    OS.OriginalScale = newscale;
                }
                catch
                {
                    Debug.Log("Unloaded Model Detected");
                }
            }

            G.name = OB.Name;

            G.layer = LayerNumber;
            G.tag = "Visualisation";

        // The root Identity carries the asset, and each part Identity gets the asset name in
        // front: part "Motor" of "Pump 4" becomes "Pump 4 Motor".
        Identity IT = G.GetComponent<Identity>();
        if (IT == null)
            IT = G.AddComponent<Identity>();

            IT.Name = OB.Name;
            IT.ARDIID = OB.ID;
            IT.Searchable = true;
            IT.TagName = OB.ERN;
            OriginalName = OB.Name;

            Identity[] IA = G.GetComponentsInChildren<Identity>();
            foreach (Identity A in IA)
            {
                if (A == IT)
                    continue;
                A.Name = IT.Name + " " + A.Name;
            }
            G.SetActive(false);
            Created.Add(new ObjectIndex(OB.ID, G));
            Debug.Log("Model Load Complete - " + Created.Count + " Items In Queue");
        }

        

        Debug.Log("Scanning For Other Objects Using Model # " + OB.ModelID);
        // Associate it with other objects of similar types
        for (int t = 0; t < ObjectsPresent.Count; t++)
        {
            if (ObjectsPresent[t].ModelID == 0) continue;
            if (ObjectsPresent[t].ID == OB.ID) continue;  // Don't duplicate ourselves!

            if (OB.ModelID == ObjectsPresent[t].ModelID)
            {
                try
                {
                    ObjectDetail OBX = ObjectsPresent[t];

                    GameObject newmodel = GameObject.Instantiate(G);
                    newmodel.transform.parent = OBX.Temporary.transform.parent;
                    newmodel.transform.position = OBX.Temporary.transform.position;
                    newmodel.transform.rotation = OBX.Temporary.transform.rotation;
                    newmodel.transform.localScale = OBX.Temporary.transform.localScale;
                    newmodel.layer = LayerNumber;
                    newmodel.tag = "Visualisation";
                    newmodel.name = OBX.Name;

                    // A model id missing from the cache throws here; the empty catch leaves that
                    // asset in ObjectsPresent with its placeholder.
                    Vector3 CompensatingScale = CachedModels[OB.ModelID].CompensatingScale;

                    newmodel.transform.localScale = new Vector3((newmodel.transform.localScale.x * CompensatingScale.x), (newmodel.transform.localScale.y * CompensatingScale.y), (newmodel.transform.localScale.z * CompensatingScale.z));

                    for (int u = OBX.Temporary.transform.childCount - 1; u >= 0; u--)
                        OBX.Temporary.transform.GetChild(u).transform.parent = newmodel.transform;

                    Destroy(OBX.Temporary);
                    OBX.Temporary = newmodel;
                    Identity IT = newmodel.GetComponent<Identity>();
                    if (IT == null)
                        IT = newmodel.AddComponent<Identity>();

                    IT.Name = OBX.Name;
                    IT.ARDIID = OBX.ID;
                    IT.Searchable = true;
                    IT.TagName = OBX.ERN;

                    Identity[] IA = newmodel.GetComponentsInChildren<Identity>();
                    foreach (Identity A in IA)
                    {
                        if (A == IT)
                            continue;
                        // The copies start from G's already prefixed part names, so the first
                        // asset's name is swapped for this one's: "Pump 4 Motor" becomes "Pump 5
                        // Motor".
                        A.Name = OBX.Name + " " + A.Name.Replace(OriginalName + " ","");
                    }
                    CopyAnimations(G, newmodel);

                    CopyProperties(newmodel, OBX);

                    newmodel.SetActive(false);
                    // The handled asset leaves ObjectsPresent, and t steps back so the entry that
                    // moved into its slot is not skipped.
                    ObjectsPresent.RemoveAt(t--);
                    Created.Add(new ObjectIndex(OBX.ID, newmodel));
                }
                catch { }
            }
        }
        if (CachedModels.ContainsKey(IDn) && CachedModels[IDn].Model == G)
            CachedModels[IDn].Model = GameObject.Instantiate(G);   // the cache keeps a copy without this object's child assets
        for (int t = OB.Temporary.transform.childCount - 1; t >= 0; t--)   // the child assets join the model once it is copied for the others
            OB.Temporary.transform.GetChild(t).transform.parent = G.transform;

        // The placeholder goes last, after its child assets have moved to G.
        Destroy(OB.Temporary);

        Loading = false;

    }

    // from Assets/Scripts/TrainingEnvBuild.Requests.cs:719
    IEnumerator RequestObjectDetails(object[] para)
    {
        // para[0] is the asset id; an optional para[1] GameObject sends the reply to
        // LoadBoundDetails instead of LoadObjectDetails.
        Loading = true;

        int ID = (int)para[0];
        string url = "http://" + ServerName + "/api/getall?asset=" + ID;
        WWW www = new WWW(url);

        yield return www;

        // ItemID is set only once the reply has arrived.
        ItemID = ID;
      
        if (para.Length > 1)
        {
            GameObject G = (GameObject)para[1];
            LoadBoundDetails(G, www.text);
        }
        else
            LoadObjectDetails(www.text);
    }

    // from Assets/Scripts/TrainingEnvBuild.Requests.cs:813
    private Bounds GetBoundsFor(GameObject G)
    {
        // Walks the whole hierarchy, joining every renderer's bounds. When G itself has no
        // renderer, the result starts from a zero-size box at the world origin, so the origin is
        // then always inside it.
        Bounds B = new Bounds();

        if (G.GetComponent<Renderer>() != null)
        {
            B = G.GetComponent<Renderer>().bounds;
        }
        int cnt = G.transform.childCount;

        for (int t = 0; t < cnt; t++)
        {
            Bounds S = GetBoundsFor( G.transform.GetChild(t).gameObject);

            B.Encapsulate(S);
        }

        return B;
    }

    // Environment model loaders: each builds one downloaded level of the site (getenvmodel) under
    // the environment list, with the parsers the project has. Level = level id, Options = "name|options".
    void LoadEnvironment(string S, int Level, string Options, string Name)
    {
        // The format is picked from the start of the text: "ply" means PLY, "; FBX" or "FBX" means
        // FBX text, and anything else is read as OBJ.
        Debug.Log("Loading Environment Level " + Level + " (" + Name + ") from Model File...");
        GameObject G = null;
        try
        {
            if (S.StartsWith("ply")) G = PLYImport.ImportPLYFile(S);
            else if (S.StartsWith("; FBX") || S.StartsWith("FBX")) G = FBXCreator.CreateFromText(S, false);
            else G = OBJCreator.CreateFromText(S, Name, false);
        }
        catch (Exception e) { Debug.LogError("Unable to load environment level " + Name + " - " + e.Message); }
        // A failed parse leaves G null; FinishEnvironmentPart still registers a part, so the level
        // count advances.
        FinishEnvironmentPart(G, Level, Options, Name, null);
    }

    void LoadPLYEnvironment(string S, int Level, string Options, string Name, XmlNode Node = null)
    {
        GameObject G = null;
        try { G = PLYImport.ImportPLYFile(S); }
        catch (Exception e) { Debug.LogError("Unable to load PLY level " + Name + " - " + e.Message); }
        FinishEnvironmentPart(G, Level, Options, Name, Node);
    }

    void LoadOBJEnvironment(string S, int Level, string Options, string Name, XmlNode Node = null)
    {
        GameObject G = null;
        try { G = OBJCreator.CreateFromText(S, Name, false); }
        catch (Exception e) { Debug.LogError("Unable to load OBJ level " + Name + " - " + e.Message); }
        FinishEnvironmentPart(G, Level, Options, Name, Node);
    }

    void LoadFBXEnvironment(byte[] Buf, int Level, string Options, string Name, XmlNode Node = null)
    {
        GameObject G = null;
        // Binary FBX is read from the downloaded bytes through a memory stream.
        try { G = FBXCreator.CreateFromBinary(new MemoryStream(Buf), false); }
        catch (Exception e) { Debug.LogError("Unable to load FBX level " + Name + " - " + e.Message); }
        FinishEnvironmentPart(G, Level, Options, Name, Node);
    }

    void LoadSVGEnvironment(string S, int Level, string Options, Vector3 Offset, string Name)
    {
        // SVG floor plan: flat vector map at the level's offset (x, y on the plan, z = height)
        GameObject G = new GameObject(Name);
        SVGMesh M = new SVGMesh();
        M.TextMaterial = SVGMaterial;
        try { M.FromText(G, S); }
        catch (Exception e) { Debug.LogError("Unable to load SVG level " + Name + " - " + e.Message); }
        Renderer R = G.GetComponent<Renderer>();
        if (R != null && SVGMaterial != null) R.material = SVGMaterial;
        // Offset (x, y, height) is placed as Unity (x, height, y): (10,20,3) ends up at (10,3,20).
        G.transform.position = new Vector3(Offset.x, Offset.z, Offset.y);
        // SVG levels are registered as vector layers; every other loader uses the mesh style.
        FinishEnvironmentPart(G, Level, Options, Name, null, LevelUI.LevelDetail.LayerType.vector);
    }

    void FinishEnvironmentPart(GameObject G, int Level, string Options, string Name, XmlNode Node, LevelUI.LevelDetail.LayerType Style = LevelUI.LevelDetail.LayerType.mesh)
    {
        // An empty object is named like a real part so the level list stays complete.
        if (G == null) G = new GameObject(Name);   // still counts as a part, so the build goes on
        G.name = Name;
        G.tag = "Environment";
        if (Node != null)
        {
            Vector3 P = G.transform.position;
            // XML offsets override the loaded position axis by axis: offsetx gives x, offsety
            // gives Unity z, and z gives the height; missing attributes keep the current value.
            XmlNode A = Node.Attributes.GetNamedItem("offsetx"); if (A != null) P.x = float.Parse(A.Value);
            A = Node.Attributes.GetNamedItem("offsety"); if (A != null) P.z = float.Parse(A.Value);
            A = Node.Attributes.GetNamedItem("z"); if (A != null) P.y = float.Parse(A.Value);
            G.transform.position = P;
        }
        // Each mesh goes onto the environment layer, and gets a MeshCollider built from its own
        // mesh when it has no collider yet.
        foreach (MeshFilter MF in G.GetComponentsInChildren<MeshFilter>())
        {
            MF.gameObject.layer = EnvironmentLayerNumber;
            if (MF.GetComponent<Collider>() == null) MF.gameObject.AddComponent<MeshCollider>().sharedMesh = MF.sharedMesh;
        }
        EnvironmentObjects.Add(G);
        if (LevelControl != null) LevelControl.GetComponent<LevelUI>().AddLevel(G, Name, Style);
        Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);
        // Called once per part, failed parts included.
        FinishedLoadingEnvironmentPart();
    }

    // All levels are in: when the site gave no extents, take them from the level models.
    void AllEnvironmentsComplete()
    {
        // Extents already set, for example by the site, are kept as they are.
        if (EnvBoundSize != Vector3.zero) return;
        bool Any = false;
        Bounds B = new Bounds();
        foreach (GameObject G in EnvironmentObjects)
        {
            if (G == null) continue;
            foreach (Renderer R in G.GetComponentsInChildren<Renderer>())
            {
                // The first renderer seeds the box, so, unlike GetBoundsFor, the origin is not
                // pulled into it.
                if (!Any) { B = R.bounds; Any = true; }
                else B.Encapsulate(R.bounds);
            }
        }
        // With no renderers at all, the extents stay zero.
        if (!Any) return;
        EnvBoundMin = B.min;
        EnvBoundSize = B.size;
    }

    // A model from an asset bundle keeps the Identity of each of its parts (marked Secondary on load):
    // fold them into the asset, so that selecting a part acts on the asset itself.
    void SimplifyBundleObject(GameObject G)
    {
        if (G == null)
            return;
        // Only active parts are visited, since GetComponentsInChildren is called without
        // includeInactive; the root's own Identity is never redirected.
        foreach (Identity I in G.GetComponentsInChildren<Identity>())
            if (I.Secondary && I.gameObject != G)
                I.Redirect = G;
    }
}
