/*
 * Finishes building a loaded environment over several frames. AddRelationships turns the
 * Relationships list into RelDetail records, sets layers and colliders, runs configured
 * behaviours, wires occluders and refreshes other components on the DataCore object. It then fixes
 * rigidbodies and loads textures, and in production mode starts LoadAlerts and LoadAdditionalData
 * without waiting for them. ApplyBehaviours resolves each BehaviourDetails entry to a
 * DynamicBehaviour type by reflection and fills its members from strings, with TranslateProperties
 * swapping numeric property IDs for names. It then applies them in sorted order, yielding a frame
 * between priority levels, and records each behaviour and what it created on the asset's
 * ObjectIndex so RevertBehaviours can undo them. LoadAlerts attaches alarm components for server
 * alerts and finally sets AlertsAdded and re-enables this component.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using UnityEngine.UI;
using System.Reflection;
using System;
using System.Linq;

public partial class OptimisedEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Sets RelationshipsAdded before the first yield, so the flag is already true while the rest
    /// of this work is spread over later frames.
    /// </summary>
    private IEnumerator AddRelationships()
    {
        RelationshipsAdded = true;
        // Each yield return 0 waits one frame, giving the status text set just before a chance to
        // appear before the next heavy step.
        yield return 0;
        CorrectPlacement();
        yield return 0;
        ShowObjects();
        Diagnostics("Beginning Relationship Assignment");
        RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
        // Details is sized to Relationships.Count and filled through x in the same order, so
        // position i in RD.Relationships matches the i-th relationship.
        RelDetail[] Details = new RelDetail[Relationships.Count];
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Assigning Relationships");
            VEText.text = "Assigning Relationships";
        }
        yield return 0;
        int x = 0;
        foreach (RelationInfo RI in Relationships)
        {
            RelDetail RedNet = new RelDetail();
            RedNet.Name = RI.Name;
            RedNet.Forwards = RI.DownName;
            RedNet.ForwardsString = RI.DownName;
            RedNet.Backwards = RI.UpName;
            RedNet.BackwardsString = RI.UpName;
            RedNet.Colour = RI.Colour;
            RedNet.ID = RI.ID;
            // Passes is a comma-separated list of property IDs; each ID is looked up in
            // PropertyList and its name stored at the same position. For example "3,,7" gives a
            // three-slot array holding the name for 3, null, then the name for 7; empty entries
            // and unknown IDs stay null.
            if (RI.Passes != string.Empty)
            {
                // A non-numeric entry makes int.Parse throw; the empty catch drops it, so names
                // already written stay and later entries are not read.
                try
                {
                    string[] Str = RI.Passes.Split(',');
                    string[] NameArray = new string[Str.Length];
                    int Y = -1;
                    foreach (string S in Str)
                    {
                        // Y advances before the empty check so each name lands at the index of its
                        // entry, keeping gaps aligned.
                        Y++;
                        if (S != string.Empty)
                        {
                            string Name = string.Empty;
                            int ID = int.Parse(S);
                            foreach (PropertyInfo PI in PropertyList)
                            {
                                if (PI.ID == ID)
                                {
                                    Name = PI.Name;
                                    break;
                                }
                            }
                            if (Name != string.Empty)
                            {
                                NameArray[Y] = Name;
                            }
                            // The same array is assigned each time, so later writes still show
                            // through; if every entry is empty, FlowVariables is never set.
                            RedNet.FlowVariables = NameArray;
                        }
                    }
                }
                catch
                {

                }

            }
            // Any type name other than exactly "physical", compared case-sensitively, marks the
            // relationship as thin.
            if (RI.TypeName != "physical")
            {
                RedNet.Thin = true;
            }
            Details[x] = RedNet;
            x++;
        }
        RD.Relationships = Details;
        Debug.Log("There are " + Relations.Count + " Relationships To Be Added Across " + Created.Count + " Objects");
        Diagnostics("Adding Relationships");
        AddRelationshipsToAssets();
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Finalising World Sizing");
            VEText.text = "Finalising World Sizing";
        }
        yield return 0;
        foreach (ObjectIndex Index in Created)
        {
            SetChildLayers(Index.G, LayerNumber);
            AddBaseCollider(Index.G);   // before the effects, which may turn it off (Unselectable); StartFade adds none then
        }
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Preparing Effects");
            VEText.text = "Preparing Effects";
        }
        yield return 0;
        // Yielding on StartCoroutine waits until ApplyBehaviours has finished, including its
        // per-priority frame yields, before scene data is prepared.
        if (EnableEffects)
        {
            yield return StartCoroutine(ApplyBehaviours());
        }
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Preparing Scene Data");
            VEText.text = "Preparing Scene Data";
        }
        yield return 0;
        // For each occluder ID, every Created entry with that ID gets an OpenChildren component;
        // an ID listed twice in Occluders adds two components.
        foreach (int ID in Occluders)
        {
            foreach (ObjectIndex Index in Created)
            {
                if (Index.ID == ID)
                {
                    OpenChildren OC = Index.G.AddComponent<OpenChildren>();
                    OC.Name = "Look Inside";
                    OC.AssetName = Index.G.name;
                    OC.ARDIID = ID;
                    OC.Builder = this;

                }
            }
        }
        // Each component is fetched from the DataCore object and null-checked, so a missing one is
        // simply skipped.
        InteractionSystem Sys = DataCore.GetCore().GetComponent<InteractionSystem>();
        if (Sys != null)
        {
            Sys.UpdateList();
        }
        SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();
        if (SI != null)
        {
            SI.Reload();
        }
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Optimising Scene");
            VEText.text = "Optimising Scene";
        }
        yield return 0;
        // When InPlaceLoading is non-zero, the last entry of Created is taken as the asset being
        // loaded, so Created must not be empty. Every collider beneath it gets a Rigidbody, added
        // if absent, with zero mass and kinematic set.
        if (InPlaceLoading == 0)
        {
            OptimiseRigidBodies();
        }
        else
        {
            // Always mark a preloaded physical assets as kinematic
            ObjectIndex Target = Created[Created.Count - 1];
            Collider[] ColliderList = Target.G.GetComponentsInChildren<Collider>();
            for (int p = 0; p < ColliderList.Length; p++)
            {
                // The Rigidbody is looked up on the collider's own GameObject, so each collider
                // object gets its own body.
                Rigidbody RB = ColliderList[p].GetComponent<Rigidbody>();
                if (RB == null)
                {
                    RB = ColliderList[p].gameObject.AddComponent<Rigidbody>();
                }
                RB.mass = 0;
                RB.isKinematic = true;
            }
        }
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        if (DMB != null)
        {
            DMB.ReloadObjectList();
            DMB.ProcessSubModes();
        }
        // Any exception from PFM.Apply is discarded, so loading still continues to textures.
        try
        {
            PropertyFlowManager PFM = DataCore.GetCore().GetComponent<PropertyFlowManager>();
            if (PFM != null)
            {
                PFM.Apply();
            }
        }
        catch
        {

        }
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Loading Textures");
            VEText.text = "Loading Textures";
        }
        yield return 0;
        Diagnostics("Loading Textures");
        // TextureLoading is raised before LoadTextures runs, and IsLoading is cleared as soon as
        // that call returns.
        TextureLoading = true;
        LoadTextures();
        IsLoading = false;
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Loading Alerts");
            VEText.text = "Loading Alerts";
        }
        // Both coroutines start without being awaited, so AddRelationships ends while they run. In
        // other modes LoadAlerts never runs here, so AlertsAdded and the re-enabling at its end do
        // not happen from this path.
        if (Mode == BuildMode.Production)
        {
            StartCoroutine(LoadAlerts());
            StartCoroutine(LoadAdditionalData());
        }
    }

    /// <summary>
    /// Requests the names of extra server-side properties for EnvironmentAsset; yielding on the WWW
    /// object waits until the download completes.
    /// </summary>
    IEnumerator LoadAdditionalData()
    {
        // now, make a call to get additional server side data
        WWW Additional = new WWW("http://" + ServerName + "/api/ve/getadditionalproperties?env=" + EnvironmentAsset);
        yield return Additional;

        // On a request error only an error is logged and the display modes are left unchanged.
        if (string.IsNullOrEmpty(Additional.error))
        {
            // create a display mode for each additional data source

            XmlDocument Doc = new XmlDocument();
            // With XmlResolver null, the parser does not fetch external resources that the XML
            // refers to.
            Doc.XmlResolver = null;
            Doc.LoadXml(Additional.text);
            XmlNodeList Lst = Doc.GetElementsByTagName("available");

            DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
            foreach (XmlNode Nd in Lst)
            {
                bool Exists = false;
                var Val = Nd.Attributes["propertyname"].Value;
                // The loop does not break, so every display mode with a matching name is flagged
                // as having additional data.
                foreach (DisplayModeInfo DMI in DMB.DisplayModes)
                {
                    if (DMI.Name == Val)
                    {
                        // Our file already includes a display mode for this additional property source, record the fact
                        DMI.AdditionalData = true;
                        UnityEngine.Debug.Log("Display mode " + DMI.Name + " includes additional server-side data.");
                        Exists = true;
                    }
                }

                // Double check our metadata server list against the dynamic list
                if (Exists == false)
                {
                    Debug.Log("Found New Display Mode!");

                    // Sort our modes out
                    DisplayModeInfo Others = null;
                    foreach (DisplayModeInfo DMI in DMB.DisplayModes)
                    {
                        if (DMI.Name == "Others")
                        {
                            Others = DMI;
                            break;
                        }
                    }
                    DisplayModeInfo NewOthers = null;
                    List<DisplayModeInfo> All = new List<DisplayModeInfo>();
                    // The new Others mode gets a floating 0 to 100 range and the DMB defaults and
                    // goes at the end of DisplayModes. Later properties find it by name and do not
                    // create a second one.
                    if (Others == null)
                    {
                        // needs to create one
                        foreach (DisplayModeInfo DMI in DMB.DisplayModes)
                        {
                            All.Add(DMI);
                        }
                        NewOthers = new DisplayModeInfo();
                        NewOthers.Name = "Others";
                        NewOthers.RangeStyle = DisplayModeInfo.RangeType.floating;
                        NewOthers.ScaleImage = DMB.DefaultScale;
                        NewOthers.VariableMaterial = DMB.DefaultVariableMaterial;
                        NewOthers.DefaultRange = new Vector2(0, 100);
                        NewOthers.ReplaceOthers = true;
                        All.Add(NewOthers);
                        Others = NewOthers;
                        DMB.DisplayModes = All.ToArray();
                    }

                    // DisplayModes is an array, so adding means copying into a list and replacing
                    // it. It is rebuilt after any Others creation, so the new mode lands after
                    // Others.
                    All = new List<DisplayModeInfo>();

                    foreach (DisplayModeInfo DMI in DMB.DisplayModes)
                    {
                        All.Add(DMI);
                    }

                    // The new mode is a floating 0 to 100 scale overlay marked as additional data,
                    // titled with its property name and grouped under Others.
                    DisplayModeInfo NewMode = new DisplayModeInfo();
                    NewMode.Name = Nd.Attributes["propertyname"].Value;
                    NewMode.RangeStyle = DisplayModeInfo.RangeType.floating;
                    NewMode.ScaleImage = DMB.DefaultScale;
                    NewMode.VariableMaterial = DMB.DefaultVariableMaterial;
                    NewMode.DefaultRange = new Vector2(0, 100);
                    NewMode.ReplaceOthers = true;
                    NewMode.SubModeOf = "Others";
                    NewMode.AdditionalData = true;
                    NewMode.DifferentialScaleImage = DMB.DefaultDiffScale;
                    NewMode.Title = NewMode.Name;
                    NewMode.Overlay = DisplayModeInfo.OverlayMode.scale;
                    All.Add(NewMode);
                    DMB.DisplayModes = All.ToArray();

                    // A null SubModes is treated as empty. For example SubModes {"A"} plus
                    // property "B" becomes {"A","B"}. If the XML names "B" again, the earlier loop
                    // now finds the mode and only flags it, so nothing is duplicated.
                    List<string> Submodes = new List<string>();
                    if (Others.SubModes != null)
                    {
                        foreach (string SM in Others.SubModes)
                        {
                            Submodes.Add(SM);
                        }
                    }
                    Submodes.Add(Nd.Attributes["propertyname"].Value);
                    Others.SubModes = Submodes.ToArray();
                }

            }
        }
        else
        {
            UnityEngine.Debug.LogError("Couldn't Get Additional Data List");
        }
    }
    /// <summary>
    /// AlertsAdded is cleared at the start and set only at the end, after every alert binding and
    /// the data source setup are done. The stopwatch times just the request.
    /// </summary>
    IEnumerator LoadAlerts()
    {
        AlertsAdded = false;
        ConnectionDetails.SetMessage("Loading Alerts");
        VEText.text = "Loading Alerts";
        System.Diagnostics.Stopwatch Watcher = new System.Diagnostics.Stopwatch();
        Watcher.Start();
        Debug.Log("Querying... " + "http://" + ServerName + "/api/getenvalerts?id=" + EnvironmentAsset);
        WWW EnvAlert = new WWW("http://" + ServerName + "/api/getenvalerts?id=" + EnvironmentAsset);
        yield return EnvAlert;
        Watcher.Stop();
        Debug.LogError("Loading Alerts - Time Elpapsed: " + Watcher.Elapsed);

        // A RelationshipPathCollection is ensured on the DataCore object, added if absent, before
        // any alert is handled.
        RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        if (RPC == null)
        {
            RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
        }

        int acount = 0;

        // A failed request skips all alert parsing, but the tail below still runs: list update,
        // data source enabling, AlertsAdded and re-enabling.
        if (!string.IsNullOrEmpty(EnvAlert.error))
        {
            Debug.LogError("Failed To Get Alert Data");
        }
        else
        {
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            Doc.LoadXml(EnvAlert.text);
            // This DSS is the component on the DataCore object; the later this.DSS refers to the
            // class's own field.
            DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
            XmlNodeList Lst = Doc.GetElementsByTagName("alert");
            int TotalAlertCount = Lst.Count;
            acount = 0;
            // With InPlaceLoading set, alerts for other assets hit continue inside the try, which
            // also skips acount++, so they never count toward progress.
            foreach (XmlNode Nd in Lst)
            {
                GameObject G = null;
                try
                {
                    int ID = int.Parse(Nd.Attributes["asset"].Value);
                    if (InPlaceLoading != 0)
                    {
                        if (ID != InPlaceLoading)
                        {
                            continue;
                        }
                    }
                    // The target is the first Created entry with the asset ID, else IDMapping. A
                    // missing key throws inside the inner try and leaves G null, so that alert is
                    // ignored but still counted.
                    foreach (ObjectIndex Obj in Created)
                    {
                        if (Obj.ID == ID)
                        {
                            G = Obj.G;
                            break;
                        }
                    }
                    if (G == null)
                    {
                        try
                        {
                            G = IDMapping[ID];
                        }
                        catch
                        {

                        }
                    }
                    if (G != null)
                    {
                        // A from attribute names another source asset. If that asset is among
                        // Created with a live GameObject, the alert is skipped here. If it is
                        // unparseable or not created, the alert attaches to G and the path uses
                        // the from value.
                        XmlNode Feedback = Nd.Attributes.GetNamedItem("from");
                        if (Feedback != null)
                        {
                            bool Skip = false;
                            try
                            {
                                int FBFrom = int.Parse(Feedback.Value);
                                foreach (ObjectIndex Obj in Created)
                                {
                                    if (Obj.ID == FBFrom)
                                    {
                                        if (Obj.G != null)
                                        {
                                            Skip = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }

                            if (Skip) continue;
                        }
                        // Each alert adds a new SharedProperty and DigitalAlarmResponse pair, so
                        // several alerts on one asset give several pairs. The alarm watches the
                        // property by its alert name.
                        SharedProperty SP = G.AddComponent<SharedProperty>();
                        G.tag = "Visualisation";
                        SP.Name = Nd.Attributes["name"].Value;
                        SP.Value = Nd.Attributes["state"].Value;
                        DigitalAlarmResponse DAR = G.AddComponent<DigitalAlarmResponse>();
                        DAR.Property = SP.Name;
                        DAR.AlarmName = Nd.Attributes["name"].Value;
                        DAR.AlarmShader = DefaultAlarmShader;
                        DAR.AlarmAnimation = DefaultAlarmAnimation;
                        DAR.AlarmIf = 1;
                        DAR.ARDIID = Nd.Attributes["id"].Value;
                        string From = Nd.Attributes["asset"].Value;
                        if (Feedback != null)
                        {
                            From = Feedback.Value;
                        }
                        // Path is source, -1 and alert id joined with colons. For example asset 42
                        // with id 900 gives "42:-1:900", and with from="17" it gives "17:-1:900".
                        string Path = From + ":-1:" + Nd.Attributes["id"].Value;
                        DSS.AddData(SP, Path, false);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("Error parsing alert - " + ex.Message + " / " + ex.StackTrace);
                }
                acount++;
                
                // Every tenth alert reports progress and yields a frame. With 25 alerts, updates
                // come at 10 (0.4) and 20 (0.8), and the last five produce none.
                if ((acount % 10)==0)
                {
                    ConnectionDetails.SetPercentage(((float)acount / (float)(TotalAlertCount)));
                    yield return 0;
                }
            }

        }
        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        if (IS != null)
        {
            IS.UpdateList();
        }
        // The message respects Reloaded, but the VEText line is set either way.
        if (!EnvironmentsLoaded)
        {
            if (!Reloaded)
            {
                ConnectionDetails.SetMessage("Loading Environments");
            }
            VEText.text = "Loading Environments";
        }
        // The field's source is switched on only here, after the alert loop has registered its
        // bindings.
        if (this.DSS != null)
        {
            Debug.Log("Enabling Dynamic Server Data");
            if (this.DSS.DataList.Count == 0)
            {
                // make a junk binding, to start the thread to just wait for the next change
                GameObject NewModule = new GameObject("Data Reciever");
                SharedVariable SP = NewModule.AddComponent<SharedVariable>();
                SP.Name = "Temporary";
                SP.Value = "0";
                SP.Visible = false;
                SP.Minimum = 0;
                SP.Maximum = 0;
                this.DSS.AddData(SP, "1:1:na", false);
            }
            this.DSS.enabled = true;
        }

        // The completion message is only shown when VEText already holds text.
        if (VEText.text != string.Empty)
        {
            ConnectionDetails.SetMessage("Waiting for Completion");
            VEText.text = "Waiting for Completion";
        }

        // When the source is neither Waiting nor Processing, this later message replaces "Waiting
        // for Completion".
        if ((this.DSS != null) && (this.DSS.Stat != DynamicServerSource.Status.Waiting) && (this.DSS.Stat != DynamicServerSource.Status.Processing))
        {
            ConnectionDetails.SetMessage("Waiting for Live Data");
            VEText.text = "Waiting for Live Data";
        }
        AlertsAdded = true;
        enabled = true;     // Update stopped after LoadRelationships: resume it to show the scene and fade in

    }


    /// <summary>
    /// Rewrites a bracketed reference so numeric property IDs become names, using PropertyList.
    /// Other strings come back unchanged. A bracketed string must be at least two characters, since
    /// S[1] is read and the last character is dropped as the closing bracket.
    /// </summary>
    string TranslateProperties(string S)
    {
        if (S == string.Empty) return string.Empty;
        if (S[0] == '[')
        {
            // This is a special command - should correct the content within the brackets
            bool Negation = false;
            // Negation: "[!12]" is handled as "[12]", and the "!" is put back at the end, giving
            // "[!Temp]" when ID 12 is named Temp.
            if (S[1] == '!')
            {
                S = "[" + S.Substring(2);
                Negation = true;
            }
            string[] Complex = S.Substring(1, S.Length - 2).Split('|');
            // Simple form with optional colon suffixes. "[12:a:b]" is cut to "[12]", renamed to
            // "[Temp]", then the suffixes are re-added, giving "[Temp:a:b]". Without suffixes the
            // whole string must match "[ID]" exactly to be replaced.
            if (Complex.Length == 1)
            {
                // use the old method
                string[] Immediate = S.Substring(1, S.Length - 2).Split(':');
                if (Immediate.Length > 1)
                {
                    S = "[" + Immediate[0] + "]";
                }

                foreach (PropertyInfo PI in PropertyList)
                {
                    S = S.Replace("[" + PI.ID + "]", "[" + PI.Name + "]");
                }
                if (Immediate.Length > 1)
                {
                    S = S.Substring(0, S.Length - 1);
                    for (int z = 1; z < Immediate.Length; z++)
                    {
                        S = S + ":" + Immediate[z];
                    }
                    S = S + "]";
                }


            }
            else
            {
                // Parse I
                try
                {
                    // Pipe form: only the first segment is treated as an ID. "[12|x|y]" becomes
                    // "[Temp|x|y]". A non-numeric first segment throws in int.Parse and is left as
                    // it is.
                    int PID = int.Parse(Complex[0]);
                    foreach (PropertyInfo PI in PropertyList)
                    {
                        if (PID == PI.ID)
                        {
                            Complex[0] = PI.Name;
                        }
                    }
                }
                catch
                {

                }
                // Now we've corrected any IDs, just re-insert
                S = "[";
                for (int x = 0; x < Complex.Length; x++)
                {
                    if (x != 0)
                    {
                        S += "|";
                    }
                    S = S + Complex[x];
                }
                S += "]";
            }
            if (Negation)
            {
                S = "[!" + S.Substring(1);
            }
        }
        return S;
    }

    /// <summary>
    /// Handles only "Name" entries, since the switch sends every other name to continue. It gives
    /// the target, or the child reached through appliesto, an Identity if it has none.
    /// </summary>
    void ApplyPreBehaviours()
    {
        foreach (BehaviourDetails BD in Behaviours)
        {
            switch (BD.Name)
            {
                case "Name":
                    break;
                default:
                    continue;
            }

            GameObject Target = null;
            foreach (ObjectIndex OI in Created)
            {
                if (OI.ID == BD.TargetAsset)
                {
                    Target = OI.G;
                    break;
                }
            }
            if (Target == null) continue;

            GameObject Find = Target;
            if (BD.Properties.ContainsKey("appliesto"))
            {
                // This can apply to a child mesh - locate
                string[] Sub = BD.Properties["appliesto"].Split('/');
                Find = FollowPath(Target, 0, ref Sub);
            }

            if (BD.Name == "Name")
            {
                Identity I = Find.GetComponent<Identity>();
                if (I == null)
                {
                    // Cool, we need to name this one!
                    I = Find.AddComponent<Identity>();
                    // For example asset "Pump" with name "Motor" gives "Pump Motor". The Identity
                    // carries the parent asset's ID, so IDMapping keeps only the first object
                    // named for that asset.
                    I.Name = Target.name + " " + BD.Properties["name"];
                    I.Secondary = true;
                    I.Searchable = false;
                    I.ARDIID = BD.TargetAsset;
                    if (!IDMapping.ContainsKey(I.ARDIID))
                    {
                        IDMapping.Add(BD.TargetAsset, I.gameObject);
                    }
                    // A BoxCollider is added when the object has no collider of its own.
                    Collider Col = Find.GetComponent<Collider>();
                    if (Col == null)
                    {
                        Col = Find.AddComponent<BoxCollider>();
                    }
                }
            }


        }

    }

    /// <summary>
    /// Runs ModelInternalBehaviours on every created and mapped object, then turns each
    /// BehaviourDetails entry into a configured DynamicBehaviour and applies them in sorted order.
    /// </summary>
    IEnumerator ApplyBehaviours()
    {
        foreach (ObjectIndex OI in Created)
        {
            new ModelInternalBehaviours(this).Apply(OI.G);
        }
        foreach (GameObject G in IDMapping.Values)
        {
            new ModelInternalBehaviours(this).Apply(G);
        }
        // sort all the behaviours into appropriate 'Priority' levels
        List<DynamicBehaviour> StepsToRun = new List<DynamicBehaviour>();
        foreach (BehaviourDetails BD in Behaviours)
        {
            GameObject Target = null;
            foreach (ObjectIndex OI in Created)
            {
                if (OI.ID == BD.TargetAsset)
                {
                    Target = OI.G;
                    break;
                }
            }
            // Target lookup order is Created, then IDMapping, then the Environment object for
            // asset 0. Any other unknown asset is skipped.
            if (Target == null)
            {
                // This may be an environment wide Behaviour
                if (IDMapping.ContainsKey(BD.TargetAsset))
                {
                    Target = IDMapping[BD.TargetAsset];
                }
                else
                {
                    if (BD.TargetAsset == 0)
                    {
                        Debug.Log("Applying Environmental Behaviours");
                        Target = Environment;
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            // "#text" and "#comment" entries are skipped. "Override" is handled in place and never
            // added to StepsToRun.
            switch (BD.Name)
            {
                case "#text":
                    continue;
                case "#comment":
                    continue;
                case "Override":
                    {
                        try
                        {
                            // Override an existing behaviour setting
                            string TypeName = BD.Properties["behaviour"];
                            // Type.GetType with a name that is not assembly-qualified searches
                            // only the calling assembly and the core library.
                            Type T = Type.GetType(TypeName);

                            GameObject Find = Target;
                            if (BD.Properties.ContainsKey("appliesto"))
                            {
                                // This can apply to a child mesh - locate
                                string[] Sub = BD.Properties["appliesto"].Split('/');
                                Find = FollowPath(Target, 0, ref Sub);
                            }
                            if (Find != null)
                            {
                                // Locate the first component of the requested type
                                MonoBehaviour MB = null;
                                var comps = Find.GetComponents<MonoBehaviour>();
                                foreach (MonoBehaviour MBI in comps)
                                {
                                    // IsInstanceOfType also matches subclasses, so the first
                                    // component that is or derives from the requested type is
                                    // used.
                                    if (T.IsInstanceOfType(MBI))
                                    {
                                        MB = MBI;
                                        break;
                                    }
                                }

                                // Fields are matched case-insensitively and the value is converted
                                // by field type: Single, Double and Int32 are parsed, Boolean
                                // takes "0", "1" or bool.Parse, and any other type gets the raw
                                // string. A conversion failure is ignored.
                                string PropertyName = BD.Properties["property"].ToLower();
                                var fields = T.GetFields();
                                foreach (var fi in fields)
                                {
                                    string Name = fi.Name.ToLower();
                                    if (Name == PropertyName)
                                    {
                                        string Value = BD.Properties["value"];
                                        try
                                        {
                                            switch (fi.FieldType.Name)
                                            {
                                                case "Single":
                                                    fi.SetValue(MB, float.Parse(Value));
                                                    break;
                                                case "Double":
                                                    fi.SetValue(MB, double.Parse(Value));
                                                    break;
                                                case "Int32":
                                                    fi.SetValue(MB, int.Parse(Value));
                                                    break;
                                                case "Boolean":
                                                    {
                                                        bool B;
                                                        if (Value == "0") B = false;
                                                        else
                                                        {
                                                            if (Value == "1") B = true;
                                                            else
                                                            {
                                                                B = bool.Parse(Value);
                                                            }
                                                        }
                                                        fi.SetValue(MB, B);
                                                    }
                                                    break;
                                                default:
                                                    fi.SetValue(MB, Value);
                                                    break;
                                            }

                                        }
                                        catch
                                        {

                                        }

                                    }
                                }

                            }
                        }
                        catch (Exception E)
                        {
                            Debug.LogWarning("Override Failed - " + E.Message + " @ " + E.Source + " / " + E.StackTrace);
                        }
                    }
                    continue;

            }
            // LightingSet is raised before the type lookup, so it is set even if the behaviour
            // type is never found.
            if (BD.Name.ToLower() == "lightingfollow" || BD.Name.ToLower() == "dynamiclightingfollow")
            {
                LightingSet = true;
            }
            Type BehaviourType = null;
            try
            {
                // Lookup order is "Dynamic"+Name, Name, then both again with the first letter
                // raised and the rest lowered. "lightingFollow" is tried last as
                // "DynamicLightingfollow" and "Lightingfollow", so inner capitals are lost.
                BehaviourType = Type.GetType("Dynamic" + BD.Name);
                if (BehaviourType == null)
                {
                    BehaviourType = Type.GetType(BD.Name);
                    if (BehaviourType == null)
                    {
                        // try some different case permutations
                        BehaviourType = Type.GetType("Dynamic" + BD.Name.Substring(0, 1).ToUpper() + BD.Name.Substring(1).ToLower());
                        if (BehaviourType == null)
                        {
                            BehaviourType = Type.GetType(BD.Name.Substring(0, 1).ToUpper() + BD.Name.Substring(1).ToLower());
                            if (BehaviourType == null)
                            {
                                Debug.LogError("Type Not Found: " + BD.Name + " - Behaviour Will Be Skipped");
                                AlarmManager.AddError("Type Not Found: " + BD.Name + " - Behaviour Will Be Skipped", Color.red, false, AlarmDetail.AlarmPriority.ErrorMinor);
                                continue;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception during the lookup skips the entry without logging.
                continue;
            }

            // TGT keeps the original target so the error can name it if the appliesto path cannot
            // be followed.
            GameObject TGT = Target;
            if (BD.Properties.ContainsKey("appliesto"))
            {
                // This can apply to a child mesh - locate
                string[] Sub = BD.Properties["appliesto"].Split('/');
                Target = FollowPath(Target, 0, ref Sub);
            }
            if (Target == null)
            {
                Debug.LogError("Couldn't find 'appliesto' asset when applying options to " + BD.Properties["appliesto"] + " on " + TGT.name);
                continue;
            }
            int ConditionSource = -1;
            if (BD.Properties.ContainsKey("conditionsource"))
            {
                ConditionSource = int.Parse(BD.Properties["conditionsource"]);
            }
            // The instance is made through its parameterless constructor and given this builder,
            // the resolved target and the asset ID.
            DynamicBehaviour DB = (DynamicBehaviour)Activator.CreateInstance(BehaviourType);
            DB.Parent = this;
            DB.gameObject = Target;
            DB.AssetID = BD.TargetAsset;
            // Public properties are matched case-insensitively to keys and assigned the translated
            // value as a string, without the type conversion that fields get.
            System.Reflection.PropertyInfo[] Props = BehaviourType.GetProperties();
            foreach (System.Reflection.PropertyInfo PI in Props)
            {
                string Name = PI.Name.ToLower();
                foreach (var Property in BD.Properties)
                {
                    if (Property.Key.ToLower() == Name)
                    {
                        PI.SetValue(DB, TranslateProperties(Property.Value), null);
                        break;
                    }
                }
            }
            // Every raw key and value is also copied into other without translation.
            foreach (var Property in BD.Properties)
            {
                DB.other.Add(Property.Key, Property.Value);
            }
            // Fields use the same conversion as Override, but on the translated value. The first
            // matching key wins, and conversion errors are ignored.
            FieldInfo[] Fields = BehaviourType.GetFields();
            foreach (var Field in Fields)
            {
                string Name = Field.Name.ToLower();
                foreach (var Property in BD.Properties)
                {
                    if (Property.Key.ToLower() == Name)
                    {
                        string Tranlsated = TranslateProperties(Property.Value);
                        try
                        {
                            switch (Field.FieldType.Name)
                            {
                                case "Single":
                                    Field.SetValue(DB, float.Parse(Tranlsated));
                                    break;
                                case "Double":
                                    Field.SetValue(DB, double.Parse(Tranlsated));
                                    break;
                                case "Int32":
                                    Field.SetValue(DB, int.Parse(Tranlsated));
                                    break;
                                case "Boolean":
                                    {
                                        bool B;
                                        if (Tranlsated == "0") B = false;
                                        else
                                        {
                                            if (Tranlsated == "1") B = true;
                                            else
                                            {
                                                B = bool.Parse(Tranlsated);
                                            }
                                        }
                                        Field.SetValue(DB, B);
                                    }
                                    break;
                                default:
                                    Field.SetValue(DB, Tranlsated);
                                    break;
                            }
                        }
                        catch
                        {
                        }
                        break;
                    }
                }
            }
            // An enabled key is also kept, translated, in EnabledValue, apart from any member
            // called enabled.
            if (BD.Properties.ContainsKey("enabled"))
            {
                DB.EnabledValue = TranslateProperties(BD.Properties["enabled"]);
            }
            StepsToRun.Add(DB);
        }
        // Sort relies on the DynamicBehaviour ordering. The loop below expects steps with equal
        // Priority to end up next to each other.
        StepsToRun.Sort();

        // Starting at int.MinValue yields a frame before the first group. For example priorities
        // 0, 0, 5 run as: yield, apply, apply, yield, apply.
        int LastPriority = int.MinValue;
        foreach (DynamicBehaviour Stp in StepsToRun)
        {
            ObjectIndex AssetDynamics = null;
            foreach (ObjectIndex OI in Created)
            {
                if (OI.ID == Stp.AssetID)
                {
                    AssetDynamics = OI;
                    break;
                }
            }
            int Pro = Stp.Priority;
            if (Pro != LastPriority)
            {
                yield return true;
                LastPriority = Pro;
            }
            try
            {
                // A Created record is kept only when it holds behaviours or objects, while the
                // behaviour itself is always listed. Both lists feed RevertBehaviours.
                DynamicBehaviour.Created C = Stp.Apply();
                if (C.Behaviours != null && C.Behaviours.Length > 0 || C.Objects != null && C.Objects.Length > 0)
                {
                    if (AssetDynamics.BehaviourChildren == null)
                    {
                        AssetDynamics.BehaviourChildren = new List<DynamicBehaviour.Created>();
                    }
                    AssetDynamics.BehaviourChildren.Add(C);
                }
                if (AssetDynamics.Behaviours==null)
                {
                    AssetDynamics.Behaviours = new List<DynamicBehaviour>();
                }
                AssetDynamics.Behaviours.Add(Stp);
            }
            catch (Exception ex)
            {
                Debug.LogError("Problem Applying Behaviour " + Stp.GetType().Name + " to asset " + Stp.gameObject.name + " : " + ex.Message + " / " + ex.StackTrace);
            }

        }
    }

    // Fetches the builder script from the live world and call's its internal revert functions
    public static void RevertBehavioursOnAsset(int id)
    {
        // Every Created entry with the ID is reverted; there is no break, so duplicate entries are
        // all handled.
        OptimisedEnvBuild EB = DataCore.GetCore().GetComponent<OptimisedEnvBuild>();
        foreach (ObjectIndex OI in EB.Created)
        {
            if (OI.ID == id)
            {
                EB.RevertBehaviours(OI);
            }
        }
    }

    public static void RevertBehaviourOnGameObject(GameObject G)
    {
        OptimisedEnvBuild EB = DataCore.GetCore().GetComponent<OptimisedEnvBuild>();
        foreach (ObjectIndex OI in EB.Created)
        {
            if (OI.G==G)
            {
                EB.RevertBehaviours(OI);
            }
        }
    }

    /// <summary>
    /// Unapplies each behaviour in the order they were applied, then walks the created records from
    /// last to first. Components are disabled and objects deactivated before Destroy, because
    /// Destroy waits until later in the frame. An error on one item is ignored and the rest still
    /// go.
    /// </summary>
    void RevertBehaviours(ObjectIndex OI)
    {
        if (OI.Behaviours!=null)
        {
            foreach (DynamicBehaviour DB in OI.Behaviours)
            {
                DB.Unapply();
            }
            OI.Behaviours.Clear();
        }
        if (OI.BehaviourChildren!=null)
        {
            int Count = OI.BehaviourChildren.Count - 1;
            for (int i = Count; i >= 0; i--)
            {
                if (OI.BehaviourChildren[i].Behaviours!=null)
                {
                    foreach (MonoBehaviour MB in OI.BehaviourChildren[i].Behaviours)
                    {
                        try
                        {
                            MB.enabled = false;
                            Destroy(MB);
                        }
                        catch
                        {

                        }
                    }
                }
                if (OI.BehaviourChildren[i].Objects!=null)
                {
                    foreach (GameObject G in OI.BehaviourChildren[i].Objects)
                    {
                        try
                        {
                            G.SetActive(false);
                            Destroy(G);

                        }
                        catch
                        {

                        }

                    }
                }
            }
            OI.BehaviourChildren.Clear();
        }
    }

    /// <summary>
    /// Adds an IgnorePosition component to G and, recursively and depth-first, to every descendant,
    /// with one call per object in the hierarchy.
    /// </summary>
    void IgnorePosition(GameObject G)
    {
        G.AddComponent<IgnorePosition>();
        for (int i = 0; i < G.transform.childCount; i++)
        {
            IgnorePosition(G.transform.GetChild(i).gameObject);
        }
    }
}
