/*
 * Builds and finishes a loaded training environment over many frames, driven from Update through
 * flags such as Initialised, Loadable, Complete, RelationshipsAdded, AlertsAdded and
 * EnvironmentsLoaded. Update requests one object model per frame from ObjectsPresent and then
 * calls ShowObjects, which attaches position and rotation data bindings and activates the objects.
 * The AddRelationships coroutine links objects with RelatedTo pairs and adds behaviours, colliders
 * and kinematic rigidbodies. It then chains into LoadAlerts, which attaches server alert values as
 * SharedProperty data. ApplyPreBehaviours and ApplyBehaviours configure components from
 * server-supplied behaviour entries by reflection, using TranslateProperties to turn property IDs
 * into names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Random = UnityEngine.Random;
using static TextureHub;

public partial class TrainingEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Attaches live-data bindings to every created object and makes the scene visible. The
    /// ObjectsShown flag makes the body run only once, so the second call from Update after
    /// relationships load does nothing. DSS is cached on the field here and later read by Update.
    /// </summary>
    void ShowObjects()
    {
        DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();

        if (ObjectsShown == false)
        {
            ObjectsShown = true;
            // Stays false unless some object receives a position or rotation binding, and decides
            // at the end whether DSS is enabled.
            bool propertiesadded = false;
            foreach (ObjectIndex d in Created)
            {
                // Every binding entry is scanned for each object, but only an entry whose key
                // equals the object's ID applies. An empty Position or Rotation string means that
                // channel is not bound.
                foreach (KeyValuePair<int, PhysicalBinding> pb in PhysicalBindings)
                {

                    if (pb.Key == d.ID)
                    {
                        if (pb.Value.Position != string.Empty)
                        {
                            // The SharedProperty holds the live value, and DSS.AddData links it to
                            // the server source named by the binding string. The binding component
                            // added below is given the same name, "Position", as its PropertyName.
                            SharedProperty SP = d.G.AddComponent<SharedProperty>();
                            SP.Name = "Position";
                            DataCore.GetCore().GetComponent<InteractionSystem>().UpdateListUnder(d.G);
                            DSS.AddData(SP, pb.Value.Position, true);

                            PositionBindingCombined newbind = d.G.AddComponent<PositionBindingCombined>();
                            // Each offset is copied from the matching axis of EnvBoundMin.
                            newbind.xoffset = TrainingEnvBuild.EnvBoundMin.x;
                            newbind.yoffset = TrainingEnvBuild.EnvBoundMin.y;
                            newbind.zoffset = TrainingEnvBuild.EnvBoundMin.z;
                            newbind.PropertyName = "Position";
                            propertiesadded = true;
                        }
                        if (pb.Value.Rotation != string.Empty)
                        {
                            SharedProperty SP = d.G.AddComponent<SharedProperty>();
                            SP.Name = "Rotation";
                            DataCore.GetCore().GetComponent<InteractionSystem>().UpdateListUnder(d.G);
                            DSS.AddData(SP, pb.Value.Rotation, true);
                            RotationBindingCombined newbind = d.G.AddComponent<RotationBindingCombined>();
                            newbind.PropertyName = "Rotation";
                            propertiesadded = true;
                        }
                    }
                }

                // Objects are activated here whether or not they had a binding.
                d.G.SetActive(true);
            }
            Debug.Log("Refreshing Interaction System Properties & Binding");
            string ObList = string.Empty;
            foreach (ObjectIndex d in Created)
            {
                ObList += ", " + d.ID + "=" + d.G.name;
            }


            // Name behaviours run before the bindings are applied, so the Identity components they
            // add already exist when ApplyBinding and the interaction list refresh run.
            ApplyPreBehaviours();

            foreach (BindingInstructions b in ToBind)
            {
                ApplyBinding(b);
            }

            InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
            if (IS != null)
            {
                IS.UpdateList();
            }

            // DSS stays disabled if no object was bound here; LoadAlerts enables it later whenever
            // it is present.
            if (propertiesadded == true)
            {
                DSS.enabled = true;
            }

            DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
            DMB.ReloadObjectList();

            SearchIndex.Refresh();
        }
    }

    /// <summary>
    /// Passes empty strings to ReloadAround. Update calls this when the server URL changes.
    /// </summary>
    void ReloadEverything()
    {
        Debug.LogError("Reloading!");
        ReloadAround(string.Empty, string.Empty);
    }

   

    /// <summary>
    /// Per-frame driver of the load sequence. Each stage is gated by flags so that it runs once,
    /// and the early return holds everything back until Initialised is set.
    /// </summary>
    void Update()
    {

        // The first URL seen is only recorded. A later, different URL triggers a full reload and
        // sets Reloaded, which suppresses the status messages in AddRelationships.
        if (Srv != null)
        {
            if (LastSrvName != string.Empty)
            {
                if (Srv.WebServerURL != LastSrvName)
                {
                    ReloadEverything();
                    Reloaded = true;
                    LastSrvName = Srv.WebServerURL;
                }
            }
            else
            {
                LastSrvName = Srv.WebServerURL;
            }
        }

        // VEFade holds the start time of the VEUI overlay fade, or -1 when no fade is running.
        if (VEFade != -1)
        {
            // Alpha falls from 1 to 0 over half a second. For example, 0.25 s after the start a is
            // 0.5 and alpha is 0.5; past 0.5 s the overlay is hidden and the fade cleared.
            float a = (Time.time - VEFade) * 2;
            if (a > 1)
            {
                VEFade = -1;
                VEUI.SetActive(false);
            }
            else
            {
                // If the overlay has no Image, the exception ends the fade by hiding the overlay
                // at once.
                try
                {
                    Image I = VEUI.GetComponent<Image>();
                    I.color = new Color(0, 0, 0, 1 - a);
                }
                catch
                {
                    VEFade = -1;
                    VEUI.SetActive(false);
                }
            }
        }



        if (AllDone == false)
        {
            // ServerName is read from ARDIServer until it is non-empty; Load and every request URL
            // need it.
            if (ServerName == string.Empty)
            {
                ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
            }

            // Load is called only while not initialised and with a positive AroundAsset. Otherwise
            // Update returns here each frame until something sets Initialised.
            if (ServerName != string.Empty && Initialised == false && AroundAsset > 0)
            {
                Load();
            }
            else
            {
                if (Initialised == false)
                {
                    return;
                }
            }

            // Construction starts once, after VEDetails has been filled in.
            if (VEDetails != string.Empty)
            {
                if (ConstructionStarted == false)
                {
                    ConstructionStarted = true;
                    StartConstruction(VEDetails);
                }
            }

            // Objects are taken from the front of ObjectsPresent, one per frame, while Loading is
            // false. This method sets Loading but never clears it, so each next object waits until
            // Loading is cleared.
            if (Loadable == true)
            {
                // With nothing left and no load in flight, loading is finished: Complete is set
                // and the objects are shown.
                if (Loading == false && ObjectsPresent.Count == 0)
                {
                    Loadable = false;
                    Complete = true;
                    ConnectionDetails.SetMessage("Building Scene");
                    VEText.text = "Building Scene";
                    Debug.Log("Load Complete!");
                    ShowObjects();
                }
                else
                {
                    if (Loading == false)
                    {
                        Loading = true;
                        // Entries without a Temporary object are dropped without a model request.
                        if (ObjectsPresent[0].Temporary != null)
                        {
                            Debug.Log("Loading Model for " + ObjectsPresent[0].Name);

                            GetObjectModel(ObjectsPresent[0]);
                        }
                        ObjectsPresent.RemoveAt(0);
                    }
                }
            }
            // Runs once after completion. ShowObjects here does nothing if the branch above
            // already showed the objects.
            if (Complete == true && RelationshipsAdded == false)
            {
                RelationshipsAdded = true;
                LoadRelationships(0);
                ShowObjects();
            }

            // The finishing stage waits until all four stages report done.
            if (Complete == true && RelationshipsAdded == true && AlertsAdded == true && EnvironmentsLoaded == true)
            {
                // The EnableWhenDone objects and the environment list are processed on every frame
                // in which Faded is still false.
                if (Faded == false)
                {
                    foreach (GameObject G in EnableWhenDone)
                    {
                        G.SetActive(true);
                    }

                    LoadEnvironmentList();

                }

                if (Faded == false || AwaitingFade == true)
                {
                    StartFade();
                }
                // While the data source is not yet subscribed but already holds data,
                // DynamicPositions is cleared 1.5 s after this condition was first seen. A
                // DelayTimer of -1 means the wait has not begun.
                if (DSS.Subscribed == false)
                {
                    if (DSS.DataList.Count > 0)
                    {
                        if (DynamicPositions == true)
                        {
                            if (DelayTimer == -1)
                            {
                                DelayTimer = Time.time;
                            }
                            else if (Time.time - DelayTimer > 1.5f)
                            {
                                DynamicPositions = false;
                                DelayTimer = -1;
                            }
                        }
                    }
                }
            }

            if (LoadingIcons.Count > 0)
            {
                // Iterates backwards so that RemoveAt does not shift entries still to be checked.
                // Failed icons are dropped, loaded ones are stored in the DMI icon lookup under
                // their index, and pending ones stay for a later frame.
                for (int t = LoadingIcons.Count - 1; t >= 0; t--)
                {
                    if (LoadingIcons[t].Req.Texture.Loaded == TextureBank.TexStatus.failed)
                    {
                        Debug.LogWarning("Could not load icon for " + LoadingIcons[t].DMI.Name + " / " + LoadingIcons[t].Index);
                        LoadingIcons.RemoveAt(t);
                    }
                    else if (LoadingIcons[t].Req.Texture.Loaded == TextureBank.TexStatus.loaded)
                    {
                        Debug.Log("Loaded " + LoadingIcons[t].DMI.Name + " Icon for Value " + LoadingIcons[t].Index);
                        LoadingIcons[t].DMI.IconLookup.Set(LoadingIcons[t].Index, string.Empty, LoadingIcons[t].Req.Texture.Tex);
                        LoadingIcons.RemoveAt(t);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Coroutine that finishes the scene after all models are in. Each yield lets a frame pass so
    /// the new status message is drawn before the next heavy step. It ends by starting LoadAlerts.
    /// </summary>
    IEnumerator AddRelationships()
    {
        // Set before the first yield so that Update does not start this stage again while it runs.
        RelationshipsAdded = true;
        yield return 0;
        RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
        // One RelDetail per relationship type, in the same order as Relationships.
        RelDetail[] Details = new RelDetail[Relationships.Count];
        if (Reloaded == false)
        {
            ConnectionDetails.SetMessage("Assigning Relationships");
            VEText.text = "Assigning Relationships";
        }
        yield return 0;

        int r = 0;
        foreach (RelationInfo rel in Relationships)
        {
            RelDetail RDDet = new RelDetail();

            RDDet.Name = rel.Name;
            RDDet.Forwards = rel.DownName;
            RDDet.ForwardsString = rel.DownName;
            RDDet.Backwards = rel.UpName;
            RDDet.BackwardsString = rel.UpName;
            RDDet.Colour = rel.Colour;
            RDDet.ID = rel.ID;

            // Passes is a comma list of property IDs, and each ID is mapped to its name at the
            // same position in FlowVariables. For "3,,7", flow becomes [name of 3, null, name of
            // 7], and empty or unknown IDs leave null slots. A non-numeric entry throws and the
            // catch drops the remaining entries.
            if (rel.Passes != string.Empty)
            {
                try
                {
                    string[] sl = rel.Passes.Split(new char[] {','});
                    string[] flow = new string[sl.Length];
                    int fid = -1;
                    foreach (string s in sl)
                    {
                        fid++;
                        if (s != string.Empty)
                        {
                            string n = string.Empty;
                            int sid = int.Parse(s);
                            foreach (PropertyInfo pi in PropertyList)
                            {
                                if (pi.ID == sid)
                                {
                                    n = pi.Name;
                                    break;
                                }
                            }
                            if (n != string.Empty)
                            {
                                flow[fid] = n;
                            }

                            RDDet.FlowVariables = flow;
                        }
                    }
                }
                catch
                {
                }
            }

            // Every relationship type other than "physical" is marked thin.
            if (rel.TypeName != "physical")
            {
                RDDet.Thin = true;
            }
            Details[r] = RDDet;
            r++;

        }

        RD.Relationships = Details;



        // For each relation, both endpoint objects are found by ID, and the search stops early
        // once both are found.
        Debug.Log("There are " + Relations.Count + " Relationships To Be Added Across " + Created.Count + " Objects");
        int RelFailures = 0;
        foreach (RelInfo Rel in Relations)
        {
            GameObject G = null;
            GameObject G1 = null;
            foreach (ObjectIndex o in Created)
            {
                if (o.ID == Rel.from)
                {
                    G = o.G;
                }
                if (o.ID == Rel.to)
                {
                    G1 = o.G;
                }
                if (G != null && G1 != null)
                {
                    break;
                }
            }
            // Type 0 relations are skipped without being counted as failures. Relations of an
            // unknown type are also skipped, after logging an error.
            if (Rel.type == 0)
            {
                continue;
            }
            RelationInfo r2 = null;
            foreach (RelationInfo r3 in Relationships)
            {
                if (r3.ID == Rel.type)
                {
                    r2 = r3;
                    break;
                }
            }
            if (r2 == null)
            {
                Debug.LogError("ERROR - Relationship Information Not Found For " + Rel.type);
                continue;
            }

            if (G != null && G1 != null)
            {
                // If the source already has a RelatedTo pointing at the same target with the same
                // relationship name, the pair exists, so duplicates in Relations add nothing.
                bool Exists = false;


                RelatedTo[] RTs = G.GetComponents<RelatedTo>();
                foreach (RelatedTo Rt in RTs)
                {
                    if (Rt.Target == G1 && Rt.Relationship == r2.Name)
                    {
                        Exists = true;
                        break;
                    }
                }

                if (Exists == true)
                {
                    continue;
                }

                // Each relation adds a pair of components: the from object gets Forwards false
                // pointing at the to object, and the to object gets Forwards true pointing back.
                RelatedTo C = G.AddComponent<RelatedTo>();
                C.Target = G1;
                C.Relationship = r2.Name;
                C.Forwards = false;


                C = G1.AddComponent<RelatedTo>();
                C.Target = G;
                C.Relationship = r2.Name;
                C.Forwards = true;


                GameObject Org = null;
                GameObject Dst = null;

                string[] name = r2.Name.ToUpper().Split(new char[] { ' ' });




                // Anchors are requested for the to object as origin (true) and the from object as
                // destination (false).
                Org = GetAnchor(G1, true, r2.Name);
                Dst = GetAnchor(G, false, r2.Name);
            }
            else
            {
                // Counts relations whose endpoints are not both among the created objects.
                RelFailures++;
            }
        }
        if (RelFailures > 0)
        {
            Debug.Log("Failed to add relationships across " + RelFailures + " assets.");
        }

        if (Reloaded == false)
        {
            ConnectionDetails.SetMessage("Finalising World Sizing");
                VEText.text = "Finalising World Sizing";
        }
        yield return 0;
        CorrectPlacement();


        foreach (ObjectIndex o in Created)
        {
            SetChildLayers(o.G, LayerNumber);
            AddBaseCollider(o.G);   // before the effects, which may turn it off (Unselectable); StartFade adds none then
        }

        if (Reloaded == false)
        {
            ConnectionDetails.SetMessage("Preparing Effects");
                        VEText.text = "Preparing Effects";
        }
        yield return 0;
        // Behaviours are applied only when EnableEffects is set, while ApplyPreBehaviours has
        // already run from ShowObjects either way.
        if (EnableEffects == true)
        {
            ApplyBehaviours();
        }

        if (Reloaded == false)
        {
            ConnectionDetails.SetMessage("Preparing Scene Data");
            VEText.text = "Preparing Scene Data";
        }
        yield return 0;
        // The created object for each occluder ID gets a "Look Inside" OpenChildren action that
        // carries the object's name and ID. An ID that matches several entries gets one action per
        // entry.
        foreach (int ow in Occluders)
        {
            foreach (ObjectIndex oind in Created)
            {
                if (oind.ID == ow)
                {
                    OpenChildren oc = oind.G.AddComponent<OpenChildren>();
                    oc.Name = "Look Inside";
                    oc.AssetName = oind.G.name;
                    oc.ARDIID = ow;
                }
            }
        }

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
        StartCoroutine(RequestDetails(null));

        if (Reloaded == false)
        {
            ConnectionDetails.SetMessage("Optimising Scene");
            VEText.text = "Optimising Scene";
        }
        yield return 0;
        // InPlaceLoading 0 means a full load, so every collider of every object gets a kinematic,
        // zero-mass Rigidbody, reusing one already present. Kinematic bodies are not moved by the
        // physics simulation.
        if (InPlaceLoading == 0)
        {
            foreach (ObjectIndex o in Created)
            {
                Collider[] cols = o.G.GetComponentsInChildren<Collider>();
                for (int c = 0; c < cols.Length; c++)
                {
                    Rigidbody rb = cols[c].GetComponent<Rigidbody>();
                    if (rb == null)
                    {
                        rb = cols[c].gameObject.AddComponent<Rigidbody>();

                    }
                    rb.mass = 0;
                    rb.isKinematic = true;
                }
            }
        }
        else
        {
            // During an in-place load only the last created object is processed, so Created must
            // not be empty here.
            ObjectIndex o = Created[Created.Count - 1];

            Collider[] cols = o.G.GetComponentsInChildren<Collider>();
            for (int c = 0; c < cols.Length; c++)
            {
                Rigidbody rb = cols[c].GetComponent<Rigidbody>();
                if (rb == null)
                {
                    rb = cols[c].gameObject.AddComponent<Rigidbody>();

                }
                rb.mass = 0;
                rb.isKinematic = true;
            }
        }

        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        if (DMB != null)
        {
            DMB.ReloadObjectList();
            DMB.ProcessSubModes();
        }

        // Exceptions from the property flow step are discarded, so loading still reaches textures
        // and alerts.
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

        if (Reloaded == false)
        {
            ConnectionDetails.SetMessage("Loading Textures");
            VEText.text = "Loading Textures";
        }
        yield return 0;
        // IsLoading is cleared right after LoadTextures returns, and alerts then load in their own
        // coroutine.
        TextureLoading = true;
        LoadTextures();
        IsLoading = false;
        if (Reloaded == false)
        {
            ConnectionDetails.SetMessage("Loading Alerts");
            VEText.text = "Loading Alerts";
        }
        StartCoroutine(LoadAlerts());
    }

    /// <summary>
    /// Coroutine that fetches the environment's alerts as XML and attaches each one as a
    /// SharedProperty fed by DSS. AlertsAdded is false while it runs and true at the end, which
    /// releases the final stage in Update.
    /// </summary>
    IEnumerator LoadAlerts()
    {
        AlertsAdded = false;
        ConnectionDetails.SetMessage("Loading Alerts");
        VEText.text = "Loading Alerts";
        WWW w = new WWW("http://" + ServerName + "/api/getenvalerts?id=" + EnvironmentAsset);
        yield return w;

        bool Any = false;
        // The path collection component is created on the core object if it is missing.
        RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        if (RPC == null)
        {
            RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
        }

        int acount = 0;
        // On a request error no alerts are added, but the steps after this block still run and
        // AlertsAdded is still set.
        if (string.IsNullOrEmpty(w.error) == false)
        {
            Debug.LogError("Failed To Get Alert Data");
        }
        else
        {
            XmlDocument Doc = new XmlDocument();
            // With a null resolver, no external resources referenced by the document are fetched
            // while parsing.
            Doc.XmlResolver = null;
            Doc.LoadXml(w.text);
            DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
            XmlNodeList Lst = Doc.GetElementsByTagName("alert");


            // Each alert is handled in its own try, so a missing attribute or a non-numeric ID
            // drops only that alert.
            foreach (XmlNode Nd in Lst)
            {
                try
                {
                    int SourceID = int.Parse(Nd.Attributes["asset"].Value);
                    GameObject ObjectWithProperty = null;
                    // During an in-place load, only alerts for that asset are kept.
                    if (InPlaceLoading != 0)
                    {
                        if (SourceID != InPlaceLoading)
                        {
                            continue;
                        }
                    }

                    foreach (ObjectIndex o in Created)
                    {
                        if (o.ID == SourceID)
                        {
                            ObjectWithProperty = o.G;
                            break;
                        }
                    }

                    if (ObjectWithProperty != null)
                    {
                        // An alert whose from attribute names an asset present in the scene is
                        // skipped. If the from asset is absent or unparsable, the alert is
                        // attached to this object instead.
                        XmlNode From = Nd.Attributes.GetNamedItem("from");
                        if (From != null)
                        {
                            bool FromAssetPresent = false;
                            int FromIDVal;
                            if (From != null)
                            {
                                FromAssetPresent = false;
                                try
                                {
                                    FromIDVal = int.Parse(From.Value);
                                    foreach (ObjectIndex o in Created)
                                    {
                                        if (o.ID == FromIDVal && o.G != null)
                                        {
                                            FromAssetPresent = true;
                                            break;
                                        }
                                    }
                                }
                                catch
                                {
                                }

                                if (FromAssetPresent == true)
                                {
                                    continue;
                                }
                            }
                        }

                        // The object is tagged "Visualisation" and gets a property named after the
                        // alert, with the alert's state as its starting value.
                        SharedProperty NewVal = ObjectWithProperty.AddComponent<SharedProperty>();
                        ObjectWithProperty.tag = "Visualisation";
                        NewVal.Name = Nd.Attributes["name"].Value;
                        NewVal.Value = Nd.Attributes["state"].Value;

                        // The data key is the from ID when given, otherwise the asset ID, followed
                        // by ":-1:" and the alert id. Asset 5 with id 42 gives "5:-1:42"; with
                        // from 9 it gives "9:-1:42".
                        string ID = Nd.Attributes["asset"].Value;
                        if (From != null)
                        {
                            ID = From.Value;
                        }
                        ID += ":-1:" + Nd.Attributes["id"].Value;

                        DSS.AddData(NewVal, ID, false);
                        Any = true;
                    }
                }
                catch
                {
                }
                // Yields a frame after every 101 alerts that reach this point; alerts skipped by
                // continue are not counted.
                acount++;
                if (acount > 100)
                {
                    acount = 0;
                    yield return 0;
                }
            }
        }
        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        if (IS != null)
        {
            IS.UpdateList();
        }
        if (EnvironmentsLoaded == false)
        {
            if (Reloaded == false)
            {
                ConnectionDetails.SetMessage("Loading Environments");
            }
            VEText.text = "Loading Environments";
        }




        // DSS is enabled here when present, whether or not any alert was added.
        if (DSS != null)
        {
            Debug.Log("Enabling Dynamic Server Data");
            DSS.enabled = true;

        }
        if (VEText.text != string.Empty)
        {
            ConnectionDetails.SetMessage("Waiting for Completion");
            VEText.text = "Waiting for Completion";

        }

        // Once the source is neither Waiting nor Processing, the message changes to waiting for
        // live data.
        if (DSS != null && DSS.Stat != DynamicServerSource.Status.Waiting && DSS.Stat != DynamicServerSource.Status.Processing)
        {
            ConnectionDetails.SetMessage("Waiting for Live Data");
            VEText.text = "Waiting for Live Data";
        }

        AlertsAdded = true;
    }

    /// <summary>
    /// Rewrites a bracketed property reference so that numeric property IDs become names from
    /// PropertyList. A string not starting with '[' is returned unchanged. A bracketed string is
    /// taken to end with one closing character, which is cut off before splitting.
    /// </summary>
    string TranslateProperties(string S)
    {
        if (S == string.Empty)
        {
            return string.Empty;
        }
        if (S[0] == '[')
        {
            // A leading "[!" marks a reversed reference. The '!' is removed for translation and
            // put back at the end, so "[!12]" with property 12 named Temp becomes "[!Temp]".
            bool Reverse = false;
            if (S[1] == '!')
            {
                S = "[" + S.Substring(2);
                Reverse = true;
            }


            string[] test = S.Substring(1, S.Length - 2).Split('|');
            // Without '|', a reference may carry ':' suffixes. "[12:3:4]" is cut to "[12]" and
            // translated to "[Temp]"; its bracket is then reopened and ":3:4]" appended, giving
            // "[Temp:3:4]".
            if (test.Length == 1)
            {
                string[] temp = S.Substring(1, S.Length - 2).Split(':');

                    if (temp.Length > 1)
                    {
                        S = "[" + temp[0] + "]";
                    }

                    // Replacing the whole "[id]" token keeps ID 1 from matching inside "[12]".
                    foreach (PropertyInfo p in PropertyList)
                    {
                        S = S.Replace("[" + p.ID + "]", "[" + p.Name + "]");
                    }

                    if (temp.Length > 1)
                    {
                        S = S.Substring(0, S.Length - 1);

                        for (int i = 1; i < temp.Length; i++)
                        {
                            S = S + ":" + temp[i];
                        }
                        S += "]";
                    }
            }
            else
            {
                // With '|' parts, only the first part is translated, and only when it is a number:
                // "[12|a|b]" becomes "[Temp|a|b]". A non-numeric first part is kept as written,
                // and the parts are rejoined.
                try
                {
                    int val = int.Parse(test[0]);
                    {
                        foreach (TrainingEnvBuild.PropertyInfo pi in PropertyList)
                        {
                            if (val == pi.ID)
                            {
                                test[0] = pi.Name;
                            }
                        }
                    }
                }
                catch
                {
                }

                S = "[";
                for (int t = 0; t < test.Length; t++)
                {
                    if (t != 0)
                    {
                        S += "|";
                    }
                    S += test[t];
                }
                S += "]";
            }
            if (Reverse == true)
            {
                S = "[!" + S.Substring(1);
            }
        }
        return S;
    }

    /// <summary>
    /// Handles only behaviours named "Name", before bindings are applied; every other behaviour is
    /// left for ApplyBehaviours.
    /// </summary>
    void ApplyPreBehaviours()
    {
        foreach (BehaviourDetails b in Behaviours)
        {
            switch (b.Name)
            {
                case "Name":
                    break;
                default:
                    continue;
            }




            // Behaviours whose target asset was not created are skipped.
            GameObject G = null;
            foreach (ObjectIndex O in Created)
            {
                if (O.ID == b.TargetAsset)
                {
                    G = O.G;
                    break;
                }
            }
            if (G == null)
            {
                continue;
            }

            GameObject target = G;
            // An appliesto path, split on '/', is followed from the asset to pick a child object
            // as the target.
            if (b.Properties.ContainsKey("appliesto"))
            {
                string[] applies = b.Properties["appliesto"].Split('/');
                target = FollowPath(G, 0, ref applies);
            }



            switch (b.Name)
            {
                case "Name":
                    {
                        // An existing Identity is left as it is. A new one is named after the
                        // asset plus the name property, marked secondary and not searchable, and
                        // gets a BoxCollider if the target has no collider.
                        Identity ID = target.GetComponent<Identity>();
                        if (ID == null)
                        {
                            ID = target.AddComponent<Identity>();

                            ID.Name = G.name + " " + b.Properties["name"];
                            ID.Secondary = true;
                            ID.Searchable = false;
                            ID.ARDIID = b.TargetAsset;

                            Collider C = target.GetComponent<Collider>();
                            if (C == null)
                            {
                                C = target.AddComponent<BoxCollider>();
                            }
                        }

                    }
                    break;


            }
        }
    }

    /// <summary>
    /// Applies server behaviour entries to created objects by reflection. Before that, each object
    /// has its internal model behaviours applied.
    /// </summary>
    void ApplyBehaviours()
    {
        foreach (ObjectIndex o in Created)
        {
            ModelInternalBehaviours mib = new ModelInternalBehaviours(null);
            mib.Apply(o.G);
        }
        foreach (BehaviourDetails b in Behaviours)
        {
            // find object for behaviour....
            GameObject G = null;
            foreach (ObjectIndex O in Created)
            {
                if (O.ID == b.TargetAsset)
                {
                    G = O.G;
                    break;
                }
            }
            // Target asset 0 stands for the environment itself; entries with any other missing
            // target are skipped.
            if (G == null)
            {
                if (b.TargetAsset == 0)
                {
                    Debug.Log("Applying Environmental Behaviours");
                    G = Environment;
                }
                else
                {
                    continue;
                }
            }

            switch (b.Name)
            {
                case "#text":
                    continue;
                // Override changes one public field on an existing component. The first component
                // on the target that is an instance of the type named by "behaviour" receives the
                // field named by "property", matched case-insensitively, with "value" parsed by
                // field type. A failed parse leaves the field unchanged, and this entry never
                // creates a new behaviour.
                case "Override":
                    {
                        try
                        {
                            Type ty = Type.GetType(b.Properties["behaviour"]);

                            GameObject target = G;
                            if (b.Properties.ContainsKey("appliesto"))
                            {
                                string[] applies = b.Properties["appliesto"].Split('/');
                                target = FollowPath(G, 0, ref applies);
                            }

                            if (target != null)
                            {
                                MonoBehaviour tm = null;


                                MonoBehaviour[] mbs = target.GetComponents<MonoBehaviour>();

                                foreach (MonoBehaviour m in mbs)
                                {
                                    if (ty.IsInstanceOfType(m))
                                    {
                                        tm = m;
                                        break;
                                    }
                                }


                                string PropName = b.Properties["property"].ToLower();



                                {
                                    FieldInfo[] Fields = ty.GetFields();
                                    foreach (FieldInfo P in Fields)
                                    {
                                        string PN = P.Name.ToLower();
                                        if (PN == PropName)
                                        {
                                            string SetValue = b.Properties["value"];

                                            try
                                            {
                                                switch (P.FieldType.Name)
                                                {
                                                    case "Single":
                                                        {
                                                            P.SetValue(tm, (Single.Parse(SetValue)));
                                                        }
                                                        break;
                                                    case "Double":
                                                        {
                                                            P.SetValue(tm, (Double.Parse(SetValue)));
                                                        }
                                                        break;
                                                    case "Int32":
                                                        {
                                                            P.SetValue(tm, (int.Parse(SetValue)));
                                                        }
                                                        break;
                                                    // Booleans accept "0" and "1" as well as the strings
                                                    // bool.Parse accepts.
                                                    case "Boolean":
                                                        {
                                                            bool V;
                                                            if (SetValue == "0")
                                                            {
                                                                V = false;
                                                            }
                                                            else if (SetValue == "1")
                                                            {
                                                                V = true;
                                                            }
                                                            else
                                                            {
                                                                V = bool.Parse(SetValue);
                                                            }

                                                            P.SetValue(tm, (V));
                                                        }
                                                        break;
                                                    default:
                                                        {
                                                            P.SetValue(tm, (SetValue));
                                                        }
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
                            continue;
                        }
                        catch (Exception E)
                        {
                            Debug.LogWarning("Override Failed - " + E.Message + " @ " + E.Source + " / " + E.StackTrace);
                        }
                    }
                    continue;
                default:
                    break;
            }

            // The behaviour type is looked up by its plain name, then with a "Dynamic" prefix, so
            // "Spin" tries Spin and then DynamicSpin. Type.GetType with an unqualified name
            // searches only the calling assembly and the core library.
            Type t;
            try
            {
                // search for built in behaviour....
                t = Type.GetType(b.Name);
                if (t == null)
                {
                    // search for implemented behaviour....
                    t = Type.GetType("Dynamic" + b.Name);
                    if (t == null)
                    {
                        Debug.LogError("Type Not Found: " + b.Name + " - Behaviour Will Be Skipped");
                        continue;
                    }
                }

            }
            catch
            {
                continue;
            }

            // The appliesto path replaces G with the child it leads to, while or keeps the asset
            // for the error message.
            GameObject or = G;
            if (b.Properties.ContainsKey("appliesto"))
            {
                string[] applies = b.Properties["appliesto"].Split('/');
                G = FollowPath(G, 0, ref applies);
            }
            if (G == null)
            {
                Debug.LogError("Couldn't find 'appliesto' asset when applying options to " + b.Properties["appliesto"] + " on " + or.name);
                continue;
            }

            int cs = -1;
            if (b.Properties.ContainsKey("conditionsource"))
            {
                cs = int.Parse(b.Properties["conditionsource"]);
            }

            // The type must have a public parameterless constructor and derive from
            // DynamicBehaviour, or creation or the cast fails.
            DynamicBehaviour DB = (DynamicBehaviour)Activator.CreateInstance(t);
            DB.gameObject = G;
            {
                // Each public property whose lowercased name equals a key receives that key's
                // value, passed through TranslateProperties, as a string.
                System.Reflection.PropertyInfo[] x = t.GetProperties();
                foreach (System.Reflection.PropertyInfo p in x)
                {
                    string pn = p.Name.ToLower();
                    foreach (KeyValuePair<string, string> v in b.Properties)
                    {
                        if (v.Key.ToLower() == pn)
                        {
                            p.SetValue(DB, TranslateProperties(v.Value), null);
                            break;
                        }
                    }
                }

                // Copy all properties to the other list.......
                foreach (KeyValuePair<string, string> v in b.Properties)
                {
                    // Values are copied into other untranslated, so the raw IDs remain next to the
                    // translated fields.
                    DB.other.Add(v.Key, v.Value);
                }

                {
                    // Public fields are matched the same way and parsed by field type. A parse
                    // failure leaves the field as it was, and only the first matching key is used.
                    FieldInfo[] Fields = t.GetFields();
                    foreach (FieldInfo P in Fields)
                    {
                        string pn = P.Name.ToLower();
                        foreach (KeyValuePair<string, string> v in b.Properties)
                        {
                            if (v.Key.ToLower() == pn)
                            {
                                string SetValue = TranslateProperties(v.Value);

                                try
                                {
                                    switch (P.FieldType.Name)
                                    {
                                        case "Single":
                                            {
                                                P.SetValue(DB, (Single.Parse(SetValue)));
                                            }
                                            break;
                                        case "Double":
                                            {
                                                P.SetValue(DB, (Double.Parse(SetValue)));
                                            }
                                            break;
                                        case "Int32":
                                            {
                                                P.SetValue(DB, (int.Parse(SetValue)));
                                            }
                                            break;
                                        case "Boolean":
                                            {
                                                bool V;
                                                if (SetValue == "0")
                                                {
                                                    V = false;
                                                }
                                                else if (SetValue == "1")
                                                {
                                                    V = true;
                                                }
                                                else
                                                {
                                                    V = bool.Parse(SetValue);
                                                }

                                                P.SetValue(DB, (V));
                                            }
                                            break;
                                        default:
                                            {
                                                P.SetValue(DB, (SetValue));
                                            }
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

                    // The enabled value is stored translated on EnabledValue, separately from the
                    // field matching above.
                    if (b.Properties.ContainsKey("enabled"))
                    {
                        DB.EnabledValue = TranslateProperties(b.Properties["enabled"]);
                    }
                    // Errors from Apply are logged with the type and target, so one bad behaviour
                    // does not stop the rest.
                    try
                    {
                        DB.Apply();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Problem Applying Behaviour " + b.Name + " to asset " + DB.gameObject + " : " + e.Message + " / " + e.StackTrace);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds IgnorePosition to the object and, recursively, to every descendant, depth first.
    /// </summary>
    void IgnorePosition(GameObject G)
    {
        G.AddComponent<IgnorePosition>();
        for (int g = 0; g < G.transform.childCount; g++)
        {
            IgnorePosition(G.transform.GetChild(g).gameObject);
        }
    }

    /// <summary>
    /// Coroutine that expects para[0] to be the int skin ID and para[1] the list of objects to
    /// skin. It downloads that skin's diffuse PNG from the server.
    /// </summary>
    IEnumerator RequestSkinDiffuse(object[] para)
    {
        int ID = (int)para[0];
        List<TextureDetail> G = (List<TextureDetail>)para[1];
        Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
        WWW www = new WWW("http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
        yield return www;
        if (string.IsNullOrEmpty(www.error) == true)
        {
            Texture2D T = www.texture;
            // Compress(false) compresses the texture at lower quality, and this one texture is
            // shared by all targets.
            T.Compress(false);
            foreach (TextureDetail d in G)
            {
                // A failure on one object is ignored, so the other objects still receive the
                // texture.
                try
                {
                    Renderer[] Rs = d.Ob.GetComponentsInChildren<Renderer>();
                    foreach (Renderer r in Rs)
                    {
                        // Renderers on layer 14 keep their own texture.
                        if (r.gameObject.layer == 14)
                        {
                            continue;
                        }
                        // Renderer.material gives each renderer its own material instance, so the
                        // texture change does not touch shared materials.
                        r.material.SetTexture("_MainTex", T);
                    }

                }
                catch
                {
                }
            }
        }
        else
        {
            Debug.LogWarning("Failed To Load Texture http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
        }
    }
}
