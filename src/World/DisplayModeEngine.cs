using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Serializable so Unity can edit these settings in the inspector.
/// </summary>
[Serializable]
public class DisplayModeInfo : System.IComparable<DisplayModeInfo>
{
    public string Name = string.Empty;
    public string Title = string.Empty;

    public string SubModeOf = string.Empty;

    public bool ReplaceOthers = true;
    //which hotkey should trigger this
    public KeyCode Hotkey = KeyCode.Alpha0;

    public Texture2D Logo;


    #region Shaders
    public Material VariableMaterial;
    public Material VariableMaterialUV2;
    public Material DifferentialMaterial;

    public Texture2D ScaleImage;
    public Texture2D DifferentialScaleImage;
    #endregion

    //how does this respond
    //slide -- texture UVs move off axis
    public TextureSlide Slide;
    public float SlideScale = 0.01f;
    //overlay
    public OverlayMode Overlay;
    //submode to call to on individual components
    public string[] SubModes;
    //shader style
    public ViewStyle Style = ViewStyle.plain;

    //defaults
    public Vector2 DefaultRange = new Vector2(0, 100);
    public RangeType RangeStyle = RangeType.zeroup;

    //color graphic palette
    public ColourLookupTable ColourLookup;
    public IconLookupTable IconLookup;

    //should the thermal display menu be initialized?
    public bool AdditionalData;
    //special mode display
    public SpecialMode Special;

    public enum OverlayMode
    {
        none,
        scale
    }

    public enum RangeType
    {
        floating,
        zeroup,
        zerodown,
        zerocenter,
        fixedrange,
        lockedrange
    }

    public enum SpecialMode
    {
        none,
        discretefocus
    }

    public enum TextureSlide
    {
        none,
        xaxis,
        yaxis
    }


    public enum ViewStyle
    {
        glow,
        alphasaturation,
        plain
    }

    /// <summary>
    /// Orders modes by Name; a null other throws.
    /// </summary>
    public int CompareTo(DisplayModeInfo other)
    {
        return Name.CompareTo(other.Name);
    }
}

public class IconLookupTable
{
    private Dictionary<int, Texture> m_Table = new Dictionary<int, Texture>();
    private Dictionary<int, Sprite> m_SpriteTable = new Dictionary<int, Sprite>();

    public Texture GetTexture(int i)
    {
        // Unknown indices load the blank texture from Resources on every call, and it is never
        // added to the table.
        if (!m_Table.ContainsKey(i))
            return Resources.Load<Texture2D>("Textures/Blank");
        else
            return m_Table[i];
    }

    public Sprite GetSprite(int i)
    {
        // Sprites are built once per index and cached, with the pivot centred. The index must
        // already have a texture, and it must be a Texture2D, or this throws.
        if (!m_SpriteTable.ContainsKey(i))
        {
            Texture2D T2D = (Texture2D)m_Table[i];
            m_SpriteTable.Add(i, Sprite.Create(T2D, new Rect(0, 0, T2D.width, T2D.height), new Vector2(0.5f, 0.5f)));
        }
        return m_SpriteTable[i];
    }

    /// <summary>
    /// Name is unused. A duplicate index throws inside Add and is swallowed, so the first texture
    /// is kept.
    /// </summary>
    public void Set(int i, string Name, Texture C)
    {
        try
        {
            m_Table.Add(i, C);
        }
        catch
        {
        }
    }
}
public class ColourLookupTable
{


    private Dictionary<int, Color> m_Table = new Dictionary<int, Color>();

    /// <summary>
    /// Keyed by colour, so two names cannot share one colour.
    /// </summary>
    public Dictionary<Color, string> m_Names = new Dictionary<Color, string>();

    static public Color32 GetDefaultColor(int i)
    {
        switch (i)
        {
            //3.0--update colorpalette based on UX feedback
            //yellow { apbbb14, "YO: Yellow"),
            case 0: return new Color32(243, 195, 0, 255);
            //purple { 0x875692, "GY: Greyish Yellow" },
            case 1: return new Color32(135, 86, 146, 255);
            //orange { 0xf38400, "VO: Vivid Orange" },
            case 2: return new Color32(243, 132, 0, 255);
            //lightblue { 0xa1cef1, "VL: Very Light Blue" },
            case 3: return new Color32(161, 202, 241, 255);
            //red { 0xbe0032, "VR: Vivid Red" },
            case 4: return new Color32(190, 0, 50, 255);
            //buff { 0xc1847f, "GP: Grayish Purple" },
            case 5: return new Color32(194, 132, 130, 255);
            //gray { 0x848482, "MG: Medium Gray" },
            case 6: return new Color32(132, 132, 132, 255);
            //green { 0x008856, "VG: Vivid Green" },
            case 7: return new Color32(0, 136, 86, 255);
            //purplered { 0xe68fac, "GR: Grayish Red" },
            case 8: return new Color32(230, 143, 172, 255);
            //blue { 0x0067a5, "BB: Vivid Blue"  },
            case 9: return new Color32(0, 103, 165, 255);
            //orangered { 0xf99379, "BO: Brownish Orange" },
            case 10: return new Color32(249, 147, 121, 255);
            //violet { 0x604e97, "SP: Strong purple" },
            case 11: return new Color32(96, 78, 151, 255);
            //orangeyellow { 0xf6a600, "GO: Orange yellow" },
            case 12: return new Color32(246, 166, 0, 255);
            //maroon { 0xb3446c, "VP: Vivid purple" },
            case 13: return new Color32(179, 68, 108, 255);
            //greenyellow { 0xdcd300, "GV: Greenish Yellow"  },
            case 14: return new Color32(220, 211, 0, 255);
            //brown { 0x882d17, "RB: Reddish Brown" },
            case 15: return new Color32(136, 45, 23, 255);
            //yellowgreen { 0x8db600, "YG: Yellowish Green" },
            case 16: return new Color32(141, 182, 0, 255);
            //yellowbrown { 0x654522, "YB: Yellowish Brown" },
            case 17: return new Color32(101, 69, 34, 255);
            //orange { 0xe25822, "RO: Reddish Orange" },
            case 18: return new Color32(226, 88, 34, 255);
            //purpleblue { 0x2b3d26, "DG: Dark Green" },
            case 19: return new Color32(43, 61, 38, 255);

            //10.23 added more color values according to this modified kellys pallete
            case 20: return new Color32(242, 242, 242, 255); //white
            case 21: return new Color32(34, 34, 34, 255); //black

            // Indices past 21 drop by 21 until in range, so 22 gives case 1 and 43 gives case 1
            // again.
            default: return GetDefaultColor(i - 21);
            //above is the accepted color pallete, but in order to accommodate for more
            //colors than 22, we start to return back to the original color pallete
        }
    }

    public Color Get(int i)
    {
        // Throws KeyNotFoundException for an index never Set.
        return m_Table[i];
    }

    /// <summary>
    /// A duplicate index or colour is swallowed. A new index with an already named colour still
    /// goes into m_Table, but m_Names keeps the first name.
    /// </summary>
    public void Set(int i, string Name, Color C)
    {
        try
        {
            m_Table.Add(i, C);
            m_Names.Add(C, Name);
        }
        catch
        {
        }
    }
}
