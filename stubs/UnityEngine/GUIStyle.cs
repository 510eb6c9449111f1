// Stand-in for UnityEngine.GUIStyle, GUIStyleState, GUISkin, GUIContent, RectOffset and small IMGUI enums; sizes are approximate (7 px per char at font size 12).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum TextClipping { Overflow, Clip }
    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }
    public enum FocusType { Native, Keyboard, Passive }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        public Rect Add(Rect r) => new Rect(r.x - left, r.y - top, r.width + horizontal, r.height + vertical);
        public Rect Remove(Rect r) => new Rect(r.x + left, r.y + top, r.width - horizontal, r.height - vertical);
        internal RectOffset Copy() => new RectOffset(left, right, top, bottom);
        public override string ToString() => "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")";
    }

    [Serializable]
    public class GUIContent
    {
        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
        /// <summary>
        /// Each read builds a fresh empty content, so changes to it reach no other caller; in Unity
        /// GUIContent.none is a single shared static instance.
        /// </summary>
        public static GUIContent none => new GUIContent("");
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip; }
        public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
        public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
        internal static GUIContent Temp(string t) => new GUIContent(t);
        internal static GUIContent Temp(Texture t) => new GUIContent(t);
    }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
        public Texture2D[] scaledBackgrounds { get; set; }
        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor, scaledBackgrounds = scaledBackgrounds };
    }

    [Serializable]
    public class GUIStyle
    {
        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public ImagePosition imagePosition { get; set; }
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }

        /// <summary>
        /// Each read returns a new default style, unlike Unity, which hands back one cached
        /// instance.
        /// </summary>
        public static GUIStyle none => new GUIStyle();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            border = other.border.Copy(); margin = other.margin.Copy(); padding = other.padding.Copy(); overflow = other.overflow.Copy();
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
            richText = other.richText; clipping = other.clipping; imagePosition = other.imagePosition; contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
        }
        /// Looks the style up by name in the current skin, like Unity's string-to-style conversion.
        public static implicit operator GUIStyle(string styleName) => GUI.skin.GetStyle(styleName);

        float Size => fontSize > 0 ? fontSize : 12f;
        float CharWidth => 7f * Size / 12f;
        /// <summary>
        /// The height is fixed at 1.4 times the size, rounded, with no font involved: at the
        /// default size of 12 it is 16.8, rounded to 17. Unity takes the line height from the font
        /// itself.
        /// </summary>
        public float lineHeight => Mathf.Round(Size * 1.4f);
        string Plain(string t) => t == null ? "" : richText ? Regex.Replace(t, "</?(b|i|size|color|material|quad)(=[^>]*)?>", "") : t;

        /// <summary>
        /// Width counts characters rather than glyph widths, and only the listed rich text tags are
        /// stripped first. For example, "ab\ncde" at the default size gives a width of 3 × 7 = 21
        /// and a height of 2 × 17 = 34, before padding is added. Unity measures the text with the
        /// font.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = Plain(content?.text).Split('\n');
            float w = 0f;
            foreach (var l in lines) w = Mathf.Max(w, l.Length * CharWidth);
            float h = string.IsNullOrEmpty(content?.text) && content?.image != null ? 0f : lines.Length * lineHeight;
            if (content?.image != null && imagePosition != ImagePosition.TextOnly)
            {
                float iw = content.image.width, ih = content.image.height;
                if (imagePosition == ImagePosition.ImageAbove) { w = Mathf.Max(w, iw); h += ih; }
                else { w += iw; h = Mathf.Max(h, ih); }
            }
            w += padding.horizontal; h += padding.vertical;
            if (fixedWidth > 0f) w = fixedWidth;
            if (fixedHeight > 0f) h = fixedHeight;
            return new Vector2(w, h);
        }
        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0f) return fixedHeight;
            string[] lines = Plain(content?.text).Split('\n');
            int perLine = Mathf.Max(1, (int)((width - padding.horizontal) / CharWidth));
            int n = 0;
            foreach (var l in lines) n += wordWrap ? Mathf.Max(1, (l.Length + perLine - 1) / perLine) : 1;
            float h = n * lineHeight;
            if (content?.image != null) h = Mathf.Max(h, content.image.height);
            return h + padding.vertical;
        }
        public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
        {
            maxWidth = CalcSize(content).x;
            int longest = 0;
            foreach (var word in Plain(content?.text).Split(' ', '\n')) longest = Mathf.Max(longest, word.Length);
            minWidth = wordWrap ? longest * CharWidth + padding.horizontal : maxWidth;
        }
        /// <summary>
        /// The content argument is ignored here. The result moves only along the first line, with
        /// no alignment, wrapping or line breaks taken into account, whereas Unity lays out the
        /// text to find the cursor.
        /// </summary>
        public Vector2 GetCursorPixelPosition(Rect position, GUIContent content, int cursorStringIndex) =>
            new Vector2(position.x + padding.left + cursorStringIndex * CharWidth, position.y + padding.top);
        public override string ToString() => "GUIStyle '" + name + "'";
    }

    [Serializable]
    public sealed class GUISettings
    {
        public bool doubleClickSelectsWord { get; set; } = true;
        public bool tripleClickSelectsLine { get; set; } = true;
        public Color cursorColor { get; set; } = Color.white;
        public float cursorFlashSpeed { get; set; } = -1f;
        public Color selectionColor { get; set; } = new Color(0.5f, 0.5f, 1f);
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = Make("box", TextAnchor.UpperCenter, 4, 4, 4, 4, true);
        public GUIStyle label { get; set; } = Make("label", TextAnchor.UpperLeft, 2, 2, 1, 2, true);
        public GUIStyle textField { get; set; } = Make("textfield", TextAnchor.UpperLeft, 3, 3, 3, 3, false);
        public GUIStyle textArea { get; set; } = Make("textarea", TextAnchor.UpperLeft, 3, 3, 3, 3, true);
        public GUIStyle button { get; set; } = Make("button", TextAnchor.MiddleCenter, 6, 6, 3, 3, false);
        public GUIStyle toggle { get; set; } = Make("toggle", TextAnchor.UpperLeft, 15, 0, 3, 0, false);
        public GUIStyle window { get; set; } = Make("window", TextAnchor.UpperCenter, 6, 6, 20, 6, false);
        public GUIStyle horizontalSlider { get; set; } = Make("horizontalslider", TextAnchor.UpperLeft, 0, 0, 0, 0, false, 12);
        public GUIStyle horizontalSliderThumb { get; set; } = Make("horizontalsliderthumb", TextAnchor.UpperLeft, 7, 7, 0, 0, false, 12);
        public GUIStyle verticalSlider { get; set; } = Make("verticalslider", TextAnchor.UpperLeft, 0, 0, 0, 0, false);
        public GUIStyle verticalSliderThumb { get; set; } = Make("verticalsliderthumb", TextAnchor.UpperLeft, 0, 0, 7, 7, false);
        public GUIStyle horizontalScrollbar { get; set; } = Make("horizontalscrollbar", TextAnchor.UpperLeft, 0, 0, 0, 0, false, 15);
        public GUIStyle horizontalScrollbarThumb { get; set; } = Make("horizontalscrollbarthumb", TextAnchor.UpperLeft, 6, 6, 0, 0, false);
        public GUIStyle verticalScrollbar { get; set; } = Make("verticalscrollbar", TextAnchor.UpperLeft, 0, 0, 0, 0, false);
        public GUIStyle verticalScrollbarThumb { get; set; } = Make("verticalscrollbarthumb", TextAnchor.UpperLeft, 0, 0, 6, 6, false);
        public GUIStyle scrollView { get; set; } = Make("scrollview", TextAnchor.UpperLeft, 0, 0, 0, 0, false);
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
        public GUISettings settings { get; } = new GUISettings();

        static GUIStyle Make(string n, TextAnchor a, int l, int r, int t, int b, bool wrap, float fixedH = 0f) => new GUIStyle
        {
            name = n, alignment = a, padding = new RectOffset(l, r, t, b), margin = new RectOffset(4, 4, 4, 4), wordWrap = wrap, fixedHeight = fixedH,
            normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f) }
        };

        IEnumerable<GUIStyle> All()
        {
            yield return box; yield return label; yield return textField; yield return textArea; yield return button; yield return toggle; yield return window;
            yield return horizontalSlider; yield return horizontalSliderThumb; yield return verticalSlider; yield return verticalSliderThumb;
            yield return horizontalScrollbar; yield return horizontalScrollbarThumb; yield return verticalScrollbar; yield return verticalScrollbarThumb; yield return scrollView;
            if (customStyles != null) foreach (var s in customStyles) yield return s;
        }
        public GUIStyle FindStyle(string styleName)
        {
            foreach (var s in All()) if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }
        /// Missing styles (the project's skins are not loaded) are made on first use as a copy of the label style and kept.
        public GUIStyle GetStyle(string styleName)
        {
            var s = FindStyle(styleName);
            if (s != null) return s;
            s = new GUIStyle(label) { name = styleName };
            var list = new List<GUIStyle>(customStyles ?? new GUIStyle[0]) { s };
            customStyles = list.ToArray();
            return s;
        }
    }
}
