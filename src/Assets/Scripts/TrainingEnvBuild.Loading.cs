/*
 * Builds the loaded scene's objects from downloaded XML and model data, then wires their data
 * properties. LoadObject or LoadObjectBinary makes a GameObject from model text or bytes, or from
 * a clone. It then runs ApplyObjectXML, which hands the asset's value nodes to ApplyGOValues.
 * ApplyBinding, LoadObjectBindings and LoadBoundDetails map ARDI assets and properties onto
 * sub-objects found by a slash-separated path, LoadDetails adds movement paths and
 * point-of-interest cameras, and the environment loaders turn each level model into a part with
 * colliders. These methods share the builder's lists: Created, IDMapping, PropertiesPresent,
 * IncomingRange, TextureList, SimpleTextures and the ObjectsPresent queue. A value starting with
 * '@' is linked to live data through DSS instead of being stored as a fixed string.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

// TrainingEnvBuild and OptimisedEnvBuild are two forks of one builder with the same fields: the
// members below are declared only in the OptimisedEnvBuild fork (or DynamicEnvBuild) and are the same code here.
public partial class TrainingEnvBuild : MonoBehaviour
{
    /// <summary>
    /// ApplyGOValues and ApplyObjectXML link '@' values to the live data source only when this is
    /// BuildMode.Dynamic. In any other mode such a variable keeps its "0" placeholder and no link
    /// is made.
    /// </summary>
    public OptimisedEnvBuild.BuildMode Mode;

    // decompiler switch cache
    private static Dictionary<string, int> AnchorDirectionWords;

    /// <summary>
    /// Maps an ARDI id to the GameObject that represents it. ApplyBinding adds an entry only when
    /// the id is not already a key, so the first object bound to an id keeps the mapping.
    /// </summary>
    public Dictionary<int, GameObject> IDMapping = new Dictionary<int, GameObject>();

    // DynamicEnvBuild's name for GetObjectForID
    public GameObject GetObjectByARDIID(int id) { return GetObjectForID(id); }

    void FadeVEUI()
    {
        // Only records the current game time in VEFade; nothing else is changed here.
        VEFade = Time.time;
    }

    /// <summary>
    /// Delegates to the static parser on DynamicEnvBuild; LoadDetails uses it for path offsets and
    /// positions.
    /// </summary>
    Vector3 StrToVector(string S) { return DynamicEnvBuild.StrToVector(S); }

    // from Assets/Optimised/OptimisedEnvBuild.cs:10
	void ApplyBinding(BindingInstructions BI)
    {
        // Applies one binding instruction. It finds the asset's GameObject in Created by AssetID
        // and walks SubComponent to the sub-object to bind. It then resolves the bound-to asset
        // detail, copies or creates an Identity for it, and attaches or renames SharedVariables
        // for each listed property. When no property list is given, it fills in every property of
        // the bound asset. It returns early, without changes, when the asset, the sub-object or
        // the bound container cannot be found.
        GameObject BindingAsset = null;
        // Created can hold several entries with the same id, because bound objects are added under
        // their bound id. The first match wins.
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

        // An empty SubComponent splits into one empty element, so the test below skips FollowPath
        // and binds the whole asset. "Pump/Motor" becomes ["Pump", "Motor"] and is resolved
        // segment by segment from the asset root.
        string[] SubComp = BI.SubComponent.Split(new char[] { '/' });

        if(SubComp.Length > 1 || SubComp[0] != string.Empty)
        {
            ObjectToBind = FollowPath(BindingAsset, 0, ref SubComp);
        }

        // FollowPath returns null when neither the exact path nor a search for its last segment
        // finds an object.
        if (ObjectToBind == null)
        {
            Debug.LogWarning("Unable To Find Bound Object " + BI.SubComponent + " On Asset " + BI.AssetID + " / " + BindingAsset.name);
            return;
        }
        
        // The bound-to id is first looked up in the Assets list, which carries name, ERN and the
        // property values used further down.
        BindingAssetDetail BoundTo = null;
        foreach(BindingAssetDetail B in Assets)
        {
            if(B.ID == BI.BoundTo)
            {
                BoundTo = B;
                break;
            }
        }

        bool Temp = false;

        // When the id is not a known binding asset but is an object already built, a minimal
        // detail is made from that object's Identity name. Its ID and Name are set here; none of
        // its other fields are.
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

        if (BI.BoundTo != 0 && BI.BP == null)
            BI.CopyIdentity = true;

        // Two cases follow. A sub-object that already has an Identity is renamed and demoted to
        // secondary. One without an Identity gets a new Identity, plus Location relationships to
        // its nearest identified ancestor.
        if (BI.CopyIdentity)
        {
            if (Magnetised != null)
            {
                if (BoundTo != null)
                {
                    // The old name is kept to compare with the bound name below. The Identity
                    // takes the bound asset's name and id and is hidden from search until it is
                    // shown to be the main representation.
                    string NameHold = BoundTo.Name;
                    string OldName = Magnetised.Name;
                    Magnetised.Name = NameHold;
                    Magnetised.ARDIID = BI.BoundTo;
                    Magnetised.Searchable = false;
                    Magnetised.Secondary = true;
                    Magnetised.ARDIID = BoundTo.ID;

                    // Only the first object bound to an id is recorded, so later bindings of the
                    // same id leave the mapping unchanged.
                    if (!IDMapping.ContainsKey(Magnetised.ARDIID))
                        IDMapping.Add(BoundTo.ID, ObjectToBind);

                    // A sub-object sitting directly under the Environment root, or one that
                    // already had the bound name, is treated as the primary object for the asset
                    // rather than a secondary view.
                    if (Magnetised.gameObject.transform.parent == Environment.transform || BoundTo.Name == OldName)
                    {
                        Magnetised.Name = BoundTo.Name;
                        Magnetised.Secondary = false;
                    }

                    // When a child part, not the whole asset, was bound, the asset and the part
                    // are linked by a Location relationship.
                    if (BindingAsset != ObjectToBind)
                        RelatedTo.DefineRelationship("Location", BindingAsset, ObjectToBind);

                    // Focus and dashboard actions are added only when the object has no FocusOn
                    // yet. The dashboard uses the new bound id, not the asset's own id.
                    FocusOn FO = Magnetised.gameObject.GetComponent<FocusOn>();
                    if (FO == null)
                    {
                        FO = Magnetised.gameObject.AddComponent<FocusOn>();
                        FO.Name = "Focus";
                        ShowDashboard SD = Magnetised.gameObject.AddComponent<ShowDashboard>();
                        SD.ItemID = Magnetised.ARDIID.ToString();
                        SD.Name = "Show Dashboard";
                    }
                    // Registering under the bound id lets later id lookups in Created, such as
                    // LoadDetails, find this object.
                    ObjectIndex OI = new ObjectIndex(BoundTo.ID, Magnetised.gameObject) { Bound = true };
                    Created.Add(OI);
                }
            }
            else
            {
                // New Identity: searchable but secondary at first. The two ancestor walks below
                // then decide whether it redirects to an ancestor or replaces one.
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

                // Bound is set both in the initialiser and on the next line; the result is the
                // same.
                ObjectIndex OI = new ObjectIndex(BoundTo.ID, ObjectToBind) { Bound = true };
                OI.Bound = true;
                Created.Add(OI);

                bool SemiParent = false;

                // First walk: any ancestor that already carries an Identity with the same id turns
                // this one into a hidden redirect to that ancestor. It also sets SemiParent, which
                // stops the Location relationships added further down.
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

                // Second walk, from the parent up to but not including the topmost transform. If C
                // sits under B under root A and B has an Identity with C's id, the first walk
                // points C at B. This walk then destroys B's Identity and clears the redirect, so
                // C ends up primary while SemiParent stays true.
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

                        // The ancestor's box collider is disabled so that, once its Identity has
                        // gone, it no longer catches picks for this asset.
                        BoxCollider ColliderTest = T.GetComponent<BoxCollider>();

                        if (ColliderTest != null)
                            ColliderTest.enabled = false;

                        SharedProperty[] ExternalProps = T.GetComponents<SharedProperty>();
                        // The break removes only the first SharedProperty on the ancestor,
                        // whichever GetComponents returns first.
                        foreach (SharedProperty S in ExternalProps)
                        {
                            Destroy(S);
                            break;
                        }
                    }
                }

                ObjectToBind.layer = LayerNumber;

                // Passing true skips the object's own Identity, so this finds the nearest ancestor
                // that has one, or null when there is none.
                TopParent = FindParent(ObjectToBind,true);

                if (TopParent != null)
                {
                    // Location relationships are added in both directions: from the child to the
                    // parent with Forwards false, and from the parent to the child with Forwards
                    // true. Each is added only when that exact pair is not already present and the
                    // object is not a redirect.
                    RelatedTo[] ParentDefs = ObjectToBind.GetComponents<RelatedTo>();
                    bool HasDef = false;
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
        // Snapshot of the variables and renamers already on the bound object, before the binding
        // properties are processed. Renames are checked below so that one ARDI property is never
        // added twice.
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
                // A named model property means the model already carries a SharedVariable of that
                // name. It is renamed through an SVRenamer to the ARDI property name, and its
                // format, range and value are overwritten from the bound asset's data.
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

                            // This continue moves on to the next existing variable, not to the
                            // next binding property.
                            if (PI == null)
                                continue;

                            SVRenamer SVR = ObjectToBind.AddComponent<SVRenamer>();
                            SVR.Property = S;
                            SVR.NewName = PI.Name;
                            Renames.Add(SVR);

                            if (!PropertiesPresent.Contains(PI.Name))
                                PropertiesPresent.Add(PI.Name);

                            // S comes from ObjectToBind's own components, so the collider goes on
                            // the bound object when it carries an Identity and has no collider
                            // yet.
                            Identity InternalIdenity = S.gameObject.GetComponent<Identity>();

                            if (InternalIdenity != null)
                            {
                                AddBaseCollider(S.gameObject);
                            }

                            foreach (BindingAssetProperty PP in BoundTo.Properties)
                            {
                                if (PP.ID == BP.ARDIProperty)
                                {
                                    // A format that starts with '|' is a value-to-label table such
                                    // as "|0=Off|1=On". Such a variable is marked not animatable
                                    // so it steps between states.
                                    if (PP.Format[0] == '|')
                                        S.Animatable = false;

                                    // A value starting with '@' is a live link. "@temp:21.5" on
                                    // bound asset 42, property 7, gives the socket "42:7:temp" and
                                    // the start value "21.5". "@src:10:3:0" gives the socket
                                    // "src:10:3" and the start value "0", taken from the fourth
                                    // segment.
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
                                    // also renames it to that reference.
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
                    // No model property name: the ARDI property gets a new SharedVariable on the
                    // bound object, unless one of that name exists already.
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
                    
                    // The AOE type adds an ARDIAOEData component instead of a variable. BP.Min is
                    // the radius, and a BP.Max of exactly 1 sets DontCluster.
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

                    // The components are read afresh, so variables added for earlier binding
                    // properties in this loop count as existing too.
                    SharedVariable[] PreExisting = ObjectToBind.GetComponents<SharedVariable>();

                    bool AlreadyExists = false;
                    foreach (SharedVariable P in PreExisting)
                    {
                        if (P.Name == PropInf.Name)
                        {
                            AlreadyExists = true;
                            break;
                        }
                    }

                    // A renamer targeting this name means an existing variable already stands for
                    // the property, so none is added.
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

                    // The new variable on the bound part takes over display. A same-named variable
                    // is hidden on the asset root when the part has an Identity. Otherwise it is
                    // hidden on every identified object from the part up to the root.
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

                    ObjectToBind.tag = "Visualisation";
                    ObjectToBind.layer = LayerNumber;

                    // It is added to Existing as well, so later binding properties in this
                    // instruction see it.
                    SharedVariable SV = ObjectToBind.AddComponent<SharedVariable>();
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

                            // Uses the same '@' socket rules as the renamed-variable case above:
                            // two segments use the bound id and property id, and longer forms use
                            // the first three segments.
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

        // Fallback population: for a real bound asset (id above zero) whose instruction lists no
        // properties, every property of the asset is copied onto the bound object.
        if ((BoundTo != null) && (BoundTo.ID > 0))
        {
            if ((BI.BP == null || BI.BP.Count == 0))
            {
                bool PopHaveProp = false;
                if (BoundTo.Properties != null)
                {
                    PopHaveProp = true;
                }
                
                // Inside this block a non-null BP is an empty list. So an empty, not null, list on
                // an object whose identity is secondary skips the population.
                if (Magnetised != null && Magnetised.Secondary && BI != null && BI.BP != null)
                    PopHaveProp = false;

                if (PopHaveProp) {
                    // An Identity is added if missing, so the populated variables belong to an
                    // identified, searchable object.
                    Identity ObjIdentity = ObjectToBind.GetComponent<Identity>();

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
                        // In this block the list is empty or null, so no property counts as
                        // covered and every asset property passes.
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

                        // The server component is fetched from the data core on first use and
                        // cached in Srv for later calls.
                        if (Srv == null)
                        {
                            Srv = DataCore.GetCore().GetComponent<ARDIServer>();
                        }
                        string PropName = string.Empty;
                        
                        ARDIServer.Prop TypeDetect = null;

                        // The property's name and type come from the server's property list. Ids
                        // the server does not know are skipped.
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

                        // AOE properties become ARDIAOEData: Range x is the radius, and a Range y
                        // of exactly 1 sets DontCluster.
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

                        // A same-named property is reused only if it is a SharedVariable. Any
                        // other kind casts to null, and a new variable is added beside it.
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

                        // A null value is normalised to empty so the '@' test below can index it
                        // safely.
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

                        // The name is set after the value, and a non-empty Reference may rename it
                        // again below.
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

                        // Each populated property is also registered with the interaction system,
                        // and an ObjectIndex is added per property. One object can therefore
                        // appear several times in Created under the same id.
                        DataCore.GetCore().GetComponent<InteractionSystem>().Properties.Add(S);

                        ObjectIndex OI = new ObjectIndex(BoundTo.ID, ObjectToBind) { Bound = true };
                        Created.Add(OI);
                    }
                }
            }
        }
    }

    // from Assets/Scripts/Environment/OptimisedEnvBuild.cs:11
    private void ApplyGOValues(GameObject G, XmlNodeList Nx, string AssetID, List<int> Skip = null)
    {
        // Turns each "value" child node into components on G. It parses the id, skips ids listed
        // in Skip, and finds the PropertyInfo with that id. By its TypeName it then adds area
        // data, a SharedVariable filled from the node's attributes, or a marker component. The
        // whole body for one node sits in a try, so a bad node is logged and the next node is
        // still processed.
        foreach (XmlNode xmlProp in Nx)
        {
            if (xmlProp.Name == "value")
            {
                try
                {
                    int id = int.Parse(xmlProp.Attributes["id"].Value);
                    if (Skip != null && Skip.Contains(id)) continue;
                    foreach (PropertyInfo propertyInfo in this.PropertyList)
                    {
                        if (propertyInfo.ID == id)
                        {
                            // Missing radius or cluster attributes throw into the per-node catch.
                            if (propertyInfo.TypeName == "AOE")
                            {
                                ARDIAOEData ardiaoeData = G.AddComponent<ARDIAOEData>();
                                ardiaoeData.Radius = float.Parse(xmlProp.Attributes["radius"].Value);
                                if (xmlProp.Attributes["cluster"].Value == "1")
                                    ardiaoeData.DontCluster = true;
                            }

                            // MEASUREMENT reuses a same-named variable on G or adds one, tags G
                            // for visualisation, and records the name in PropertiesPresent.
                            if (propertyInfo.TypeName == "MEASUREMENT")
                            {
                                SharedVariable sharedVariable = null;
                                SharedVariable[] components = G.GetComponents<SharedVariable>();
                                foreach (SharedVariable sharedVariable2 in components)
                                {
                                    if (sharedVariable2.Name == propertyInfo.Name)
                                    {
                                        sharedVariable = sharedVariable2;
                                        break;
                                    }
                                }

                                if (sharedVariable == null)
                                {
                                    sharedVariable = G.AddComponent<SharedVariable>();
                                }

                                G.tag = "Visualisation";
                                sharedVariable.Name = propertyInfo.Name;
                                if (!this.PropertiesPresent.Contains(propertyInfo.Name))
                                {
                                    this.PropertiesPresent.Add(propertyInfo.Name);
                                }

                                try
                                {
                                    // A missing measurement attribute makes the indexer return
                                    // null. Reading .Value then throws and the catch below sets
                                    // "0". An empty string leaves the value untouched.
                                    string value = xmlProp.Attributes["measurement"].Value;
                                    if (value.Length > 0)
                                    {
                                        if (value[0] == '@')
                                        {
                                            sharedVariable.Value = "0";
                                            if (this.DSS == null)
                                            {
                                                this.DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                                            }

                                            if (this.Mode == OptimisedEnvBuild.BuildMode.Dynamic)
                                            {
                                                // After the '@' is stripped, two segments form the
                                                // socket AssetID:id:first. For AssetID "12", id "7"
                                                // and "@flow:3.2", that is "12:7:flow" with start
                                                // value "3.2". Otherwise the first three segments
                                                // are the socket and a fourth segment other than "^"
                                                // is the start value.
                                                string[] array = value.Substring(1).Split(':');
                                                if (array.Length == 2)
                                                {
                                                    this.DSS.AddData(sharedVariable, string.Concat(new string[]
                                                    {
                                                        AssetID,
                                                        ":",
                                                        xmlProp.Attributes["id"].Value,
                                                        ":",
                                                        array[0]
                                                    }), true);
                                                    if (array.Length > 1)
                                                    {
                                                        sharedVariable.Value = array[1];
                                                    }
                                                }
                                                else
                                                {
                                                    // A single segment has no second element, so it
                                                    // lands in this catch and is logged. The variable
                                                    // keeps "0".
                                                    try
                                                    {
                                                        this.DSS.AddData(sharedVariable,
                                                            array[0] + ":" + array[1] + ":" + array[2], true);
                                                        if (array.Length > 3 && array[3] != "^")
                                                        {
                                                            sharedVariable.Value = array[3];
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        Debug.LogError("Unable To Link To Live Data Value: " + value);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            sharedVariable.Value = value;
                                        }
                                    }
                                }
                                catch
                                {
                                    sharedVariable.Value = "0";
                                }

                                // IncomingRange keeps, per variable name, the lowest minimum in x
                                // and the highest maximum in y across all objects. A first object
                                // with min 0 and max 100 stores (0, 100). A second with min -5 and
                                // max 80 makes it (-5, 100).
                                try
                                {
                                    sharedVariable.Minimum = float.Parse(xmlProp.Attributes["min"].Value);
                                    sharedVariable.Maximum = float.Parse(xmlProp.Attributes["max"].Value);
                                    if (!this.IncomingRange.ContainsKey(sharedVariable.Name))
                                    {
                                        this.IncomingRange.Add(sharedVariable.Name,
                                            new Vector2(sharedVariable.Minimum, float.MinValue));
                                    }
                                    else
                                    {
                                        if (this.IncomingRange[sharedVariable.Name].x > sharedVariable.Minimum)
                                            this.IncomingRange[sharedVariable.Name] = new Vector2(sharedVariable.Minimum,
                                                this.IncomingRange[sharedVariable.Name].y);
                                    }

                                    if (!this.IncomingRange.ContainsKey(sharedVariable.Name))
                                    {
                                        this.IncomingRange.Add(sharedVariable.Name,
                                            new Vector2(sharedVariable.Minimum, float.MinValue));
                                    }
                                    else
                                    {
                                        if (this.IncomingRange[sharedVariable.Name].y < sharedVariable.Maximum)
                                            this.IncomingRange[sharedVariable.Name] =
                                                new Vector2(this.IncomingRange[sharedVariable.Name].x,
                                                    sharedVariable.Maximum);
                                    }

                                    // places "1" and units "kW" give "{0:f1}kW", so 12.34 shows as
                                    // "12.3kW".
                                    sharedVariable.Format = "{0:f" + xmlProp.Attributes["places"].Value +
                                                            "}" + xmlProp.Attributes["units"].Value;
                                    // An "origin" of reference hides the variable and renames it
                                    // to the name attribute when that is not empty. An origin of
                                    // secondary marks it secondary. A missing min, max, places or
                                    // units attribute throws earlier in this try, and the catch
                                    // destroys the whole variable.
                                    XmlNode xmlNode =
                                        ((XmlNamedNodeMap) xmlProp.Attributes).GetNamedItem("origin");
                                    if (xmlNode != null)
                                    {
                                        if (xmlNode.Value == "reference")
                                        {
                                            sharedVariable.Visible = false;
                                            if (xmlProp.Attributes["name"].Value != string.Empty)
                                            {
                                                sharedVariable.Name = xmlProp.Attributes["name"].Value;
                                            }
                                        }

                                        if (xmlNode.Value == "secondary")
                                        {
                                            sharedVariable.Secondary = true;
                                        }
                                    }
                                }
                                catch
                                {
                                    UnityEngine.Object.Destroy(sharedVariable);
                                }
                            }

                            // LOOKUP works as MEASUREMENT does but reads "text". A failed read
                            // sets an empty string, and the range is fixed at 0 to 0 with a plain
                            // "{0}" format.
                            if (propertyInfo.TypeName == "LOOKUP")
                            {
                                SharedVariable sharedVariable3 = null;
                                SharedVariable[] components = G.GetComponents<SharedVariable>();
                                foreach (SharedVariable sharedVariable4 in components)
                                {
                                    if (sharedVariable4.Name == propertyInfo.Name)
                                    {
                                        sharedVariable3 = sharedVariable4;
                                        break;
                                    }
                                }

                                if (sharedVariable3 == null)
                                {
                                    sharedVariable3 = G.AddComponent<SharedVariable>();
                                }

                                G.tag = "Visualisation";
                                sharedVariable3.Name = propertyInfo.Name;
                                if (!this.PropertiesPresent.Contains(propertyInfo.Name))
                                {
                                    this.PropertiesPresent.Add(propertyInfo.Name);
                                }

                                try
                                {
                                    string value2 = xmlProp.Attributes["text"].Value;
                                    if (value2.Length > 0)
                                    {
                                        if (value2[0] == '@')
                                        {
                                            sharedVariable3.Value = "0";
                                            if (this.DSS == null)
                                            {
                                                this.DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                                            }

                                            if (this.Mode == OptimisedEnvBuild.BuildMode.Dynamic)
                                            {
                                                string[] array2 = value2.Substring(1).Split(':');
                                                if (array2.Length == 2)
                                                {
                                                    this.DSS.AddData(sharedVariable3, string.Concat(new string[]
                                                    {
                                                        AssetID,
                                                        ":",
                                                        xmlProp.Attributes["id"].Value,
                                                        ":",
                                                        array2[0]
                                                    }), true);
                                                    if (array2.Length > 1)
                                                    {
                                                        sharedVariable3.Value = array2[1];
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        this.DSS.AddData(sharedVariable3,
                                                            array2[0] + ":" + array2[1] + ":" + array2[2], true);
                                                        if (array2.Length > 3 && array2[3] != "^")
                                                        {
                                                            sharedVariable3.Value = array2[3];
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        Debug.LogError("Unable To Link To Live Data Value: " + value2);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            sharedVariable3.Value = value2;
                                        }
                                    }
                                }
                                catch
                                {
                                    sharedVariable3.Value = string.Empty;
                                }

                                try
                                {
                                    sharedVariable3.Minimum = 0f;
                                    sharedVariable3.Maximum = 0f;
                                    sharedVariable3.Format = "{0}";
                                    XmlNode xmlNode2 =
                                        ((XmlNamedNodeMap) xmlProp.Attributes).GetNamedItem("origin");
                                    if (xmlNode2 != null)
                                    {
                                        if (xmlNode2.Value == "reference")
                                        {
                                            sharedVariable3.Visible = false;
                                            if (xmlProp.Attributes["name"].Value != string.Empty)
                                            {
                                                sharedVariable3.Name = xmlProp.Attributes["name"].Value;
                                            }
                                        }

                                        if (xmlNode2.Value == "secondary")
                                        {
                                            sharedVariable3.Secondary = true;
                                        }
                                    }
                                }
                                catch
                                {
                                    UnityEngine.Object.Destroy(sharedVariable3);
                                }
                            }

                            // TEXT matches LOOKUP, except that its origin attribute is checked
                            // only for reference and never sets Secondary.
                            if (propertyInfo.TypeName == "TEXT")
                            {
                                SharedVariable sharedVariable5 = null;
                                SharedVariable[] components = G.GetComponents<SharedVariable>();
                                foreach (SharedVariable sharedVariable6 in components)
                                {
                                    if (sharedVariable6.Name == propertyInfo.Name)
                                    {
                                        sharedVariable5 = sharedVariable6;
                                        break;
                                    }
                                }

                                if (sharedVariable5 == null)
                                {
                                    sharedVariable5 = G.AddComponent<SharedVariable>();
                                }

                                G.tag = "Visualisation";
                                sharedVariable5.Name = propertyInfo.Name;
                                if (!this.PropertiesPresent.Contains(propertyInfo.Name))
                                {
                                    this.PropertiesPresent.Add(propertyInfo.Name);
                                }

                                try
                                {
                                    string value3 = xmlProp.Attributes["text"].Value;
                                    if (value3.Length > 0)
                                    {
                                        if (value3[0] == '@')
                                        {
                                            sharedVariable5.Value = "0";
                                            if (this.DSS == null)
                                            {
                                                this.DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                                            }

                                            if (this.Mode == OptimisedEnvBuild.BuildMode.Dynamic)
                                            {
                                                string[] array3 = value3.Substring(1).Split(':');
                                                if (array3.Length == 2)
                                                {
                                                    this.DSS.AddData(sharedVariable5, string.Concat(new string[]
                                                    {
                                                        AssetID,
                                                        ":",
                                                        xmlProp.Attributes["id"].Value,
                                                        ":",
                                                        array3[0]
                                                    }), true);
                                                    if (array3.Length > 1)
                                                    {
                                                        sharedVariable5.Value = array3[1];
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        this.DSS.AddData(sharedVariable5,
                                                            array3[0] + ":" + array3[1] + ":" + array3[2], true);
                                                        if (array3.Length > 3 && array3[3] != "^")
                                                        {
                                                            sharedVariable5.Value = array3[3];
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        Debug.LogError("Unable To Link To Live Data Value: " + value3);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            sharedVariable5.Value = value3;
                                        }
                                    }
                                }
                                catch
                                {
                                    sharedVariable5.Value = string.Empty;
                                }

                                try
                                {
                                    sharedVariable5.Minimum = 0f;
                                    sharedVariable5.Maximum = 0f;
                                    sharedVariable5.Format = "{0}";
                                    XmlNode xmlNode3 =
                                        ((XmlNamedNodeMap) xmlProp.Attributes).GetNamedItem("origin");
                                    if (xmlNode3 != null && xmlNode3.Value == "reference")
                                    {
                                        sharedVariable5.Visible = false;
                                        if (xmlProp.Attributes["name"].Value != string.Empty)
                                        {
                                            sharedVariable5.Name = xmlProp.Attributes["name"].Value;
                                        }
                                    }
                                }
                                catch
                                {
                                    UnityEngine.Object.Destroy(sharedVariable5);
                                }
                            }

                            // STATUS reads "state" with no local try. A missing attribute throws
                            // into the per-node catch, leaving the variable with only its name,
                            // and its live links pass false to AddData where the text kinds pass
                            // true.
                            if (propertyInfo.TypeName == "STATUS")
                            {
                                SharedVariable sharedVariable7 = null;
                                SharedVariable[] components = G.GetComponents<SharedVariable>();
                                foreach (SharedVariable sharedVariable8 in components)
                                {
                                    if (sharedVariable8.Name == propertyInfo.Name)
                                    {
                                        sharedVariable7 = sharedVariable8;
                                        break;
                                    }
                                }

                                if (sharedVariable7 == null)
                                {
                                    sharedVariable7 = G.AddComponent<SharedVariable>();
                                }

                                G.tag = "Visualisation";
                                sharedVariable7.Name = propertyInfo.Name;
                                if (!this.PropertiesPresent.Contains(propertyInfo.Name))
                                {
                                    this.PropertiesPresent.Add(propertyInfo.Name);
                                }

                                string value4 = xmlProp.Attributes["state"].Value;
                                if (value4.Length > 0)
                                {
                                    if (value4[0] == '@')
                                    {
                                        sharedVariable7.Value = "0";
                                        if (this.DSS == null)
                                        {
                                            this.DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                                        }

                                        if (this.Mode == OptimisedEnvBuild.BuildMode.Dynamic)
                                        {
                                            string[] array4 = value4.Substring(1).Split(':');
                                            try
                                            {
                                                if (array4.Length == 2)
                                                {
                                                    this.DSS.AddData(sharedVariable7, string.Concat(new string[]
                                                    {
                                                        AssetID,
                                                        ":",
                                                        xmlProp.Attributes["id"].Value,
                                                        ":",
                                                        array4[0]
                                                    }), false);
                                                    if (array4.Length > 1)
                                                    {
                                                        sharedVariable7.Value = array4[1];
                                                    }
                                                }
                                                else
                                                {
                                                    this.DSS.AddData(sharedVariable7,
                                                        array4[0] + ":" + array4[1] + ":" + array4[2], false);
                                                    if (array4.Length > 3)
                                                    {
                                                        sharedVariable7.Value = array4[3];
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                                Debug.LogError("Unable To Link To Live Data Value: " + value4);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        sharedVariable7.Value = value4;
                                    }
                                }

                                // A 0 to 1 range with a label table. off "Closed" and on "Open"
                                // give "|0=Closed|1=Open". A missing off or on attribute throws
                                // into the per-node catch.
                                sharedVariable7.Minimum = 0f;
                                sharedVariable7.Maximum = 1f;
                                sharedVariable7.Format = "|0=" + xmlProp.Attributes["off"].Value + "|1=" +
                                                         xmlProp.Attributes["on"].Value;
                                XmlNode xmlNode4 = ((XmlNamedNodeMap) xmlProp.Attributes).GetNamedItem("origin");
                                if (xmlNode4 != null && xmlNode4.Value == "reference")
                                {
                                    sharedVariable7.Visible = false;
                                    if (xmlProp.Attributes["name"].Value != string.Empty)
                                    {
                                        sharedVariable7.Name = xmlProp.Attributes["name"].Value;
                                    }
                                }
                            }

                            // ENUM reads "value". In the longer '@' form the start value is set
                            // before AddData is called, and both AddData calls pass false.
                            if (propertyInfo.TypeName == "ENUM")
                            {
                                SharedVariable sharedVariable9 = null;
                                SharedVariable[] components = G.GetComponents<SharedVariable>();
                                foreach (SharedVariable sharedVariable10 in components)
                                {
                                    if (sharedVariable10.Name == propertyInfo.Name)
                                    {
                                        sharedVariable9 = sharedVariable10;
                                        break;
                                    }
                                }

                                if (sharedVariable9 == null)
                                {
                                    sharedVariable9 = G.AddComponent<SharedVariable>();
                                }

                                G.tag = "Visualisation";
                                sharedVariable9.Name = propertyInfo.Name;
                                if (!this.PropertiesPresent.Contains(propertyInfo.Name))
                                {
                                    this.PropertiesPresent.Add(propertyInfo.Name);
                                }

                                string value5 = xmlProp.Attributes["value"].Value;
                                if (value5.Length > 0)
                                {
                                    if (value5[0] == '@')
                                    {
                                        sharedVariable9.Value = "0";
                                        if (this.DSS == null)
                                        {
                                            this.DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                                        }

                                        if (this.Mode == OptimisedEnvBuild.BuildMode.Dynamic)
                                        {
                                            try
                                            {
                                                string[] array5 = value5.Substring(1).Split(':');
                                                if (array5.Length == 2)
                                                {
                                                    if (array5.Length > 1)
                                                    {
                                                        sharedVariable9.Value = array5[1];
                                                    }

                                                    this.DSS.AddData(sharedVariable9, string.Concat(new string[]
                                                    {
                                                        AssetID,
                                                        ":",
                                                        xmlProp.Attributes["id"].Value,
                                                        ":",
                                                        array5[0]
                                                    }), false);
                                                }
                                                else
                                                {
                                                    if (array5.Length > 3)
                                                    {
                                                        sharedVariable9.Value = array5[3];
                                                    }

                                                    this.DSS.AddData(sharedVariable9,
                                                        array5[0] + ":" + array5[1] + ":" + array5[2], false);
                                                }
                                            }
                                            catch
                                            {
                                                Debug.LogError("Unable To Link To Live Data Value: " + value5);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        sharedVariable9.Value = value5;
                                    }
                                }

                                // Maximum starts at 1 and only grows. Entries are split on '^' and
                                // each is "key=label". A key is one number or "lo-hi" with the
                                // upper bound excluded. "0=Stopped^1-3=Running" gives
                                // "|0=Stopped|1=Running|2=Running" with Maximum 2. Entries without
                                // '=' are ignored.
                                sharedVariable9.Minimum = 0f;
                                sharedVariable9.Maximum = 1f;
                                string text = string.Empty;
                                try
                                {
                                    string value6 = xmlProp.Attributes["enum"].Value;
                                    string[] array6 = value6.Split('^');
                                    foreach (string text2 in array6)
                                    {
                                        string[] array7 = text2.Split('=');
                                        if (array7.Length > 1)
                                        {
                                            string[] array8 = array7[0].Split('-');
                                            if (array8.Length == 1)
                                            {
                                                text = text + "|" + array8[0] + "=" + array7[1];
                                                if (sharedVariable9.Maximum < (float) int.Parse(array8[0]))
                                                {
                                                    sharedVariable9.Maximum = int.Parse(array8[0]);
                                                }
                                            }
                                            else
                                            {
                                                for (int j = int.Parse(array8[0]); j < int.Parse(array8[1]); j++)
                                                {
                                                    text = text + "|" + j + "=" + array7[1];
                                                    if (sharedVariable9.Maximum < (float) j)
                                                    {
                                                        sharedVariable9.Maximum = j;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Debug.LogError(ex.Message + " when loading values for enumeration '" +
                                                   propertyInfo.Name + "' on " + G.name + ".");
                                }

                                // On a parse error the entries built before the failure are still
                                // used as the format.
                                sharedVariable9.Format = text;
                                XmlNode xmlNode6 =
                                    ((XmlNamedNodeMap) xmlProp.Attributes).GetNamedItem("origin");
                                if (xmlNode6 != null && xmlNode6.Value == "reference")
                                {
                                    sharedVariable9.Visible = false;
                                    if (xmlProp.Attributes["name"].Value != string.Empty)
                                    {
                                        sharedVariable9.Name = xmlProp.Attributes["name"].Value;
                                    }
                                }
                            }

                            // NRPOINT adds a NonReturnPoint whose relationship list is the
                            // comma-separated "type" attribute.
                            if (propertyInfo.TypeName == "NRPOINT")
                            {
                                NonReturnPoint nonReturnPoint = G.AddComponent<NonReturnPoint>();
                                nonReturnPoint.Relationships = xmlProp.Attributes["type"].Value.Split(',');
                            }

                            if (propertyInfo.TypeName == "ISOPOINT")
                            {
                                G.AddComponent<IsolationPoint>();
                            }

                            // Only the first PropertyInfo with a matching id is applied to the
                            // node.
                            break;
                        }
                    }
                }
                catch (Exception ex2)
                {
                    Debug.LogError("Unable to load property on " + G.name + " - " + ex2.Message);
                }
            }
        }
    }

    // from Assets/Scripts/Environment/OptimisedEnvBuild.cs:645
    private GameObject LoadObject(string S, XmlNode Data, GameObject CloneFrom = null)
    {
        // Builds a model from text: a leading '#' selects the OBJ reader, anything else the FBX
        // text reader. A load failure logs and substitutes a cube primitive so the build
        // continues. Empty text clones CloneFrom, or returns null when there is nothing to clone.
        // The result is then layered and configured from Data.
        GameObject gameObject = null;
        if (S != string.Empty)
        {
            try
            {
                if (S[0] == '#')
                {
                    gameObject = OBJCreator.CreateFromText(S, "AssetInfo", false);
                }
                else
                {
                    gameObject = FBXCreator.CreateFromText(S, false);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Unable to load 3D model due to exception - " + ex.Message + " / " + ex.StackTrace);
                Debug.Log(S);
                gameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }
        }
        else
        {
            if (CloneFrom == null)
            {
                Debug.LogError("Unable to clone an empty object - no model text loaded!");
                return null;
            }

            // Instantiate copies the source's components. So on a clone, ApplyObjectXML finds
            // FocusOn already present, and ApplyGOValues reuses the copied variables by name.
            gameObject = UnityEngine.Object.Instantiate<GameObject>(CloneFrom);
            Debug.Log("Cloning!");
        }

        this.SetChildLayers(gameObject, this.LayerNumber);
        this.ApplyObjectXML(gameObject, Data, CloneFrom);
        return gameObject;
    }

    // from Assets/Scripts/Environment/OptimisedEnvBuild.cs:684
    private void SetChildLayers(GameObject G, int Layer)
    {
        // Recursive, depth first: G and every descendant get the same layer.
        G.layer = Layer;
        foreach (Transform obj in G.transform)
        {
            this.SetChildLayers(obj.gameObject, Layer);
        }
    }

    // from Assets/Scripts/Environment/OptimisedEnvBuild.cs:692
    private GameObject LoadObjectBinary(byte[] buf, XmlNode Data, GameObject CloneFrom = null)
    {
        // The binary twin of LoadObject: non-empty bytes go to the FBX binary reader with the same
        // cube fallback, and an empty buffer clones CloneFrom.
        MemoryStream data = new MemoryStream(buf);
        GameObject gameObject = null;
        if (buf.Length > 0)
        {
            try
            {
                gameObject = FBXCreator.CreateFromBinary(data, false);
            }
            catch (Exception ex)
            {
                Debug.LogError("Unable to load 3D model due to exception - " + ex.Message + " / " + ex.StackTrace);
                gameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }
        }
        else
        {
            gameObject = UnityEngine.Object.Instantiate<GameObject>(CloneFrom);
            Debug.Log("Cloning!");
        }

        this.SetChildLayers(gameObject, this.LayerNumber);
        this.ApplyObjectXML(gameObject, Data, CloneFrom);
        return gameObject;
    }

    // from Assets/Scripts/Environment/OptimisedEnvBuild.cs:718
    private void ApplyObjectXML(GameObject G, XmlNode Data, GameObject CloneFrom = null)
    {
        // Sets up a freshly built or cloned object from its XML node. It applies materials, focus
        // and dashboard actions, skin or texture data, and dynamic position, then passes the
        // node's children to ApplyGOValues.
        if (G == null) return;

        // Every renderer in the hierarchy first gets the shared Asset material; the fallback below
        // may replace the root's material.
        MeshRenderer[] componentsInChildren = G.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer meshRenderer in componentsInChildren)
        {
            meshRenderer.material = this.Asset;
        }
        // The colour attribute is optional and defaults to white.
        XmlNode xmlAtt = ((XmlNamedNodeMap) Data.Attributes).GetNamedItem("colour");
        string Colour = "#FFFFFF";
        if (xmlAtt != null)
        {
            Colour = xmlAtt.Value;
        }

        FocusOn focusOn = G.GetComponent<FocusOn>();
        if (focusOn == null)
        {
            focusOn = G.AddComponent<FocusOn>();
            focusOn.Name = "Focus";
            ShowDashboard showDashboard = G.AddComponent<ShowDashboard>();
            showDashboard.ItemID = Data.Attributes["id"].Value;
            showDashboard.Name = "Show Dashboard";
        }

        Debug.Log("Loading Object " + Data.Attributes["name"].Value +
                  " from OBJ Model File...");
        int num = 0;
        TextureDetail textureDetail = new TextureDetail();
        textureDetail.Colour = HexToRGB(Colour.ToUpper());
        textureDetail.Ob = G;
        // A skin id above zero queues this object in TextureList under that id; skin="14" appends
        // to the list at key 14. A missing or unparsable skin attribute is rethrown into the outer
        // catch. A skin of 0 or below matches neither path.
        try
        {
            try
            {
                num = int.Parse(Data.Attributes["skin"].Value);
            }
            catch
            {
                throw;
            }

            if (num > 0)
            {
                if (this.TextureList.ContainsKey(num))
                {
                    this.TextureList[num].Add(textureDetail);
                }
                else
                {
                    this.TextureList.Add(num, new List<TextureDetail>());
                    this.TextureList[num].Add(textureDetail);
                }
            }
        }
        catch
        {
            // Fallback without a skin: the root renderer gets the Holographic material tinted with
            // the colour. A path of "#name+..." sets the image in Images whose Lookup equals the
            // text between '#' and the first '+'. Any other path groups the object in
            // SimpleTextures under that path. Errors here, such as no root renderer or no path
            // attribute, are swallowed.
            try
            {
                MeshRenderer component2 = G.GetComponent<MeshRenderer>();
                component2.material = this.Holographic;
                component2.material.SetColor("_TintColor", textureDetail.Colour);
                string TexturePath = Data.Attributes["path"].Value;
                if (TexturePath[0] == '#')
                {
                    string[] array4 = (TexturePath.Substring(1)).Split('+');
                    foreach (ImageLookup imageLookup3 in this.Images)
                    {
                        if (imageLookup3.Lookup == array4[0])
                        {
                            component2.material.SetTexture("_MainTex", imageLookup3.Image);
                            ShaderHistory.UpdateBaseMaterials(component2.gameObject, false);
                        }
                    }
                }
                else
                {
                    if (!this.SimpleTextures.ContainsKey(TexturePath))
                    {
                        this.SimpleTextures.Add(TexturePath, new List<GameObject>());
                    }

                    this.SimpleTextures[TexturePath].Add(G);
                }
            }
            catch
            {
            }
        }

        // A position starting with '@' sets DynamicPositions in every mode. Only in Dynamic mode
        // is a "Position" variable linked and a PositionResponse added to follow it.
        if (Data.Attributes["position"].Value[0] == '@')
        {
            this.DynamicPositions = true;
            if (this.Mode == OptimisedEnvBuild.BuildMode.Dynamic)
            {
                SharedVariable sharedVariable = G.AddComponent<SharedVariable>();
                sharedVariable.Name = "Position";
                sharedVariable.Format = "{0}";
                string[] array5 =
                    Data.Attributes["position"].Value.Split(':');
                string text2 = Data.Attributes["position"].Value.Substring(1);
                if (this.DSS == null)
                {
                    this.DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                }

                if (this.Mode == OptimisedEnvBuild.BuildMode.Dynamic)
                {
                    string[] array6 = text2.Split(':');
                    // Up to two segments use the object's id twice: id "55" with "@pos:0,0,0"
                    // gives the socket "55:55:pos" and the start value "0,0,0". Longer forms use
                    // the first three segments, with an optional fourth as the start value.
                    if (array6.Length <= 2)
                    {
                        this.DSS.AddData(sharedVariable,
                            Data.Attributes["id"].Value + ":" +
                            Data.Attributes["id"].Value + ":" + array6[0], true);
                        if (array6.Length > 1)
                        {
                            sharedVariable.Value = array6[1];
                        }
                    }
                    else
                    {
                        this.DSS.AddData(sharedVariable, array6[0] + ":" + array6[1] + ":" + array6[2], true);
                        if (array6.Length > 3)
                        {
                            sharedVariable.Value = array6[3];
                        }
                    }
                }

                PositionResponse positionResponse = G.AddComponent<PositionResponse>();
                positionResponse.Property = "Position";
            }
        }

        // The node's id attribute is passed on as the AssetID used to build two-segment live
        // sockets.
        this.ApplyGOValues(G, Data.ChildNodes, Data.Attributes["id"].Value);
    }

    // from Assets/Scripts/Environment/OptimisedEnvBuild.cs:855
    private void LoadObjectDetails(string XMLDetails)
    {
        // Parses one object's detail XML and keeps it in LoadingDoc. It reads location, facing and
        // scaling from a LOCATION property and queues skin colours from a MODEL property. When
        // either a model id or a location is missing, the head of ObjectsPresent is dropped. A
        // parse failure is only logged and leaves the queue as it was.
        XmlDocument xmlDocument = new XmlDocument();
        try
        {
            Debug.Log("Loading Details...");
            xmlDocument.LoadXml(XMLDetails);
            string text = string.Empty;
            string text2 = string.Empty;

            this.LoadingDoc = xmlDocument;
            // The first "id" element names the object, and the first "properties" element holds
            // the property nodes; a missing one throws into the outer catch.
            XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("id");
            string innerText = elementsByTagName[0].InnerText;
            elementsByTagName = xmlDocument.GetElementsByTagName("properties");
            foreach (XmlNode xmlNode in elementsByTagName[0].ChildNodes)
            {
                XmlNode xmlNode2 = ((XmlNamedNodeMap) xmlNode.Attributes).GetNamedItem("type");
                if (xmlNode2 != null)
                {
                    if (xmlNode2.Value == "LOCATION")
                    {
                        text = xmlNode.InnerText;
                        Debug.Log("Found Location: " + text);
                        // The detailed form is "position|scale|rotation". "1,2,3|1,1,1|0,0,0,1"
                        // gives Location (1,2,3), Scaling (1,1,1) and Facing as the quaternion
                        // (0,0,0,1), with w last.
                        string[] array = text.Split('|');
                        if (array.Length > 2)
                        {
                            Debug.Log("Detailed Location Found: " + text);
                            string text3 = array[0];
                            string text4 = array[1];
                            string text5 = array[2];
                            string[] array2 = text3.Split(',');
                            this.Location = new Vector3(float.Parse(array2[0]), float.Parse(array2[1]),
                                float.Parse(array2[2]));
                            array2 = text5.Split(',');

                            this.Facing = new Quaternion(float.Parse(array2[0]), float.Parse(array2[1]),
                                float.Parse(array2[2]), float.Parse(array2[3]));
                            array2 = text4.Split(',');
                            this.Scaling = new Vector3(float.Parse(array2[0]), float.Parse(array2[1]),
                                float.Parse(array2[2]));
                        }
                        else
                        {
                            // The short form is "x,y". Each part is cut to five characters before
                            // parsing, so "12.34567" becomes "12.34", and z is 0. Fewer than two
                            // parts fall back to the origin, and text is set so the location still
                            // counts as present.
                            string[] array3 = text.Split(',');
                            if (array3.Length < 2)
                            {
                                Debug.Log("Invalid Location " + text);
                                this.Location = new Vector3(0,0,0);
                                text = "0,0,0";
                            }
                            else
                            {
                                if (array3[0].Length > 5)
                                {
                                    array3[0] = array3[0].Substring(0, 5);
                                }

                                if (array3[1].Length > 5)
                                {
                                    array3[1] = array3[1].Substring(0, 5);
                                }

                                this.Location = new Vector3(float.Parse(array3[0]), float.Parse(array3[1]), 0f);
                            }

                            this.Facing = Quaternion.identity;
                            this.Scaling = new Vector3(1f, 1f, 1f);
                        }
                    }

                    // MODEL children carry the model id, an optional skin id and a colour. The
                    // colour's first character is dropped before conversion, and a bad skin id
                    // leaves 0, which queues nothing.
                    if (xmlNode2.Value == "MODEL")
                    {
                        int id = 0;
                        TextureDetail textureDetail = new TextureDetail();
                        foreach (XmlNode xmlNode3 in xmlNode.ChildNodes)
                        {
                            if (xmlNode3.Name == "modelid")
                            {
                                text2 = xmlNode3.InnerText;
                                Debug.Log("Got A Model ID!");
                            }

                            if (xmlNode3.Name == "skinid")
                            {
                                try
                                {
                                    id = int.Parse(xmlNode3.InnerText);
                                }
                                catch
                                {
                                }
                            }

                            if (xmlNode3.Name == "colour")
                            {
                                try
                                {
                                    textureDetail.Colour = HexToRGB(xmlNode3.InnerText.Substring(1)
                                        .ToUpper());
                                }
                                catch
                                {
                                }
                            }
                        }

                        // The queued detail has only a colour and no target object.
                        if (id != 0)
                        {
                            if (this.TextureList.ContainsKey(id))
                            {
                                this.TextureList[id].Add(textureDetail);
                            }
                            else
                            {
                                this.TextureList.Add(id, new List<TextureDetail>());
                                this.TextureList[id].Add(textureDetail);
                            }
                        }
                    }
                }
            }

            if (text2 != string.Empty && text != string.Empty)
            {
                Debug.Log("Loading Object Model # " + text2 + " For Object " + innerText);
            }
            else
            {
                this.ObjectsPresent.RemoveAt(0);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    // from Assets/Scripts/Environment/OptimisedEnvBuild.cs:991
    private GameObject FindParent(GameObject G, bool first = true)
    {
        // The first call skips G's own Identity, so this returns the nearest ancestor that has
        // one, or null once the root is passed.
        if (!first && G.GetComponent<Identity>() != null)
        {
            return G;
        }

        if (G.transform.parent != null)
        {
            return this.FindParent(G.transform.parent.gameObject, false);
        }

        return null;
    }

    // from Builds/Scripts/OptimisedEnvBuild.cs:8
	void LoadBoundDetails(GameObject G, string S)
	{
		// Fills a bound object from its detail XML. It sets the Identity's name and description,
		// then builds or reuses one SharedVariable per property node and fills it by type. After
		// that it always pops the head of ObjectsPresent, even when parsing failed, and flags
		// completion when the queue is empty.
		Debug.LogError("Loading Bound Details for "+G.name);
		
		XmlDocument Doc = new XmlDocument();
		// A null resolver stops the parser from fetching external DTDs or entities referenced by
		// the text.
		Doc.XmlResolver = null;
		
		try
		{
		Doc.LoadXml(S);
			
		string name = Doc.GetElementsByTagName("name")[0].InnerText;
		string description = Doc.GetElementsByTagName("description")[0].InnerText;
			
		Identity id = G.GetComponent<Identity>();
		if (id != null)
		{
			id.Name = name;
			id.Description = description;
		}
		
		DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
			
		AssetBindingDetail ABD = G.GetComponent<AssetBindingDetail>();
		
		SharedProperty[] ExistingProperties = G.GetComponents<SharedProperty>();
			
		XmlNodeList Nodes = Doc.GetElementsByTagName("properties")[0].ChildNodes;

		foreach (XmlNode Node in Nodes)
		{
			try
			{
				SharedVariable SV = null;

					try
					{
					string type = Node.Attributes["type"].Value;
				    int id2 = int.Parse(Node.Attributes["id"].Value);
					
					string initialName = Node.Attributes["name"].Value;
					
					 bool found = false;
						
						// With binding details, a property is filled only when a binding with its
						// id names an existing variable, which is then reused. For any other
						// property SV stays null, the first use throws, and the inner catch logs
						// it and moves on.
						if (ABD != null)
							foreach (AssetBindingDetail.PropertyBinding PB in ABD.PropBindings)
						{
							//Search for the existing properties. This part is critical - You can NOT duplicate properties.
							
							if (PB.ARDIPropID == id2)
							{
								found = true;
							
							foreach (SharedProperty SP in ExistingProperties)
							{	
								if (SP.Name == PB.FromName)
								{
									Debug.Log("Reusing existing property "+PB.FromName+" as "+PB.ToName);
									SV = SP as SharedVariable;
								}
							
							}
							
							if (SV == null)
								continue;
							}
						}
						else
						{
							Debug.Log("Object Does Not Have Binding Details.");
						}
					
				
				//When in doubt, Build!
				if (ABD == null && SV == null)
				{
			    SV = G.AddComponent<SharedVariable>();
				SV.Name = initialName;
					
					if (PropertiesPresent.Contains(initialName) == false)
						PropertiesPresent.Add(initialName);
				
				G.tag = "Visualisation";
				}
				
				string decimalPlaces = string.Empty;
				
				//Load Measurements
				if (type == "MEASUREMENT")
				{
					// Places are read in a first pass because "units", which builds the format,
					// may come before "places" among the children. The default is 2, so units
					// "bar" give "{0:f2}bar".
					int places = 2;
					
					foreach (XmlNode child in Node.ChildNodes)
					{
						if (child.Name == "places")
							places = int.Parse(child.InnerText);
					}
					
					foreach (XmlNode child in Node.ChildNodes)
					{
						if (child.Name == "units")
						{
							SV.Format = "{0:f"+places+"}"+child.InnerText;
						}
						if (child.Name == "measurement")
						{
							// The old connector expects "@a:b:c:start": the socket is "a:b:c" and
							// the fourth segment is the start value. Fewer segments throw into the
							// inner catch.
							if (child.InnerText[0] == '@')
							{
								string[] args = child.InnerText.Split(new char[]{':'});
								
								Debug.Log("Using Old Live Data Connector");
								
								
								string socket = args[0].Substring(1)+":"+args[1]+":"+args[2];
								
								SV.Set(args[3]);
								
								DSS.AddData(SV, socket);
								
							}
							else
							{
							SV.Set(child.InnerText);	
							}
						}
						
						// The range is keyed by the node's initial name. A min creates (min,
						// float.MinValue) and a max creates (float.MaxValue, max), so whichever
						// comes second replaces the extreme placeholder. min 0 then max 50 stores
						// (0, 50).
						if (child.Name == "min"|| child.Name == "minimum")
						{
							SV.Minimum = float.Parse(child.InnerText);
						if (IncomingRange.ContainsKey(initialName) == false)
						{
							IncomingRange.Add(initialName, new Vector2(SV.Minimum, float.MinValue));
						}
						else 
						{
							if (IncomingRange[initialName].x > SV.Minimum)
								IncomingRange[initialName] = new Vector2(SV.Minimum, IncomingRange[initialName].y);
						}
							
						}
						if (child.Name == "max" || child.Name == "maximum")
						{
							SV.Maximum = float.Parse(child.InnerText);
							
						if (IncomingRange.ContainsKey(initialName) == false)
						{
							IncomingRange.Add(initialName, new Vector2(float.MaxValue,SV.Maximum));
						}
						else 
						{
							if (IncomingRange[initialName].y < SV.Maximum)
								IncomingRange[initialName] = new Vector2(IncomingRange[initialName].x, SV.Maximum);
						}
						}
					}
				}
				
				//Load Text
				if (type == "TEXT")
				{
					foreach (XmlNode child in Node.ChildNodes)
					{
						if (child.Name == "text")
						{
							
							if (child.InnerText[0] == '@')
							{
								string[] args = child.InnerText.Split(new char[]{':'});
								
								Debug.Log("Using Old Live Data Connector");
								
								string socket = args[0].Substring(1)+":"+args[1]+":"+args[2];
								
								SV.Set(args[3]);
								
								DSS.AddData(SV, socket);
							}
							else
							{
							SV.Set(child.InnerText);	
							}
							
							
						}
					}
				}
				
				//Load Lookup values
				if (type == "LOOKUP")
				{
					foreach (XmlNode child in Node.ChildNodes)
					{
						if (child.Name == "text")
						{
							if (child.InnerText[0] == '@')
							{
								string[] args = child.InnerText.Split(new char[]{':'});
								
								Debug.Log("Using Old Live Data Connector");
								
								string socket = args[0].Substring(1)+":"+args[1]+":"+args[2];
								
								SV.Set(args[3]);
								
								DSS.AddData(SV, socket);
								
							}
							else
							{
							SV.Set(child.InnerText);	
								
							}

						}
					}
				}
				
				
				//Status
				if (type == "STATUS")
				{
					// Labels default to Off and On and are replaced only when both on and off
					// children are present.
					string enumString = "|0=Off|1=On";
				
					string on = string.Empty;
					string off = string.Empty;
					
					SV.Animatable = false;
					
					foreach (XmlNode child in Node.ChildNodes)
					{
						if (child.Name == "on")
						{
							on = child.InnerText;
						}
						if (child.Name == "off")
						{
							off = child.InnerText;
						}
						if (child.Name == "state")
						{
							SV.Set(child.InnerText);
						}
					}
					
					if (on != string.Empty && off != string.Empty)	
						enumString = "|0="+off+"|1="+on;
					
					SV.Format = enumString;
					SV.Minimum = 0;
					SV.Maximum = 0;
				}
				
				// Same table format as in ApplyGOValues, but Maximum starts at 0 here, so
				// "5=Fault" alone gives "|5=Fault" with Maximum 5.
				if (type == "ENUM")
				{
					string enumString = string.Empty;
					
					SV.Maximum = 0;
					SV.Animatable = false;
					
							string enumvalues = Node.Attributes["enum"].Value;
						
							string[] enums = enumvalues.Split(new char[]{'^'});
							
							foreach (string enum2 in enums)
							{
								
							string[] entry = enum2.Split(new char[]{'='});
							if (entry.Length > 1)
							{
							//0-1000=blah
							//32=blah
							string[] positions = entry[0].Split(new char[]{'-'});

							string val2 = entry[1];
							
							if (positions.Length == 1)
							{
							//it's just a name	
							enumString+="|"+positions[0]+"="+val2;
							
							if (SV.Maximum < int.Parse(positions[0]))
								SV.Maximum = int.Parse(positions[0]);
							}
							else
							{
							//its a range
							int min = int.Parse(positions[0]);
							int max = int.Parse(positions[1]);
							
							for (int q = min; q < max; q++)
							{
								enumString+="|"+q+"="+val2;
								if (SV.Maximum < q) SV.Maximum = q;
							}
								
							}
							}
							}
						
						SV.Format = enumString;
						
						SV.Value = Node.Attributes["value"].Value;
						
					}
				
				}catch(System.Exception E)
				{
					
				Debug.Log("EXCEPTION - "+E.Message);	

				}
			

			}catch(System.Exception e)
			{
				Debug.LogError("Unable to load property from asset "+id.Name+ " due to "+e.Message);
			}
			
				
		}
	}
		catch
		{
		}


		// The head of the queue is this object's entry. Emptying the queue marks the build
		// complete and not loadable, and Loading is cleared either way.
		ObjectsPresent.RemoveAt(0);
		if (ObjectsPresent.Count == 0)
		{
			Complete = true;
			Loadable = false;
		}
		
	
		Loading = false;		
	}

    // from Builds/Scripts/OptimisedEnvBuild.cs:347
	string FormatPlaces(int n = 0)
	{
		// 0 means no fixed decimals; 3 gives "{0:f3}".
		if (n == 0)
			return "{0}";
		else
		return "{0:f"+n+"}";
	}

    // from Builds/Scripts/OptimisedEnvBuild.cs:356
	GameObject FollowPath(GameObject Base, int Depth, ref string[] Route)
	{
		
		// Resolves a slash path below Base. An empty segment stops and returns the current object,
		// so a trailing slash selects it. "." skips a segment, and each other segment must exactly
		// match a child's name. When a deeper match fails, the next child with the same name is
		// tried.
		if (Route[Depth].Trim() == string.Empty)
		{
			return Base;
		}
		
		if (Route[Depth].Trim() == ".")
		{
			return FollowPath(Base, Depth+1, ref Route);
			
		}
		
		for (int i = 0; i < Base.transform.childCount; i++)
		{
			
			if (Base.transform.GetChild(i).name == Route[Depth])
			{
				Depth++;
				// Matching the last segment returns that child without further descent.
				if (Depth >= Route.Length)
					return Base.transform.GetChild(i).gameObject;
				
				GameObject G = FollowPath(Base.transform.GetChild(i).gameObject, Depth, ref Route);
				
				if (G!= null)
					return G;
				Depth--;
			}	
				
			
			
		}
		
		// Only the top-level call falls back: if the first segment matches no child, the whole
		// tree under Base is searched for the last segment's name. "Body/Valve" with no "Body"
		// child returns the first object named "Valve".
		if (Depth == 0)
		{
			return SearchForName(Base,Route[Route.Length-1]);
		}
		
		return null;
	}

    // from Builds/Scripts/OptimisedEnvBuild.cs:397
	GameObject SearchForName(GameObject Base, string Name)
	{
		// Depth-first, Base before its children, returning the first object with exactly this name
		// or null.
		if (Base.name == Name)
			return Base;
		
		for (int i = 0; i < Base.transform.childCount; i++)
		{
			GameObject G = SearchForName(Base.transform.GetChild(i).gameObject, Name);
			if (G != null)
				return G;
		}	
		
		return null;
	}

    // from Builds/Scripts/OptimisedEnvBuild.cs:413
	void LoadObjectBindings(GameObject G,XmlNode N)
	{
		
		// Reads each "identity" child of N. It resolves its path on G, adds an AssetBindingDetail
		// with the new identity name and property bindings, and queues the found object on
		// ObjectsPresent as a bound detail. LoadBoundDetails later reads these bindings by
		// ARDIPropID.
		Debug.Log("Loading Bindings & Connecting to ARDI");

		foreach (XmlNode n in N.ChildNodes)
		{
			if (n.Name == "identity")
			{
				string[] nodes = n.Attributes["path"].Value.Split(new char[]{'/'});
				
				GameObject found = FollowPath(G,0, ref nodes);
				
				if (found == null)
				{
				Debug.Log("Unable To Find Bound Object "+n.Attributes["path"].Value);
					
					continue;
				}
				
				Debug.Log("Found Bound Object!");
				
				string intified = n.Attributes["boundasset"].Value;
				
				int iD = 0;
				// TryParse leaves 0 on failure, so both unparsable and zero asset ids skip the
				// identity.
				int.TryParse(intified, out iD);
				
				if (iD == 0)
					continue;
				
				string newName = n.Attributes["fromname"].Value;
				string newIdentity = n.Attributes["toname"].Value;
				
				
				
				int id = iD;
					
				AssetBindingDetail ABD = found.AddComponent<AssetBindingDetail>();
				ABD.NewIdentity = newIdentity;
				
				SharedProperty[] props = found.GetComponents<SharedProperty>();
				
				foreach (XmlNode P in n.ChildNodes)
				{
					if (P.Name == "property")
					{
						
						// Property entries with a zero or unparsable boundto id are skipped the
						// same way.
						intified = P.Attributes["boundto"].Value;
				
						iD = 0;
						int.TryParse(intified, out iD);
						
						if (iD == 0)
							continue;
						
						int boundID = iD;
						
						
						
					string initialName = P.Attributes["fromname"].Value;
					string newname2 = P.Attributes["toname"].Value;
						
						AssetBindingDetail.PropertyBinding PB = new AssetBindingDetail.PropertyBinding();
						
						PB.FromName = initialName;
						PB.ToName = newname2;
						PB.ARDIPropID = boundID;
						
						ABD.PropBindings.Add(PB);
					}
				}
				
				// The queued detail names the object by its fromname and keeps the found object
				// itself in Temporary.
				ObjectDetail Details = new ObjectDetail();
				
				
				Details.Style = ObjectDetail.ObjectStyle.bound;
				Details.ID = id;
				Details.Temporary = found;
				Details.Name = newName;
				
				ObjectsPresent.Add(Details);
			}
		}
	}

    // from Ratchet-Version-CodeRestore/OptimisedEnvBuild.cs:8
    private bool FindMemberMeshRenderer(GameObject G)
    {
        // True when G, or a descendant of an object without a renderer, has a MeshRenderer, is not
        // on UnfadedLayer and has no Identity. The search stops at the first object that has a
        // renderer, so that object's children are never checked.
        MeshRenderer renderer = G.GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            Identity Id = G.GetComponent<Identity>();
            if (G.layer != UnfadedLayer)
            {
                return (Id == null);
            }
            return false;
        }
        foreach (Transform transform in G.transform)
        {
            if (this.FindMemberMeshRenderer(transform.gameObject))
            {
                return true;
            }
        }
        return false;
    }

    // from Ratchet-Version-CodeRestore/OptimisedEnvBuild.cs:30
    private bool HasValidMeshRenderers(GameObject G)
    {
        // G's own renderer counts whatever its layer or Identity. Children must pass the stricter
        // FindMemberMeshRenderer test.
        MeshRenderer renderer = G.GetComponent<MeshRenderer>();
        if (renderer)
        {
            return true;
        }
        foreach (Transform transform in G.transform)
        {
            if (this.FindMemberMeshRenderer(transform.gameObject))
            {
                return true;
            }
        }
        return false;
    }

    // from Ratchet-Version-CodeRestore/OptimisedEnvBuild.cs:47
    private void AddBaseCollider(GameObject G)
    {
        // Adds a box collider around G's visible geometry when it has none. The box covers G's own
        // renderer bounds and every descendant renderer, except subtrees owned by another Identity
        // without a redirect, subtrees on UnfadedLayer, and renderers of zero size together with
        // their children.
        if (G.GetComponent<Collider>() == null)
        {
            if (this.HasValidMeshRenderers(G))
            {
                List<GameObject> list = new List<GameObject>();
                StringBuilder builder = new StringBuilder("Preparing " + G.name + "...\r\n");

				Bounds bounds;
                MeshRenderer renderer = G.GetComponent<MeshRenderer>();
                if (renderer != null)
                {
                    bounds = new Bounds(renderer.bounds.center, renderer.bounds.size);
                }
                else
                {
                    // Without its own renderer G starts from a zero-size box at its position. The
                    // first renderer found then replaces it rather than stretching the box to
                    // include that point.
                    bounds = new Bounds(G.transform.position, Vector3.zero);
                }
                foreach (Transform transform in G.transform)
                {
                    list.Add(transform.gameObject);
                }
                int num = 0;

                // The list is used as a stack, so descendants are visited depth first without
                // recursion.
                while (list.Count > 0)
                {
                    GameObject obj2 = list[list.Count - 1];
                    list.RemoveAt(list.Count - 1);
                    var component2 = obj2.GetComponent<Identity>();
                    if ((component2 == null) || (component2.Redirect != null))
                    {
                        if (obj2.layer == UnfadedLayer)
                        {
                            continue;
                        }
                        MeshRenderer renderer2 = obj2.GetComponent<MeshRenderer>();
                        if (renderer2 != null)
                        {
                            if (renderer2.bounds.size.sqrMagnitude == 0f)
                            {
                                continue;
                            }
                            if (bounds.size.x == 0f)
                            {
                                bounds = new Bounds(renderer2.bounds.center, renderer2.bounds.size);
                            }
                            else
                            {
                                bounds.Encapsulate(renderer2.bounds);
                            }
                            builder.Append(string.Concat(new object[] { "  Encapsulating ", obj2.name, " @ ", renderer2.bounds, "\r\n" }));
                            num++;
                        }
                        foreach (Transform transform2 in obj2.transform)
                        {
                            list.Add(transform2.gameObject);
                        }
                        continue;
                    }
                    continue;
                }
                // Bounds are in world space, so size and centre are converted into G's local space
                // for the collider.
                BoxCollider collider = G.AddComponent<BoxCollider>();
                collider.size = G.transform.InverseTransformVector(bounds.size);
                collider.center = G.transform.InverseTransformPoint(bounds.center);
                bool flag = true;
                // The walk starts at G itself. An Imobile component on G or an ancestor, found
                // before an object named "Dynamic Object Base", stops the rigidbody. Otherwise a
                // kinematic rigidbody is added so the collider can move with G while physics
                // forces do not move it.
                for (Transform transform3 = G.transform; transform3 != null; transform3 = transform3.parent)
                {
                    if (transform3.gameObject.name == "Dynamic Object Base")
                    {
                        break;
                    }
                    if (transform3.gameObject.GetComponent<Imobile>() != null)
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag)
                {
                    Rigidbody body = G.AddComponent<Rigidbody>();
                    body.isKinematic = true;
                }
                ShaderHistory.Instance.OrderRendering(G);
            }
        }
    }

    // from DynamicEnvBuild.cs:595
	void LoadDetails(string S)
	{
		// Reads per-asset extras after the objects are built. Each "asset" element is matched to
		// its first Created entry by id, and unknown ids are logged and skipped. Its children with
		// a non-empty "source" property id then add movement paths or point-of-interest cameras.
		Debug.Log("Loading Final Details...");
		
		XmlDocument input = new XmlDocument();
		input.LoadXml(S);
		
		XmlNodeList AssetList = input.GetElementsByTagName("asset");
		
		foreach(XmlNode A in AssetList)
		{
			int ID = System.Int32.Parse(A.Attributes["id"].Value);
			
			Debug.Log("  Processing Asset " + ID);
				
			GameObject G = null;
			
			foreach(ObjectIndex OBL in Created)
			{
				if(OBL.ID == ID)
				{
					G = OBL.G;
					break;
				}
			}
			
			if(G == null)
			{
				Debug.LogError("Unable to locate asset ID " + ID);
				continue;
			}
			
			foreach(XmlNode N in A.ChildNodes)
			{
				string P = N.Attributes["source"].Value;
				
				Debug.Log("    Located " + P);
				
				if(P != string.Empty)
				{
					foreach(XmlNode Child in N.ChildNodes)
					{
						if(Child.Name == "path")
						{
							Debug.Log("Adding Dynamic Path");
							DynamicPath DP = G.AddComponent<DynamicPath>();
							
							Debug.Log("Searching Variables...");
							// Choosing the property that drives the path: a variable named
							// Location or Position is taken when none is set yet. A PropertyInfo
							// with the same name and the source id overrides it, and a binding
							// instruction for this asset and property id overrides both with its
							// model property name.
							SharedVariable[] VARS = G.GetComponents<SharedVariable>();
							
							foreach(SharedVariable SV in VARS)
							{
								if(SV.Name == "Location" || SV.Name == "Position")
								if(DP.PropertyName == null)
								{
									DP.PropertyName = SV.Name;
								}
								
								foreach(PropertyInfo PI in PropertyList)
								{
									if(PI.Name == SV.Name && PI.ID.ToString() == P)
									{
										DP.PropertyName = PI.Name;
									}
								}
								
								if(DP.PropertyName != string.Empty)
									break;
							}
							
							foreach(BindingInstructions BI in ToBind)
							{
								if(BI.AssetID == ID && BI.BP != null)
								{
									foreach(BindingProperty BP in BI.BP)
									{
										if(BP.ARDIProperty.ToString() == P)
										{
											DP.PropertyName = BP.ModelProperty;
											break;
										}
									}
								}
							}
							
							// Percentages are given out of 100, so perc "25" becomes 0.25.
							// Relative points store an offset and the object found for the target
							// id, and absolute points store a position. A path with no property to
							// drive it is removed again.
							if(DP.PropertyName != string.Empty)
							{
							
								foreach(XmlNode PO in Child.ChildNodes)
								{
									DynamicPath.Point P1 = new DynamicPath.Point();
									
									if(PO.Attributes["type"].Value == "relative")
									{
										P1.Percentage = float.Parse(PO.Attributes["perc"].Value)/100.0f;
										P1.Position = StrToVector(PO.Attributes["offset"].Value);
										P1.RelativeTo = GetObjectByARDIID(int.Parse(PO.Attributes["target"].Value));
										
										DP.Points.Add(P1);
										
									}
									else
									{
										P1.Percentage = float.Parse(PO.Attributes["perc"].Value)/100.0f;
										P1.Position = StrToVector(PO.Attributes["position"].Value);
										
										DP.Points.Add(P1);
									}
								}
							}
							else
							{
								Destroy(DP);
							}
						}
						
						// A camera becomes an empty child at the asset's origin. Its "position" is
						// added to the local position and its "direction" is applied as Euler
						// angles in degrees.
						if(Child.Name == "camera")
						{
							Debug.Log("Found a POI camera attached to this asset!");
							
							GameObject G1 = new GameObject();
							G1.transform.parent = G.transform;
							G1.transform.localPosition = Vector3.zero;
							G1.transform.localRotation = Quaternion.identity;
							G1.transform.localScale = new Vector3(1f, 1f, 1f);
							
							string O = Child.Attributes["name"].Value;
							G1.name = O;
							
							MapUI UI = Camera.main.GetComponent<MapUI>();
							
							List<PointsOfInterest> POI = new List<PointsOfInterest>();
							
							PointsOfInterest POIS = new PointsOfInterest();
								POIS.Location = new Transform[1] { G1.transform };
								POIS.Name = O;
							
							POI.Add(POIS);
							
							string[] bits1 = Child.Attributes["position"].Value.Split(new char[] { ',' });
							
							G1.transform.localPosition += new Vector3(
									float.Parse(bits1[0]),
									float.Parse(bits1[1]),
									float.Parse(bits1[2])
								);
								
							bits1 = Child.Attributes["direction"].Value.Split(new char[] { ',' });
							
							G1.transform.localRotation *= Quaternion.Euler(
									float.Parse(bits1[0]),
									float.Parse(bits1[1]),
									float.Parse(bits1[2])
								);
							
							// The new point goes first in the list, then the existing map points
							// follow, so the newest camera is listed first in the MapUI array.
							for(int i = 0; i < UI.POI.Length; i++)
							{
								POI.Add(UI.POI[i]);
							}
							
							float fDistance = 0;
					
							try
							{
								fDistance = float.Parse(Child.Attributes["distance"].Value);
							}
							catch
							{
							}
							
							UI.POI = POI.ToArray();
							
							PointOfInterest POI1 = G1.AddComponent<PointOfInterest>();
							
							// The view is fixed at a distance of 2.
							POI1.FixedView = true;
							POI1.Distance = 2f;
						}
					}
				}
			}
		}
		Debug.Log("Detail Load Complete!");
	}

    // Environment model loaders: each builds one downloaded level of the site (getenvmodel) under
    // the environment list, with the parsers the project has. Level = level id, Options = "name|options".
    void LoadEnvironment(string S, int Level, string Options, string Name)
    {
        Debug.Log("Loading Environment Level " + Level + " (" + Name + ") from Model File...");
        GameObject G = null;
        try
        {
            // The format is picked from the text's start: "ply" means PLY, "; FBX" or "FBX" means
            // FBX text, and anything else is read as OBJ. A failed load leaves G null, and
            // FinishEnvironmentPart replaces it with an empty part.
            if (S.StartsWith("ply")) G = PLYImport.ImportPLYFile(S);
            else if (S.StartsWith("; FBX") || S.StartsWith("FBX")) G = FBXCreator.CreateFromText(S, false);
            else G = OBJCreator.CreateFromText(S, Name, false);
        }
        catch (Exception e) { Debug.LogError("Unable to load environment level " + Name + " - " + e.Message); }
        FinishEnvironmentPart(G, Level, Options, Name, null);
    }

    void LoadPLYEnvironment(string S, int Level, string Options, string Name, XmlNode Node = null)
    {
        GameObject G = null;
        // Like LoadEnvironment with the format fixed, plus an optional XML node whose offsets
        // position the part.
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
        // The bytes are wrapped in a stream for the FBX binary reader.
        try { G = FBXCreator.CreateFromBinary(new MemoryStream(Buf), false); }
        catch (Exception e) { Debug.LogError("Unable to load FBX level " + Name + " - " + e.Message); }
        FinishEnvironmentPart(G, Level, Options, Name, Node);
    }

    void LoadSVGEnvironment(string S, int Level, string Options, Vector3 Offset, string Name)
    {
        // SVG floor plan: flat vector map at the level's offset (x, y on the plan, z = height)
        GameObject G = new GameObject(Name);
        // The vector mesh is built into G. Its renderer gets the SVG material only when both
        // exist.
        SVGMesh M = new SVGMesh();
        M.TextMaterial = SVGMaterial;
        try { M.FromText(G, S); }
        catch (Exception e) { Debug.LogError("Unable to load SVG level " + Name + " - " + e.Message); }
        Renderer R = G.GetComponent<Renderer>();
        if (R != null && SVGMaterial != null) R.material = SVGMaterial;
        // Plan x and y map to world x and z, and the offset's z becomes world height y, so Offset
        // (10, 20, 3) places the level at (10, 3, 20).
        G.transform.position = new Vector3(Offset.x, Offset.z, Offset.y);
        FinishEnvironmentPart(G, Level, Options, Name, null, LevelUI.LevelDetail.LayerType.vector);
    }

    void FinishEnvironmentPart(GameObject G, int Level, string Options, string Name, XmlNode Node, LevelUI.LevelDetail.LayerType Style = LevelUI.LevelDetail.LayerType.mesh)
    {
        if (G == null) G = new GameObject(Name);   // still counts as a part, so the build goes on
        G.name = Name;
        G.tag = "Environment";
        // The node's offsetx goes to world x, offsety to world z and "z" to world height y,
        // matching the SVG mapping. Missing attributes keep the current value.
        if (Node != null)
        {
            Vector3 P = G.transform.position;
            XmlNode A = Node.Attributes.GetNamedItem("offsetx"); if (A != null) P.x = float.Parse(A.Value);
            A = Node.Attributes.GetNamedItem("offsety"); if (A != null) P.z = float.Parse(A.Value);
            A = Node.Attributes.GetNamedItem("z"); if (A != null) P.y = float.Parse(A.Value);
            G.transform.position = P;
        }
        // Every mesh in the level goes on the environment layer, and gets a mesh collider when it
        // has none.
        foreach (MeshFilter MF in G.GetComponentsInChildren<MeshFilter>())
        {
            MF.gameObject.layer = EnvironmentLayerNumber;
            if (MF.GetComponent<Collider>() == null) MF.gameObject.AddComponent<MeshCollider>().sharedMesh = MF.sharedMesh;
        }
        EnvironmentObjects.Add(G);
        if (LevelControl != null) LevelControl.GetComponent<LevelUI>().AddLevel(G, Name, Style);
        Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);
        FinishedLoadingEnvironmentPart();
    }

    // All levels are in: when the site gave no extents, take them from the level models.
    void AllEnvironmentsComplete()
    {
        // Only runs when no extents are set yet. It takes the union of every level renderer's
        // world bounds. Levels with min (0,0,0) and size (10,3,10), and with min (0,3,0) and the
        // same size, give min (0,0,0) and size (10,6,10). With no renderers nothing changes.
        if (EnvBoundSize != Vector3.zero) return;
        bool Any = false;
        Bounds B = new Bounds();
        foreach (GameObject G in EnvironmentObjects)
        {
            if (G == null) continue;
            foreach (Renderer R in G.GetComponentsInChildren<Renderer>())
            {
                if (!Any) { B = R.bounds; Any = true; }
                else B.Encapsulate(R.bounds);
            }
        }
        if (!Any) return;
        EnvBoundMin = B.min;
        EnvBoundSize = B.size;
    }
}
