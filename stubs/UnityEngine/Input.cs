// Stand-in for UnityEngine.Input (per-frame keyboard/mouse/touch/axis state) and the host's input hooks (InputHost).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public sealed class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static Vector2 mouse, mouseDelta, scroll;
        internal static string chars = "";
        internal static readonly List<Touch> touchList = new List<Touch>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);

        static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } }, { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
            { "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2 } }, { "Jump", new[] { KeyCode.Space } },
            { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.JoystickButton0 } },
            { "Cancel", new[] { KeyCode.Escape, KeyCode.JoystickButton1 } }, { "AButton", new[] { KeyCode.JoystickButton0 } },
        };

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKey(string name) => held.Contains(Named(name));
        public static bool GetKeyDown(string name) => down.Contains(Named(name));
        public static bool GetKeyUp(string name) => up.Contains(Named(name));
        static KeyCode Named(string name)
        {
            KeyCode k = InputHost.ParseKey(name);
            if (k == KeyCode.None) throw new ArgumentException("Input Key named: " + name + " is unknown");
            return k;
        }

        public static bool GetMouseButton(int b) => held.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => down.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => up.Contains(KeyCode.Mouse0 + b);

        static bool Any(string name, HashSet<KeyCode> set)
        {
            // A button name missing from this fixed table gives false here, unlike Unity, which
            // throws an ArgumentException for a button not set up in the Input Manager; the table
            // is also fixed in code rather than read from project settings.
            if (!buttons.TryGetValue(name, out var keys)) return false;
            foreach (var k in keys) if (set.Contains(k)) return true;
            return false;
        }
        public static bool GetButton(string name) => Any(name, held);
        public static bool GetButtonDown(string name) => Any(name, down);
        public static bool GetButtonUp(string name) => Any(name, up);

        /// <summary>
        /// GetAxisRaw gives the same value as GetAxis in this stub; in Unity GetAxis smooths
        /// keyboard axes with sensitivity and gravity, whereas here held keys move Horizontal and
        /// Vertical straight to -1, 0 or 1.
        /// </summary>
        public static float GetAxisRaw(string name) => GetAxis(name);
        public static float GetAxis(string name)
        {
            // An axis name that was never set reads from 0 here, unlike Unity, which throws an
            // ArgumentException for an axis not set up in the Input Manager.
            axes.TryGetValue(name, out float v);
            switch (name)
            {
                case "Horizontal":
                    return Mathf.Clamp(v + Dir(KeyCode.RightArrow, KeyCode.D) - Dir(KeyCode.LeftArrow, KeyCode.A), -1f, 1f);
                case "Vertical":
                    return Mathf.Clamp(v + Dir(KeyCode.UpArrow, KeyCode.W) - Dir(KeyCode.DownArrow, KeyCode.S), -1f, 1f);
                case "Mouse X": return v + mouseDelta.x * 0.1f;
                case "Mouse Y": return v + mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return v + scroll.y * 0.1f;
            }
            return v;
        }
        static float Dir(KeyCode a, KeyCode b) => held.Contains(a) || held.Contains(b) ? 1f : 0f;

        public static Vector3 mousePosition => new Vector3(mouse.x, mouse.y, 0f);
        public static Vector2 mouseScrollDelta => scroll;
        /// <summary>
        /// Fixed at true in this stub, whereas Unity reports whether a mouse is actually detected.
        /// </summary>
        public static bool mousePresent => true;
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        public static string inputString => chars;

        public static int touchCount => touchList.Count;
        public static Touch[] touches => touchList.ToArray();
        public static Touch GetTouch(int index) => touchList[index];
        /// <summary>
        /// Fixed at true in this stub, whereas Unity reports whether the device supports touch.
        /// </summary>
        public static bool touchSupported => true;
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// Stored but never read: touches here never change mouse buttons or mouse position, unlike
        /// Unity, which by default turns touches into mouse events.
        /// </summary>
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Vector3 acceleration => InputHost.Acceleration;
        /// <summary>
        /// Clears held keys without recording key-up events and leaves the down set, so GetKeyDown
        /// can still be true this frame; host-set axis values are removed for good. Unity instead
        /// makes all axes and buttons read as zero for one frame.
        /// </summary>
        public static void ResetInputAxes() { held.Clear(); axes.Clear(); mouseDelta = Vector2.zero; scroll = Vector2.zero; }
    }

    /// Host-facing input hooks. Events queue up and are applied at the next frame start (EngineHost.FrameStart);
    /// a second change of the same key/button/finger (or a mouse move after a mouse button change) waits for the following frame,
    /// so "press then release" yields a Down frame and an Up frame. Positions: Screen = bottom-left origin, GUI = top-left.
    public static class InputHost
    {
        public static Vector3 Acceleration = new Vector3(0f, 0f, -1f);
        /// Everything IMGUI drew in the last OnGUI pass: kind (Label, Box, Button, Toggle, TextField, TextArea, Window,
        /// SelectionGrid, Slider, Texture), text, rect in screen GUI coordinates (top-left origin, after groups/scroll/matrix).
        public static List<GUIRecord> LastFrameGUI => GUI.drawn;

        enum Kind { Key, Move, Char, Scroll, Touch }
        struct Pending { public Kind kind; public KeyCode key; public bool press; public Vector2 pos; public string text; public int finger; public TouchPhase phase; }
        static readonly List<Pending> queue = new List<Pending>();
        static readonly object gate = new object();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            EngineHost.FrameStart += BeginFrame;
            EngineHost.BeforeGUI += GUI.BeginFrame;
            EngineHost.AfterGUI += GUI.EndFrame;
        }

        static void Add(Pending p) { lock (gate) queue.Add(p); }

        public static void KeyDown(KeyCode key) => Add(new Pending { kind = Kind.Key, key = key, press = true });
        public static void KeyUp(KeyCode key) => Add(new Pending { kind = Kind.Key, key = key, press = false });
        public static void KeyDown(string name) => KeyDown(ParseKey(name));
        public static void KeyUp(string name) => KeyUp(ParseKey(name));
        /// Key down now, key up in the following frame.
        public static void TapKey(KeyCode key) { KeyDown(key); KeyUp(key); }
        public static void TapKey(string name) => TapKey(ParseKey(name));
        public static void MouseDown(int button) => KeyDown(KeyCode.Mouse0 + button);
        public static void MouseUp(int button) => KeyUp(KeyCode.Mouse0 + button);
        public static void SetMousePosition(float x, float y) => Add(new Pending { kind = Kind.Move, pos = new Vector2(x, y) });
        public static void SetMouseGUIPosition(float x, float y) => SetMousePosition(x, Screen.height - y);
        /// Move to a GUI point (top-left origin), press and release button 0 (two frames).
        public static void ClickGUI(float x, float y, int button = 0) { SetMouseGUIPosition(x, y); MouseDown(button); MouseUp(button); }
        public static void ClickGUI(Rect r) => ClickGUI(r.x + r.width / 2f, r.y + r.height / 2f);
        /// Finds the last-frame IMGUI record whose text matches (exact, else contains) and clicks its centre.
        public static bool ClickGUI(string text)
        {
            GUIRecord hit = null;
            foreach (var g in GUI.drawn) if (g.text == text) hit = g;
            if (hit == null) foreach (var g in GUI.drawn) if (g.text != null && g.text.Contains(text)) { hit = g; break; }
            if (hit == null) return false;
            ClickGUI(hit.rect);
            return true;
        }
        /// Mouse wheel notches (y > 0 = away from the user) for one frame.
        public static void Scroll(float y, float x = 0f) => Add(new Pending { kind = Kind.Scroll, pos = new Vector2(x, y) });
        /// Characters for Input.inputString ('\b' = backspace, '\n' = return).
        public static void TypeText(string s) => Add(new Pending { kind = Kind.Char, text = s });
        /// Persistent axis value (added to key/mouse contributions) until changed; 0 clears.
        public static void SetAxis(string name, float value) { lock (gate) Input.axes[name] = value; }
        public static void TouchBegin(int finger, float x, float y) => Add(new Pending { kind = Kind.Touch, finger = finger, pos = new Vector2(x, y), phase = TouchPhase.Began });
        public static void TouchMove(int finger, float x, float y) => Add(new Pending { kind = Kind.Touch, finger = finger, pos = new Vector2(x, y), phase = TouchPhase.Moved });
        public static void TouchEnd(int finger) => Add(new Pending { kind = Kind.Touch, finger = finger, phase = TouchPhase.Ended });
        public static void ReleaseAll() { lock (gate) foreach (var k in new List<KeyCode>(Input.held)) queue.Add(new Pending { kind = Kind.Key, key = k, press = false }); }

        static Dictionary<string, KeyCode> names;
        /// KeyCode from an enum name ("Escape", "LeftArrow") or a Unity key name ("escape", "left shift", "[1]", "a", "1"); None if unknown.
        public static KeyCode ParseKey(string name)
        {
            if (string.IsNullOrEmpty(name)) return KeyCode.None;
            if (names == null)
            {
                var d = new Dictionary<string, KeyCode>();
                foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                    if ((int)k > 32 && (int)k < 127 && !(k >= KeyCode.A && k <= KeyCode.Z)) d[((char)(int)k).ToString()] = k;
                for (int i = 0; i < 26; i++) d[((char)('a' + i)).ToString()] = KeyCode.A + i;
                for (int i = 0; i < 10; i++) { d["[" + i + "]"] = KeyCode.Keypad0 + i; d["mouse " + i] = KeyCode.Mouse0 + i; }
                for (int i = 1; i <= 15; i++) d["f" + i] = KeyCode.F1 + i - 1;
                for (int i = 0; i < 20; i++) d["joystick button " + i] = KeyCode.JoystickButton0 + i;
                string[] s = { "backspace", "tab", "clear", "return", "pause", "escape", "space", "delete", "[.]", "[/]", "[*]", "[-]", "[+]", "enter", "equals",
                    "up", "down", "right", "left", "insert", "home", "end", "page up", "page down", "numlock", "caps lock", "scroll lock",
                    "right shift", "left shift", "right ctrl", "left ctrl", "right alt", "left alt", "right cmd", "left cmd", "left super", "right super", "alt gr", "help", "print", "sys req", "break", "menu" };
                KeyCode[] v = { KeyCode.Backspace, KeyCode.Tab, KeyCode.Clear, KeyCode.Return, KeyCode.Pause, KeyCode.Escape, KeyCode.Space, KeyCode.Delete,
                    KeyCode.KeypadPeriod, KeyCode.KeypadDivide, KeyCode.KeypadMultiply, KeyCode.KeypadMinus, KeyCode.KeypadPlus, KeyCode.KeypadEnter, KeyCode.KeypadEquals,
                    KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.Insert, KeyCode.Home, KeyCode.End, KeyCode.PageUp, KeyCode.PageDown,
                    KeyCode.Numlock, KeyCode.CapsLock, KeyCode.ScrollLock, KeyCode.RightShift, KeyCode.LeftShift, KeyCode.RightControl, KeyCode.LeftControl,
                    KeyCode.RightAlt, KeyCode.LeftAlt, KeyCode.RightCommand, KeyCode.LeftCommand, KeyCode.LeftWindows, KeyCode.RightWindows, KeyCode.AltGr,
                    KeyCode.Help, KeyCode.Print, KeyCode.SysReq, KeyCode.Break, KeyCode.Menu };
                for (int i = 0; i < s.Length; i++) d[s[i]] = v[i];
                names = d;
            }
            if (names.TryGetValue(name.ToLowerInvariant(), out var kc)) return kc;
            if (!char.IsDigit(name[0]) && Enum.TryParse(name, true, out kc)) return kc;
            return KeyCode.None;
        }

        static char CharOf(KeyCode k)
        {
            bool shift = Input.held.Contains(KeyCode.LeftShift) || Input.held.Contains(KeyCode.RightShift);
            if (k >= KeyCode.A && k <= KeyCode.Z) return (char)((shift ? 'A' : 'a') + (k - KeyCode.A));
            if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return (char)('0' + (k - KeyCode.Alpha0));
            if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return (char)('0' + (k - KeyCode.Keypad0));
            if (k == KeyCode.Backspace) return '\b';
            if (k == KeyCode.Return || k == KeyCode.KeypadEnter) return '\n';
            if ((int)k >= 32 && (int)k < 127) return (char)(int)k;
            return '\0';
        }

        /// Applies queued input to the new frame (registered on EngineHost.FrameStart; callable by hand when there is no loop).
        public static void BeginFrame()
        {
            Input.down.Clear(); Input.up.Clear(); Input.scroll = Vector2.zero;
            Vector2 before = Input.mouse;
            for (int i = Input.touchList.Count - 1; i >= 0; i--)
            {
                Touch t = Input.touchList[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) { Input.touchList.RemoveAt(i); continue; }
                t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; Input.touchList[i] = t;
            }
            var sb = new StringBuilder();
            var changed = new HashSet<int>();
            bool pressed = false;
            lock (gate)
            {
                int n = 0;
                for (; n < queue.Count; n++)
                {
                    Pending p = queue[n];
                    if (p.kind == Kind.Key)
                    {
                        if (!changed.Add((int)p.key)) break;
                        if (p.key >= KeyCode.Mouse0 && p.key <= KeyCode.Mouse6) pressed = true;
                        if (p.press) { if (Input.held.Add(p.key)) { Input.down.Add(p.key); char c = CharOf(p.key); if (c != '\0') sb.Append(c); } }
                        else if (Input.held.Remove(p.key)) Input.up.Add(p.key);
                    }
                    else if (p.kind == Kind.Move) { if (pressed) break; Input.mouse = p.pos; }
                    else if (p.kind == Kind.Char) sb.Append(p.text);
                    else if (p.kind == Kind.Scroll) Input.scroll += p.pos;
                    else
                    {
                        if (!changed.Add(-1 - p.finger)) break;
                        int idx = Input.touchList.FindIndex(t => t.fingerId == p.finger);
                        if (p.phase == TouchPhase.Began)
                        {
                            if (idx >= 0) Input.touchList.RemoveAt(idx);
                            Input.touchList.Add(new Touch { fingerId = p.finger, position = p.pos, rawPosition = p.pos, phase = TouchPhase.Began, tapCount = 1, pressure = 1f });
                        }
                        else if (idx >= 0)
                        {
                            Touch t = Input.touchList[idx];
                            if (p.phase == TouchPhase.Moved) { t.deltaPosition = p.pos - t.position; t.position = p.pos; }
                            t.phase = p.phase; Input.touchList[idx] = t;
                        }
                    }
                }
                queue.RemoveRange(0, n);
            }
            Input.chars = sb.ToString();
            Input.mouseDelta = Input.mouse - before;
            float dt = Time.deltaTime;
            for (int i = 0; i < Input.touchList.Count; i++) { Touch t = Input.touchList[i]; t.deltaTime = dt; Input.touchList[i] = t; }
        }
    }
}
