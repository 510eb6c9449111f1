/*
 * Parses a system configuration XML string into display modes, property display channels,
 * time-control profiles and relationship records, then starts loading the environment. Each
 * property element becomes a PropertyInfo. MEASUREMENT, ENUM and STATUS properties also get a
 * DisplayModeInfo whose range, colours and icons come from the property's display children.
 * Measurements also become analogue channels and status properties become digital ones on a
 * PropertyDisplay component, and icon textures requested from TextureHub are queued as LoadingIcon
 * entries. The collected modes are sorted and handed to DisplayModeBase before
 * PropertyDisplay.Init runs. Hex helpers turn colour strings into Colors, and LoadBundleObject
 * instantiates asset bundle content, moves it to the visualisation layer and gives mesh-bearing
 * children Identity components that redirect to their owning Identity.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Xml;


public partial class OptimisedEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Reads the configuration text S inside one try block, so malformed XML or an attribute error
    /// that is not caught locally stops parsing at that point and is logged. The method still goes
    /// on to flag the config as loaded and to start the environment request.
    /// </summary>
    private void LoadSysConfig(string S)
    {
        // Modes supplies the default materials that are copied into each new mode, and it later
        // receives the finished mode array; textureHub serves the icon texture requests.
        DisplayModeBase Modes = DataCore.GetCore().GetComponent<DisplayModeBase>();
        TextureHub textureHub = DataCore.GetCore().GetComponent<TextureHub>();

        XmlDocument Doc = new XmlDocument();
        try
        {
            Doc.LoadXml(S);
            // Collects the modes built from property elements; it is published to Modes only after
            // all properties are read, so a failure part-way leaves the previous DisplayModes
            // untouched.
            List<DisplayModeInfo> Values = new List<DisplayModeInfo>();

            // PropertyDisplay lives on the same core object and is added when absent, so analogue
            // and digital channels have a component to go into; the reference is kept in the PDisp
            // field.
            PDisp = DataCore.GetCore().GetComponent<PropertyDisplay>();
            if (PDisp == null)
            {
                PDisp = DataCore.GetCore().AddComponent<PropertyDisplay>();
            }
            // GetElementsByTagName matches property elements at any depth of the document, in
            // document order.
            XmlNodeList Properties = Doc.GetElementsByTagName("property");
            foreach (XmlNode Node in Properties)
            {
                PropertyInfo PInfo = new PropertyInfo();
                // Indexing Attributes by a missing name yields null, so a property without name,
                // type or a numeric id throws here and aborts the whole load through the outer
                // catch. Every property that gets past this point is added to PropertyList,
                // whatever its type.
                PInfo.Name = Node.Attributes["name"].Value;
                PInfo.TypeName = Node.Attributes["type"].Value;
                PInfo.ID = Int32.Parse(Node.Attributes["id"].Value);
                PropertyList.Add(PInfo);

                // Style comes from the optional style attribute and defaults to default; it only
                // chooses the analogue style below, and a measurement whose name contains level
                // forces it to level.
                string Style = "default";
                XmlNode tmp = Node.Attributes.GetNamedItem("style");
                if (tmp != null)
                {
                    Style = tmp.Value;
                }

                if (Node.Attributes["type"].Value == "MEASUREMENT")
                {
                    // Measurement modes start with a floating range and the zero-based scale
                    // image; DefaultRange ends up at (0, 0) unless a level name or a range element
                    // replaces it.
                    DisplayModeInfo DMode = new DisplayModeInfo();
                    DMode.Name = Node.Attributes["name"].Value; ;
                    DMode.Title = Node.Attributes["name"].Value;
                    DMode.ReplaceOthers = true;
                    DMode.DefaultRange = new Vector2(0, 100);
                    DMode.ScaleImage = ScaleZeroBased;
                    DMode.DifferentialScaleImage = ScaleDifferential;
                    DMode.Style = DisplayModeInfo.ViewStyle.plain;
                    DMode.Overlay = DisplayModeInfo.OverlayMode.scale;
                    DMode.RangeStyle = DisplayModeInfo.RangeType.floating;
                    // Instantiate gives each mode its own copy of the default variable material,
                    // so changes made for one mode do not touch the shared asset.
                    DMode.VariableMaterial = GameObject.Instantiate(Modes.DefaultVariableMaterial);
                    DMode.Hotkey = KeyCode.None;
                    DMode.DefaultRange = new Vector2(0, 0);
                    // This is a case-insensitive substring test: a name such as Tank Level
                    // lower-cases to tank level, contains level, and takes this branch.
                    if (DMode.Name.ToLower().IndexOf("level") != -1)
                    {
                        // Level modes swap roles: the copied default becomes the differential
                        // material, the variable materials point at the LevelMaterial fields
                        // without copying, and the scale image is read from the _Response texture.
                        // The locked range (0, 100) means later range elements are ignored for
                        // these modes.
                        DMode.DifferentialMaterial = GameObject.Instantiate(Modes.DefaultVariableMaterial);
                        DMode.VariableMaterial = LevelMaterial;
                        DMode.VariableMaterialUV2 = LevelMaterialUV2;
                        DMode.ScaleImage = (Texture2D)LevelMaterial.GetTexture("_Response");
                        DMode.RangeStyle = DisplayModeInfo.RangeType.lockedrange;
                        DMode.DefaultRange = new Vector2(0, 100);
                        Style = "level";

                    }


                    // Each measurement also gets an analogue channel keyed by the property id and
                    // drawn in cyan; an unknown style falls back to normal.
                    PropertyDisplay.Analogue An = new PropertyDisplay.Analogue();
                    An.ID = PInfo.ID;
                    An.Colour = Color.cyan;
                    An.Name = Node.Attributes["name"].Value;
                    switch (Style)
                    {
                        case "level": An.Style = PropertyDisplay.Analogue.AStyle.level; break;
                        case "flow": An.Style = PropertyDisplay.Analogue.AStyle.flow; break;
                        default: An.Style = PropertyDisplay.Analogue.AStyle.normal; break;
                    }

                    PDisp.Analogues.Add(An);

                    // Set when a gradient element is seen, so the mode ends up locked even if a
                    // range element earlier in the same display block changed RangeStyle.
                    bool LockRange = false;
                    foreach (XmlNode n in Node.ChildNodes)
                    {
                        if (n.Name == "display")
                        {
                            foreach (XmlNode c in n.ChildNodes)
                            {
                                if (c.Name == "option")
                                {
                                    // Only fadeother is recognised, and its value must be exactly
                                    // false to stop this mode replacing others; other option names
                                    // are ignored.
                                    switch (c.Attributes["name"].Value)
                                    {
                                        case "fadeother":
                                            {
                                                if (c.Attributes["value"].Value == "false")
                                                {
                                                    DMode.ReplaceOthers = false;
                                                }
                                            }
                                            break;
                                    }
                                }

                                if (c.Name == "gradient")
                                {
                                    try
                                    {
                                        // The gradient stops are passed to RequestScaleTexture as
                                        // a coroutine keyed by the mode name. A missing stops
                                        // attribute throws while the argument array is built and
                                        // is only logged, and the range is still locked.
                                        StartCoroutine(RequestScaleTexture(new object[] { DMode.Name, c.Attributes["stops"].Value }));
                                    }
                                    catch (Exception EX)
                                    {
                                        Debug.Log(EX.Message);
                                    }
                                    LockRange = true;
                                    DMode.RangeStyle = DisplayModeInfo.RangeType.lockedrange;
                                }

                                // Range elements are skipped once the mode is locked, which covers
                                // level-named modes and any gradient seen earlier in the same
                                // block.
                                if (c.Name == "range" && DMode.RangeStyle != DisplayModeInfo.RangeType.lockedrange)
                                {
                                    string RangeType = c.Attributes["type"].Value;

                                    // Unlike the other range types, fixed reads min and max
                                    // outside a local try, so a missing or non-numeric bound here
                                    // ends the whole load through the outer catch.
                                    if (RangeType == "fixed")
                                    {
                                        DMode.DefaultRange = new Vector2(
                                            float.Parse(c.Attributes["min"].Value),
                                            float.Parse(c.Attributes["max"].Value)
                                            );
                                        DMode.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                                    }
                                    // The zerobased style is applied before the bounds are read,
                                    // so if min or max is missing or invalid the style stays and
                                    // DefaultRange keeps its earlier value.
                                    if (RangeType == "zerobased")
                                    {
                                        DMode.RangeStyle = DisplayModeInfo.RangeType.zeroup;
                                        try
                                        {
                                            DMode.DefaultRange = new Vector2(
                                            float.Parse(c.Attributes["min"].Value),
                                            float.Parse(c.Attributes["max"].Value)
                                            );
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    // Only max is read, and it is mirrored: max=50 gives
                                    // DefaultRange (-50, 50). A bad or missing max leaves the
                                    // previous range.
                                    if (RangeType == "zerocenter")
                                    {
                                        DMode.RangeStyle = DisplayModeInfo.RangeType.zerocenter;
                                        try
                                        {
                                            DMode.DefaultRange = new Vector2(-float.Parse(c.Attributes["max"].Value),
                                            float.Parse(c.Attributes["max"].Value)
                                            );
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    // floating keeps the style set when the mode was created and
                                    // replaces the bounds only when both of them parse.
                                    if (RangeType == "floating")
                                    {
                                        try
                                        {
                                            DMode.DefaultRange = new Vector2(
                                            float.Parse(c.Attributes["min"].Value),
                                            float.Parse(c.Attributes["max"].Value)
                                            );
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }

                        }
                    }

                    if (LockRange)
                    {
                        DMode.RangeStyle = DisplayModeInfo.RangeType.lockedrange;
                    }

                    // The mode is added even when range parsing left it on its defaults.
                    Values.Add(DMode);
                }

                if (Node.Attributes["type"].Value == "ENUM")
                {
                    // Enum modes use the discrete material and a fixed range; the DefaultRange of
                    // (0, 10) is replaced by the min/max scan below as soon as the display element
                    // has any child.
                    DisplayModeInfo DMode = new DisplayModeInfo();
                    DMode.Name = Node.Attributes["name"].Value; ;
                    DMode.Title = Node.Attributes["name"].Value;
                    DMode.ReplaceOthers = true;
                    DMode.DefaultRange = new Vector2(0, 100);
                    DMode.ScaleImage = ScaleZeroBased;
                    DMode.DifferentialScaleImage = ScaleDifferential;
                    DMode.Style = DisplayModeInfo.ViewStyle.plain;
                    DMode.Overlay = DisplayModeInfo.OverlayMode.scale;
                    DMode.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                    DMode.VariableMaterial = GameObject.Instantiate(Modes.DefaultDiscreteMaterial);
                    DMode.Hotkey = KeyCode.None;
                    DMode.DefaultRange = new Vector2(0, 10);

                    foreach (XmlNode n in Node.ChildNodes)
                    {
                        if (n.Name == "display")
                        {
                            foreach (XmlNode c in n.ChildNodes)
                            {
                                if (c.Name == "option")
                                {
                                    switch (c.Attributes["name"].Value)
                                    {
                                        case "fadeother":
                                            {
                                                if (c.Attributes["value"].Value == "false")
                                                {
                                                    DMode.ReplaceOthers = false;
                                                }
                                            }
                                            break;
                                    }
                                }

                                if (c.Name == "value")
                                {

                                    // Each value element rebuilds the number-to-label map from the
                                    // property's enum attribute, a ^-separated list of key=label
                                    // parts where key is one number or an inclusive from-to range.
                                    // For 0=Off^1-3=Running the map is 0 Off, 1 Running, 2
                                    // Running, 3 Running. Parts without = are skipped, and a
                                    // number that appears twice makes Dictionary.Add throw, which
                                    // ends the load through the outer catch.
                                    Dictionary<int, string> TextLookup = new Dictionary<int, string>();
                                    string[] parts = Node.Attributes["enum"].Value.Split('^');
                                    foreach(string part in parts)
                                    {
                                        string[] vals = part.Split('=');
                                        if(vals.Length <= 1)
                                        {
                                            continue;
                                        }
                                        // A key of 4 gives vala = valb = 4, and a key of 1-3 gives
                                        // 1 and 3; the loop below then fills every number between
                                        // them inclusively.
                                        string[] valpair = vals[0].Split('-');
                                        int vala = 0;
                                        int valb = 0;
                                        if(valpair.Length == 1)
                                        {
                                            vala = int.Parse(valpair[0]);
                                            valb = vala;
                                        }
                                        else
                                        {
                                            vala = int.Parse(valpair[0]);
                                            valb = int.Parse(valpair[1]);
                                        }
                                      
                                        for(int i  = vala; i <= valb; i++)
                                        {
                                            TextLookup.Add(i, vals[1]);
                                        }
                                    }


                                    // The colour table is shared by all value elements of this
                                    // property, so each one adds entries instead of replacing the
                                    // table. An icon table is created only once some value element
                                    // names an icon.
                                    if (DMode.ColourLookup == null) { DMode.ColourLookup = new ColourLookupTable(); }
                                    // The value attribute is a comma list of single numbers or
                                    // from-to ranges, all given the colour from the colour
                                    // attribute; for example, value 1,3-5 colours 1, 3, 4 and 5.
                                    string[] values = c.Attributes["value"].Value.Split(',');
                                    Color Discolour = HexToRGB(c.Attributes["colour"].Value.ToUpper());
                                    XmlNode iconSet = c.Attributes.GetNamedItem("icon");
                                    if (iconSet != null && DMode.IconLookup == null)
                                    {
                                        DMode.IconLookup = new IconLookupTable();
                                    }
                                    foreach (string val in values)
                                    {
                                        // parts is reused here for the number split; the label map
                                        // was already built from it above.
                                        parts = val.Split('-');
                                        if (parts.Length == 1)
                                        {
                                            // If a single number is missing from the label map,
                                            // the indexer throws and the empty catch skips that
                                            // value and its icon. Each single number makes its own
                                            // texture request.
                                            try
                                            {
                                                int num = int.Parse(parts[0]);
                                                DMode.ColourLookup.Set(num, TextLookup[num], Discolour);
                                                if (iconSet != null)
                                                {
                                                    TextureHub.Request tr = textureHub.GetTexture(iconSet.Value);
                                                    LoadingIcon icon = new LoadingIcon(ref DMode, num, ref tr);
                                                    LoadingIcons.Add(icon);
                                                }
                                            }
                                            catch
                                            {

                                            }

                                        }
                                        else
                                        {
                                            int from = int.Parse(parts[0]);
                                            int to = int.Parse(parts[1]);
                                            // A range makes one texture request up front, and
                                            // every LoadingIcon in that range shares it; numbers
                                            // without a label are skipped rather than failing.
                                            TextureHub.Request tr = default(TextureHub.Request);
                                            if (iconSet != null)
                                            {
                                                tr = textureHub.GetTexture(iconSet.Value);
                                            }
                                            for (int i = from; i <= to; i++)
                                            {
                                                string label;
                                                if (!TextLookup.TryGetValue(i, out label)) { continue; }
                                                DMode.ColourLookup.Set(i, label, Discolour);
                                                if (iconSet != null)
                                                {
                                                    LoadingIcon icon = new LoadingIcon(ref DMode, i, ref tr);
                                                    LoadingIcons.Add(icon);
                                                }
                                            }
                                        }

                                    }
                                }

                                {
                                    // This unconditional block runs for every child of the display
                                    // element, not just value elements. It recomputes the range
                                    // from the enum keys using only the last number of each key.
                                    // For 0=Off^1-3=Running^7=Fault the numbers seen are 0, 3 and
                                    // 7, giving DefaultRange (0, 7); with no key=label parts the
                                    // starting values stay, giving (99999, -99999).
                                    float MinVal = 99999;
                                    float MaxVal = -99999;
                                    string vals = Node.Attributes["enum"].Value;
                                    string[] vallist = vals.Split('^');
                                    foreach (string part in vallist)
                                    {
                                        string[] val = part.Split('=');
                                        if (val.Length > 1)
                                        {
                                            string[] NumParts = val[0].Split('-');
                                            float Num = float.Parse(NumParts[NumParts.Length -1]);
                                            if (Num < MinVal) { MinVal = Num; }
                                            if (Num > MaxVal) { MaxVal = Num; }
                                        }
                                    }
                                    DMode.DefaultRange = new Vector2(MinVal, MaxVal);
                                }

                            }
                        }
                    }

                    // When no value element coloured the enum, each enum part gets a default
                    // colour by its position, and a range part shares one colour across all its
                    // numbers. The counter advances for every part, including parts without =, so
                    // skipped parts still use up a colour index. With no enum attribute the table
                    // stays empty.
                    if (DMode.ColourLookup == null)
                    {
                        DMode.ColourLookup = new ColourLookupTable();
                        int i = 0;
                        XmlNode enumvals = Node.Attributes.GetNamedItem("enum");
                        if(enumvals != null)
                        {
                            string vals = Node.Attributes["enum"].Value;
                            string[] vallist = vals.Split('^');
                            foreach (string part in vallist)
                            {
                                Color32 col = ColourLookupTable.GetDefaultColor(i);
                                i++;
                                string[] val = part.Split('=');
                                if (val.Length > 1)
                                {
                                    string[] NumParts = val[0].Split('-');
                                    if (NumParts.Length > 1)
                                    {
                                        int From = int.Parse(NumParts[0]);
                                        int To = int.Parse(NumParts[1]);
                                        for (int v = From; v <= To; v++)
                                        {
                                            DMode.ColourLookup.Set(v, val[1], col);
                                        }
                                    }
                                    else
                                    {
                                        int Num = int.Parse(NumParts[0]);
                                        DMode.ColourLookup.Set(Num, val[1], col);
                                    }
                                }
                            }
                        }
                        
                    }

                    // ColourLookup has been set on every path above, so enum modes show discrete
                    // colours with no scale image or overlay.
                    if (DMode.ColourLookup != null)
                    {
                        DMode.ScaleImage = null;
                        DMode.Overlay = DisplayModeInfo.OverlayMode.none;
                    }

                    Values.Add(DMode);
                }

                if (Node.Attributes["type"].Value == "STATUS")
                {
                    // Status modes have two states, are fixed to the range (0, 1) and use the
                    // discrete material.
                    DisplayModeInfo DMode = new DisplayModeInfo();
                    DMode.Name = Node.Attributes["name"].Value; ;
                    DMode.Title = Node.Attributes["name"].Value;
                    DMode.ReplaceOthers = true;
                    DMode.DefaultRange = new Vector2(0, 1);
                    DMode.ScaleImage = ScaleZeroBased;
                    DMode.DifferentialScaleImage = ScaleDifferential;
                    DMode.Style = DisplayModeInfo.ViewStyle.plain;
                    DMode.Overlay = DisplayModeInfo.OverlayMode.scale;
                    DMode.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                    DMode.VariableMaterial = GameObject.Instantiate(Modes.DefaultDiscreteMaterial);
                    DMode.Hotkey = KeyCode.None;
                    DMode.DefaultRange = new Vector2(0, 1);

                    // Any exception inside this try is swallowed, and the mode is then not added
                    // to Values. If the exception comes while the display children are read, the
                    // digital channel is not added either.
                    try
                    {
                        PropertyDisplay.Digital Dgp = new PropertyDisplay.Digital();
                        Dgp.ID = Int32.Parse(Node.Attributes["id"].Value);
                        // Digital channels are unique by id. If PDisp already holds one for this
                        // id, the display children are not read, so the mode falls back to the
                        // default blue and cyan colours below and gets no icons.
                        bool Found = false;
                        foreach (PropertyDisplay.Digital d in PDisp.Digitals)
                        {
                            if (d.ID == Dgp.ID)
                            {
                                Found = true;
                                break;
                            }
                        }

                        if (!Found)
                        {
                            foreach (XmlNode n in Node.ChildNodes)
                            {
                                if (n.Name == "display")
                                {
                                    foreach (XmlNode c in n.ChildNodes)
                                    {

                                        if (c.Name == "colours")
                                        {
                                            // Substring(1) drops the first character of each
                                            // colour attribute, so the values are expected to
                                            // start with a marker such as #; HexToRGB then reads
                                            // the next six hex digits.
                                            Dgp.Zero = HexToRGB(c.Attributes["zero"].Value.Substring(1).ToUpper());
                                            Dgp.One = HexToRGB(c.Attributes["one"].Value.Substring(1).ToUpper());

                                            // The labels for states 0 and 1 come from the
                                            // property's own zero and one attributes, not from the
                                            // colours element, and default to the strings 0 and 1.
                                            DMode.ColourLookup = new ColourLookupTable();
                                            string zero = "0";
                                            XmlNode colourset = Node.Attributes.GetNamedItem("zero");
                                            if(colourset != null)
                                            {
                                                zero = colourset.Value;
                                            }
                                            DMode.ColourLookup.Set(0, zero, Dgp.Zero);
                                            zero = "1";
                                            colourset = Node.Attributes.GetNamedItem("one");
                                            if (colourset != null)
                                            {
                                                zero = colourset.Value;
                                            }
                                            DMode.ColourLookup.Set(1, zero, Dgp.One);
                                        }
                                        if (c.Name == "icons")
                                        {
                                            if (DMode.IconLookup == null) { DMode.IconLookup = new IconLookupTable(); }
                                            // An empty icon attribute skips that state. Both the
                                            // zero and one attributes must be present, because a
                                            // missing one throws and drops the status mode.
                                            if (c.Attributes["zero"].Value != string.Empty)
                                            {
                                                TextureHub.Request tr = textureHub.GetTexture(c.Attributes["zero"].Value);
                                                LoadingIcon icon = new LoadingIcon(ref DMode, 0, ref tr);
                                                LoadingIcons.Add(icon);
                                            }
                                            if (c.Attributes["one"].Value != string.Empty)
                                            {
                                                TextureHub.Request tr = textureHub.GetTexture(c.Attributes["one"].Value);
                                                LoadingIcon icon = new LoadingIcon(ref DMode, 1, ref tr);
                                                LoadingIcons.Add(icon);
                                            }
                                        }

                                        // The when attribute sets the digital channel's RingMode
                                        // as an integer.
                                        if (c.Name == "verings")
                                        {
                                            Dgp.RingMode = Int32.Parse(c.Attributes["when"].Value);
                                        }

                                    }
                                }
                            }
                            PDisp.Digitals.Add(Dgp);
                        }

                        // Reached when no colours element was read, including when the id was
                        // already registered; the labels follow the same zero/one attribute rule,
                        // with blue for 0 and cyan for 1.
                        if (DMode.ColourLookup == null)
                        {
                            DMode.ColourLookup = new ColourLookupTable();
                            string zero = "0";
                            XmlNode colourset = Node.Attributes.GetNamedItem("zero");
                            if (colourset != null)
                            {
                                zero = colourset.Value;
                            }
                            DMode.ColourLookup.Set(0, zero, Color.blue);
                            zero = "1";
                            colourset = Node.Attributes.GetNamedItem("one");
                            if (colourset != null)
                            {
                                zero = colourset.Value;
                            }
                            DMode.ColourLookup.Set(1, zero, Color.cyan);
                        }

                        DMode.ScaleImage = null;
                        DMode.Overlay = DisplayModeInfo.OverlayMode.none;
                        Values.Add(DMode);
                    }
                    catch
                    {

                    }
                }
            }

            // Modes are ordered by DisplayModeInfo's own comparison and then published as an
            // array, replacing whatever DisplayModes held before.
            Values.Sort();
            Modes.DisplayModes = Values.ToArray();

            try
            {
                // Init runs only after all analogue and digital channels from this document have
                // been added; any exception from it is ignored, so profiles and relationships
                // still load.
                PDisp.Init();
            }
            catch
            {

            }

            // Profiles are rebuilt from scratch: the list is cleared, each profile element adds
            // its name, id and port, and then ProfilesLoaded is signalled. GetNamedItem returns
            // null for a missing attribute, so such a profile throws, ends the load in the outer
            // catch and skips the relationships.
            TimeControlUI.Instance.ClearProfiles();
            Properties = Doc.GetElementsByTagName("profile");
            foreach (XmlNode Node in Properties)
            {
                TimeControlUI.Instance.AddProfile(Node.Attributes.GetNamedItem("name").Value, int.Parse(Node.Attributes.GetNamedItem("id").Value), int.Parse(Node.Attributes.GetNamedItem("port").Value));
            }
            TimeControlUI.Instance.ProfilesLoaded();

            // Each relationship element becomes a RelationInfo appended to Relationships; the id,
            // name, upname, downname, passes and type attributes are all required.
            Properties = Doc.GetElementsByTagName("relationship");
            foreach (XmlNode Node in Properties)
            {
                RelationInfo Info = new RelationInfo();
                Info.ID = int.Parse(Node.Attributes["id"].Value);
                Info.Name = Node.Attributes["name"].Value;
                Info.UpName = Node.Attributes["upname"].Value;
                Info.DownName = Node.Attributes["downname"].Value;
                Info.Passes = Node.Attributes["passes"].Value;
                Info.TypeName = Node.Attributes["type"].Value;
                Info.Energy = false;
                try
                {
                    // A missing or too-short colour attribute falls back to white instead of
                    // failing the relationship.
                    Info.Colour = HexToRGB(Node.Attributes["colour"].Value.Substring(1).ToUpper());
                }
                catch
                {
                    Info.Colour = Color.white;
                }
                try
                {
                    // Energy is a presence flag: any energy attribute, even energy=false, sets it
                    // to true.
                    XmlNode isThere = Node.Attributes.GetNamedItem("energy");
                    if(isThere != null)
                    {
                        Info.Energy = true;
                    }
                }
                catch
                {
                    Debug.LogError("Something Here Didn't Work");
                }
                Relationships.Add(Info);
            }
        }
        catch (Exception EX)
        {
            Debug.Log("Exception - " + EX.Message + " / " + EX.StackTrace);
        }

        // These steps run whether parsing succeeded or not, so ConfigLoaded is set and the
        // environment request starts after every call.
        ConfigLoaded = true;
        ConnectionDetails.SetMessage("Loading Environment");
        VEText.text = "Loading Environment";
        StartCoroutine(RequestEnvironmentDetails());
    }

    /// <summary>
    /// Maps 0 to 15 to one uppercase hex digit, for example 11 gives B; values outside that range
    /// throw IndexOutOfRangeException.
    /// </summary>
    private string GetHex(int val)
    {
        string space = "0123456789ABCDEF";
        return string.Empty + space[val];
    }

    /// <summary>
    /// Recognises only digits and uppercase A to F; any other character, lowercase letters
    /// included, counts as 0, which is why callers upper-case colour strings first.
    /// </summary>
    private int HexToInt(char hex)
    {
        switch (hex)
        {
            case '0': return 0;
            case '1': return 1;
            case '2': return 2;
            case '3': return 3;
            case '4': return 4;
            case '5': return 5;
            case '6': return 6;
            case '7': return 7;
            case '8': return 8;
            case '9': return 9;
            case 'A': return 10;
            case 'B': return 11;
            case 'C': return 12;
            case 'D': return 13;
            case 'E': return 14;
            case 'F': return 15;
        }
        return 0;
    }

    /// <summary>
    /// Converts a six-digit RRGGBB string, with or without one leading #, to an opaque Color, and
    /// an empty string becomes white. Each channel is the high digit times 16 plus the low digit,
    /// over 255, so FF8000 gives r = 255/255 = 1, g = 128/255 ≈ 0.502 and b = 0. A string with
    /// fewer than six digits after the # throws IndexOutOfRangeException.
    /// </summary>
    private Color HexToRGB(string color)
    {
        if (color == string.Empty)
        {
            color = "FFFFFF";
        }
        if (color[0] == '#')
        {
            color = color.Substring(1);
        }
        float r = (HexToInt(color[1]) + HexToInt(color[0]) * 16.0f) / 255.0f;
        float g = (HexToInt(color[3]) + HexToInt(color[2]) * 16.0f) / 255.0f;
        float b = (HexToInt(color[5]) + HexToInt(color[4]) * 16.0f) / 255.0f;
        return new Color { r = r, g = g, b = b, a=1};
    }

    /// <summary>
    /// Recursively applies LayerNumber to G and all of its descendants, depth first.
    /// </summary>
    void SetChildLayer(GameObject G)
    {
        G.layer = LayerNumber;
        for (int i = 0; i < G.transform.childCount; i++)
        {
            SetChildLayer(G.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Builds a scene object for OD, either from the bundle's main asset or, when Bundle is null,
    /// by cloning CloneFrom; null is returned only when both are missing. A bundle without a main
    /// asset is unloaded along with its loaded assets and replaced by a plain sphere, so the caller
    /// still gets an object.
    /// </summary>
    GameObject LoadBundleObject(AssetBundle Bundle, ObjectDetail OD, GameObject CloneFrom = null)
    {
        GameObject Obj = null;

        if (Bundle != null)
        {
            Bundle.LoadAllAssets();
            if (Bundle.mainAsset == null)
            {
                Debug.LogError("Can Not Load: No Main Asset Detected In AssetBundle");
                Bundle.Unload(true);
                Obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            }
            else
            {
                // Each Identity that came with the bundle is marked Secondary; Unload(false)
                // releases the bundle but leaves the already loaded assets that the instance uses
                // in place.
                Obj = (GameObject)GameObject.Instantiate(Bundle.mainAsset);
                Identity[] Ids = Obj.GetComponentsInChildren<Identity>();
                foreach (Identity S in Ids)
                {
                    S.Secondary = true;
                }
                Bundle.Unload(false);
            }
        }
        else
        {
            if (CloneFrom == null)
            {
                Debug.LogError("Asset Bundle Load Failed. Bundle Invalid.");
                return null;
            }
            else
            {
                Obj = GameObject.Instantiate(CloneFrom);
            }
        }

        //Work Out Which Child Is the Render Part And Redirecct Collider Checks To It (Worked Out Form Identity)
        SharedProperty[] SHPS = Obj.GetComponentsInChildren<SharedProperty>();
        // Each SharedProperty object is moved to the visualisation layer and tagged Visualisation,
        // and one without an Identity gets a secondary Identity named after the object, with
        // ARDIID -99.
        foreach (SharedProperty SHP in SHPS)
        {
            SHP.gameObject.layer = LayerNumber;
            SHP.gameObject.tag = "Visualisation";
            Identity ID = SHP.gameObject.GetComponent<Identity>();
            if (ID == null)
            {
                ID = SHP.gameObject.AddComponent<Identity>();
                ID.Secondary = true;
                ID.Name = SHP.gameObject.name;
                ID.ARDIID = -99;
            }

        }



        Obj.layer = LayerNumber;
        SetChildLayer(Obj);

        // The Identity list is taken after the SharedProperty pass, so identities added there are
        // included, while those added inside this loop are not revisited. When an Identity's
        // nearest MeshRenderer sits on a direct child that has no Identity, that child gets a
        // secondary Identity that redirects to the owner and shares its name; children that
        // already carry an Identity are left alone.
        Identity[] IDS = Obj.GetComponentsInChildren<Identity>();
        foreach (Identity I in IDS)
        {
            GameObject G = I.gameObject;
            MeshRenderer M = GetNextMeshRenderer(G);
            if (M != null && M.gameObject != I.gameObject)
            {
                Identity IT = M.gameObject.GetComponent<Identity>();
                if (IT != null)
                {
                    continue;
                }
                else
                {
                    IT = M.gameObject.AddComponent<Identity>();
                    IT.Redirect = I.gameObject;
                    IT.Name = I.Name;
                    IT.Secondary = true;
                }
            }
        }
        // PrepareOriginalProperties runs last, after the layers and redirect identities are in
        // place.
        PrepareOriginalProperties(Obj, OD);
        return Obj;
    }

    /// <summary>
    /// Looks at G itself and then only at its direct children, in order, returning the first
    /// MeshRenderer found. Deeper descendants are never searched, and null means neither level has
    /// one.
    /// </summary>
    MeshRenderer GetNextMeshRenderer(GameObject G)
    {
        MeshRenderer M = G.GetComponent<MeshRenderer>();
        if (M == null)
        {
            for (int i = 0; i < G.transform.childCount; i++)
            {
                GameObject Go = G.transform.GetChild(i).gameObject;
                M = Go.GetComponent<MeshRenderer>();
                if(M != null)
                {
                    return M;
                }
            }
            return null;
        }
        else
        {
            return M;
        }
    }

}
