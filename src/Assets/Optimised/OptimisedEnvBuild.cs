using UnityEngine;
using System.Collections.Generic;
using System.Xml.XPath;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public partial class OptimisedEnvBuild : MonoBehaviour {

	/// <summary>
	/// Attaches identity, relationships and shared variables described by one binding instruction
	/// to an already created object; returns early, with a warning where shown, when the asset,
	/// sub-object or bound container cannot be found.
	/// </summary>
	void ApplyBinding(BindingInstructions BI)
    {
        GameObject BindingAsset = null;
        // Linear search of Created for the asset the instruction refers to; the first match wins
        // if an ID appears more than once.
        foreach(ObjectIndex O in Created)
        {
            if(O.ID == BI.AssetID)
            {
                BindingAsset = O.G;
                break;
            }
        }

        if (BindingAsset == null)
        {
            Debug.LogWarning("Bound Object Unavailable");
            return;
        }

        GameObject ObjectToBind = BindingAsset;
        List<Identity> AssetIdentities = new List<Identity>();

        string[] SubComp = BI.SubComponent.Split(new char[] { '/' });

        // An empty SubComponent splits to a single empty element, so the asset itself is used;
        // "Arm/Joint" splits to ["Arm","Joint"] and FollowPath walks that path below the asset
        // starting at index 0.
        if(SubComp.Length > 1 || SubComp[0] != string.Empty)
        {
            ObjectToBind = FollowPath(BindingAsset, 0, ref SubComp);
        }

        if (ObjectToBind == null)
        {
            Debug.LogWarning("Unable To Find Bound Object " + BI.SubComponent + " On Asset " + BI.AssetID + " / " + BindingAsset.name);
            return;
        }
        
        BindingAssetDetail BoundTo = null;
        // The binding target is looked up first among the asset details, which carry the name,
        // properties and tag used below.
        foreach(BindingAssetDetail B in Assets)
        {
            if(B.ID == BI.BoundTo)
            {
                BoundTo = B;
                break;
            }
        }

        bool Temp = false;

        // When the target is not a known asset detail, a created object with that ID is used
        // instead, and a minimal detail is built from its Identity name; if neither exists the
        // binding is dropped silently.
        if(BoundTo == null)
        {
            GameObject Container = null;
            foreach (ObjectIndex O in Created)
            {
                if (O.ID == BI.BoundTo)
                {
                    Container = O.G;
                    break;
                }
            }

            if (Container == null)
                return;

            Temp = true;
            BoundTo = new BindingAssetDetail();
            BoundTo.ID = BI.BoundTo;
            BoundTo.Name = Container.GetComponent<Identity>().Name;
        }

        if (BI.BoundTo == BI.AssetID)
            Temp = true;

        Identity Magnetised = ObjectToBind.GetComponent<Identity>();

        // A binding to a non-zero target with no property list still copies the target's identity
        // onto the object.
        if (BI.BoundTo != 0 && BI.BP == null)
            BI.CopyIdentity = true;

        if (BI.CopyIdentity)
        {
            if (Magnetised != null)
            {
                // The object already has an Identity: it takes over the target's name and ID and
                // becomes a non-searchable secondary entry unless the test below promotes it.
                if (BoundTo != null)
                {
                    string NameHold = BoundTo.Name;
                    string OldName = Magnetised.Name;
                    Magnetised.Name = NameHold;
                    Magnetised.ARDIID = BI.BoundTo;
                    Magnetised.Searchable = false;
                    Magnetised.Secondary = true;
                    Magnetised.ARDIID = BoundTo.ID;

                    // The ID is checked before adding so an earlier binding of the same ID keeps
                    // its IDMapping entry and Add does not throw on a duplicate key.
                    if (!IDMapping.ContainsKey(Magnetised.ARDIID))
                        IDMapping.Add(BoundTo.ID, ObjectToBind);

                    // An object sitting directly under the environment root, or one whose name
                    // already matched the target, stays the primary entry for that ID.
                    if (Magnetised.gameObject.transform.parent == Environment.transform || BoundTo.Name == OldName)
                    {
                        Magnetised.Name = BoundTo.Name;
                        Magnetised.Secondary = false;
                    }

                    // A sub-object reached through a path gets a Location relationship back to the
                    // asset it was found on.
                    if (BindingAsset != ObjectToBind)
                        RelatedTo.DefineRelationship("Location", BindingAsset, ObjectToBind);

                    FocusOn FO = Magnetised.gameObject.GetComponent<FocusOn>();
                    // Focus and dashboard actions are added only when the object has no FocusOn
                    // yet, so repeated bindings do not stack duplicate actions.
                    if (FO == null)
                    {
                        FO = Magnetised.gameObject.AddComponent<FocusOn>();
                        FO.Name = "Focus";
                        ShowDashboard SD = Magnetised.gameObject.AddComponent<ShowDashboard>();
                        SD.ItemID = Magnetised.ARDIID.ToString();
                        SD.Name = "Show Dashboard";
                    }
                    ObjectIndex OI = new ObjectIndex(BoundTo.ID, Magnetised.gameObject, true);
                    Created.Add(OI);
                }
            }
            else
            {
                // The object had no Identity, so a new searchable secondary one is created from
                // the target detail, including its tag name.
                Magnetised = ObjectToBind.AddComponent<Identity>();
                Magnetised.Name = BoundTo.Name;
                Magnetised.ARDIID = BoundTo.ID;
                Magnetised.Searchable = true;
                Magnetised.Secondary = true;
                Magnetised.TagName = BoundTo.ERN;

                if (!IDMapping.ContainsKey(Magnetised.ARDIID))
                    IDMapping.Add(BoundTo.ID, ObjectToBind);

                if (BindingAsset != ObjectToBind)
                    RelatedTo.DefineRelationship("Location", BindingAsset, ObjectToBind);

                // Marked Bound so that ShowObjects, which skips bound entries, does not attach
                // position or rotation feeds to it.
                ObjectIndex OI = new ObjectIndex(BoundTo.ID, ObjectToBind, true);
                OI.Bound = true;
                Created.Add(OI);

                bool SemiParent = false;

                // Climbs to the root; any ancestor already carrying the same ID turns this object
                // into a hidden redirect to that ancestor. The loop keeps going after a match, so
                // the match nearest the root ends up as Redirect.
                GameObject TopParent = ObjectToBind;
                while (TopParent.transform.parent != null)
                {
                    Identity ParentIdentity = TopParent.transform.parent.GetComponent<Identity>();
                    if (ParentIdentity != null && ParentIdentity.ARDIID == BoundTo.ID)
                    {
                        Magnetised.Searchable = false;
                        Magnetised.Secondary = true;
                        Magnetised.Redirect = ParentIdentity.gameObject;
                        SemiParent = true;
                    }

                    TopParent = TopParent.transform.parent.gameObject;
                }

                // Walks from the parent upward, stopping before the root transform. An ancestor
                // with the same ID loses its Identity, its box collider is disabled and its first
                // SharedProperty is removed, and this object becomes the searchable primary
                // instead, undoing the redirect set above.
                for (Transform T = Magnetised.gameObject.transform.parent; T.parent != null; T = T.parent)
                {
                    Identity ParentIdentity = T.GetComponent<Identity>();
                    if (ParentIdentity != null && ParentIdentity.ARDIID == Magnetised.ARDIID)
                    {
                        Destroy(ParentIdentity);
                        
                        Magnetised.Secondary = false;
                        Magnetised.Name = BoundTo.Name;
                        Magnetised.Searchable = true;
                        Magnetised.Redirect = null;

                        BoxCollider ColliderTest = T.GetComponent<BoxCollider>();

                        if (ColliderTest != null)
                            ColliderTest.enabled = false;

                        SharedProperty[] ExternalProps = T.GetComponents<SharedProperty>();
                        foreach (SharedProperty S in ExternalProps)
                        {
                            Destroy(S);
                            break;
                        }
                    }
                }

                ObjectToBind.layer = LayerNumber;

                // The top parent found here receives a pair of Location links: the child points
                // back with Forwards false and the parent points down with Forwards true.
                TopParent = FindParent(ObjectToBind,true);

                if (TopParent != null)
                {
                    RelatedTo[] ParentDefs = ObjectToBind.GetComponents<RelatedTo>();
                    bool HasDef = false;
                    // Each link is added only if an identical Location link to the same target is
                    // not already present, and neither link is added when the object redirects to
                    // a same-ID ancestor.
                    foreach (RelatedTo R in ParentDefs)
                    {
                        if (R.Relationship == "Location" && R.Target == TopParent)
                        {
                            HasDef = true;
                            break;
                        }
                    }

                    if (!HasDef && !SemiParent)
                    {
                        RelatedTo R = ObjectToBind.AddComponent<RelatedTo>();
                        R.Relationship = "Location";
                        R.Target = TopParent;
                        R.Forwards = false;
                    }

                    ParentDefs = TopParent.GetComponents<RelatedTo>();
                    HasDef = false;
                    foreach (RelatedTo R in ParentDefs)
                    {
                        if (R.Relationship == "Location" && R.Target == ObjectToBind)
                        {
                            HasDef = true;
                            break;
                        }
                    }

                    if (!HasDef && !SemiParent)
                    {
                        RelatedTo R = TopParent.AddComponent<RelatedTo>();
                        R.Relationship = "Location";
                        R.Target = ObjectToBind;
                        R.Forwards = true;
                    }
                }
            }
        }
        // Snapshots the variables and renamers already on the object, so later steps can match
        // model property names against them and avoid creating duplicates.
        List<SharedVariable> Existing = new List<SharedVariable>();
        List<SVRenamer> Renames = new List<SVRenamer>();
        foreach (SharedVariable A in ObjectToBind.GetComponents<SharedVariable>())
        {
            Existing.Add(A);
        }

        foreach (SVRenamer A in ObjectToBind.GetComponents<SVRenamer>())
        {
            Renames.Add(A);
        }

        if (BI.BP != null)
        {
            foreach (BindingProperty BP in BI.BP)
            {
                // A non-empty ModelProperty means the model already exposes this value: the
                // matching existing variable is renamed through an SVRenamer rather than a new
                // variable being created.
                if (BP.ModelProperty != string.Empty)
                {
                    foreach (SharedVariable S in Existing)
                    {
                        if (S.Name == BP.ModelProperty)
                        {
                            PropertyInfo PI = null;
                            foreach (PropertyInfo P in PropertyList)
                            {
                                if (P.ID == BP.ARDIProperty)
                                {
                                    PI = P;
                                    break;
                                }
                            }

                            // A property ID that is missing from PropertyList is skipped, leaving
                            // the variable with its original name.
                            if (PI == null)
                                continue;

                            SVRenamer SVR = ObjectToBind.AddComponent<SVRenamer>();
                            SVR.Property = S;
                            SVR.NewName = PI.Name;
                            Renames.Add(SVR);

                            if (!PropertiesPresent.Contains(PI.Name))
                                PropertiesPresent.Add(PI.Name);

                            Identity InternalIdenity = S.gameObject.GetComponent<Identity>();

                            if (InternalIdenity != null)
                            {
                                AddBaseCollider(S.gameObject);
                            }

                            // Copies format, range and value from the target's matching property
                            // definition onto the existing variable.
                            foreach (BindingAssetProperty PP in BoundTo.Properties)
                            {
                                if (PP.ID == BP.ARDIProperty)
                                {
                                    // A format beginning with '|' marks the value as not
                                    // animatable.
                                    if (PP.Format[0] == '|')
                                        S.Animatable = false;

                                    // A value starting with '@' is a data feed. "@f:12.5" splits
                                    // into two parts, so the initial value is "12.5" and the DSS
                                    // key is target ID, property ID and "f", giving "42:7:f" for
                                    // IDs 42 and 7. "@f:a:b:v" has four parts, giving initial
                                    // value "v" and key "f:a:b".
                                    if (PP.Value != string.Empty && PP.Value[0] == '@')
                                    {
                                        string[] Split = PP.Value.Split(new char[] { ':' });
                                        string Func = Split[0].Substring(1);
                                        if (Split.Length == 2)
                                        {
                                            S.Value = Split[1];
                                            DSS.AddData(S, BoundTo.ID + ":" + PP.ID + ":" + Func,true);
                                        }
                                        else
                                        {
                                            S.Value = Split[3];
                                            DSS.AddData(S, Func + ":" + Split[1] + ":" + Split[2],true);
                                        }
                                    }
                                    else
                                    {
                                        S.Value = PP.Value;
                                    }

                                    S.Format = PP.Format;
                                    S.Minimum = PP.Range.x;
                                    S.Maximum = PP.Range.y;

                                    // A non-null Reference hides the variable; a non-empty one
                                    // also replaces its name.
                                    if (PP.Reference != null)
                                    {
                                        if (PP.Reference != string.Empty)
                                            S.Name = PP.Reference;

                                        S.Visible = false;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An empty ModelProperty means a new variable is created on the object for
                    // this property.
                    PropertyInfo PropInf = null;
                    foreach(PropertyInfo P in PropertyList)
                    {
                        if(P.ID == BP.ARDIProperty)
                        {
                            PropInf = P;
                            break;
                        }
                    }

                    if (PropInf == null)
                        continue;
                    
                    // AOE properties add area data instead of a variable. For example, Min 5 and
                    // Max 1 give radius 5 with clustering turned off.
                    if (PropInf.TypeName == "AOE")
                    {
                        ARDIAOEData AOED = ObjectToBind.AddComponent<ARDIAOEData>();
                        AOED.Radius = BP.Min;
                        if (BP.Max == 1.0f)
                        {
                            AOED.DontCluster = true;
                        }
                        continue;
                    }

                    SharedVariable[] PreExisting = ObjectToBind.GetComponents<SharedVariable>();

                    // Skips the property if a variable with that name already exists, or if a
                    // renamer already produces that name, so each name appears once on the object.
                    bool AlreadyExists = false;
                    foreach (SharedVariable P in PreExisting)
                    {
                        if (P.Name == PropInf.Name)
                        {
                            AlreadyExists = true;
                            break;
                        }
                    }

                    foreach (SVRenamer S in Renames)
                    {
                        if (S.NewName == PropInf.Name)
                        {
                            AlreadyExists = true;
                            break;
                        }
                    }

                    if (AlreadyExists)
                        continue;

                    // Hides same-named variables on the asset, or on every ancestor with an
                    // Identity when the object had none, so the new variable is the visible one.
                    if (Magnetised != null)
                    {
                        SharedVariable[] Other = BindingAsset.GetComponents<SharedVariable>();
                        foreach (SharedVariable S in Other)
                        {
                            if (S.Name == PropInf.Name)
                            {
                                S.Visible = false;
                            }
                        }
                    }
                    else
                    {
                        for (Transform T = ObjectToBind.transform; T != null; T = T.parent)
                        {
                            Identity Hold = T.gameObject.GetComponent<Identity>();
                            if (Hold != null)
                            {
                                SharedVariable[] Other = Hold.gameObject.GetComponents<SharedVariable>();
                                foreach (SharedVariable S in Other)
                                {
                                    if (S.Name == PropInf.Name)
                                    {
                                        S.Visible = false;
                                    }
                                }
                            }
                        }
                    }

                    // Tag and layer mark the object as a visualisation target.
                    ObjectToBind.tag = "Visualisation";
                    ObjectToBind.layer = LayerNumber;

                    SharedVariable SV = ObjectToBind.AddComponent<SharedVariable>();
                    // Added to the snapshot so that later binding properties in this same
                    // instruction can see it.
                    Existing.Add(SV);

                    foreach (BindingAssetProperty PP in BoundTo.Properties)
                    {
                        if (PP.ID == BP.ARDIProperty)
                        {
                            SV.Format = PP.Format;
                            SV.Minimum = PP.Range.x;
                            SV.Maximum = PP.Range.y;
                            SV.Name = PropInf.Name;
                            SV.Secondary = PP.Secondary;

                            if (!PropertiesPresent.Contains(SV.Name))
                                PropertiesPresent.Add(SV.Name);

                            if (PP.Format[0] == '|')
                                SV.Animatable = false;

                            if (PP.Value != string.Empty && PP.Value[0] == '@')
                            {
                                string[] Split = PP.Value.Split(new char[] { ':' });
                                string Func = Split[0].Substring(1);
                                if(Split.Length == 2)
                                {
                                    SV.Value = Split[1];
                                    DSS.AddData(SV, BoundTo.ID + ":" + PP.ID + ":" + Func,true);
                                }
                                else
                                {
                                    SV.Value = Split[3];
                                    DSS.AddData(SV, Func + ":" + Split[1] + ":" + Split[2],true);
                                }
                            }
                            else
                            {
                                SV.Value = PP.Value;
                            }

                            if (PP.Reference != null)
                            {
                                if (PP.Reference != string.Empty)
                                    SV.Name = PP.Reference;

                                SV.Visible = false;
                            }

                            Identity InternalIdenity = SV.gameObject.GetComponent<Identity>();

                            if(InternalIdenity != null)
                            {
                                AddBaseCollider(SV.gameObject);
                            }
                        }
                    }
                }
            }
        }

        // Automatic population: with no explicit property list, every property of the target
        // becomes a variable on the object.
        if ((BoundTo != null) && (BoundTo.ID > 0))
        {
            if ((BI.BP == null || BI.BP.Count == 0))
            {
                bool PopHaveProp = false;
                if (BoundTo.Properties != null)
                {
                    PopHaveProp = true;
                }
                
                // Inside this branch BI.BP is null or empty, so this test only switches population
                // off when the list exists but is empty and the identity is secondary.
                if (Magnetised != null && Magnetised.Secondary && BI != null && BI.BP != null)
                    PopHaveProp = false;

                if (PopHaveProp) {
                    Identity ObjIdentity = ObjectToBind.GetComponent<Identity>();

                    // Creates a primary, searchable Identity only if the object has none; an
                    // existing Identity is kept unchanged.
                    if(ObjIdentity == null) {
                        ObjIdentity = ObjectToBind.AddComponent<Identity>();
                        ObjIdentity.Name = BoundTo.Name;
                        ObjIdentity.ARDIID = BoundTo.ID;
                        ObjIdentity.Searchable = true;
                        ObjIdentity.Redirect = null;

                        if (!IDMapping.ContainsKey(ObjIdentity.ARDIID))
                            IDMapping.Add(BoundTo.ID, ObjectToBind);
                    }

                    ObjectToBind.layer = 8;

                    foreach (BindingAssetProperty PP in BoundTo.Properties)
                    {
                        if(BI != null && BI.BP != null)
                        {
                            bool AlreadyCovered = false;
                            foreach (BindingProperty P in BI.BP)
                            {
                                if (P.ARDIProperty == PP.ID)
                                {
                                    AlreadyCovered = true;
                                    break;
                                }
                            }

                            if(AlreadyCovered)
                                continue;
                        }

                        SharedVariable S = null;

                        // The server component is fetched lazily on first use and cached in Srv.
                        if (Srv == null)
                        {
                            Srv = DataCore.GetCore().GetComponent<ARDIServer>();
                        }
                        string PropName = string.Empty;
                        
                        ARDIServer.Prop TypeDetect = null;

                        // Resolves the property's name and type by ID from the server's property
                        // list; an unknown ID is skipped.
                        foreach (ARDIServer.Prop P in Srv.ARDIProperties)
                        {
                            if (PP.ID == P.ID)
                            {
                                PropName = P.Name;
                                TypeDetect = P;
                                break;
                            }
                        }

                        if (TypeDetect == null)
                            continue;

                        // AOE properties use Range[0] as the radius, and a Range[1] of exactly 1
                        // disables clustering.
                        if (TypeDetect.Type == "AOE")
                        {
                            ARDIAOEData AOED = ObjectToBind.AddComponent<ARDIAOEData>();
                            AOED.Radius = PP.Range[0];
                            if (PP.Range[1] == 1.0f)
                            {
                                AOED.DontCluster = true;
                            }
                            continue;
                        }

                        // Reuses an existing property of the same name. If that property is not a
                        // SharedVariable the cast yields null and a new variable is added instead.
                        SharedProperty[] PreExisting = ObjectToBind.GetComponents<SharedProperty>();
                        foreach (SharedProperty P in PreExisting)
                        {
                            if (P.Name == PropName)
                            {
                                S = P as SharedVariable;
                                break;
                            }
                        }

                        if (S == null)
                        {
                            S = ObjectToBind.AddComponent<SharedVariable>();
                        }

                        ObjectToBind.tag = "Visualisation";

                        // A null value is normalised to empty so the '@' check below can run
                        // without a null dereference.
                        if (PP.Value == null)
                            PP.Value = string.Empty;

                        if (PP.Format[0] == '|')
                            S.Animatable = false;

                        if (PP.Secondary)
                        {
                            S.Secondary = true;
                        }

                        if (PP.Value != string.Empty && PP.Value[0] == '@')
                        {
                            string[] Split = PP.Value.Split(new char[] { ':' });
                            string Func = Split[0].Substring(1);
                            if (Split.Length == 2)
                            {
                                S.Value = Split[1];
                                DSS.AddData(S, BoundTo.ID + ":" + PP.ID + ":" + Func,true);
                            }
                            else
                            {
                                S.Value = Split[3];
                                DSS.AddData(S, Func + ":" + Split[1] + ":" + Split[2],true);
                            }
                        }
                        else
                        {
                            S.Value = PP.Value;
                        }

                        S.Name = PropName;
                        S.Format = PP.Format;
                        S.Minimum = PP.Range.x;
                        S.Maximum = PP.Range.y;

                        if (!PropertiesPresent.Contains(S.Name))
                            PropertiesPresent.Add(S.Name);

                        if (PP.Reference != null)
                        {
                            if (PP.Reference != string.Empty)
                                S.Name = PP.Reference;

                            S.Visible = false;
                        }

                        // Registers the variable with the interaction system so it appears in its
                        // property list.
                        DataCore.GetCore().GetComponent<InteractionSystem>().Properties.Add(S);

                        // One index entry is added per populated property, so the same object can
                        // appear in Created several times under the target ID.
                        ObjectIndex OI = new ObjectIndex(BoundTo.ID, ObjectToBind, true);
                        Created.Add(OI);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Runs the final scene assembly once: attaches movement feeds, activates objects, applies
	/// every binding, then refreshes the dependent lists and the search index.
	/// </summary>
	void ShowObjects() {
		Diagnostics ("Showing Objects");
		// DSS is assigned before the once-only guard, so it is always set by the time ApplyBinding
		// and Update use it.
		DSS = DataCore.GetCore ().GetComponent<DynamicServerSource> ();
		if (!ObjectsShown) {
			ObjectsShown = true;
			bool Movables = false;
			foreach (ObjectIndex OI in Created) {
				// Only objects that were not created by a binding can receive physical position or
				// rotation feeds.
				if (!OI.Bound) {
					foreach (KeyValuePair<int,PhysicalBinding> KVP in PhysicalBindings) {
						if (KVP.Key == OI.ID) {
							// An empty binding string means that axis is not driven; otherwise a
							// "Position" property is fed from DSS and applied relative to the
							// environment's minimum bound.
							if (KVP.Value.Position != string.Empty) {
								SharedProperty SP = OI.G.AddComponent<SharedProperty> ();
								SP.Name = "Position";
								DataCore.GetCore ().GetComponent<InteractionSystem> ().UpdateListUnder (OI.G);
								DSS.AddData (SP, KVP.Value.Position, true);
								PositionBindingCombined PB = OI.G.AddComponent<PositionBindingCombined> ();
								PB.xoffset = EnvBoundMin.x;
								PB.yoffset = EnvBoundMin.y;
								PB.zoffset = EnvBoundMin.z;
								PB.PropertyName = "Position";
								MarkAssetMobile (OI.G);
								Movables = true;
							}

							if (KVP.Value.Rotation != string.Empty) {
								SharedProperty SP = OI.G.AddComponent<SharedProperty> ();
								SP.Name = "Rotation";
								DataCore.GetCore ().GetComponent<InteractionSystem> ().UpdateListUnder (OI.G);
								DSS.AddData (SP, KVP.Value.Rotation,true);
								RotationBindingCombined RB = OI.G.AddComponent<RotationBindingCombined> ();
								RB.PropertyName = "Rotation";
								Movables = true;
							}
						}
					}
				}
				// Every created object is activated, whether or not it received a feed.
				OI.G.SetActive (true);
			}

			UnityEngine.Debug.Log ("Refreshing Interaction System Properties & Binding");
			ApplyPreBehaviours ();
			Diagnostics ("Pre-Behaviours Connected");
			// Bindings are applied in the order defined by BindingInstructions' own comparison.
			// They run only after every object is active and the pre-behaviours are connected.
			ToBind.Sort ();
			foreach (BindingInstructions BI in ToBind) {
				ApplyBinding (BI);
			}
			Diagnostics ("Bindings Established");

			// List refreshes come after all bindings, so they pick up the identities and variables
			// that ApplyBinding added.
			InteractionSystem IS = DataCore.GetCore ().GetComponent<InteractionSystem> ();
			if (IS != null) {
				IS.UpdateList ();
			}
			DataCore.GetCore ().GetComponent<DisplayModeBase> ().ReloadObjectList ();
			
			SearchIndex.Refresh();

			Diagnostics ("Rebuilt Search Index");

		}
	}

	/// <summary>
	/// Rebuilds the scene by calling ReloadAround with empty arguments; logged at error level so it
	/// stands out in the console.
	/// </summary>
	void ReloadEverything() {
        Debug.LogError("Reloading!");
        ReloadAround(string.Empty, string.Empty);
	}

	/// <summary>
	/// Drives the load one stage per frame using flags; once AllDone is set only the server watch
	/// and the overlay fade keep running.
	/// </summary>
	void Update () {
		if (Srv != null) {
			// The first frame only records the server URL; any later change to it triggers a full
			// reload.
			if (LastSrvName != string.Empty) {
				if (Srv.WebServerURL != LastSrvName) {
					ReloadEverything ();
					Reloaded = true;
					LastSrvName = Srv.WebServerURL;
				}
			} else {
				LastSrvName = Srv.WebServerURL;
			}
		}

		// VEFade holds the fade start time, with -1 meaning no fade. Alpha drops at twice real
		// time: 0.25 s in, A is 0.5 and alpha is 0.5; after 0.5 s the overlay is hidden. A missing
		// image also ends the fade.
		if (VEFade != -1.0f) {
			float A = ((Time.time - VEFade) * 2.0f);
			if (A > 1.0f) {
				VEFade = -1.0f;
				VEUI.SetActive (false);
			} else {
				try {
					UnityEngine.UI.Image img = VEUI.GetComponent<UnityEngine.UI.Image> ();
					img.color = new Color (0.0f, 0.0f, 0.0f, 1.0f - A);
				} catch {
					VEFade = -1.0f;
					VEUI.SetActive (false);
				}
			}
		}

		if (AllDone) {
			return;
		}

		if (ServerName == string.Empty) {
			ServerName = DataCore.GetCore ().GetComponent<ARDIServer> ().WebURL;
		}

		// Load is requested while uninitialised only once a server URL is known and an asset to
		// load around is set; until initialisation the rest of Update is skipped.
		if (ServerName != string.Empty && !Initialised && AroundAsset > 0) {
			Load ();
        } else if (!Initialised) {
			return;
		}

		// Construction from the environment details starts only once.
		if (VEDetails != string.Empty && !ConstructionStarted) {
			ConstructionStarted = true;
			StartConstruction (VEDetails);
		}

		if (Loadable) {
			// The queue is done when nothing is loading and no objects remain. Otherwise the head
			// object is taken, its model is requested if it has a temporary placeholder, and it is
			// removed from the queue either way.
			if (!Loading && ObjectsPresent.Count == 0) {
				Loadable = false;
				Complete = true;
				ConnectionDetails.SetMessage ("Building Scene");
				VEText.text = "Building Scene";
				Debug.Log ("Load Complete!");
				Diagnostics ("Load Successful");
			} else if (!Loading) {
				Loading = true;
				if (ObjectsPresent [0].Temporary != null) {
					Debug.Log ("Loading Model for " + ObjectsPresent [0].Name);
					GetObjectModel (ObjectsPresent [0]);
				}

				ObjectsPresent.RemoveAt (0);
			}
		}

		// Relationships are loaded once. Disabling the component stops Unity calling Update until
		// it is enabled again, so the block below runs now only if the other flags are already
		// set.
		if (Complete && !RelationshipsAdded) {
			RelationshipsAdded = true;
		    LoadRelationships(0);

			enabled = false;
        }
        if (Complete && RelationshipsAdded && AlertsAdded && EnvironmentsLoaded) {
            ShowObjects();
			if (!Faded) {
				foreach (GameObject G in EnableWhenDone) {
					G.SetActive (true);
				}
				LoadEnvironmentList();
			}
			Diagnostics ("Environment List Loaded");
			// The fade starts on first completion, or again when a fade is pending.
			if (!Faded || AwaitingFade) {
				StartFade ();
			}
            // If DSS holds data but is not subscribed, dynamic positioning is switched off after
            // waiting 1.5 seconds; DelayTimer at -1 means no wait is in progress.
            if (!DSS.Subscribed && DSS.DataList.Count > 0 && DynamicPositions) {
                if (DelayTimer == -1.0f) {
                    DelayTimer = Time.time;
                } else if (Time.time - DelayTimer > 1.5f) {
                    DynamicPositions = false;
                    DelayTimer = -1.0f;
                }
            }
        }

        // Iterates backwards so RemoveAt does not skip entries. Failed icon requests are dropped
        // with a warning, and loaded ones are stored in the icon lookup under their value index.
        for (int i = LoadingIcons.Count - 1; i >= 0; i--) {
            if (LoadingIcons[i].Req.Texture.Loaded == TextureHub.TextureBank.TexStatus.failed)
            {
                Debug.LogWarning("Could not load icon for " + LoadingIcons[i].DMI.Name + " / " + LoadingIcons[i].Index);
                LoadingIcons.RemoveAt(i);
            }
            else if (LoadingIcons[i].Req.Texture.Loaded == TextureHub.TextureBank.TexStatus.loaded) {
                Debug.Log("Loaded " + LoadingIcons[i].DMI.Name + " Icon for Value " + LoadingIcons[i].Index);
                LoadingIcons [i].DMI.IconLookup.Set (LoadingIcons [i].Index, string.Empty, LoadingIcons [i].Req.Texture.Tex);
                LoadingIcons.RemoveAt(i);
			}
		}
	}
}
