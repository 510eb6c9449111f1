// Stand-in for UnityEngine.Font and the text layout enums (FontStyle, TextAnchor, TextAlignment, wrap modes).
namespace UnityEngine
{
    /// <summary>
    /// Unity's Font.CreateDynamicFontFromOSFont builds a font from an installed system font. This
    /// stub loads no font and only stores the name and size.
    /// </summary>
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize = 16;
        public bool dynamic = true;
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname) { fontSize = size }; }
    }
}
