/*
 * Builds configured Unity objects from XML descriptions of assets and reads per-object detail
 * documents into this builder's state. LoadObject and LoadObjectBinary each produce a GameObject,
 * either by parsing model data or by cloning an existing object. They then set the layer on the
 * whole hierarchy and call ApplyObjectXML. That method sets materials and interaction components,
 * sends the object down a skin or texture path, and optionally links its position to live data. It
 * finishes with ApplyGOValues, which turns each child value element into components such as
 * SharedVariable, markers and area data. These steps share instance state (TextureList,
 * SimpleTextures, PropertiesPresent, IncomingRange, the cached DSS source and Mode), which fills
 * up across calls. LoadObjectDetails reads location, transform and skin data, while two helpers
 * walk up the hierarchy to find Identity components.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using Valve.VR.InteractionSystem;

public partial class OptimisedEnvBuild : MonoBehaviour
{
    /// <summary>
    /// For each child element named "value", reads its numeric id, finds the first PropertyInfo in
    /// PropertyList with that ID, and attaches or updates components on G according to that
    /// property's TypeName. AssetID becomes the first segment of short live-data keys. Ids listed
    /// in Skip are ignored, and a null Skip skips nothing. Each element is handled on its own: an
    /// exception anywhere inside one is logged by the outer catch and the loop moves to the next
    /// element. Components already added for the failed element stay on G.
    /// </summary>
    private void ApplyGOValues(GameObject G, XmlNodeList Nx, string AssetID, List<int> Skip = null)
    {
        foreach (XmlNode xmlProp in Nx)
        {
            if (xmlProp.Name == "value")
            {
                try
                {
                    // A missing id attribute makes Attributes["id"] null, so .Value throws. A
                    // non-numeric id throws FormatException. Either case lands in the outer catch
                    // for this element only.
                    int id = int.Parse(xmlProp.Attributes["id"].Value);
                    if (Skip != null && Skip.Contains(id)) continue;
                    // Linear search through PropertyList. The break at the end of the match means
                    // only the first PropertyInfo with this ID is applied. An id with no matching
                    // entry does nothing at all.
                    foreach (PropertyInfo propertyInfo in this.PropertyList)
                    {
                        if (propertyInfo.ID == id)
                        {
                            // The kinds are tested one after another, but a single TypeName string
                            // can match only one of these blocks.
                            if (propertyInfo.TypeName == "AOE")
                            {
                                // A new ARDIAOEData is added each time, even if one already exists
                                // on G. Radius must parse as a float. The cluster attribute must
                                // be present, and only the exact string "1" sets DontCluster. If
                                // cluster is missing, the component stays attached with its radius
                                // already set and the outer catch logs the error.
                                ARDIAOEData ardiaoeData = G.AddComponent<ARDIAOEData>();
                                ardiaoeData.Radius = float.Parse(xmlProp.Attributes["radius"].Value);
                                if (xmlProp.Attributes["cluster"].Value == "1")
                                    ardiaoeData.DontCluster = true;
                            }

                            if (propertyInfo.TypeName == "MEASUREMENT")
                            {
                                // Looks for a SharedVariable already on G whose Name equals the
                                // property name, so a second value element for the same property
                                // updates that component instead of adding another. A variable
                                // renamed further down through origin="reference" no longer
                                // matches, so a later value for the same property adds a fresh
                                // component.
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

                                // The tag and the PropertiesPresent entry are set before any
                                // attribute is read. They therefore remain even if the rest of
                                // this block fails and the component is destroyed.
                                G.tag = "Visualisation";
                                sharedVariable.Name = propertyInfo.Name;
                                if (!this.PropertiesPresent.Contains(propertyInfo.Name))
                                {
                                    this.PropertiesPresent.Add(propertyInfo.Name);
                                }

                                try
                                {
                                    // A missing measurement attribute throws here, and the catch
                                    // below sets Value to "0". An empty string leaves Value as it
                                    // was, which is the previous value when the component was
                                    // reused.
                                    string value = xmlProp.Attributes["measurement"].Value;
                                    if (value.Length > 0)
                                    {
                                        // A leading '@' marks a live-data reference. Value becomes
                                        // "0" first, so the variable shows something if linking
                                        // fails or the build mode is not Dynamic; outside
                                        // BuildMode.Dynamic no link is made at all. DSS is fetched
                                        // from the DataCore object once and cached on this
                                        // instance for every later reference.
                                        if (value[0] == '@')
                                        {
                                            sharedVariable.Value = "0";
                                            if (this.DSS == null)
                                            {
                                                this.DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                                            }

                                            if (this.Mode == BuildMode.Dynamic)
                                            {
                                                // Exactly two parts after '@' mean "tag:default".
                                                // The key is built from AssetID, this element's id
                                                // attribute and the tag. Example: AssetID "A1", id
                                                // "7" and "@TEMP:20" give the key "A1:7:TEMP" and a
                                                // starting Value of "20". Any other part count takes
                                                // the explicit-key branch below.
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
                                                    // Three or more parts form a full key "a:b:c" that
                                                    // is used as written, with an optional fourth part
                                                    // as the starting Value; a fourth part of "^" keeps
                                                    // "0". Example: "@S1:P4:FLOW:0.5" links to
                                                    // "S1:P4:FLOW" with Value "0.5". A single part such
                                                    // as "@FLOW" makes array[1] throw, which is logged
                                                    // here and leaves Value at "0".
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
                                            // Text without '@' is stored directly as a fixed
                                            // value, and no live link is made.
                                            sharedVariable.Value = value;
                                        }
                                    }
                                }
                                catch
                                {
                                    sharedVariable.Value = "0";
                                }

                                try
                                {
                                    // The min, max, places and units attributes are all required.
                                    // Any one that is missing or fails to parse jumps to the catch
                                    // below, which removes the whole SharedVariable.
                                    sharedVariable.Minimum = float.Parse(xmlProp.Attributes["min"].Value);
                                    sharedVariable.Maximum = float.Parse(xmlProp.Attributes["max"].Value);
                                    // IncomingRange keeps, for each variable name, x as the
                                    // smallest Minimum and y as the largest Maximum seen across
                                    // every object built so far. A new entry is seeded with
                                    // float.MinValue as y, so the next block always replaces y
                                    // with this object's Maximum.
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

                                    // The first block has already ensured the key exists, so this
                                    // block only raises y. Example: objects with ranges 0..50 and
                                    // then -10..40 leave the entry at (-10, 50).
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

                                    // Builds a composite format string. Places "2" and units "
                                    // kPa" give "{0:f2} kPa", so under string.Format the number
                                    // 101.325 renders as "101.33 kPa". A non-numeric places value
                                    // produces an invalid format string; this line does not detect
                                    // that.
                                    sharedVariable.Format = "{0:f" + xmlProp.Attributes["places"].Value +
                                                            "}" + xmlProp.Attributes["units"].Value;
                                    // Origin is optional and is read with GetNamedItem, so its
                                    // absence is not an error. "reference" hides the variable and
                                    // renames it when a non-empty name attribute is present. The
                                    // name attribute must exist in that case, or the catch
                                    // destroys the component. "secondary" only sets Secondary.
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
                                    // Unity's Destroy takes effect at the end of the frame, so the
                                    // component stays attached for the rest of this call. The tag
                                    // and PropertiesPresent entry set earlier are not undone.
                                    UnityEngine.Object.Destroy(sharedVariable);
                                }
                            }

                            // Follows the same reuse, tagging and live-link rules as MEASUREMENT,
                            // but the value comes from the text attribute. The range is fixed at
                            // 0..0 with plain "{0}" formatting, and IncomingRange is left
                            // unchanged.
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

                                            if (this.Mode == BuildMode.Dynamic)
                                            {
                                                // Parsing matches the MEASUREMENT block. Two parts
                                                // build an AssetID:id:tag key with a default. Three
                                                // or more parts are used as a full key, with an
                                                // optional fourth default where "^" keeps "0". A
                                                // single part is logged as a link failure.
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
                                    // A missing text attribute leaves an empty string here, where
                                    // a measurement falls back to "0".
                                    sharedVariable3.Value = string.Empty;
                                }

                                try
                                {
                                    // These three assignments cannot fail. Only a missing name
                                    // attribute under origin="reference" reaches the catch and
                                    // destroys the component.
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

                            // Behaves like LOOKUP: it reads the text attribute, uses a 0..0 range
                            // and "{0}" formatting. The difference lies only in how origin is
                            // handled below.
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

                                            if (this.Mode == BuildMode.Dynamic)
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
                                    // Only "reference" is recognised here, so a TEXT value is
                                    // never marked Secondary.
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

                            // A two-state variable. None of its attribute reads is guarded
                            // locally, so a missing state, off or on attribute (or a missing name
                            // under reference origin) throws to the per-element catch. The
                            // SharedVariable is then left attached with whatever had been set so
                            // far.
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

                                        if (this.Mode == BuildMode.Dynamic)
                                        {
                                            // Linking passes false as the third argument of
                                            // AddData, where MEASUREMENT, LOOKUP and TEXT pass
                                            // true. A fourth part becomes the starting Value even
                                            // when it is "^". Any failure, including a single-part
                                            // reference, is logged and Value stays at "0".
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

                                // The range is fixed at 0..1, and Format maps each state to its
                                // label. Example: off "Closed" and on "Open" produce
                                // "|0=Closed|1=Open".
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

                            // Reads its value from the value attribute, with the same live-link
                            // layout as STATUS. The read is not wrapped locally, so a missing
                            // attribute ends this element in the outer catch.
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

                                        if (this.Mode == BuildMode.Dynamic)
                                        {
                                            try
                                            {
                                                // In both branches any default carried in the
                                                // reference is stored before AddData runs. If
                                                // AddData then throws, the variable keeps that
                                                // default rather than "0".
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

                                // Minimum stays at 0. Maximum starts at 1 and is raised below to
                                // the largest key found in the enumeration list.
                                sharedVariable9.Minimum = 0f;
                                sharedVariable9.Maximum = 1f;
                                string text = string.Empty;
                                try
                                {
                                    // The enum attribute is a '^'-separated list of key=label
                                    // entries. A key may be a range "a-b", and the loop runs from
                                    // a while below b. Example: "0=Off^1=Run^2-5=Fault" produces
                                    // "|0=Off|1=Run|2=Fault|3=Fault|4=Fault" with Maximum 4.
                                    // Entries without '=' are skipped.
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
                                    // A bad number stops the list at that entry. Entries read
                                    // before it stay in Format, along with the Maximum reached so
                                    // far. A missing enum attribute also lands here and leaves
                                    // Format empty.
                                    Debug.LogError(ex.Message + " when loading values for enumeration '" +
                                                   propertyInfo.Name + "' on " + G.name + ".");
                                }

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

                            if (propertyInfo.TypeName == "NRPOINT")
                            {
                                // The comma-separated type attribute becomes the Relationships
                                // array, so "a,b" yields two entries. A new NonReturnPoint is
                                // added for every such value element.
                                NonReturnPoint nonReturnPoint = G.AddComponent<NonReturnPoint>();
                                nonReturnPoint.Relationships = xmlProp.Attributes["type"].Value.Split(',');
                            }

                            if (propertyInfo.TypeName == "ISOPOINT")
                            {
                                // Adds an IsolationPoint marker. No attribute of the element is
                                // read for it.
                                G.AddComponent<IsolationPoint>();
                            }

                            // Stops the PropertyList search once a matching ID has been handled.
                            break;
                        }
                    }
                }
                catch (Exception ex2)
                {
                    // Only this value element is abandoned; the loop continues with the next one.
                    Debug.LogError("Unable to load property on " + G.name + " - " + ex2.Message);
                }
            }
        }
    }
    /// <summary>
    /// Creates an object from model text S and configures it from Data. Text starting with '#' goes
    /// to OBJCreator with "AssetInfo"; any other text goes to FBXCreator. An empty S means clone
    /// CloneFrom, and without CloneFrom the method returns null. If a creator throws, a primitive
    /// cube takes its place, so the asset still appears and still receives its XML setup.
    /// </summary>
    private GameObject LoadObject(string S, XmlNode Data, GameObject CloneFrom = null)
    {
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

            // Instantiate copies the whole hierarchy, including components already on CloneFrom.
            // ApplyObjectXML checks for those (FocusOn) before adding more.
            gameObject = UnityEngine.Object.Instantiate<GameObject>(CloneFrom);
            Debug.Log("Cloning!");
        }
        if (gameObject == null) return null;   // FBXCreator: null if loading failed

        // The layer is applied to every descendant before configuration. Exceptions from
        // ApplyObjectXML, such as a missing position attribute, are not caught here and propagate
        // to the caller.
        this.SetChildLayers(gameObject, this.LayerNumber);
        this.ApplyObjectXML(gameObject, Data, CloneFrom);
        return gameObject;
    }
    /// <summary>
    /// Depth-first recursion. Enumerating a Transform yields its direct children, so every object
    /// in the hierarchy ends up on Layer.
    /// </summary>
    private void SetChildLayers(GameObject G, int Layer)
    {
        G.layer = Layer;
        foreach (Transform obj in G.transform)
        {
            this.SetChildLayers(obj.gameObject, Layer);
        }
    }
    /// <summary>
    /// Binary counterpart of LoadObject: a non-empty buffer is parsed as binary FBX, and an empty
    /// one clones CloneFrom. There is no null check on CloneFrom here, so it must be set whenever
    /// buf is empty. buf itself must be non-null because the MemoryStream is built from it first.
    /// </summary>
    private GameObject LoadObjectBinary(byte[] buf, XmlNode Data, GameObject CloneFrom = null)
    {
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
        if (gameObject == null) return null;   // FBXCreator: null if loading failed

        this.SetChildLayers(gameObject, this.LayerNumber);
        this.ApplyObjectXML(gameObject, Data, CloneFrom);
        return gameObject;
    }
    /// <summary>
    /// Configures a freshly created or cloned object from its XML element. It sets the default
    /// material, adds focus and dashboard behaviour, routes the object to a skin or texture path,
    /// optionally attaches a live position, and finally applies per-property values. A null G
    /// returns with no changes. Data must carry id, name and position attributes; a missing one
    /// throws out of this method.
    /// </summary>
    private void ApplyObjectXML(GameObject G, XmlNode Data, GameObject CloneFrom = null)
    {
        if (G == null) return;

        // Every renderer in the hierarchy gets this.Asset first. The holographic fallback below
        // replaces only the root renderer's material.
        MeshRenderer[] componentsInChildren = G.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer meshRenderer in componentsInChildren)
        {
            meshRenderer.material = this.Asset;
        }
        // Colour is optional and defaults to white "#FFFFFF". It is upper-cased before conversion.
        XmlNode xmlAtt = ((XmlNamedNodeMap) Data.Attributes).GetNamedItem("colour");
        string Colour = "#FFFFFF";
        if (xmlAtt != null)
        {
            Colour = xmlAtt.Value;
        }

        // FocusOn and ShowDashboard are added only when FocusOn is absent. A clone of an already
        // configured object therefore keeps its copied pair and gets no duplicates.
        // ShowDashboard.ItemID ties the dashboard to this element's id.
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
        // The TextureDetail pairs this object with its colour. It is queued in TextureList under
        // the skin id only when a positive skin is given.
        OptimisedEnvBuild.TextureDetail textureDetail = new OptimisedEnvBuild.TextureDetail();
        textureDetail.Colour = HexToRGB(Colour.ToUpper());
        textureDetail.Ob = G;
        try
        {
            // A missing or non-numeric skin attribute throws and is rethrown to the outer catch,
            // which switches the object to the holographic path. A skin of 0 or below takes
            // neither path: the object keeps this.Asset and nothing is queued.
            try
            {
                num = int.Parse(Data.Attributes["skin"].Value);
            }
            catch
            {
                throw;
            }

            // Objects sharing a skin id collect in one list. For example, two objects with skin 12
            // both end up under key 12.
            if (num > 0)
            {
                if (this.TextureList.ContainsKey(num))
                {
                    this.TextureList[num].Add(textureDetail);
                }
                else
                {
                    this.TextureList.Add(num, new List<OptimisedEnvBuild.TextureDetail>());
                    this.TextureList[num].Add(textureDetail);
                }
            }
        }
        catch
        {
            // Fallback for objects without a usable skin. Any failure here, such as no
            // MeshRenderer on the root or a missing or empty path, is swallowed and leaves
            // whatever had been applied before the failure.
            try
            {
                // Only the root's MeshRenderer is used. Reading Renderer.material gives this
                // renderer its own material instance, so the tint and texture do not spread to
                // other users of Holographic.
                MeshRenderer component2 = G.GetComponent<MeshRenderer>();
                component2.material = this.Holographic;
                component2.material.SetColor("_TintColor", textureDetail.Colour);
                string TexturePath = Data.Attributes["path"].Value;
                // A path starting with '#' names an entry in Images. The text after '#' up to the
                // first '+' is compared with each Lookup, so "#panel+2" matches "panel". Every
                // match is applied in turn, so the last one wins. Any other path is collected in
                // SimpleTextures together with every object that uses it.
                if (TexturePath[0] == '#')
                {
                    string[] array4 = (TexturePath.Substring(1)).Split('+');
                    foreach (OptimisedEnvBuild.ImageLookup imageLookup3 in this.Images)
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

        // The position attribute must exist and be non-empty, or an exception leaves this method.
        // A leading '@' sets DynamicPositions in any build mode, but the live SharedVariable and
        // PositionResponse are added only in Dynamic mode.
        if (Data.Attributes["position"].Value[0] == '@')
        {
            this.DynamicPositions = true;
            if (this.Mode == BuildMode.Dynamic)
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

                if (this.Mode == BuildMode.Dynamic)
                {
                    // One or two parts build the key from the element id twice. Example: id "42"
                    // and "@XYZ:0,0,0" give "42:42:XYZ" with Value "0,0,0". Unlike ApplyGOValues,
                    // a single part such as "@XYZ" also takes this branch. Three or more parts
                    // form a full key with an optional fourth default. AddData failures are not
                    // caught here.
                    string[] array6 = text2.Split(':');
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

                // Property is set to "Position", the same name given to the SharedVariable above,
                // so the two strings must stay equal if either is renamed.
                PositionResponse positionResponse = G.AddComponent<PositionResponse>();
                positionResponse.Property = "Position";
            }
        }

        // Property values are applied last, after materials and position. The element id serves as
        // AssetID for short live-data keys.
        this.ApplyGOValues(G, Data.ChildNodes, Data.Attributes["id"].Value);
    }

    /// <summary>
    /// Parses an object-details XML string and keeps it in LoadingDoc. It reads the first id
    /// element, then walks the children of the first properties element. LOCATION sets Location,
    /// Facing and Scaling; MODEL records the model id and queues a skin colour in TextureList. If
    /// either a model id or a location is missing, the first ObjectsPresent entry is dropped. Any
    /// exception is logged with its message only, and state already assigned stays as it is.
    /// </summary>
    private void LoadObjectDetails(string XMLDetails)
    {
        XmlDocument xmlDocument = new XmlDocument();
        try
        {
            Debug.Log("Loading Details...");
            xmlDocument.LoadXml(XMLDetails);
            string text = string.Empty;
            string text2 = string.Empty;

            this.LoadingDoc = xmlDocument;
            // A document without an id or properties element makes the [0] lookup return null, so
            // the next access throws and the load ends in the catch.
            XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("id");
            string innerText = elementsByTagName[0].InnerText;
            elementsByTagName = xmlDocument.GetElementsByTagName("properties");
            foreach (XmlNode xmlNode in elementsByTagName[0].ChildNodes)
            {
                // Child nodes that are not elements, such as comments or text, have null
                // Attributes, so this lookup would throw and end the whole load. Elements without
                // a type attribute are skipped.
                XmlNode xmlNode2 = ((XmlNamedNodeMap) xmlNode.Attributes).GetNamedItem("type");
                if (xmlNode2 != null)
                {
                    if (xmlNode2.Value == "LOCATION")
                    {
                        text = xmlNode.InnerText;
                        Debug.Log("Found Location: " + text);
                        // The detailed form has three '|'-separated parts: position, then scale,
                        // then rotation as four quaternion components. Example:
                        // "1,2,3|1,1,1|0,0,0,1" gives Location (1,2,3), Scaling (1,1,1) and Facing
                        // identity. float.Parse follows the current culture's number format.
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
                            // The short form is "x,y"; further comma parts are ignored. Each
                            // number is cut to its first five characters, z is 0, Facing is
                            // identity and Scaling is one. Example: "12.34567,-8.76543" becomes
                            // (12.34, -8.76, 0).
                            string[] array3 = text.Split(',');
                            if (array3.Length < 2)
                            {
                                Debug.Log("Invalid Location " + text);
                                this.Location = new Vector3(0,0,0);
                                // Resetting text keeps it non-empty, so an invalid location still
                                // counts as present in the final check.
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

                    if (xmlNode2.Value == "MODEL")
                    {
                        // Within a MODEL property, modelid is recorded into text2, and the last
                        // one seen across properties wins. An unparsable skinid leaves 0. The
                        // colour's first character is dropped before HexToRGB, so "#ff8800"
                        // becomes "FF8800". Only Colour is set on this TextureDetail; Ob is not
                        // assigned here.
                        int id = 0;
                        OptimisedEnvBuild.TextureDetail textureDetail = new OptimisedEnvBuild.TextureDetail();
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

                        // A zero skin id, including one that failed to parse, queues nothing. A
                        // non-zero id adds this detail to the list for that id, creating the list
                        // on first use.
                        if (id != 0)
                        {
                            if (this.TextureList.ContainsKey(id))
                            {
                                this.TextureList[id].Add(textureDetail);
                            }
                            else
                            {
                                this.TextureList.Add(id, new List<OptimisedEnvBuild.TextureDetail>());
                                this.TextureList[id].Add(textureDetail);
                            }
                        }
                    }
                }
            }

            // Both a model id and a location are required. Otherwise the head of ObjectsPresent is
            // removed, which treats that entry as belonging to this document. An empty list throws
            // ArgumentOutOfRangeException, which the catch below logs.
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
    /// <summary>
    /// Returns the nearest ancestor that has an Identity, or null once the root is passed; G itself
    /// is excluded by the first flag. Example: in Site(Identity) &gt; Pump(Identity) &gt; Mesh,
    /// FindParent(Mesh) returns Pump.
    /// </summary>
    private GameObject FindParent(GameObject G, bool first = true)
    {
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
    /// <summary>
    /// Returns the outermost Identity. It climbs all the way to the root, overwriting the result at
    /// each hit, so in Site &gt; Pump &gt; Mesh it returns Site's Identity, not Pump's. G's own
    /// Identity is returned only when no ancestor has one, and null when none exists anywhere.
    /// </summary>
    public static Identity GetContainingObjectIdentity(GameObject G)
    {
        Identity component = G.GetComponent<Identity>();
        Transform transform = G.transform.parent;
        while (transform != null)
        {
            Identity component2 = (transform.gameObject).GetComponent<Identity>();
            if (component2 != null)
            {
                component = component2;
            }
            transform = transform.parent;
        }
        return component;
    }
}
