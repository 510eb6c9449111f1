/*
 * Parses an XML configuration string into display settings and relationship records, and turns
 * loaded asset bundles or clones into scene objects. LoadSysConfig reads every "property" element,
 * records it in PropertyList, and builds a DisplayModeInfo for MEASUREMENT, ENUM and STATUS types,
 * adding analogue or digital entries to the shared PropertyDisplay along the way. It then sorts
 * the collected modes into DisplayModeBase, initialises the PropertyDisplay and reads
 * "relationship" elements into Relationships. An exception that escapes the inner handlers stops
 * the rest of the parse, yet the config is still marked loaded and environment loading still
 * starts. LoadBundleObject instantiates an object, moves its hierarchy onto LayerNumber, adds
 * Identity components where needed and hands it to PrepareOriginalProperties.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ICSharpCode.SharpZipLib.Zip;
using NSpeex;

public partial class TrainingEnvBuild : MonoBehaviour
{
    /// <summary>
    /// S is the XML text. PropertyList, LoadingIcons, PDisp's lists and Relationships are only
    /// appended to here, never cleared, so calling this twice adds duplicates.
    /// </summary>
    private void LoadSysConfig(string S)
    {
        // Both components are fetched before the try block; dmb supplies the default materials
        // each mode copies, and TH serves the icon texture requests.
        DisplayModeBase dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
        TextureHub TH = DataCore.GetCore().GetComponent<TextureHub>();

        XmlDocument X = new XmlDocument();

        try
        {
            // Malformed XML throws here and jumps to the outer catch, so dmb.DisplayModes is left
            // untouched while ConfigLoaded is still set below.
            X.LoadXml(S);

            // Modes for all property types are collected here and only handed to dmb after the
            // whole property loop finishes.
            List<DisplayModeInfo> DM = new List<DisplayModeInfo>();

            // An existing PropertyDisplay is reused, otherwise one is added; its Analogues and
            // Digitals lists receive entries from the MEASUREMENT and STATUS branches.
            PDisp = DataCore.GetCore().GetComponent<PropertyDisplay>();

            if (PDisp == null)
                PDisp = DataCore.GetCore().AddComponent<PropertyDisplay>();

            // Finds property elements at any depth, in document order.
            XmlNodeList NL = X.GetElementsByTagName("property");

            foreach (XmlNode N in NL)
            {
                PropertyInfo PI = new PropertyInfo();

                // A missing name, type or id attribute makes the indexer return null, so .Value
                // throws and the outer catch abandons every later property and all relationships.
                PI.Name = N.Attributes["name"].Value;
                PI.TypeName = N.Attributes["type"].Value;
                PI.ID = int.Parse(N.Attributes["id"].Value);

                // Every property is recorded here whatever its type, including types none of the
                // branches below handle.
                PropertyList.Add(PI);

                // The optional style attribute picks the Analogue style; the level branch below
                // overwrites it.
                string DisplayStyle = "default";

                {
                    var att = N.Attributes.GetNamedItem("style");

                    if (att != null)
                        DisplayStyle = att.Value;
                }

                // MEASUREMENT properties get a continuous-colour mode plus an Analogue entry in
                // PDisp.
                if (N.Attributes["type"].Value == "MEASUREMENT")
                {
                    DisplayModeInfo T = new DisplayModeInfo();

                    T.Name = N.Attributes["name"].Value;
                    T.Title = N.Attributes["name"].Value;

                    T.ReplaceOthers = true;
                    T.DefaultRange = new Vector2(0, 100);

                    T.ScaleImage = ScaleZeroBased;
                    T.DifferentialScaleImage = ScaleDifferential;

                    T.Style = DisplayModeInfo.ViewStyle.plain;
                    T.Overlay = DisplayModeInfo.OverlayMode.scale;
                    T.RangeStyle = DisplayModeInfo.RangeType.floating;

                    // Each mode gets its own copy of the default material, so changing one mode's
                    // material leaves dmb's default and other modes alone.
                    T.VariableMaterial = GameObject.Instantiate<Material>(dmb.DefaultVariableMaterial);

                    T.Hotkey = KeyCode.None;
                    // This (0,0) is the range kept unless the level branch or a range element
                    // below replaces it.
                    T.DefaultRange = new Vector2(0, 0);

                    //---- Level

                    if (T.Name.ToLower().IndexOf("level") != -1)
                    {
                        // Taken when the name contains "level" in any case, e.g. "TankLevel". The
                        // mode switches to the shared level materials, uses the level texture's
                        // response image as its scale, forces the level style and locks the range
                        // to 0..100, so range elements below are ignored for it.
                        T.DifferentialMaterial = GameObject.Instantiate<Material>(dmb.DefaultVariableMaterial);
                        T.VariableMaterial = LevelMaterial;
                        T.VariableMaterialUV2 = LevelMaterialUV2;
                        T.ScaleImage = (Texture2D)LevelMaterial.GetTexture("_Response");
                        T.RangeStyle = DisplayModeInfo.RangeType.lockedrange;
                        T.DefaultRange = new Vector2(0, 100);
                        DisplayStyle = "level";
                    }

                    //---- End Level

                    PropertyDisplay.Analogue A = new PropertyDisplay.Analogue();
                    // The Analogue is keyed by the same id as the PropertyInfo.
                    A.ID = PI.ID;
                    A.Colour = Color.cyan;
                    A.Name = N.Attributes["name"].Value;

                    // e.g. style="flow" gives flow; any unrecognised or absent style gives normal,
                    // and a level name gives level whatever the attribute says.
                    switch (DisplayStyle)
                    {
                        case "level": A.Style = PropertyDisplay.Analogue.AStyle.level; break;
                        case "flow": A.Style = PropertyDisplay.Analogue.AStyle.flow; break;
                        default:  A.Style = PropertyDisplay.Analogue.AStyle.normal; break;
                    }

                    PDisp.Analogues.Add(A);

                    bool haveOveride = false;   // Was Gradient Supplied, means use that instead of range billboard.

                    // Children of each display element are handled in document order, which
                    // matters: a gradient locks the range, so a range element after it is skipped,
                    // while one before it has already set DefaultRange.
                    foreach (XmlNode SN in N.ChildNodes)
                    {
                        if (SN.Name == "display")
                        {
                            foreach (XmlNode SN2 in SN.ChildNodes)
                            {
                                if (SN2.Name == "option")
                                {
                                    // Only "fadeother" is recognised; exactly "false" clears
                                    // ReplaceOthers, any other value leaves it true.
                                    switch (SN2.Attributes["name"].Value)
                                    {
                                        case "fadeother":

                                            if (SN2.Attributes["value"].Value == "false")
                                                T.ReplaceOthers = false;

                                            break;
                                    }
                                }

                                if (SN2.Name == "gradient")
                                {
                                    try
                                    {
                                        // The texture is requested asynchronously by mode name and
                                        // stop list. A missing stops attribute throws here and is
                                        // only logged, but the mode is still locked below.
                                        StartCoroutine(RequestScaleTexture(new object[] { T.Name, SN2.Attributes["stops"].Value }));
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.Log(e.Message);
                                    }
                                    haveOveride = true;         // We have a gradient defined for this, so it should not be able to change.
                                    T.RangeStyle = DisplayModeInfo.RangeType.lockedrange;
                                }

                                // Skipped once the range is locked by the level branch or an
                                // earlier gradient.
                                if (SN2.Name == "range" && T.RangeStyle != DisplayModeInfo.RangeType.lockedrange)
                                {
                                    string RangeType = SN2.Attributes["type"].Value;

                                    if (RangeType == "fixed")
                                    {
                                        // fixed needs both min and max; a missing or unparsable
                                        // value is not caught here and ends the whole load through
                                        // the outer catch.
                                        T.DefaultRange = new Vector2(float.Parse(SN2.Attributes["min"].Value), float.Parse(SN2.Attributes["max"].Value));
                                        T.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                                    }

                                    if (RangeType == "zerobased")
                                    {
                                        T.RangeStyle = DisplayModeInfo.RangeType.zeroup;

                                        // For zerobased, min and max are optional: if either is
                                        // missing or unparsable, the empty catch keeps the
                                        // previous DefaultRange.
                                        try { T.DefaultRange = new Vector2(float.Parse(SN2.Attributes["min"].Value), float.Parse(SN2.Attributes["max"].Value)); }
                                        catch { }
                                    }

                                    if (RangeType == "zerocenter")
                                    {
                                        T.RangeStyle = DisplayModeInfo.RangeType.zerocenter;

                                        // zerocenter builds a symmetric range from max alone, e.g.
                                        // max="25" gives (-25, 25); min is ignored.
                                        try { T.DefaultRange = new Vector2(-float.Parse(SN2.Attributes["max"].Value), float.Parse(SN2.Attributes["max"].Value)); }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }

                    // Guarantees the mode ends locked whenever any gradient element was seen.
                    if (haveOveride)
                        T.RangeStyle = DisplayModeInfo.RangeType.lockedrange;

                    DM.Add(T);
                    
                }

                // ENUM properties map discrete integer values to colours and labels, starting from
                // a fixed 0..10 range and the discrete material.
                if (N.Attributes["type"].Value == "ENUM")
                {
                    DisplayModeInfo T = new DisplayModeInfo();

                    T.Name = N.Attributes["name"].Value;
                    T.Title = N.Attributes["name"].Value;

                    T.ReplaceOthers = true;
                    T.DefaultRange = new Vector2(0, 100);

                    T.ScaleImage = ScaleZeroBased;
                    T.DifferentialScaleImage = ScaleDifferential;

                    T.Style = DisplayModeInfo.ViewStyle.plain;
                    T.Overlay = DisplayModeInfo.OverlayMode.scale;
                    T.RangeStyle = DisplayModeInfo.RangeType.fixedrange;

                    T.VariableMaterial = GameObject.Instantiate<Material>(dmb.DefaultDiscreteMaterial);

                    T.Hotkey = KeyCode.None;
                    T.DefaultRange = new Vector2(0, 10);

                    foreach (XmlNode SN in N.ChildNodes)
                    {
                        if (SN.Name == "display")
                        {
                            foreach (XmlNode SN2 in SN.ChildNodes)
                            {
                                if (SN2.Name == "option")
                                {
                                    switch (SN2.Attributes["name"].Value)
                                    {
                                        case "fadeother":

                                            if (SN2.Attributes["value"].Value == "false")
                                                T.ReplaceOthers = false;

                                            break;
                                    }
                                }

                                // value holds a comma list of integers or inclusive ranges, e.g.
                                // value="1,4-6" colour="FF0000" name="Fault" sets values 1, 4, 5
                                // and 6 to red with the label Fault.
                                if (SN2.Name == "value")
                                {
                                    if (T.ColourLookup == null)
                                        T.ColourLookup = new ColourLookupTable();

                                    string Value = SN2.Attributes["value"].Value;

                                    string ColourHex = SN2.Attributes["colour"].Value;

                                    // Upper-casing is needed because HexToInt only recognises
                                    // upper-case letters; a lower-case digit would read as 0.
                                    Color Col = HexToRGB(ColourHex.ToUpper());

                                    var Split = Value.Split(',');

                                    var iconatt = SN2.Attributes.GetNamedItem("icon");

                                    // The icon table is created only once an icon attribute
                                    // actually appears.
                                    if (iconatt != null)
                                    {
                                        if (T.IconLookup == null)
                                            T.IconLookup = new IconLookupTable();
                                    }

                                    foreach (string Is in Split)
                                    {
                                        var Split2 = Is.Split('-');

                                        if (Split2.Length == 1)
                                        {
                                            int Int = int.Parse(Split2[0]);

                                            T.ColourLookup.Set(Int, SN2.Attributes["name"].Value, Col);

                                            if (iconatt != null)
                                            {
                                                TextureHub.Request tr = TH.GetTexture(iconatt.Value);

                                                // Each queued LoadingIcon pairs this mode, the value
                                                // and the pending texture request.
                                                LoadingIcon li = new LoadingIcon(ref T, Int, ref tr);
                                                LoadingIcons.Add(li);
                                            }
                                        }
                                        else
                                        {
                                            int Start = int.Parse(Split2[0]);
                                            int End = int.Parse(Split2[1]);

                                            // For a range, a single texture request is shared by
                                            // every value in it; if Start is greater than End, no
                                            // entries are set.
                                            TextureHub.Request tr = default(TextureHub.Request);

                                            if (iconatt != null)
                                                tr = TH.GetTexture(iconatt.Value);

                                            for (int index = Start; index <= End; index++)
                                            {
                                                T.ColourLookup.Set(index, SN2.Attributes["name"].Value, Col);

                                                if (iconatt != null)
                                                {
                                                    LoadingIcon li = new LoadingIcon(ref T, index, ref tr);
                                                    LoadingIcons.Add(li);
                                                }
                                            }
                                        }
                                    }
                                }

                                //---- Update the Display's RangeSpace so we can position the label correctly in the update.

                                if (N.Attributes.GetNamedItem("enum") != null)
                                {
                                    // The enum attribute is a '^'-separated list of "value=name"
                                    // entries whose value may be "a-b". Min and Max come from the
                                    // last number of each value, e.g. "0=Off^1-3=Low^4=High" gives
                                    // (0, 4); with no entry containing '=', the sentinels stay and
                                    // give (99999, -99999). This runs once per child of a display
                                    // element, recomputing the same range, so without display
                                    // children the range stays (0, 10).
                                    float Min = 99999.0f;
                                    float Max = -99999.0f;

                                    string Enum = N.Attributes["enum"].Value;

                                    var Split = Enum.Split(('^'));

                                    foreach (string Is in Split)
                                    {
                                        var Split2 = Is.Split(new char[] { '=' });

                                        if (Split2.Length > 1)
                                        {
                                            var Split3 = Split2[0].Split(new char[] { '-' });

                                            float Value = float.Parse(Split3[Split3.Length - 1]);

                                            if (Value < Min)
                                                Min = Value;

                                            if (Value > Max)
                                                Max = Value;
                                        }
                                    }

                                    T.DefaultRange = new Vector2(Min, Max);
                                }
                            }
                        }
                    }

                    // Without value elements, the lookup is built from the enum attribute using
                    // default colours by position. ColourIndex advances for every entry, even one
                    // without '=', e.g. "0=Off^1-3=Low" gives value 0 colour 0 and values 1 to 3
                    // colour 1.
                    if (T.ColourLookup == null)
                    {
                        T.ColourLookup = new ColourLookupTable();

                        int ColourIndex = 0;

                        var attL = N.Attributes.GetNamedItem("enum");

                        if (attL != null)
                        {
                            string Enum = N.Attributes["enum"].Value;

                            var Split = Enum.Split(('^'));

                            foreach (string Is in Split)
                            {
                                Color32 DefaultColour = ColourLookupTable.GetDefaultColor(ColourIndex);
                                ColourIndex++;

                                var Split2 = Is.Split(new char[] { '=' });

                                if (Split2.Length > 1)
                                {
                                    // Split2[0] - Value, Split2[1] - Name.

                                    var Split3 = Split2[0].Split(new char[] { '-' });

                                    if (Split3.Length > 1)
                                    {
                                        int Start = int.Parse(Split3[0]);
                                        int End = int.Parse(Split3[1]);

                                        for (int index = Start; index <= End; index++)
                                            T.ColourLookup.Set(index, Split2[1], DefaultColour);
                                    }
                                    else
                                    {
                                        int Value = int.Parse(Split3[0]);
                                        T.ColourLookup.Set(Value, Split2[1], DefaultColour);
                                    }
                                }
                            }
                        }
                    }

                    // ColourLookup is always set by this point, so every ENUM mode drops the scale
                    // image and overlay.
                    if (T.ColourLookup != null)
                    {
                        T.ScaleImage = null;
                        T.Overlay = DisplayModeInfo.OverlayMode.none;
                    }

                    DM.Add(T);
                }

                // STATUS properties are two-state values: 0 and 1 get a colour and label each,
                // with a Digital entry in PDisp.
                if (N.Attributes["type"].Value == "STATUS")
                {
                    DisplayModeInfo T = new DisplayModeInfo();

                    T.Name = N.Attributes["name"].Value;
                    T.Title = N.Attributes["name"].Value;

                    T.ReplaceOthers = true;
                    T.DefaultRange = new Vector2(0, 1);

                    T.ScaleImage = ScaleZeroBased;
                    T.DifferentialScaleImage = ScaleDifferential;

                    T.Style = DisplayModeInfo.ViewStyle.plain;
                    T.Overlay = DisplayModeInfo.OverlayMode.scale;
                    T.RangeStyle = DisplayModeInfo.RangeType.fixedrange;

                    T.VariableMaterial = GameObject.Instantiate<Material>(dmb.DefaultDiscreteMaterial);

                    T.Hotkey = KeyCode.None;
                    T.DefaultRange = new Vector2(0, 1);

                    // Any failure in this block silently drops the STATUS mode while the property
                    // stays in PropertyList; a Digital already added before the failure stays in
                    // PDisp.
                    try
                    {
                        PropertyDisplay.Digital D = new PropertyDisplay.Digital();
                        D.ID = int.Parse(N.Attributes["id"].Value);
                        // A Digital with the same id is not added again and its display element is
                        // not read; the mode still gets the blue and cyan fallback below.
                        bool exists = false;
                        foreach (PropertyDisplay.Digital DC in PDisp.Digitals)
                        {
                            if (DC.ID == D.ID)
                            {
                                exists = true;
                                break;
                            }
                        }

                        if (!exists)
                        {
                            foreach (XmlNode SN in N.ChildNodes)
                            {
                                if (SN.Name == "display")
                                {
                                    foreach (XmlNode SN2 in SN.ChildNodes)
                                    {
                                        if (SN2.Name == "colours")
                                        {
                                            // Substring(1) drops the first character, e.g.
                                            // "#00FF00" becomes "00FF00"; the labels come from the
                                            // property's own zero and one attributes, defaulting
                                            // to "0" and "1".
                                            D.Zero = HexToRGB(SN2.Attributes["zero"].Value.Substring(1).ToUpper());
                                            D.One = HexToRGB(SN2.Attributes["one"].Value.Substring(1).ToUpper());

                                            T.ColourLookup = new ColourLookupTable();

                                            string Label = "0";

                                            {
                                                var att = N.Attributes.GetNamedItem("zero");

                                                if (att != null)
                                                    Label = att.Value;
                                            }

                                            T.ColourLookup.Set(0, Label, D.Zero);

                                            Label = "1";

                                            {
                                                var att = N.Attributes.GetNamedItem("one");

                                                if (att != null)
                                                    Label = att.Value;
                                            }

                                            T.ColourLookup.Set(1, Label, D.One);
                                        }

                                        if (SN2.Name == "icons")
                                        {
                                            if (T.IconLookup == null)
                                                T.IconLookup = new IconLookupTable();

                                            // An icons element must carry both zero and one
                                            // attributes; an empty value skips that icon, but a
                                            // missing attribute throws and drops the mode through
                                            // the catch above.
                                            if (SN2.Attributes["zero"].Value != string.Empty)
                                            {
                                                TextureHub.Request tr = TH.GetTexture(SN2.Attributes["zero"].Value);

                                                LoadingIcon li = new LoadingIcon(ref T, 0, ref tr);
                                                LoadingIcons.Add(li);
                                            }

                                            if (SN2.Attributes["one"].Value != string.Empty)
                                            {
                                                TextureHub.Request tr = TH.GetTexture(SN2.Attributes["one"].Value);

                                                LoadingIcon li = new LoadingIcon(ref T, 1, ref tr);
                                                LoadingIcons.Add(li);
                                            }
                                        }

                                        if (SN2.Name == "verings")
                                        {
                                            // The when attribute is parsed as an integer into
                                            // RingMode.
                                            D.RingMode = int.Parse(SN2.Attributes["when"].Value);
                                        }
                                    }
                                }
                            }
			                // Reached only for a new id, after its display children have filled D.
			                PDisp.Digitals.Add (D);
                        }

                        // Used when no colours element was found or the id was a duplicate: 0 is
                        // blue and 1 is cyan, with the same label defaults.
                        if (T.ColourLookup == null)
                        {
                            T.ColourLookup = new ColourLookupTable();

                            string Label = "0";

                            {
                                var att = N.Attributes.GetNamedItem("zero");

                                if (att != null)
                                    Label = att.Value;
                            }

                            T.ColourLookup.Set(0, Label, Color.blue);

                            Label = "1";

                            {
                                var att = N.Attributes.GetNamedItem("one");

                                if (att != null)
                                    Label = att.Value;
                            }

                            T.ColourLookup.Set(1, Label, Color.cyan);
                        }

                        // A STATUS mode never keeps a scale image or overlay.
                        T.ScaleImage = null;
                        T.Overlay = DisplayModeInfo.OverlayMode.none;

                        DM.Add(T);
                    }
                    catch
                    {

                    }
                }

            }

            // List.Sort uses DisplayModeInfo's default comparer; the sorted array replaces
            // dmb.DisplayModes as a whole.
            DM.Sort ();
			dmb.DisplayModes = DM.ToArray ();

            try
            {
                // Runs after all Analogues and Digitals are in place; its failures are ignored so
                // relationships still load.
                PDisp.Init();
            }
            catch
            {
            }

            //---- Relationships

            NL = X.GetElementsByTagName("relationship");

            // Each relationship needs id, name, upname, downname, passes and type; a missing one
            // throws to the outer catch, keeping only the relationships added before it.
            foreach (XmlNode N in NL)
            {
                RelationInfo R = new RelationInfo();

                R.ID = int.Parse(N.Attributes["id"].Value);
                R.Name = N.Attributes["name"].Value;
                R.UpName = N.Attributes["upname"].Value;
                R.DownName = N.Attributes["downname"].Value;
                R.Passes = N.Attributes["passes"].Value;
                R.TypeName = N.Attributes["type"].Value;

                R.Energy = false;

                try
                {
                    // A colour of the form "#RRGGBB" is expected; a missing attribute or one too
                    // short to index throws and falls back to white.
                    R.Colour = HexToRGB(N.Attributes["colour"].Value.Substring(1).ToUpper());
                }
                catch
                {
                    R.Colour = Color.white;
                }

                try
                {
                    // Only the presence of energy counts; its value is ignored, so energy="false"
                    // still sets Energy true.
                    XmlNode EAtt = N.Attributes.GetNamedItem("energy");

                    if (EAtt != null)
                    {
                        R.Energy = true;
                    }
                }
                catch
                {
                    Debug.LogError ("Something Here Didn't Work");
                }

                Relationships.Add(R);
            }

        } catch (Exception E)		//---- Something happened that wasn't supposed to. Need to Just use stock descriptors.
        {
            Debug.Log("Exception - " + E.Message + " / " + E.StackTrace);
        }

        // These run after the catch, so even a failed parse marks the config loaded and moves on
        // to the environment request with whatever was built.
        ConfigLoaded = true;

        ConnectionDetails.SetMessage("Loading Environment");

        VEText.text = "Loading Environment";

        StartCoroutine (RequestEnvironmentDetails ());
    }

    //---- UTIL

    private string GetHex(int val)
    {
        // Returns one hex digit for 0..15; any other value throws IndexOutOfRangeException.
        string Hex = "0123456789ABCDEF";
        string S = string.Empty;
        S += Hex[val];
        return S;
    }

    private int HexToInt(char hex)
    {
        // Only digits and upper-case A to F are recognised; every other character reads as 0.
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
            default: return 0;
        }
    }

    /// <summary>
    /// Converts "RRGGBB" with an optional leading '#' to an opaque Color; an empty string gives
    /// white, fewer than six digits throws IndexOutOfRangeException, and characters after the sixth
    /// are ignored.
    /// </summary>
    private Color HexToRGB(string color)
    {
        if (color == string.Empty)
            color = "FFFFFF";

        if (color [0] == '#')
            color = color.Substring (1);
        
		// The first digit of each pair is the high nibble, e.g. "1A80FF" gives R = (10 + 1 * 16) /
		// 255 = 26/255, G = 128/255 and B = 255/255 = 1.
		float R = (HexToInt(color[1]) + HexToInt(color[0]) * 16.0f) / 255.0f;
		float G = (HexToInt(color[3]) + HexToInt(color[2]) * 16.0f) / 255.0f;
		float B = (HexToInt(color[5]) + HexToInt(color[4]) * 16.0f) / 255.0f;

		return new Color() { r = R, g = G, b = B, a = 1.0f };
    }

    //---- Place the environment on the layer, once loaded, so that our camera system can move through it.

    private void SetChildLayer(GameObject G)
    {
        // Recurses depth-first, so every descendant ends up on LayerNumber.
        G.layer = LayerNumber;

        for (int index = 0; index < G.transform.childCount; index++)
            SetChildLayer(G.transform.GetChild(index).gameObject);
    }

    //--------

    private GameObject LoadBundleObject(AssetBundle Bundle, ObjectDetail OD, GameObject CloneFrom = null)
    {
        // A bundle takes priority over CloneFrom; with neither, null is returned and callers must
        // handle it.
        GameObject Loaded = null;

        if (Bundle != null)
        {
            // Every asset is loaded before mainAsset is checked.
            Bundle.LoadAllAssets();

            if (Bundle.mainAsset == null)
            {
                Debug.LogError("Can Not Load: No Main Asset Detected In AssetBundle");
                // Without a main asset, the bundle is unloaded together with its loaded assets and
                // a sphere stands in; the sphere still goes through layering and
                // PrepareOriginalProperties.
                Bundle.Unload(true);
                Loaded = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            }
            else
            {
                Loaded = GameObject.Instantiate(Bundle.mainAsset) as GameObject;

                // Identities that come from the bundle are marked Secondary; Unload(false) frees
                // the bundle but keeps the assets the instance uses.
                foreach (Identity Child in Loaded.GetComponentsInChildren<Identity>())
                    Child.Secondary = true;

                Bundle.Unload(false);
            }
        }
        else
        {
            if (CloneFrom == null)
            {
                Debug.Log("Loading Bundle Object With No Bundle or Clone!");
                return null;
            }

            // Cloned Identities keep whatever Secondary value the source object had.
            Loaded = GameObject.Instantiate<GameObject>(CloneFrom);
        }

        //----

        SharedProperty[] SP = Loaded.GetComponentsInChildren<SharedProperty>();		//---- Each SharedProperty 

		// Each SharedProperty object goes onto LayerNumber with the "Visualisation" tag; one
		// lacking an Identity gets a secondary Identity named after its GameObject, with ARDIID
		// -99.
		foreach (SharedProperty S in SP) 
		{
            S.gameObject.layer = LayerNumber;
            S.gameObject.tag = "Visualisation";

            //---- Add an Identity to SharedProperty Objects if There isn't one

            Identity ID = S.gameObject.GetComponent<Identity>();

            if (ID == null)
            {
                ID = S.gameObject.AddComponent<Identity>();
                ID.Secondary = true;
                ID.Name = S.gameObject.name;
                ID.ARDIID = -99;
            }
        }

		// Once the SharedProperty objects are set, the whole hierarchy is moved onto LayerNumber.
		Loaded.layer = LayerNumber;
        SetChildLayer(Loaded);

        // GetComponentsInChildren returns an array taken before the loop, so Identities added
        // inside it are not visited. When an Identity's mesh sits on a direct child rather than on
        // itself, that child gets a secondary Identity that redirects to the owner and copies its
        // name.
        foreach (Identity ID in Loaded.GetComponentsInChildren<Identity>())
        {
            GameObject Obj = ID.gameObject;
            MeshRenderer MR = GetNextMeshRenderer(Obj);

            if (MR != null && MR.gameObject != ID.gameObject)
            {
                Identity NextID = MR.gameObject.GetComponent<Identity>();

                // A mesh object that already has an Identity is left unchanged.
                if (NextID != null)      // already added.
                    continue;

                NextID = MR.gameObject.AddComponent<Identity>();
                NextID.Redirect = ID.gameObject;
                NextID.Name = ID.Name;
                NextID.Secondary = true;
            }
        }

        // Runs on every path that produced an object, bundle, placeholder or clone.
        PrepareOriginalProperties(Loaded, OD);

        return Loaded;
    }

    //---- Get next object in chain with a mesh renderer.

    private MeshRenderer GetNextMeshRenderer(GameObject G)
    {
        // Checks the object itself, then only its direct children in order, returning the first
        // MeshRenderer found; grandchildren are not searched, and null means none was found.
        MeshRenderer MR = G.GetComponent<MeshRenderer>();

        if (MR == null)
        {
            for (int index = 0; index < G.transform.childCount; index++)
            {
                GameObject NextG = G.transform.GetChild(index).gameObject;

                MR = NextG.GetComponent<MeshRenderer>();

                if (MR != null)
                    return MR;
            }

            return null;
        }
        else
            return MR;
    }
}
