// Stand-in for UnityEngine.GUI and GUIUtility (immediate-mode GUI): controls hit-test this frame's Event and record what they draw.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// One thing IMGUI drew this frame (read by the host through InputHost.LastFrameGUI).
    public sealed class GUIRecord
    {
        public string kind, text, style, image, tooltip;
        public Rect rect;
        public bool on;
        public override string ToString() => kind + (on ? "*" : "") + " \"" + text + "\" @ " + rect.x.ToString("0") + "," + rect.y.ToString("0") + " " + rect.width.ToString("0") + "x" + rect.height.ToString("0");
    }

    public class GUI
    {
        public delegate void WindowFunction(int id);

        struct Frame { public Vector2 offset; public Rect clip; public Rect window; }
        static readonly List<Frame> stack = new List<Frame>();
        internal static List<GUIRecord> drawn = new List<GUIRecord>();
        static List<GUIRecord> building = new List<GUIRecord>();
        static GUISkin s_Skin, s_Default;
        static Matrix4x4 s_Matrix = Matrix4x4.identity, s_Inverse = Matrix4x4.identity;
        internal static int idCounter;
        internal static string nextName, focusName;
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        internal static bool focusTaken;

        public static GUISkin skin { get => s_Skin ?? (s_Skin = DefaultSkin); set => s_Skin = value ?? DefaultSkin; }
        static GUISkin DefaultSkin => s_Default ?? (s_Default = new GUISkin { name = "GameSkin" });
        public static Matrix4x4 matrix { get => s_Matrix; set { s_Matrix = value; s_Inverse = value.inverse; } }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static string tooltip { get; set; } = "";

        // ---- frame and coordinate handling ----
        internal static void BeginFrame()
        {
            building = new List<GUIRecord>();
            stack.Clear();
            idCounter = 0; focusTaken = false; nextName = null;
            ResetState();
            Event.FromInput();
        }
        internal static void EndFrame()
        {
            var e = Event.current;
            if (e.rawType == EventType.MouseDown && !focusTaken) GUIUtility.keyboardControl = 0;
            drawn = building;
            stack.Clear();
        }
        /// Unity resets these at the start of each OnGUI call.
        internal static void ResetState()
        {
            matrix = Matrix4x4.identity; color = Color.white; backgroundColor = Color.white; contentColor = Color.white;
            enabled = true; changed = false; depth = 0; s_Skin = null; tooltip = "";
            GUILayoutUtility.Reset();
            stack.Clear();
        }
        static Frame Top => stack.Count > 0 ? stack[stack.Count - 1] : new Frame { clip = new Rect(-1e7f, -1e7f, 2e7f, 2e7f), window = new Rect(0, 0, Screen.width, Screen.height) };
        internal static Vector2 LocalToScreen(Vector2 p) { Vector3 v = s_Matrix.MultiplyPoint3x4(new Vector3(p.x + Top.offset.x, p.y + Top.offset.y, 0f)); return new Vector2(v.x, v.y); }
        internal static Vector2 ScreenToLocal(Vector2 s) { Vector3 v = s_Inverse.MultiplyPoint3x4(new Vector3(s.x, s.y, 0f)); return new Vector2(v.x - Top.offset.x, v.y - Top.offset.y); }
        internal static Rect ScreenRect(Rect r)
        {
            Vector2 a = LocalToScreen(new Vector2(r.xMin, r.yMin)), b = LocalToScreen(new Vector2(r.xMax, r.yMin));
            Vector2 c = LocalToScreen(new Vector2(r.xMin, r.yMax)), d = LocalToScreen(new Vector2(r.xMax, r.yMax));
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x, c.x, d.x), Mathf.Min(a.y, b.y, c.y, d.y), Mathf.Max(a.x, b.x, c.x, d.x), Mathf.Max(a.y, b.y, c.y, d.y));
        }
        static Rect Shift(Rect r, Vector2 o) => new Rect(r.x + o.x, r.y + o.y, r.width, r.height);
        static bool Visible(Rect r) => Top.clip.Overlaps(Shift(r, Top.offset));
        static Vector2 LocalMouse => ScreenToLocal(Event.current.screenPosition);
        internal static bool Over(Rect r) { Vector2 p = LocalMouse; return r.Contains(p) && Top.clip.Contains(p + Top.offset); }
        static bool Pressed(Rect r) => enabled && Event.current.type == EventType.MouseDown && Over(r);

        internal static int NextId()
        {
            int id = ++idCounter;
            if (nextName != null)
            {
                names[id] = nextName;
                if (focusName == nextName) { GUIUtility.keyboardControl = id; focusName = null; }
                nextName = null;
            }
            return id;
        }
        internal static void Record(string kind, GUIContent c, Rect r, GUIStyle style, bool on = false)
        {
            if (!Visible(r)) return;
            building.Add(new GUIRecord { kind = kind, text = c?.text ?? c?.image?.name, rect = ScreenRect(r), style = style?.name, on = on,
                image = c?.image?.name, tooltip = c?.tooltip });
            if (c != null && !string.IsNullOrEmpty(c.tooltip) && Over(r)) tooltip = c.tooltip;
        }
        static GUIContent C(string t) => new GUIContent(t);
        static GUIContent C(Texture t) => new GUIContent(t);

        // ---- drawing only ----
        public static void Label(Rect r, string text) => Label(r, C(text), skin.label);
        public static void Label(Rect r, Texture image) => Label(r, C(image), skin.label);
        public static void Label(Rect r, GUIContent content) => Label(r, content, skin.label);
        public static void Label(Rect r, string text, GUIStyle style) => Label(r, C(text), style);
        public static void Label(Rect r, Texture image, GUIStyle style) => Label(r, C(image), style);
        public static void Label(Rect r, GUIContent content, GUIStyle style) => Record("Label", content, r, style);

        public static void Box(Rect r, string text) => Box(r, C(text), skin.box);
        public static void Box(Rect r, Texture image) => Box(r, C(image), skin.box);
        public static void Box(Rect r, GUIContent content) => Box(r, content, skin.box);
        public static void Box(Rect r, string text, GUIStyle style) => Box(r, C(text), style);
        public static void Box(Rect r, Texture image, GUIStyle style) => Box(r, C(image), style);
        public static void Box(Rect r, GUIContent content, GUIStyle style) { NextId(); Record("Box", content, r, style); }

        public static void DrawTexture(Rect r, Texture image) => DrawTexture(r, image, ScaleMode.StretchToFill, true, 0f);
        public static void DrawTexture(Rect r, Texture image, ScaleMode scaleMode) => DrawTexture(r, image, scaleMode, true, 0f);
        public static void DrawTexture(Rect r, Texture image, ScaleMode scaleMode, bool alphaBlend) => DrawTexture(r, image, scaleMode, alphaBlend, 0f);
        public static void DrawTexture(Rect r, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) => Record("Texture", C(image), r, null);
        public static void DrawTextureWithTexCoords(Rect r, Texture image, Rect texCoords) => Record("Texture", C(image), r, null);
        public static void DrawTextureWithTexCoords(Rect r, Texture image, Rect texCoords, bool alphaBlend) => Record("Texture", C(image), r, null);

        // ---- controls ----
        public static bool Button(Rect r, string text) => Button(r, C(text), skin.button);
        public static bool Button(Rect r, Texture image) => Button(r, C(image), skin.button);
        public static bool Button(Rect r, GUIContent content) => Button(r, content, skin.button);
        public static bool Button(Rect r, string text, GUIStyle style) => Button(r, C(text), style);
        public static bool Button(Rect r, Texture image, GUIStyle style) => Button(r, C(image), style);
        /// <summary>
        /// Returns true on the MouseDown over the rect, unlike Unity, where a button takes
        /// hotControl on the press and returns true only when the mouse is released over it.
        /// </summary>
        public static bool Button(Rect r, GUIContent content, GUIStyle style)
        {
            NextId();
            Record("Button", content, r, style);
            if (!Pressed(r)) return false;
            Event.current.Use();
            return true;
        }

        public static bool RepeatButton(Rect r, string text) => RepeatButton(r, C(text), skin.button);
        public static bool RepeatButton(Rect r, GUIContent content) => RepeatButton(r, content, skin.button);
        public static bool RepeatButton(Rect r, string text, GUIStyle style) => RepeatButton(r, C(text), style);
        /// <summary>
        /// Returns true every frame the left button is held over the rect, wherever the press
        /// began, unlike Unity, which returns true only while this control holds hotControl from a
        /// press on it.
        /// </summary>
        public static bool RepeatButton(Rect r, GUIContent content, GUIStyle style)
        {
            NextId();
            Record("Button", content, r, style);
            if (Pressed(r)) Event.current.Use();
            return enabled && Input.GetMouseButton(0) && Over(r);
        }

        public static bool Toggle(Rect r, bool value, string text) => Toggle(r, value, C(text), skin.toggle);
        public static bool Toggle(Rect r, bool value, Texture image) => Toggle(r, value, C(image), skin.toggle);
        public static bool Toggle(Rect r, bool value, GUIContent content) => Toggle(r, value, content, skin.toggle);
        public static bool Toggle(Rect r, bool value, string text, GUIStyle style) => Toggle(r, value, C(text), style);
        public static bool Toggle(Rect r, bool value, Texture image, GUIStyle style) => Toggle(r, value, C(image), style);
        /// <summary>
        /// Flips on MouseDown, unlike Unity, where a toggle flips when the mouse is released over
        /// it.
        /// </summary>
        public static bool Toggle(Rect r, bool value, GUIContent content, GUIStyle style)
        {
            NextId();
            if (Pressed(r)) { Event.current.Use(); value = !value; changed = true; }
            Record("Toggle", content, r, style, value);
            return value;
        }

        public static int Toolbar(Rect r, int selected, string[] texts) => Grid("Toolbar", r, selected, Contents(texts), texts?.Length ?? 1, skin.button);
        public static int Toolbar(Rect r, int selected, Texture[] images) => Grid("Toolbar", r, selected, Contents(images), images?.Length ?? 1, skin.button);
        public static int Toolbar(Rect r, int selected, GUIContent[] contents) => Grid("Toolbar", r, selected, contents, contents?.Length ?? 1, skin.button);
        public static int Toolbar(Rect r, int selected, string[] texts, GUIStyle style) => Grid("Toolbar", r, selected, Contents(texts), texts?.Length ?? 1, style);
        public static int Toolbar(Rect r, int selected, GUIContent[] contents, GUIStyle style) => Grid("Toolbar", r, selected, contents, contents?.Length ?? 1, style);
        public static int SelectionGrid(Rect r, int selected, string[] texts, int xCount) => Grid("SelectionGrid", r, selected, Contents(texts), xCount, skin.button);
        public static int SelectionGrid(Rect r, int selected, Texture[] images, int xCount) => Grid("SelectionGrid", r, selected, Contents(images), xCount, skin.button);
        public static int SelectionGrid(Rect r, int selected, GUIContent[] contents, int xCount) => Grid("SelectionGrid", r, selected, contents, xCount, skin.button);
        public static int SelectionGrid(Rect r, int selected, string[] texts, int xCount, GUIStyle style) => Grid("SelectionGrid", r, selected, Contents(texts), xCount, style);
        public static int SelectionGrid(Rect r, int selected, GUIContent[] contents, int xCount, GUIStyle style) => Grid("SelectionGrid", r, selected, contents, xCount, style);
        static GUIContent[] Contents(string[] t) { var c = new GUIContent[t?.Length ?? 0]; for (int i = 0; i < c.Length; i++) c[i] = C(t[i]); return c; }
        static GUIContent[] Contents(Texture[] t) { var c = new GUIContent[t?.Length ?? 0]; for (int i = 0; i < c.Length; i++) c[i] = C(t[i]); return c; }
        internal static int Grid(string kind, Rect r, int selected, GUIContent[] items, int xCount, GUIStyle style)
        {
            NextId();
            int n = items?.Length ?? 0;
            if (n == 0) return selected;
            xCount = Mathf.Max(1, xCount);
            int rows = (n + xCount - 1) / xCount;
            const float gap = 4f;
            float w = (r.width - gap * (xCount - 1)) / xCount, h = (r.height - gap * (rows - 1)) / rows;
            if (style != null && style.fixedHeight > 0f) h = style.fixedHeight;
            int result = selected;
            for (int i = 0; i < n; i++)
            {
                var cell = new Rect(r.x + (i % xCount) * (w + gap), r.y + (i / xCount) * (h + gap), w, h);
                // Cells are picked on MouseDown, unlike Unity, which selects on release.
                if (Pressed(cell)) { Event.current.Use(); result = i; if (i != selected) changed = true; }
            }
            for (int i = 0; i < n; i++)
                Record(kind, items[i], new Rect(r.x + (i % xCount) * (w + gap), r.y + (i / xCount) * (h + gap), w, h), style, i == result);
            return result;
        }

        public static string TextField(Rect r, string text) => Text("TextField", r, text, -1, skin.textField, false, '\0');
        public static string TextField(Rect r, string text, int maxLength) => Text("TextField", r, text, maxLength, skin.textField, false, '\0');
        public static string TextField(Rect r, string text, GUIStyle style) => Text("TextField", r, text, -1, style, false, '\0');
        public static string TextField(Rect r, string text, int maxLength, GUIStyle style) => Text("TextField", r, text, maxLength, style, false, '\0');
        public static string TextArea(Rect r, string text) => Text("TextArea", r, text, -1, skin.textArea, true, '\0');
        public static string TextArea(Rect r, string text, int maxLength) => Text("TextArea", r, text, maxLength, skin.textArea, true, '\0');
        public static string TextArea(Rect r, string text, GUIStyle style) => Text("TextArea", r, text, -1, style, true, '\0');
        public static string TextArea(Rect r, string text, int maxLength, GUIStyle style) => Text("TextArea", r, text, maxLength, style, true, '\0');
        public static string PasswordField(Rect r, string password, char maskChar) => Text("PasswordField", r, password, -1, skin.textField, false, maskChar);
        public static string PasswordField(Rect r, string password, char maskChar, int maxLength) => Text("PasswordField", r, password, maxLength, skin.textField, false, maskChar);
        public static string PasswordField(Rect r, string password, char maskChar, GUIStyle style) => Text("PasswordField", r, password, -1, style, false, maskChar);
        public static string PasswordField(Rect r, string password, char maskChar, int maxLength, GUIStyle style) => Text("PasswordField", r, password, maxLength, style, false, maskChar);
        /// Text plus the characters typed this frame while focused (focus = last clicked field, or FocusControl by name).
        internal static string Text(string kind, Rect r, string text, int maxLength, GUIStyle style, bool multiline, char mask)
        {
            int id = NextId();
            text = text ?? "";
            var e = Event.current;
            if (Pressed(r)) { GUIUtility.keyboardControl = id; focusTaken = true; e.Use(); }
            bool focused = GUIUtility.keyboardControl == id && enabled;
            if (focused && Input.chars.Length > 0)
            {
                var sb = new System.Text.StringBuilder(text);
                foreach (char c in Input.chars)
                {
                    if (c == '\b') { if (sb.Length > 0) sb.Length--; }
                    else if (c == '\n' || c == '\r') { if (multiline) sb.Append('\n'); }
                    else if (c >= ' ' && c != (char)127) sb.Append(c);
                }
                if (maxLength >= 0 && sb.Length > maxLength) sb.Length = maxLength;
                string t = sb.ToString();
                if (t != text) { text = t; changed = true; }
                if (e.type == EventType.KeyDown) e.Use();
            }
            Record(kind, C(mask != '\0' ? new string(mask, text.Length) : text), r, style, focused);
            return text;
        }

        public static float HorizontalSlider(Rect r, float value, float leftValue, float rightValue) => Slider(r, value, leftValue, rightValue, true);
        /// <summary>
        /// The slider and thumb styles are ignored and the control is recorded with no style,
        /// unlike Unity, which draws and sizes the thumb with them.
        /// </summary>
        public static float HorizontalSlider(Rect r, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) => Slider(r, value, leftValue, rightValue, true);
        public static float VerticalSlider(Rect r, float value, float topValue, float bottomValue) => Slider(r, value, topValue, bottomValue, false);
        public static float VerticalSlider(Rect r, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb) => Slider(r, value, topValue, bottomValue, false);
        /// <summary>
        /// A scrollbar here is a plain slider from leftValue to rightValue minus size, with no
        /// arrow buttons or sized thumb, unlike Unity's scrollbars.
        /// </summary>
        public static float HorizontalScrollbar(Rect r, float value, float size, float leftValue, float rightValue) => Slider(r, value, leftValue, rightValue - size, true);
        public static float HorizontalScrollbar(Rect r, float value, float size, float leftValue, float rightValue, GUIStyle style) => Slider(r, value, leftValue, rightValue - size, true);
        public static float VerticalScrollbar(Rect r, float value, float size, float topValue, float bottomValue) => Slider(r, value, topValue, bottomValue - size, false);
        public static float VerticalScrollbar(Rect r, float value, float size, float topValue, float bottomValue, GUIStyle style) => Slider(r, value, topValue, bottomValue - size, false);
        /// Press on the track sets the value and keeps following the held mouse.
        internal static float Slider(Rect r, float value, float start, float end, bool horizontal)
        {
            int id = NextId();
            if (Pressed(r)) { GUIUtility.hotControl = id; Event.current.Use(); }
            if (GUIUtility.hotControl == id)
            {
                if (!Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0)) GUIUtility.hotControl = 0;
                else
                {
                    Vector2 p = LocalMouse;
                    float t = horizontal ? (p.x - r.x) / Mathf.Max(1f, r.width) : (p.y - r.y) / Mathf.Max(1f, r.height);
                    float v = start + Mathf.Clamp01(t) * (end - start);
                    if (v != value) { value = v; changed = true; }
                }
            }
            Record("Slider", C(value.ToString("0.###")), r, null);
            return value;
        }

        // ---- groups, scroll views, windows ----
        public static void BeginGroup(Rect r) => BeginGroup(r, GUIContent.none, GUIStyle.none);
        public static void BeginGroup(Rect r, string text) => BeginGroup(r, C(text), GUIStyle.none);
        public static void BeginGroup(Rect r, GUIStyle style) => BeginGroup(r, GUIContent.none, style);
        public static void BeginGroup(Rect r, string text, GUIStyle style) => BeginGroup(r, C(text), style);
        public static void BeginGroup(Rect r, GUIContent content, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(content?.text)) Record("Box", content, r, style);
            Push(r, Vector2.zero);
        }
        public static void EndGroup() => Pop();
        static void Push(Rect r, Vector2 inner)
        {
            Frame t = Top;
            Rect abs = Shift(r, t.offset);
            Rect clip = Rect.MinMaxRect(Mathf.Max(abs.xMin, t.clip.xMin), Mathf.Max(abs.yMin, t.clip.yMin), Mathf.Min(abs.xMax, t.clip.xMax), Mathf.Min(abs.yMax, t.clip.yMax));
            if (clip.width < 0f) clip.width = 0f;
            if (clip.height < 0f) clip.height = 0f;
            stack.Add(new Frame { offset = abs.position + inner, clip = clip, window = t.window });
        }
        static void Pop() { if (stack.Count > 0) stack.RemoveAt(stack.Count - 1); }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => BeginScrollView(position, scrollPosition, viewRect, false, false);
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar) => BeginScrollView(position, scrollPosition, viewRect, false, false);
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, GUIStyle background) => BeginScrollView(position, scrollPosition, viewRect, alwaysShowHorizontal, alwaysShowVertical);
        /// The mouse wheel over the view scrolls it (30 px per notch); positions are clamped to the content.
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            NextId();
            var e = Event.current;
            if (e.type == EventType.ScrollWheel && Over(position)) { scrollPosition += e.delta * 10f; e.Use(); }
            bool hBar = alwaysShowHorizontal || viewRect.width > position.width, vBar = alwaysShowVertical || viewRect.height > position.height;
            float maxX = Mathf.Max(0f, viewRect.width - position.width + (vBar ? 16f : 0f)), maxY = Mathf.Max(0f, viewRect.height - position.height + (hBar ? 16f : 0f));
            scrollPosition = new Vector2(Mathf.Clamp(scrollPosition.x, 0f, maxX), Mathf.Clamp(scrollPosition.y, 0f, maxY));
            Push(position, -scrollPosition - viewRect.position);
            return scrollPosition;
        }
        public static void EndScrollView() => Pop();
        /// <summary>
        /// handleScrollWheel is ignored; the wheel is always handled in BeginScrollView.
        /// </summary>
        public static void EndScrollView(bool handleScrollWheel) => Pop();
        /// <summary>
        /// Does nothing here, unlike Unity, which scrolls the enclosing scroll views so the rect is
        /// shown.
        /// </summary>
        public static void ScrollTo(Rect position) { }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => Window(id, clientRect, func, C(text), skin.window);
        public static Rect Window(int id, Rect clientRect, WindowFunction func, Texture image) => Window(id, clientRect, func, C(image), skin.window);
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) => Window(id, clientRect, func, content, skin.window);
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) => Window(id, clientRect, func, C(text), style);
        /// <summary>
        /// A modal window here is a plain window and other controls still get input, unlike Unity,
        /// where a modal window blocks them; hasModalWindow likewise stays false.
        /// </summary>
        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text) => Window(id, clientRect, func, C(text), skin.window);
        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) => Window(id, clientRect, func, C(text), style);
        /// Draws the window at once: the function runs with coordinates relative to the window.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            Record("Window", content, clientRect, style);
            Push(clientRect, Vector2.zero);
            var f = stack[stack.Count - 1]; f.window = clientRect; stack[stack.Count - 1] = f;
            int n = stack.Count;
            try { func?.Invoke(id); }
            finally { while (stack.Count >= n) Pop(); }
            if (Pressed(clientRect)) Event.current.Use();
            return clientRect;
        }
        /// <summary>
        /// Does nothing here, unlike Unity, where it makes the window draggable, so a rect returned
        /// by Window never moves.
        /// </summary>
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }
        /// <summary>
        /// Windows here have no focus or stacking order, so these do nothing; Unity uses them to
        /// change which window is focused and on top.
        /// </summary>
        public static void FocusWindow(int windowID) { }
        public static void BringWindowToFront(int windowID) { }
        public static void BringWindowToBack(int windowID) { }
        public static void UnfocusWindow() { }

        // ---- focus ----
        public static void SetNextControlName(string name) { nextName = name; }
        public static void FocusControl(string name) { focusName = name; foreach (var kv in names) if (kv.Value == name) { GUIUtility.keyboardControl = kv.Key; focusName = null; break; } }
        public static string GetNameOfFocusedControl() => names.TryGetValue(GUIUtility.keyboardControl, out var n) ? n : "";
    }

    public class GUIUtility
    {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
        public static bool hasModalWindow => false;
        /// <summary>
        /// The focus type, hint and rect are ignored and IDs are plain call counters, unlike Unity,
        /// which uses the hint to keep IDs stable.
        /// </summary>
        public static int GetControlID(FocusType focus) => GUI.NextId();
        public static int GetControlID(int hint, FocusType focus) => GUI.NextId();
        public static int GetControlID(FocusType focus, Rect position) => GUI.NextId();
        public static int GetControlID(int hint, FocusType focus, Rect position) => GUI.NextId();
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) => GUI.LocalToScreen(guiPoint);
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) => GUI.ScreenToLocal(screenPoint);
        public static Rect GUIToScreenRect(Rect guiRect) => GUI.ScreenRect(guiRect);
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            Vector3 p = GUI.LocalToScreen(pivot);
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivot)
        {
            Vector3 p = GUI.LocalToScreen(pivot);
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.identity, new Vector3(scale.x, scale.y, 1f)) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
        public static void ExitGUI() => throw new ExitGUIException();
    }

    public sealed class ExitGUIException : Exception { }
}
