/*
 * Builds a Unity scene from an XML environment description and manages reloading and final
 * placement of that scene. StartConstruction parses the XML and fills shared collections:
 * ObjectsPresent gets a placeholder cube for each placed asset, Behaviours gets behaviour rules,
 * ToBind gets binding links, Assets gets binding properties, and Occluders gets occluder ids; it
 * also creates the Environment and ObjectBase roots. CorrectPlacement runs once after construction
 * to convert positions and size the camera and light from EnvBoundSize. ReloadAround clears the
 * collections and flags, hands server and focus details to InterScene, and reloads the scene.
 * SetDoubleSided and SetFloor walk a hierarchy to restyle every renderer.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using ARDI;

public partial class TrainingEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Shows the level selector only when EnvironmentObjects has two or more entries, so with zero
    /// or one environment the first child of LevelControl is switched off instead.
    /// </summary>
    private void LoadEnvironmentList()
    {
        if(EnvironmentObjects.Count > 1)
        {	// More Than One Environment
            LevelUI LI = LevelControl.GetComponent<LevelUI>();
            
            // Each name in HiddenLevels is hidden through LevelUI before the control is activated,
            // so hidden levels never appear in the visible list.
            foreach(string S in HiddenLevels)
            {
                LI.QuickHide(S);
            }
            
            LI.gameObject.SetActive(true);
        }
        else
        {	// Disable Dropdown
            LevelControl.transform.GetChild(0).gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Replaces each renderer's material array with a one-element array holding BackFacingMaterial,
    /// then recurses depth first into every child, so the whole subtree under G is restyled.
    /// </summary>
    private void SetDoubleSided(GameObject G)
    {
        Renderer R = G.GetComponent<Renderer>();
        
        if(R != null)
        {
            R.materials = new Material[]{BackFacingMaterial};
        }
        
        for(int I = 0; I < G.transform.childCount; I++)
        {
            SetDoubleSided(G.transform.GetChild(I).gameObject);
        }
    }

    /// <summary>
    /// Colours every material on G and all its descendants with GroundColour, recursing the same
    /// way as SetDoubleSided.
    /// </summary>
    private void SetFloor(GameObject G)
    {
        Renderer R = G.GetComponent<Renderer>();

        if (R != null)
        {
            int I = 0;

            // The materials are copied into a new array and assigned back before colouring. The
            // colour changes after the assignment still show because the array holds the same
            // material objects the renderer now uses.
            Material[] M = new Material[R.materials.Length];
            
            for(I = 0; I < M.Length; I++)
            {
                M[I] = R.materials[I];
            }
            R.materials = M;
            
            // Set All To Floor Colour
            for (I = 0; I < M.Length; I++)
            {
                M[I].color = GroundColour;
            }
        }

        for (int I = 0; I < G.transform.childCount; I++)
        {
            SetFloor(G.transform.GetChild(I).gameObject);
        }
    }

    /// <summary>
    /// Tears down the current environment and reloads the scene focused on another asset. Example:
    /// AssetID "42" and Name "Pump" give AroundAsset 42, the message "Zooming In On Pump", and
    /// InterScene.FocusAsset and AssetNumber both set to 42. An empty AssetID gives -1 and also
    /// clears the DynamicServerSource.
    /// </summary>
    public void ReloadAround(string AssetID, string Name)
    {
        StopAllCoroutines();    // loads still under way belong to the environment being left
        // Reload the Environment
        if (AssetID == string.Empty)
        {
            AroundAsset = -1;

            DynamicServerSource S = DataCore.GetCore().GetComponent<DynamicServerSource>();

            S.Clear();

        }
        else
        {
            // int.Parse throws on non-numeric text. At that point coroutines have already stopped,
            // but none of the state below has been reset.
            int I = int.Parse(AssetID);

            AroundAsset = I;
        }

        // Srv is read here and again below when its details are copied into InterScene.
        Debug.LogWarning("Detected New Server Load - Switching To " + Srv.WebServerURL + " and asset " + AroundAsset);

        // Every environment object is destroyed before the list is cleared, so no reference to a
        // destroyed object is left in the list.
        foreach (GameObject G2 in EnvironmentObjects)
        {
            Destroy(G2);
        }
        
        EnvironmentObjects.Clear();
        
		Environment = null;
		UIPlayList.Playlist.Clear();
        ConstructionStarted = false;

        // ObjectBase is nulled after Destroy so the next StartConstruction creates a fresh base
        // and registers it with LocalIPCServer and InteractionSystem again.
        Destroy(ObjectBase);
        ObjectBase = null;
        Initialised = false;
        EnvironmentsLoaded = false;
        EnvLoaded = false;
        
		// Every collection StartConstruction fills is emptied, and its progress flags are reset,
		// so a new build starts from nothing rather than adding to the old results.
		Created.Clear();
        Behaviours.Clear();     // the last environment's behaviours and bindings are not applied again
        ToBind.Clear();
        ConfigLoaded = false;
        Complete = false;
        Assets.Clear();
        CachedModels.Clear();
        IsLoading = false;
        Loading = false;
        ObjectsPresent.Clear();
        ObjectsShown = false;
        RelationshipsAdded = false;
        TextureLoading = false;

        // The bounds go back to zero, so CorrectPlacement sizes nothing from the old environment
        // until they are set again.
        EnvBoundMin = Vector3.zero;
        EnvBoundSize = Vector3.zero;
        Faded = false;
        Reloaded = true;
        AllDone = false;

        ServerName = string.Empty;

        // PropertyDisplay is fetched again from the data core and re-initialised for the new
        // environment.
        PDisp = DataCore.GetCore().GetComponent<PropertyDisplay>();
        PDisp.Init();

        // Passes null as the interaction target with the "Values" mode.
        Camera.main.GetComponent<VEMouseUI>().InteractWith(null, "Values", true);
        
        // Without a name a generic loading message is shown. With a name, ConnectionDetails gets
        // the name appended, while VEText shows only the fixed prefix.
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

        // InterScene carries the focus asset, port, URL and credentials into the next scene. With
        // an empty AssetID, FocusAsset and AssetNumber are both -1.
        InterScene S2 = InterScene.Get();
        S2.FocusAsset = AroundAsset;
        S2.AssetNumber = AroundAsset;
        S2.Port = Srv.WebPortNumber;
        S2.ServerURL = Srv.WebServerURL;
        S2.Username = Srv.Username;
        S2.Password = Srv.Password;

        // The scene load comes last so that every reset and every InterScene value is already in
        // place when the new scene starts.
        Application.LoadLevel("Virtual Environment");
    }

    /// <summary>
    /// Parses the XML environment description in one pass per tag. First occluders are added, then
    /// the SkipLoading exclusions are worked out. Assets are processed next, each becoming a
    /// placeholder cube and/or a binding asset. Relative children are then re-parented, and
    /// environment-level behaviours are collected last. Sets ConstructionStarted first and sets
    /// Loadable and InitialTotal once the assets are in.
    /// </summary>
    private void StartConstruction(string S)
    {
        ConstructionStarted = true;

        Debug.Log("Pre-Model Construction Started");

        // Create a new XmlDocument object.
        XmlDocument doc = new XmlDocument();
        // A null XmlResolver stops the parser from fetching external DTDs or entities while
        // loading the text.
        doc.XmlResolver = null;

        // A parse failure is only logged. The method goes on and queries whatever the document
        // holds.
        try
        {
            // Load the XML file with LoadXml.
            doc.LoadXml(S);
        }
        catch(Exception E)
        {
            Debug.Log(E.Message + " in " + S);
        }

        // Children positioned relative to another asset are queued here and re-parented only after
        // all assets exist, because the parent may appear later in the document.
        List<ChildObjectInfo> children_lower_priority = new List<ChildObjectInfo>();
        bool Bindings = false;

        // Add Occluders
        XmlNodeList env = doc.GetElementsByTagName("occluder");

        // Each occluder becomes a SubAsset playlist entry and its id is parsed into Occluders. A
        // missing attribute or a non-numeric id throws out of the whole method, since nothing here
        // catches it.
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

        // SkipLoading holds either an inclusive range or a comma list. "5-8" excludes 5, 6, 7 and
        // 8. "3,9" excludes 3 and 9. A single "7" falls into the comma branch and excludes 7.
        List<int> Excluded = new List<int>();

        if (SkipLoading != string.Empty)
        {
            string[] S2 = SkipLoading.Split(new char[] { '-' });

            if (S2.Length > 1)
            {
                // Both bounds are re-parsed on each pass and the upper bound is included.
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

		// Each asset is handled in two stages. First a cube is placed when the asset has a model
		// and a position. Then a binding asset is recorded when Bindings ends up true.
		foreach(XmlNode node in env)
		{
            ObjectDetail O = new ObjectDetail();
            // Bindings starts false for each asset, so one asset's binding state never carries
            // into the next.
            Bindings = false;

            O.Name = node.Attributes["name"].Value;
            O.Data = node;
            // TryParse leaves O.ID at 0 when the id is not numeric.
            int.TryParse(node.Attributes["id"].Value, out O.ID);

            // Excluded assets are skipped before anything is created, so they get no cube,
            // behaviours, bindings or binding asset.
            if (Excluded.Contains(O.ID))
            {
                continue;
            }

            XmlNode Model = node.Attributes.GetNamedItem("model");

            // CopyProperties stays true only when a non-empty model attribute exists. Model-less
            // assets are marked for the binding stage instead.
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

            // A missing position attribute throws inside this try and clears CopyProperties, which
            // leaves AR empty.
            if (CopyProperties)
            {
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
                Bindings = true;
            }

            // Because AR is still empty when the position is missing, an asset with a model but no
            // position also gets no cube and goes to the binding stage.
            if (AR == null || AR == string.Empty)
            {
                CopyProperties = false;
                Bindings = true;
            }

            if (CopyProperties)
            {
				// A cube with the Asset material stands for the asset and is stored below as
				// O.Temporary.
				GameObject G = GameObject.CreatePrimitive(PrimitiveType.Cube);
                G.name = O.Name;
				G.transform.parent = null;
				
				MeshRenderer R = G.GetComponent<MeshRenderer>();
                R.material = Asset;
								
				// Extract parameters for Place
                if (AR != null && AR != string.Empty && AR [0] == '@')
                {
                    try
                    {
                        string[] B = AR.Split(new char[] { ':' });

                        AR = B[1];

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

                // Two components are x and z scaled down by 10: "25,40" gives (2.5, 0, 4).
                // Otherwise the order is x, z, y with no scaling: "1,2,3" gives (1, 3, 2). A
                // single component throws at index 1, which leaves only x set. Unparseable numbers
                // stay 0.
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
                        float.TryParse(Components[0], out Offset.x);
                        float.TryParse(Components[1], out Offset.z);
                        float.TryParse(Components[2], out Offset.y);
                    }
                    catch
                    {
                    }
                }

                Quaternion Rotation = Quaternion.identity;

                // A missing rotation attribute defaults to "0,0,0", which parses to the identity.
                AR = node.Attributes["rotation"] != null ? node.Attributes["rotation"].Value : "0,0,0";

                // A bound rotation reuses the PhysicalBinding made for a bound position, or
                // creates one, and sets its Rotation path. A missing ':' part falls back to
                // "0,0,0".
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
                        AR = "0,0,0";
                    }
                }

                Components = AR.Split(new char[] { ',' });

                try
                {
                    // Three components are Euler angles in degrees. Any other count is read as raw
                    // x, y, z, w quaternion values. Fewer than four values, or bad numbers, log a
                    // warning and use the identity.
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

                // A missing scale attribute throws in the outer try and keeps (1,1,1). A malformed
                // value throws in the inner try and also gives Vector3.one.
                Vector3 Scale = new Vector3(1, 1, 1);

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

                // The "Dynamic Objects" root is created once per construction, at the origin with
                // unit scale.
                if (Environment == null)
                {
                    Environment = new GameObject();
                    Environment.transform.position = new Vector3(0, 0, 00);
                    Environment.transform.rotation = Quaternion.identity;
                    Environment.transform.localScale = new Vector3(1, 1, 1);

                    Environment.name = "Dynamic Objects";
                }

                // The pose is set in world space while the cube has no parent. Assigning the
                // parent below keeps that world pose.
                G.transform.localScale = Scale;
                G.transform.rotation = Rotation;
                G.transform.position = Offset;

                // A relativeto id above 0 queues the cube for re-parenting with its pose kept as
                // local values. A missing, zero, negative or non-numeric value leaves the cube
                // under ObjectBase.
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
                    COI.Pos = Offset;
                    COI.Rot = Rotation;
                    COI.Scale = Scale;

                    children_lower_priority.Add(COI);
                }

                // Check for object base.
                if (ObjectBase == null)
                {
                    ObjectBase = new GameObject();
                    ObjectBase.transform.position = Vector3.zero;
                    ObjectBase.transform.localScale = new Vector3(1, 1, 1);
                    ObjectBase.transform.rotation = Quaternion.identity;

                    ObjectBase.transform.name = "Dynamic Object Base";

                    LocalIPCServer.Instance.BaseObject = ObjectBase;
                    InteractionSystem.SetBaseObject(ObjectBase);
                }

                G.transform.parent = ObjectBase.transform;
                // Assigning a tag that Unity's tag manager does not define throws, so
                // "Visualisation" must exist in the project.
                G.tag = "Visualisation";
                G.layer = LayerNumber;

                // A non-numeric model attribute gives ModelID 0.
                try
                {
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

                // The optional tag attribute becomes the ERN, which stays empty when the attribute
                // is absent.
                XmlNode ERNNode = node.Attributes.GetNamedItem("tag");
                
                if(ERNNode != null)
                {
                    O.ERN = ERNNode.Value;
                }
				
				// Only assets that received a cube reach ObjectsPresent, so InitialTotal counts
				// placed assets rather than all assets.
				ObjectsPresent.Add(O);

                // Behaviour and binding children are read only for assets that got a cube.
                // Model-less assets reach the binding stage with no ToBind entries and no
                // per-asset behaviours.
                foreach (XmlNode Node in node.ChildNodes)
                {
                    // Each child element of a behaviour(s) node becomes one BehaviourDetails aimed
                    // at this asset. Its attributes are copied as properties and any nested nodes
                    // are kept for later use.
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

                    // A binding node also makes the asset a binding asset, in addition to any
                    // ToBind entries.
                    if (Node.Name == "binding")
                    {
                        Bindings = true;

                        foreach (XmlNode Links in Node.ChildNodes)
                        {
                            try
                            {
                                BindingInstructions BI = new BindingInstructions();

                                BI.AssetID = O.ID;
                                BI.SubComponent = Links.Attributes["path"].Value;
                                // BoundTo 0 means no source yet. The first parsed property fills
                                // it below unless an explicit bound asset was given.
                                BI.BoundTo = 0;   // Primary Source

                                // An identity link copies identity unless it names a numeric
                                // boundasset. In that case BoundTo is that id and CopyIdentity is
                                // false. Each child adds one property, and the link is queued even
                                // if none of its children parse.
                                if (Links.Name == "identity")
                                {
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

                                    ToBind.Add(BI);
                                }
                                else
                                {
                                    // Any other link carries exactly one property taken from its
                                    // own attributes. Example: boundasset "17" with BoundTo still
                                    // 0 gives BoundTo 17. A missing or non-numeric boundasset or
                                    // boundproperty throws to the handler below, and the link is
                                    // not queued.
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
                                try
                                {
                                    // If the path attribute is itself missing, this log throws and
                                    // the shorter message below is used.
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
                // The whole binding stage shares one try, so any exception drops this asset's
                // BindingAssetDetail before Assets.Add and logs a warning. A bad value node
                // therefore loses every property of the asset.
                if (Bindings)
                {
                    BindingAssetDetail BA = new BindingAssetDetail();


                    BA.ID = O.ID;
                    BA.Name = O.Name;
                    BA.ERN = O.ERN;

                    foreach (XmlNode Node in node.ChildNodes)
                    {
                        // Only value nodes with an id attribute become properties. A missing
                        // proptype attribute throws to the outer handler.
                        if (Node.Name == "value")
                        {
                            XmlNode Attr = Node.Attributes.GetNamedItem("id");
                            if (Attr != null)
                            {
                                BindingAssetProperty BAP = new BindingAssetProperty();

                                BAP.ID = int.Parse(Attr.Value);
                                string PropType = Node.Attributes["proptype"].Value;

                                // The value is taken from the first attribute found in this order.
                                // measurement keeps the declared proptype. status sets PropType
                                // "STATE". state sets "STATUS". value sets "ENUM".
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
                                // AOE properties keep radius and cluster in Range and skip
                                // formatting. They are added only when both numbers parse.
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

                                // A non-AOE node with none of the four value attributes is
                                // skipped.
                                if (BAP.Value == null)
                                {
                                    continue;
                                }

                                // Places sets the decimal digits used in the units format and
                                // defaults to 2.
                                int Places = 2;

                                Attr = Node.Attributes.GetNamedItem("places");

                                if (Attr != null)
                                {
                                    Places = int.Parse(Attr.Value);
                                }

                                Attr = Node.Attributes.GetNamedItem("origin");
                                // A reference-origin value records its name and adds a
                                // DynamicShowProperty behaviour that carries the node's from and
                                // id attributes.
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

                                // Units take precedence over the type-based formats. Example:
                                // places 3 and units "kPa" give "{0:f3}kPa".
                                if (Attr != null)
                                {
                                    BAP.Format = "{0:f" + Places + "}" + Attr.Value;
                                }
                                else if (PropType == "STATUS")
                                {
                                    // Example: off "Closed" and on "Open" give "|0=Closed|1=Open".
                                    BAP.Format = "|0=" + Node.Attributes["off"].Value + "|1=" + Node.Attributes["on"].Value;
                                }
                                else if (PropType == "ENUM")
                                {
                                    // Build From enum
                                    string F = string.Empty;

                                    // The enum attribute holds '^'-separated "key=label" entries.
                                    // A key may be a range whose upper end is excluded, unlike
                                    // SkipLoading. Example: "0=Off^1-3=Run" gives
                                    // "|0=Off|1=Run|2=Run". Entries without '=' are ignored.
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
                                    BAP.Format = "{0}";
                                }

                                // min defaults to 0. max defaults to 1 for STATUS, so both on and
                                // off fit the range, and to 0 otherwise.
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
                Debug.LogWarning("Exception Occured When Processing Bindings: " + F.Message + " / " + F.StackTrace);
            }
            #endregion
        }

        Debug.Log("Basic Asset Info Loaded");

        // Each queued child is attached to the first present asset with the matching id. Its local
        // pose is then set to the parsed values, including the divide by 10 already applied to
        // two-component positions. With no matching asset it stays under ObjectBase.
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
                COI.G.transform.parent = OD.Temporary.transform;
                COI.G.transform.localPosition = COI.Pos;
                COI.G.transform.localRotation = COI.Rot;
                COI.G.transform.localScale = COI.Scale;
            }
        }

        // InitialTotal counts only assets with a cube, after exclusions and skips.
        InitialTotal = ObjectsPresent.Count;
        Loadable = true;
        Loading = false;
        // Build Environment

        XmlNodeList environments = doc.GetElementsByTagName("environment");
        
        // Behaviours under an environment element get TargetAsset 0, since they belong to no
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
    
    //Once we have all the environments, we need to adjust their placements so that they are aligned properly.
    private void CorrectPlacement()
    {
        // Returns at once after the first complete run, so placement, clip distance and lighting
        // are set up only once. The flag is set only at the end, so a run that throws is attempted
        // again on the next call.
        if (PlacementCorrected)
        {
            return;
        }

        // Called before any of the bounds below are read.
        AllEnvironmentsComplete();

        LevelUI LU = LevelControl.GetComponent<LevelUI>();

        // TotalTravel is the length of MovementDir scaled per axis by the bounds. Example:
        // direction (0,1,0) and size (10,20,30) give 20.
        LU.TotalTravel = new Vector3(LU.MovementDir.x * EnvBoundSize.x, LU.MovementDir.y * EnvBoundSize.y, LU.MovementDir.z * EnvBoundSize.z).magnitude;

        Debug.LogError("Rescaling Based On Zero Point Of " + EnvBoundMin);

        // Only objects whose parent has no parent are converted. An object is converted only if it
        // still sits at its original position. Its y and z are swapped before ARDIToUnity: (1,2,3)
        // is passed as (1,3,2).
        foreach (ObjectIndex OI in Created)
        {
            if (OI.G.transform.parent.parent != null)
            {
                continue; // no don't touch
            }

            if (OI.OriginalPosition == OI.G.transform.position)
            {
				Vector3 Current = OI.G.transform.position;
				Vector3 TestPos = new Vector3(Current.x, Current.z, Current.y);
                OI.G.transform.position = EnvironmentConstraints.ARDIToUnity(TestPos);
            }
        }
        Camera S = Camera.main;

        // Far clip is three times the bounds diagonal, but never below 1000. Example: size
        // magnitude 300 gives 900, which is raised to 1000. The VEMouseUI distance uses the
        // unclamped 900.
        float MaximumDistanceFromScene = EnvBoundSize.magnitude*3.0f;
        if(MaximumDistanceFromScene < 1000)
        {
            MaximumDistanceFromScene = 1000; //Enforce a minimum far clip distance
        }
        S.farClipPlane = MaximumDistanceFromScene;
        VEMouseUI M = S.gameObject.GetComponent<VEMouseUI>();

        if (M != null)
        {
            M.Distance = EnvBoundSize.magnitude*3.0f;
        }

        // LoadWaitTimeout is stamped with the time placement finished.
        LoadWaitTimeout = Time.time;

        // The light sits above the asset bounds' centre by 1/50 of their diagonal and reaches
        // twice the diagonal. Example: a diagonal of 500 puts it 10 units up with range 1000.
        Bounds B = scriptperspective.GetAssetBounds();

        Lightbulb.transform.position = B.center + Vector3.up * (B.size.magnitude / 50f);
        Lightbulb.GetComponent<Light>().range = B.size.magnitude * 2;

        PlacementCorrected = true;
    }
}
