// Stand-in for UnityEngine.Event, EventType and EventModifiers: the single IMGUI event of each frame.
using System;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
        DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, DragExited = 15, ContextClick = 16
    }

    [Flags]
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

    public sealed class Event
    {
        /// <summary>
        /// Counts ScrollWheel as a mouse event, unlike Unity, whose isMouse leaves scrolling to
        /// isScrollWheel.
        /// </summary>
        public static Event current { get; set; } = new Event();

        public EventType type { get; set; } = EventType.Repaint;
        public EventType rawType { get; private set; } = EventType.Repaint;
        internal Vector2 screenPosition;
        /// GUI coordinates (top-left origin), relative to the current group/scroll view/matrix when this is the current event.
        public Vector2 mousePosition
        {
            get => this == current ? GUI.ScreenToLocal(screenPosition) : screenPosition;
            set => screenPosition = this == current ? GUI.LocalToScreen(value) : value;
        }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public EventModifiers modifiers { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public int clickCount { get; set; }
        public string commandName { get; set; } = "";
        public bool shift => (modifiers & EventModifiers.Shift) != 0;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool alt => (modifiers & EventModifiers.Alt) != 0;
        public bool command => (modifiers & EventModifiers.Command) != 0;
        public bool capsLock => (modifiers & EventModifiers.CapsLock) != 0;
        public bool functionKey => (modifiers & EventModifiers.FunctionKey) != 0;
        public bool isMouse => type <= EventType.MouseDrag || type == EventType.ScrollWheel || type == EventType.ContextClick;
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isScrollWheel => type == EventType.ScrollWheel;
        public void Use() { type = EventType.Used; }

        public Event() { }
        /// <summary>
        /// commandName is not copied here, unlike Unity's copy constructor, which copies the whole
        /// event.
        /// </summary>
        public Event(Event other)
        {
            type = other.type; rawType = other.rawType; screenPosition = other.screenPosition; delta = other.delta; button = other.button;
            modifiers = other.modifiers; keyCode = other.keyCode; character = other.character; clickCount = other.clickCount;
        }

        /// Builds this frame's event from Input (called at EngineHost.BeforeGUI).
        internal static void FromInput()
        {
            // Only one event is built per frame, with clickCount fixed at 1 and at most one key
            // and character, unlike Unity, which queues every input event, counts double clicks
            // and sends a Layout event before each.
            var e = new Event();
            e.screenPosition = new Vector2(Input.mouse.x, Screen.height - Input.mouse.y);
            e.delta = new Vector2(Input.mouseDelta.x, -Input.mouseDelta.y);
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) e.modifiers |= EventModifiers.Shift;
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) e.modifiers |= EventModifiers.Control;
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) e.modifiers |= EventModifiers.Alt;
            int b = -1, u = -1;
            for (int i = 0; i < 7; i++) { if (b < 0 && Input.GetMouseButtonDown(i)) b = i; if (u < 0 && Input.GetMouseButtonUp(i)) u = i; }
            KeyCode key = KeyCode.None;
            foreach (var k in Input.down) if (k < KeyCode.Mouse0) { key = k; break; }
            if (b >= 0) { e.type = EventType.MouseDown; e.button = b; e.clickCount = 1; }
            else if (u >= 0) { e.type = EventType.MouseUp; e.button = u; e.clickCount = 1; }
            else if (key != KeyCode.None || Input.chars.Length > 0)
            {
                e.type = EventType.KeyDown; e.keyCode = key;
                if (Input.chars.Length > 0) e.character = Input.chars[0];
            }
            else if (Input.scroll != Vector2.zero) { e.type = EventType.ScrollWheel; e.delta = new Vector2(Input.scroll.x, -Input.scroll.y) * 3f; }
            else if (Input.mouseDelta != Vector2.zero) e.type = Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2) ? EventType.MouseDrag : EventType.MouseMove;
            else e.type = EventType.Repaint;
            e.rawType = e.type;
            current = e;
        }
    }
}
