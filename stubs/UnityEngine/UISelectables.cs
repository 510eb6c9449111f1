// Stand-in for UnityEngine.UI selectables (Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar, InputField, Dropdown, ScrollRect): real state, events fire.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock c;
                c.normalColor = new Color(1f, 1f, 1f, 1f);
                c.highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
                c.pressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f);
                c.selectedColor = c.highlightedColor;
                c.disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5f);
                c.colorMultiplier = 1f; c.fadeDuration = 0.1f;
                return c;
            }
        }
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite, pressedSprite, selectedSprite, disabledSprite;
    }

    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
        public static Navigation defaultNavigation { get { Navigation n = default(Navigation); n.mode = Mode.Automatic; return n; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

        internal static readonly HashSet<Selectable> s_All = new HashSet<Selectable>();
        public static List<Selectable> allSelectables { get { s_All.RemoveWhere(s => s == null); List<Selectable> l = new List<Selectable>(); foreach (Selectable s in s_All) if (s.IsActive()) l.Add(s); return l; } }

        public Selectable() { s_All.Add(this); }

        public Navigation navigation = Navigation.defaultNavigation;
        /// <summary>
        /// transition, colors and spriteState are stored but never applied, whereas Unity tints the
        /// target graphic or swaps its sprite on each state change.
        /// </summary>
        public Transition transition = Transition.ColorTint;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public SpriteState spriteState;
        public Graphic targetGraphic;
        bool m_Interactable = true;
        /// <summary>
        /// Unity's setter also clears the EventSystem selection when this becomes non-interactable
        /// while selected, but this one only stores the flag.
        /// </summary>
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        protected bool isPointerInside { get; set; }
        protected bool isPointerDown { get; set; }
        protected bool hasSelection { get; set; }
        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void OnEnable() { s_All.Add(this); }
        protected override void OnDisable() { isPointerDown = false; isPointerInside = false; hasSelection = false; }
        protected override void OnDestroy() { s_All.Remove(this); }

        // Interactable unless switched off here or by a CanvasGroup above.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) break;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
        }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable s = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: s = FindSelectableOnRight(); break;
                case MoveDirection.Up: s = FindSelectableOnUp(); break;
                case MoveDirection.Left: s = FindSelectableOnLeft(); break;
                case MoveDirection.Down: s = FindSelectableOnDown(); break;
            }
            if (s != null && s.IsActive()) { eventData.selectedObject = s.gameObject; }
        }

        Vector3 WorldCenter()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null) return transform.position;
            Canvas.SyncRoots();
            Rect r = rt.rect;
            return rt.TransformPoint(new Vector3(r.center.x, r.center.y, 0f));
        }

        // Nearest interactable selectable whose centre lies in the world direction dir.
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            // Measures from the rect's centre, whereas Unity starts from the point on the rect's
            // edge that faces the direction.
            Vector3 from = WorldCenter();
            float best = float.NegativeInfinity;
            Selectable bestPick = null;
            foreach (Selectable s in allSelectables)
            {
                if (s == this || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                Vector3 v = s.WorldCenter() - from;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0f) continue;
                float score = dot / v.sqrMagnitude;
                if (score > best) { best = score; bestPick = s; }
            }
            return bestPick;
        }

        Selectable Find(Selectable explicitPick, Vector3 localDir, bool horizontal)
        {
            if (navigation.mode == Navigation.Mode.Explicit) return explicitPick;
            Navigation.Mode need = horizontal ? Navigation.Mode.Horizontal : Navigation.Mode.Vertical;
            if ((navigation.mode & need) == 0) return null;
            return FindSelectable(transform.rotation * localDir);
        }

        public virtual Selectable FindSelectableOnLeft() { return Find(navigation.selectOnLeft, Vector3.left, true); }
        public virtual Selectable FindSelectableOnRight() { return Find(navigation.selectOnRight, Vector3.right, true); }
        public virtual Selectable FindSelectableOnUp() { return Find(navigation.selectOnUp, Vector3.up, false); }
        public virtual Selectable FindSelectableOnDown() { return Find(navigation.selectOnDown, Vector3.down, false); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        public void NotifyToggleOn(Toggle toggle)
        {
            // No check that the toggle belongs to this group, whereas Unity throws
            // ArgumentException for one that does not.
            foreach (Toggle t in m_Toggles.ToArray()) if (t != toggle && t != null) t.isOn = false;
        }

        public bool AnyTogglesOn() { return m_Toggles.Exists(t => t != null && t.isOn); }
        public IEnumerable<Toggle> ActiveToggles() { return m_Toggles.FindAll(t => t != null && t.isOn); }
        public void SetAllTogglesOff()
        {
            bool old = allowSwitchOff; allowSwitchOff = true;
            foreach (Toggle t in m_Toggles.ToArray()) if (t != null) t.isOn = false;
            allowSwitchOff = old;
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None = 0, Fade = 1 }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool m_IsOn;
        ToggleGroup m_Group;

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null) { m_Group.RegisterToggle(this); if (m_IsOn) m_Group.NotifyToggleOn(this); }
            }
        }

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        void Set(bool value, bool sendCallback)
        {
            bool old = m_IsOn;
            if (old == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn) m_Group.NotifyToggleOn(this);
                else if (!m_Group.allowSwitchOff && !m_Group.AnyTogglesOn()) m_IsOn = true;
            }
            // Sets the alpha at once whatever toggleTransition is, whereas Unity fades it over a
            // short time when it is Fade.
            if (graphic != null) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f);
            if (sendCallback && m_IsOn != old) onValueChanged.Invoke(m_IsOn);
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        protected override void OnEnable() { base.OnEnable(); if (m_Group != null) m_Group.RegisterToggle(this); }
        protected override void OnDisable() { base.OnDisable(); if (m_Group != null) m_Group.UnregisterToggle(this); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    /// <summary>
    /// OnMove is not overridden, so arrow-key moves only navigate here, whereas Unity's Slider
    /// steps its value when the move runs along its axis.
    /// </summary>
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        /// <summary>
        /// Never moved here, whereas Unity sets their anchors from the value on each change.
        /// </summary>
        public RectTransform fillRect, handleRect;
        public Direction direction = Direction.LeftToRight;
        public SliderEvent onValueChanged = new SliderEvent();
        float m_Min, m_Max = 1f, m_Value;
        bool m_Whole;

        public float minValue { get { return m_Min; } set { m_Min = value; Set(m_Value, true); } }
        public float maxValue { get { return m_Max; } set { m_Max = value; Set(m_Value, true); } }
        public bool wholeNumbers { get { return m_Whole; } set { m_Whole = value; Set(m_Value, true); } }
        public float value { get { return m_Whole ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(float input) { Set(input, false); }

        public float normalizedValue
        {
            get { return Mathf.Approximately(m_Min, m_Max) ? 0f : Mathf.InverseLerp(m_Min, m_Max, value); }
            set { this.value = Mathf.Lerp(m_Min, m_Max, value); }
        }

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Math.Min(m_Min, m_Max), Math.Max(m_Min, m_Max));
            if (m_Whole) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        // Pointer position along the slider's rect sets the value.
        void UpdateDrag(PointerEventData eventData)
        {
            // No grab offset is kept, so pressing on the handle jumps the value to the pointer,
            // whereas Unity keeps the offset within the handle.
            RectTransform rt = handleRect != null && handleRect.parent is RectTransform ? (RectTransform)handleRect.parent : transform as RectTransform;
            if (rt == null) return;
            Canvas cv = GetComponentInParent<Canvas>();
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, cv != null ? cv.EventCamera : null, out local)) return;
            Rect r = rt.rect;
            bool vertical = direction == Direction.BottomToTop || direction == Direction.TopToBottom;
            float t = vertical ? (r.height > 0 ? (local.y - r.y) / r.height : 0f) : (r.width > 0 ? (local.x - r.x) / r.width : 0f);
            t = Mathf.Clamp01(t);
            if (direction == Direction.RightToLeft || direction == Direction.TopToBottom) t = 1f - t;
            normalizedValue = t;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left) UpdateDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left) UpdateDrag(eventData);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }

    /// <summary>
    /// Holds value state only: there is no pointer, drag or OnMove handling, and handleRect is
    /// never placed or sized from value and size, unlike Unity.
    /// </summary>
    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        public RectTransform handleRect;
        public Direction direction = Direction.LeftToRight;
        public int numberOfSteps;
        public ScrollEvent onValueChanged = new ScrollEvent();
        float m_Value, m_Size = 0.2f;

        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }
        public void SetValueWithoutNotify(float input) { Set(input, false); }

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp01(input);
            if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }
}
