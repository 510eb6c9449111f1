// Stand-in for UnityEngine.EventSystems: event data, handler interfaces, ExecuteEvents, EventSystem (mouse pointer processing), input modules, raycasters.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public bool used { get; private set; }
        public void Use() { used = true; }
        public void Reset() { used = false; }
        public BaseInputModule currentInputModule { get { return m_EventSystem != null ? m_EventSystem.currentInputModule : null; } }
        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 moveVector;
        public MoveDirection moveDir = MoveDirection.None;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId = -1;
        public Vector2 position, delta, pressPosition, scrollDelta;
        public InputButton button;
        public int clickCount;
        public float clickTime;
        public GameObject pointerEnter, pointerPress, lastPress, rawPointerPress, pointerDrag;
        public RaycastResult pointerCurrentRaycast, pointerPressRaycast;
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick, dragging, useDragThreshold = true;
        public Camera enterEventCamera { get { return pointerCurrentRaycast.module != null ? pointerCurrentRaycast.module.eventCamera : null; } }
        public Camera pressEventCamera { get { return pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null; } }
        public bool IsPointerMoving() { return delta.sqrMagnitude > 0f; }
        public bool IsScrolling() { return scrollDelta.sqrMagnitude > 0f; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public bool isValid { get { return gameObject != null; } }
        public void Clear() { this = default(RaycastResult); }
        public override string ToString() { return "Name: " + gameObject + "\nmodule: " + module + "\ndistance: " + distance + "\nscreenPosition: " + screenPosition; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            T t = data as T;
            if (t == null) throw new ArgumentException("Invalid type: " + data?.GetType() + " passed to event expecting " + typeof(T));
            return t;
        }

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IInitializePotentialDragHandler> initializePotentialDrag = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IDropHandler> dropHandler = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IScrollHandler> scrollHandler = (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IUpdateSelectedHandler> updateSelectedHandler = (h, d) => h.OnUpdateSelected(d);
        public static readonly EventFunction<ISelectHandler> selectHandler = (h, d) => h.OnSelect(d);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, d) => h.OnDeselect(d);
        public static readonly EventFunction<IMoveHandler> moveHandler = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);
        public static readonly EventFunction<ICancelHandler> cancelHandler = (h, d) => h.OnCancel(d);

        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            List<T> list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (!(c is T)) continue;
                Behaviour b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                list.Add((T)(object)c);
            }
            return list;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> hs = Handlers<T>(target);
            foreach (T h in hs)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return hs.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
                // Stops climbing once a handler marks the data used, unlike Unity's
                // ExecuteHierarchy, which goes on up the parents until some object handles the
                // event.
                if (eventData != null && eventData.used) break;
            }
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler { return Handlers<T>(go).Count > 0; }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public virtual Camera eventCamera { get { return null; } }
        public virtual int sortOrderPriority { get { return int.MinValue; } }
        public virtual int renderOrderPriority { get { return int.MinValue; } }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
        /// <summary>
        /// The pointerId is not passed on, so the answer always comes from the EventSystem's fresh
        /// raycast at the current mouse position.
        /// </summary>
        public virtual bool IsPointerOverGameObject(int pointerId) { EventSystem es = eventSystem; return es != null && es.IsPointerOverGameObject(); }
        /// <summary>
        /// Empty in this stub and never called by EventSystem, unlike Unity, where Process is
        /// abstract and is where the active module does all its input handling.
        /// </summary>
        public virtual void Process() { }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1, kMouseRightId = -2, kMouseMiddleId = -3, kFakeTouchesId = -4;
    }

    /// <summary>
    /// This module only holds settings that nothing here reads, unlike Unity, where it reads the
    /// named axes and buttons to send move, submit and cancel events.
    /// </summary>
    public class StandaloneInputModule : PointerInputModule
    {
        public string horizontalAxis = "Horizontal", verticalAxis = "Vertical", submitButton = "Submit", cancelButton = "Cancel";
        public float inputActionsPerSecond = 10f, repeatDelay = 0.5f;
        public bool forceModuleActive;
    }

    public class TouchInputModule : PointerInputModule
    {
        public bool forceModuleActive;
        public bool allowActivationWithoutTouch;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
            set
            {
                if (value == null) return;
                s_Systems.Remove(value); s_Systems.Insert(0, value);
            }
        }

        public bool sendNavigationEvents = true;
        public int pixelDragThreshold = 10;
        public GameObject firstSelectedGameObject;
        GameObject m_Selected;
        bool m_SelectionGuard;
        PointerEventData m_Pointer;

        public GameObject currentSelectedGameObject { get { return m_Selected; } }
        public GameObject lastSelectedGameObject { get; private set; }
        public bool alreadySelecting { get { return m_SelectionGuard; } }
        /// <summary>
        /// Always true here, unlike Unity, where it follows whether the application has focus.
        /// </summary>
        public bool isFocused { get { return true; } }
        public BaseInputModule currentInputModule
        {
            get { foreach (BaseInputModule m in GetComponents<BaseInputModule>()) if (m.isActiveAndEnabled) return m; return null; }
        }

        protected override void OnEnable() { if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); }
        protected override void Start() { if (firstSelectedGameObject != null) SetSelectedGameObject(firstSelectedGameObject); }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_Selected) return;
                if (pointer == null) pointer = new BaseEventData(this);
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
                lastSelectedGameObject = m_Selected;
                m_Selected = selected;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        // Every raycastable Graphic under the screen position, top-most first (all active canvases; no GraphicRaycaster needed).
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            GraphicRaycaster.RaycastGraphics(null, eventData, raycastResults);
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(PointerInputModule.kMouseLeftId); }

        /// <summary>
        /// Ignores pointerId and raycasts at the mouse position right now, unlike Unity, which
        /// checks the last raycast its input module stored for that pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            PointerEventData pe = new PointerEventData(this);
            Vector3 mp = Input.mousePosition;
            pe.position = new Vector2(mp.x, mp.y);
            List<RaycastResult> res = new List<RaycastResult>();
            RaycastAll(pe, res);
            return res.Count > 0;
        }

        /// <summary>
        /// Processes the mouse itself when the object has no input module at all or has one that is
        /// active and enabled, unlike Unity, where the EventSystem only ticks its modules and no
        /// module means no pointer events.
        /// </summary>
        protected virtual void Update()
        {
            if (current != this) return;
            bool hasModule = false, moduleOn = false;
            foreach (BaseInputModule m in GetComponents<BaseInputModule>()) { hasModule = true; if (m.isActiveAndEnabled) moduleOn = true; }
            if (!hasModule || moduleOn) ProcessMouse();
            if (m_Selected != null) ExecuteEvents.Execute(m_Selected, new BaseEventData(this), ExecuteEvents.updateSelectedHandler);
        }

        // Left mouse button: hover enter/exit, down, up, click, drag, like a standalone input module.
        void ProcessMouse()
        {
            // No scroll, touch, move, submit or cancel events are sent and sendNavigationEvents is
            // never read, unlike Unity's standalone module, which sends all of these.
            if (m_Pointer == null) m_Pointer = new PointerEventData(this);
            PointerEventData pe = m_Pointer;
            pe.Reset();
            Vector3 mp = Input.mousePosition;
            Vector2 pos = new Vector2(mp.x, mp.y);
            pe.delta = pos - pe.position;
            pe.position = pos;
            pe.button = PointerEventData.InputButton.Left;
            List<RaycastResult> res = new List<RaycastResult>();
            RaycastAll(pe, res);
            RaycastResult top = res.Count > 0 ? res[0] : default(RaycastResult);
            pe.pointerCurrentRaycast = top;
            GameObject target = top.gameObject;
            HandleEnterExit(pe, target);

            bool down = Input.GetMouseButtonDown(0), up = Input.GetMouseButtonUp(0);
            if (down)
            {
                pe.eligibleForClick = true;
                pe.delta = Vector2.zero;
                pe.dragging = false;
                pe.pressPosition = pos;
                pe.pointerPressRaycast = top;
                GameObject selHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(target);
                if (selHandler != m_Selected) SetSelectedGameObject(null, pe);
                GameObject press = ExecuteEvents.ExecuteHierarchy(target, pe, ExecuteEvents.pointerDownHandler);
                if (press == null) press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                float now = Time.unscaledTime;
                if (press != null && press == pe.lastPress && now - pe.clickTime < 0.3f) pe.clickCount++; else pe.clickCount = 1;
                pe.clickTime = now;
                pe.pointerPress = press;
                pe.lastPress = press;
                pe.rawPointerPress = target;
                pe.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
                if (pe.pointerDrag != null) ExecuteEvents.Execute(pe.pointerDrag, pe, ExecuteEvents.initializePotentialDrag);
            }
            if (!down && !up && Input.GetMouseButton(0) && pe.pointerDrag != null)
            {
                // useDragThreshold is not checked here, unlike Unity, which starts the drag at
                // once when it is false.
                if (!pe.dragging && (pe.pressPosition - pos).sqrMagnitude >= pixelDragThreshold * pixelDragThreshold)
                {
                    ExecuteEvents.Execute(pe.pointerDrag, pe, ExecuteEvents.beginDragHandler);
                    pe.dragging = true;
                }
                if (pe.dragging && pe.delta.sqrMagnitude > 0f)
                {
                    if (pe.pointerPress != pe.pointerDrag && pe.pointerPress != null)
                    {
                        ExecuteEvents.Execute(pe.pointerPress, pe, ExecuteEvents.pointerUpHandler);
                        pe.eligibleForClick = false; pe.pointerPress = null; pe.rawPointerPress = null;
                    }
                    ExecuteEvents.Execute(pe.pointerDrag, pe, ExecuteEvents.dragHandler);
                }
            }
            if (up)
            {
                ExecuteEvents.Execute(pe.pointerPress, pe, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                if (pe.pointerPress != null && pe.pointerPress == clickHandler && pe.eligibleForClick)
                    ExecuteEvents.Execute(pe.pointerPress, pe, ExecuteEvents.pointerClickHandler);
                else if (pe.pointerDrag != null && pe.dragging)
                    ExecuteEvents.ExecuteHierarchy(target, pe, ExecuteEvents.dropHandler);
                pe.eligibleForClick = false; pe.pointerPress = null; pe.rawPointerPress = null;
                if (pe.pointerDrag != null && pe.dragging) ExecuteEvents.Execute(pe.pointerDrag, pe, ExecuteEvents.endDragHandler);
                pe.dragging = false; pe.pointerDrag = null;
            }
        }

        static void HandleEnterExit(PointerEventData pe, GameObject target)
        {
            if (pe.pointerEnter == target && target != null) return;
            List<GameObject> chain = new List<GameObject>();
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent) chain.Add(t.gameObject);
            foreach (GameObject g in pe.hovered)
                if (g != null && !chain.Contains(g)) ExecuteEvents.Execute(g, pe, ExecuteEvents.pointerExitHandler);
            List<GameObject> old = pe.hovered;
            pe.pointerEnter = target;
            foreach (GameObject g in chain)
                if (!old.Contains(g)) ExecuteEvents.Execute(g, pe, ExecuteEvents.pointerEnterHandler);
            pe.hovered = chain;
        }
    }
}
