// Stand-in for UnityEngine.UI.InputField, Dropdown and ScrollRect: real text/option/scroll state; events fire.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, IUpdateSelectedHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        public Text textComponent;
        public Graphic placeholder;
        public ContentType contentType = ContentType.Standard;
        public InputType inputType = InputType.Standard;
        public LineType lineType = LineType.SingleLine;
        /// <summary>
        /// Never read here, since Validate goes by contentType only, whereas Unity filters typed
        /// characters by characterValidation, including its Name and EmailAddress rules.
        /// </summary>
        public CharacterValidation characterValidation = CharacterValidation.None;
        public int characterLimit;
        public bool readOnly;
        public char asteriskChar = '*';
        public float caretBlinkRate = 0.85f;
        public bool shouldHideMobileInput;
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public OnValidateInput onValidateInput;
        public OnChangeEvent onValueChange { get { return onValueChanged; } set { onValueChanged = value; } }

        string m_Text = string.Empty;
        /// <summary>
        /// Saved on focus but never put back, whereas Unity restores it when Escape cancels the
        /// edit.
        /// </summary>
        string m_OriginalText = string.Empty;
        int m_Caret, m_Anchor;
        bool m_Focused;

        public bool isFocused { get { return m_Focused; } }
        public bool multiLine { get { return lineType != LineType.SingleLine; } }
        public int caretPosition { get { return m_Caret; } set { m_Caret = Mathf.Clamp(value, 0, m_Text.Length); m_Anchor = m_Caret; } }
        public int selectionAnchorPosition { get { return m_Anchor; } set { m_Anchor = Mathf.Clamp(value, 0, m_Text.Length); } }
        public int selectionFocusPosition { get { return m_Caret; } set { m_Caret = Mathf.Clamp(value, 0, m_Text.Length); } }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        void SetText(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            if (!multiLine) value = value.Replace("\n", "").Replace("\r", "");
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (value == m_Text) return;
            m_Text = value;
            m_Caret = Mathf.Clamp(m_Caret, 0, m_Text.Length);
            m_Anchor = Mathf.Clamp(m_Anchor, 0, m_Text.Length);
            UpdateLabel();
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        void UpdateLabel()
        {
            bool secret = contentType == ContentType.Password || contentType == ContentType.Pin || inputType == InputType.Password;
            if (textComponent != null) textComponent.text = secret ? new string(asteriskChar, m_Text.Length) : m_Text;
            if (placeholder != null) placeholder.enabled = m_Text.Length == 0;
        }

        protected override void Start() { UpdateLabel(); }

        /// <summary>
        /// Focus takes effect at once here, whereas Unity defers activation to its next update.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || m_Focused) return;
            m_Focused = true;
            m_OriginalText = m_Text;
            m_Anchor = 0; m_Caret = m_Text.Length;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_Anchor = m_Caret;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        protected override void OnDisable() { m_Focused = false; base.OnDisable(); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable() && !m_Focused) ActivateInputField(); }

        // Typed characters (Input.inputString) go into the focused field: '\b' deletes, Return ends a single line.
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!m_Focused) return;
            // Reads only Input.inputString, so arrow keys, Delete, Escape and copy or paste
            // shortcuts do nothing, unlike Unity, which handles keyboard events.
            string typed = Input.inputString;
            if (!string.IsNullOrEmpty(typed)) TypeChars(typed);
            eventData.Use();
        }

        void TypeChars(string chars)
        {
            foreach (char c in chars)
            {
                if (!m_Focused) break;
                if (c == '\b') { DeleteBack(); continue; }
                if (c == '\n' || c == '\r')
                {
                    if (lineType != LineType.MultiLineNewline) { DeactivateInputField(); continue; }
                }
                Append(c);
            }
        }

        void DeleteBack()
        {
            if (readOnly) return;
            int a = Math.Min(m_Anchor, m_Caret), b = Math.Max(m_Anchor, m_Caret);
            if (a == b) { if (a == 0) return; a--; }
            string t = m_Text.Remove(a, b - a);
            m_Caret = m_Anchor = a;
            SetText(t, true);
        }

        void Append(char c)
        {
            if (readOnly) return;
            int a = Math.Min(m_Anchor, m_Caret), b = Math.Max(m_Anchor, m_Caret);
            if (onValidateInput != null) c = onValidateInput(m_Text, a, c);
            else c = Validate(m_Text, a, c);
            if (c == '\0') return;
            if (characterLimit > 0 && m_Text.Length - (b - a) >= characterLimit) return;
            string t = m_Text.Remove(a, b - a).Insert(a, c.ToString());
            m_Caret = m_Anchor = a + 1;
            SetText(t, true);
        }

        char Validate(string t, int pos, char c)
        {
            switch (contentType)
            {
                case ContentType.IntegerNumber:
                case ContentType.Pin:
                    if (char.IsDigit(c)) return c;
                    if (c == '-' && pos == 0 && !t.Contains("-") && contentType == ContentType.IntegerNumber) return c;
                    return '\0';
                case ContentType.DecimalNumber:
                    if (char.IsDigit(c)) return c;
                    if (c == '-' && pos == 0 && !t.Contains("-")) return c;
                    if (c == '.' && !t.Contains(".")) return c;
                    return '\0';
                case ContentType.Alphanumeric:
                    return char.IsLetterOrDigit(c) ? c : '\0';
            }
            if (!multiLine && (c == '\n' || c == '\r')) return '\0';
            return c;
        }

        // Host-facing: focus the field, type s one character at a time (onValueChanged per change), then end the edit (onEndEdit) if asked.
        public void HostType(string s, bool clearFirst = false, bool endEdit = true)
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
            ActivateInputField();
            if (clearFirst) { m_Anchor = 0; m_Caret = m_Text.Length; DeleteBack(); }
            else m_Anchor = m_Caret = m_Text.Length;
            // If the field could not take focus (inactive or not interactable), the text is set
            // directly: typed characters are not validated and readOnly is not checked, but
            // onValueChanged still fires. Unity's InputField has no such method.
            if (!m_Focused) { SetText((clearFirst ? "" : m_Text) + s, true); return; }
            TypeChars(s);
            if (endEdit) DeactivateInputField();
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        public RectTransform template;
        public Text captionText, itemText;
        public Image captionImage, itemImage;
        public float alphaFadeSpeed = 0.15f;
        public DropdownEvent onValueChanged = new DropdownEvent();
        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;
        bool m_Shown;

        public List<OptionData> options { get { return m_Options; } set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }
        public bool IsExpanded { get { return m_Shown; } }

        public int value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }

        void Set(int v, bool sendCallback)
        {
            v = Math.Max(0, Math.Min(v, m_Options.Count - 1));
            if (v == m_Value) return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            OptionData d = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (captionText != null) captionText.text = d != null && d.text != null ? d.text : "";
            if (captionImage != null) { captionImage.sprite = d != null ? d.image : null; captionImage.enabled = captionImage.sprite != null; }
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (string s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (Sprite s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }

        /// <summary>
        /// Only raises a flag, whereas Unity builds the option list from template, so here no item
        /// can be picked by pointer and value changes only through code.
        /// </summary>
        public void Show() { if (IsActive() && IsInteractable()) m_Shown = true; }
        public void Hide() { m_Shown = false; }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }

    /// <summary>
    /// No drag handlers here, so content moves only through OnScroll and the normalized-position
    /// setters, whereas Unity also lets the pointer drag it.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        public enum ScrollbarVisibility { Permanent = 0, AutoHide = 1, AutoHideAndExpandViewport = 2 }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        /// <summary>
        /// movementType, elasticity, inertia, decelerationRate and velocity are stored but never
        /// applied, whereas Unity moves the content each frame from velocity and pulls it back
        /// elastically.
        /// </summary>
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f, decelerationRate = 0.135f, scrollSensitivity = 1f;
        public bool inertia = true;
        public Scrollbar horizontalScrollbar, verticalScrollbar;
        public ScrollbarVisibility horizontalScrollbarVisibility, verticalScrollbarVisibility;
        public Vector2 velocity;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public void StopMovement() { velocity = Vector2.zero; }

        RectTransform ViewRect { get { return viewport != null ? viewport : transform as RectTransform; } }

        // Content extent along an axis in view-local space: (contentMin, contentSize, viewMin, viewSize).
        bool Extents(int axis, out float cMin, out float cSize, out float vMin, out float vSize)
        {
            cMin = cSize = vMin = vSize = 0f;
            RectTransform view = ViewRect;
            if (content == null || view == null) return false;
            Canvas.SyncRoots();
            Vector3[] c = new Vector3[4];
            content.GetWorldCorners(c);
            Vector3 a = view.InverseTransformPoint(c[0]), b = view.InverseTransformPoint(c[2]);
            Rect vr = view.rect;
            if (axis == 0) { cMin = Math.Min(a.x, b.x); cSize = Math.Abs(b.x - a.x); vMin = vr.xMin; vSize = vr.width; }
            else { cMin = Math.Min(a.y, b.y); cSize = Math.Abs(b.y - a.y); vMin = vr.yMin; vSize = vr.height; }
            return true;
        }

        float GetNormalized(int axis)
        {
            float cMin, cSize, vMin, vSize;
            if (!Extents(axis, out cMin, out cSize, out vMin, out vSize)) return 0f;
            float hidden = cSize - vSize;
            if (hidden <= 0.0001f) return vMin > cMin + 0.001f ? 1f : 0f;
            return (vMin - cMin) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            float cMin, cSize, vMin, vSize;
            if (!Extents(axis, out cMin, out cSize, out vMin, out vSize)) return;
            float hidden = cSize - vSize;
            float delta = (vMin - value * hidden) - cMin;
            if (Math.Abs(delta) < 0.0001f) return;
            Vector3 lp = content.localPosition;
            content.localPosition = axis == 0 ? new Vector3(lp.x + delta, lp.y, lp.z) : new Vector3(lp.x, lp.y + delta, lp.z);
            Vector2 np = normalizedPosition;
            if (axis == 0 && horizontalScrollbar != null) horizontalScrollbar.value = np.x;
            if (axis == 1 && verticalScrollbar != null) verticalScrollbar.value = np.y;
            onValueChanged.Invoke(np);
        }

        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }
        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        // Mouse wheel: moves the content by the wheel delta (clamped to the content).
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            float cMin, cSize, vMin, vSize;
            // Moves one axis per event, vertical first, by 20 view units per wheel step times
            // sensitivity, always clamped to the ends. Unity adds the delta times
            // scrollSensitivity to the content position on the enabled axes and leaves the bounds
            // to movementType.
            if (vertical && Extents(1, out cMin, out cSize, out vMin, out vSize) && cSize > vSize)
                verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition + data.scrollDelta.y * scrollSensitivity * 20f / (cSize - vSize));
            else if (horizontal && Extents(0, out cMin, out cSize, out vMin, out vSize) && cSize > vSize)
                horizontalNormalizedPosition = Mathf.Clamp01(horizontalNormalizedPosition - data.scrollDelta.x * scrollSensitivity * 20f / (cSize - vSize));
        }
    }
}
