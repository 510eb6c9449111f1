// Stand-in for UnityEngine.GUILayout, GUILayoutOption and GUILayoutUtility: a one-pass layout (vertical groups stack, horizontal groups flow) over GUI.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal enum Type { Width, Height, MinWidth, MaxWidth, MinHeight, MaxHeight, ExpandWidth, ExpandHeight }
        internal readonly Type type;
        internal readonly float value;
        internal GUILayoutOption(Type t, float v) { type = t; value = v; }
    }

    public class GUILayoutUtility
    {
        internal sealed class Group { public bool horizontal, isArea; public float x, y, width, cx, cy, extent; public float? fixedHeight; }
        internal static readonly List<Group> groups = new List<Group>();
        static Rect last;

        internal static Group Current
        {
            get
            {
                if (groups.Count == 0) groups.Add(new Group { width = Screen.width });
                return groups[groups.Count - 1];
            }
        }
        internal static void Reset() { groups.Clear(); last = new Rect(); }

        /// Places a control of the given content size in the current group and returns its rect (in GUI coordinates of the enclosing area).
        internal static Rect Place(float w, float h, GUIStyle style, GUILayoutOption[] options)
        {
            Group g = Current;
            bool stretchW = style == null || style.stretchWidth, stretchH = style != null && style.stretchHeight;
            if (style != null && style.fixedWidth > 0f) { w = style.fixedWidth; stretchW = false; }
            if (style != null && style.fixedHeight > 0f) { h = style.fixedHeight; stretchH = false; }
            float? fw = null, fh = null, minW = null, maxW = null, minH = null, maxH = null;
            if (options != null)
                foreach (var o in options)
                    switch (o.type)
                    {
                        case GUILayoutOption.Type.Width: fw = o.value; break;
                        case GUILayoutOption.Type.Height: fh = o.value; break;
                        case GUILayoutOption.Type.MinWidth: minW = o.value; break;
                        case GUILayoutOption.Type.MaxWidth: maxW = o.value; break;
                        case GUILayoutOption.Type.MinHeight: minH = o.value; break;
                        case GUILayoutOption.Type.MaxHeight: maxH = o.value; break;
                        case GUILayoutOption.Type.ExpandWidth: stretchW = o.value != 0f; break;
                        case GUILayoutOption.Type.ExpandHeight: stretchH = o.value != 0f; break;
                    }
            float avail = g.horizontal ? g.width - (g.cx - g.x) : g.width;
            // In this stub, stretching to the full width happens only in vertical groups, and a
            // control in a horizontal row keeps its content width. In Unity, the leftover width of
            // a row is shared among the controls that expand.
            if (fw.HasValue) w = fw.Value; else if (stretchW && !g.horizontal) w = avail;
            if (fh.HasValue) h = fh.Value; else if (stretchH && g.fixedHeight.HasValue) h = g.fixedHeight.Value - (g.cy - g.y);
            if (minW.HasValue) w = Mathf.Max(w, minW.Value);
            if (maxW.HasValue) w = Mathf.Min(w, maxW.Value);
            if (minH.HasValue) h = Mathf.Max(h, minH.Value);
            if (maxH.HasValue) h = Mathf.Min(h, maxH.Value);
            var r = new Rect(g.cx, g.cy, w, h);
            Advance(g, w, h, style == null ? 0f : style.margin.horizontal / 2f, style == null ? 0f : style.margin.vertical / 2f);
            last = r;
            return r;
        }
        static void Advance(Group g, float w, float h, float gapX, float gapY)
        {
            if (g.horizontal) { g.cx += w + gapX; g.extent = Mathf.Max(g.extent, h); }
            else { g.cy += h + gapY; g.extent = Mathf.Max(g.extent, w); }
        }
        internal static Rect PlaceContent(GUIContent c, GUIStyle style, GUILayoutOption[] options)
        {
            Vector2 size = style.CalcSize(c);
            if (style.wordWrap && !Current.horizontal && size.x > Current.width) size.y = style.CalcHeight(c, Current.width);
            return Place(size.x, Mathf.Max(size.y, 20f), style, options);
        }
        internal static void Space(float pixels)
        {
            Group g = Current;
            if (g.horizontal) g.cx += pixels; else g.cy += pixels;
        }
        /// <summary>
        /// This stub ignores the style argument, so no background is drawn and no padding is
        /// applied to the group, unlike Unity, which draws the style behind the group and insets
        /// its contents by the style's padding.
        /// </summary>
        internal static Group Begin(bool horizontal, GUIStyle style, GUILayoutOption[] options)
        {
            Group p = Current;
            float w = p.horizontal ? p.width - (p.cx - p.x) : p.width;
            if (options != null) foreach (var o in options) if (o.type == GUILayoutOption.Type.Width) w = o.value;
            var g = new Group { horizontal = horizontal, x = p.cx, y = p.cy, cx = p.cx, cy = p.cy, width = w };
            if (options != null) foreach (var o in options) if (o.type == GUILayoutOption.Type.Height) g.fixedHeight = o.value;
            groups.Add(g);
            return g;
        }
        internal static Rect End()
        {
            if (groups.Count == 0) return last;
            Group g = groups[groups.Count - 1];
            groups.RemoveAt(groups.Count - 1);
            float w = g.horizontal ? g.cx - g.x : g.width, h = g.horizontal ? g.extent : g.cy - g.y;
            if (g.fixedHeight.HasValue) h = g.fixedHeight.Value;
            var r = new Rect(g.x, g.y, w, h);
            if (groups.Count > 0 && !g.isArea) Advance(Current, w, h, 4f, 4f);
            last = r;
            return r;
        }
        internal static void BeginArea(Rect r)
        {
            groups.Add(new Group { isArea = true, x = 0f, y = 0f, cx = 0f, cy = 0f, width = r.width, fixedHeight = r.height });
        }

        public static Rect GetRect(float width, float height) => Place(width, height, null, null);
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => Place(width, height, null, options);
        public static Rect GetRect(float width, float height, GUIStyle style, params GUILayoutOption[] options) => Place(width, height, style, options);
        public static Rect GetRect(GUIContent content, GUIStyle style) => PlaceContent(content, style, null);
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => PlaceContent(content, style, options);
        public static Rect GetLastRect() => last;
    }

    public class GUILayout
    {
        static GUIContent C(string t) => new GUIContent(t);
        static GUIContent C(Texture t) => new GUIContent(t);
        static Rect R(GUIContent c, GUIStyle s, GUILayoutOption[] o) => GUILayoutUtility.PlaceContent(c, s, o);

        public static GUILayoutOption Width(float w) => new GUILayoutOption(GUILayoutOption.Type.Width, w);
        public static GUILayoutOption Height(float h) => new GUILayoutOption(GUILayoutOption.Type.Height, h);
        public static GUILayoutOption MinWidth(float w) => new GUILayoutOption(GUILayoutOption.Type.MinWidth, w);
        public static GUILayoutOption MaxWidth(float w) => new GUILayoutOption(GUILayoutOption.Type.MaxWidth, w);
        public static GUILayoutOption MinHeight(float h) => new GUILayoutOption(GUILayoutOption.Type.MinHeight, h);
        public static GUILayoutOption MaxHeight(float h) => new GUILayoutOption(GUILayoutOption.Type.MaxHeight, h);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Type.ExpandWidth, expand ? 1f : 0f);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Type.ExpandHeight, expand ? 1f : 0f);

        public static void Label(string text, params GUILayoutOption[] options) => Label(C(text), GUI.skin.label, options);
        public static void Label(Texture image, params GUILayoutOption[] options) => Label(C(image), GUI.skin.label, options);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => Label(content, GUI.skin.label, options);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(C(text), style, options);
        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) => Label(C(image), style, options);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUI.Label(R(content, style, options), content, style);

        public static void Box(string text, params GUILayoutOption[] options) => Box(C(text), GUI.skin.box, options);
        public static void Box(GUIContent content, params GUILayoutOption[] options) => Box(content, GUI.skin.box, options);
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) => Box(C(text), style, options);
        public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUI.Box(R(content, style, options), content, style);

        public static bool Button(string text, params GUILayoutOption[] options) => Button(C(text), GUI.skin.button, options);
        public static bool Button(Texture image, params GUILayoutOption[] options) => Button(C(image), GUI.skin.button, options);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => Button(content, GUI.skin.button, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Button(C(text), style, options);
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) => Button(C(image), style, options);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUI.Button(R(content, style, options), content, style);
        public static bool RepeatButton(string text, params GUILayoutOption[] options) => GUI.RepeatButton(R(C(text), GUI.skin.button, options), text);

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => Toggle(value, C(text), GUI.skin.toggle, options);
        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) => Toggle(value, content, GUI.skin.toggle, options);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => Toggle(value, C(text), style, options);
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUI.Toggle(R(content, style, options), value, content, style);

        public static string TextField(string text, params GUILayoutOption[] options) => TextField(text, -1, GUI.skin.textField, options);
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => TextField(text, maxLength, GUI.skin.textField, options);
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => TextField(text, -1, style, options);
        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) =>
            GUI.Text("TextField", R(C(text), style, options), text, maxLength, style, false, '\0');
        public static string TextArea(string text, params GUILayoutOption[] options) => GUI.Text("TextArea", R(C(text), GUI.skin.textArea, options), text, -1, GUI.skin.textArea, true, '\0');
        public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) =>
            GUI.Text("PasswordField", R(C(new string(maskChar, password?.Length ?? 0)), GUI.skin.textField, options), password, -1, GUI.skin.textField, false, maskChar);

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) =>
            GUI.Slider(GUILayoutUtility.Place(100f, 12f, GUI.skin.horizontalSlider, options), value, leftValue, rightValue, true);
        public static float VerticalSlider(float value, float topValue, float bottomValue, params GUILayoutOption[] options) =>
            GUI.Slider(GUILayoutUtility.Place(12f, 100f, GUI.skin.verticalSlider, options), value, topValue, bottomValue, false);

        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) => Toolbar(selected, Contents(texts), GUI.skin.button, options);
        public static int Toolbar(int selected, GUIContent[] contents, params GUILayoutOption[] options) => Toolbar(selected, contents, GUI.skin.button, options);
        public static int Toolbar(int selected, string[] texts, GUIStyle style, params GUILayoutOption[] options) => Toolbar(selected, Contents(texts), style, options);
        public static int Toolbar(int selected, GUIContent[] contents, GUIStyle style, params GUILayoutOption[] options)
        {
            float w = 0f, h = 20f;
            foreach (var c in contents) { Vector2 s = style.CalcSize(c); w += s.x + 4f; h = Mathf.Max(h, s.y); }
            return GUI.Grid("Toolbar", GUILayoutUtility.Place(w, h, style, options), selected, contents, contents.Length, style);
        }
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) => SelectionGrid(selected, Contents(texts), xCount, GUI.skin.button, options);
        public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, params GUILayoutOption[] options) => SelectionGrid(selected, contents, xCount, GUI.skin.button, options);
        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options) => SelectionGrid(selected, Contents(texts), xCount, style, options);
        public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            xCount = Mathf.Max(1, xCount);
            float w = 0f, h = 20f;
            foreach (var c in contents) { Vector2 s = style.CalcSize(c); w = Mathf.Max(w, s.x); h = Mathf.Max(h, s.y); }
            int rows = (contents.Length + xCount - 1) / xCount;
            return GUI.Grid("SelectionGrid", GUILayoutUtility.Place((w + 4f) * xCount, (h + 4f) * rows, style, options), selected, contents, xCount, style);
        }
        static GUIContent[] Contents(string[] t) { var c = new GUIContent[t?.Length ?? 0]; for (int i = 0; i < c.Length; i++) c[i] = C(t[i]); return c; }

        public static void Space(float pixels) => GUILayoutUtility.Space(pixels);
        /// <summary>
        /// This stub's FlexibleSpace has an empty body, so it adds no space and pushes nothing
        /// apart, unlike Unity, where it inserts an elastic gap that grows to fill the group's
        /// leftover space.
        /// </summary>
        public static void FlexibleSpace() { }

        public static void BeginHorizontal(params GUILayoutOption[] options) => GUILayoutUtility.Begin(true, GUIStyle.none, options);
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.Begin(true, style, options);
        /// <summary>
        /// This stub ignores the text argument and shows nothing, unlike Unity, which displays the
        /// given text as the group's content.
        /// </summary>
        public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.Begin(true, style, options);
        public static void EndHorizontal() => GUILayoutUtility.End();
        public static void BeginVertical(params GUILayoutOption[] options) => GUILayoutUtility.Begin(false, GUIStyle.none, options);
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.Begin(false, style, options);
        public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.Begin(false, style, options);
        public static void EndVertical() => GUILayoutUtility.End();

        public static void BeginArea(Rect screenRect) => BeginArea(screenRect, GUIContent.none, GUIStyle.none);
        public static void BeginArea(Rect screenRect, string text) => BeginArea(screenRect, C(text), GUI.skin.box);
        public static void BeginArea(Rect screenRect, Texture image) => BeginArea(screenRect, C(image), GUIStyle.none);
        public static void BeginArea(Rect screenRect, GUIStyle style) => BeginArea(screenRect, GUIContent.none, style);
        public static void BeginArea(Rect screenRect, string text, GUIStyle style) => BeginArea(screenRect, C(text), style);
        public static void BeginArea(Rect screenRect, GUIContent content, GUIStyle style)
        {
            GUI.BeginGroup(screenRect, content, style);
            GUILayoutUtility.BeginArea(screenRect);
        }
        public static void EndArea() { GUILayoutUtility.End(); GUI.EndGroup(); }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => BeginScrollView(scrollPosition, GUIStyle.none, options);
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options)
        {
            var g = GUILayoutUtility.Current;
            float w = g.horizontal ? 200f : g.width, h = g.fixedHeight.HasValue ? g.fixedHeight.Value - (g.cy - g.y) : 200f;
            Rect r = GUILayoutUtility.Place(w, h, null, options);
            // This stub gives the scroll view a fixed content height, so the scroll range does not
            // follow what is laid out inside. Unity sizes the scrolled content from the inner
            // layout instead.
            scrollPosition = GUI.BeginScrollView(r, scrollPosition, new Rect(0f, 0f, r.width - 16f, 100000f));
            GUILayoutUtility.groups.Add(new GUILayoutUtility.Group { isArea = true, width = r.width - 16f });
            return scrollPosition;
        }
        public static void EndScrollView() { GUILayoutUtility.End(); GUI.EndScrollView(); }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) =>
            Window(id, screenRect, func, C(text), GUI.skin.window, options);
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) =>
            Window(id, screenRect, func, C(text), style, options);
        /// <summary>
        /// The options argument is never used here, and the window keeps the given rect. Unity's
        /// GUILayout.Window lays out its contents automatically and resizes the window to fit them,
        /// applying the options.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, GUIContent content, GUIStyle style, params GUILayoutOption[] options) =>
            GUI.Window(id, screenRect, wid =>
            {
                GUILayoutUtility.groups.Add(new GUILayoutUtility.Group { isArea = true, x = style.padding.left, y = style.padding.top, cx = style.padding.left, cy = style.padding.top, width = screenRect.width - style.padding.horizontal, fixedHeight = screenRect.height - style.padding.top });
                try { func(wid); } finally { GUILayoutUtility.End(); }
            }, content, style);
    }
}
