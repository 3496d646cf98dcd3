// Stand-in for the Unity engine: the event system, input modules, event data and ExecuteEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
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

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() { m_Used = false; }
        public virtual void Use() { m_Used = true; }
        public virtual bool used { get { return m_Used; } }
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

        public BaseInputModule currentInputModule { get { return m_EventSystem.m_CurrentInputModule; } }

        public GameObject selectedObject
        {
            get { return m_EventSystem.currentSelectedGameObject; }
            set { m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }

        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        /// <summary>
        /// Validity depends only on a non-null gameObject in this stub. Unity's RaycastResult also
        /// carries the raycaster module and counts as valid only when both the module and the
        /// gameObject are set.
        /// </summary>
        public bool isValid { get { return gameObject != null; } }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }

        GameObject m_PointerPress;

        public GameObject pointerPress
        {
            get { return m_PointerPress; }
            set
            {
                if (m_PointerPress == value) return;
                lastPress = m_PointerPress;
                m_PointerPress = value;
            }
        }

        public bool IsPointerMoving() { return delta.sqrMagnitude > 0; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static readonly EventFunction<IInitializePotentialDragHandler> initializePotentialDrag = (h, d) => h.OnInitializePotentialDrag((PointerEventData)d);
        public static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);
        public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);
        public static readonly EventFunction<IDropHandler> dropHandler = (h, d) => h.OnDrop((PointerEventData)d);
        public static readonly EventFunction<IScrollHandler> scrollHandler = (h, d) => h.OnScroll((PointerEventData)d);
        public static readonly EventFunction<IUpdateSelectedHandler> updateSelectedHandler = (h, d) => h.OnUpdateSelected(d);
        public static readonly EventFunction<ISelectHandler> selectHandler = (h, d) => h.OnSelect(d);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, d) => h.OnDeselect(d);
        public static readonly EventFunction<IMoveHandler> moveHandler = (h, d) => h.OnMove((AxisEventData)d);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);
        public static readonly EventFunction<ICancelHandler> cancelHandler = (h, d) => h.OnCancel(d);

        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (var c in go.GetComponents<Component>())
                if (c is T t && (!(c is Behaviour b) || b.enabled)) list.Add(t);
            return list;
        }

        /// <summary>Calls the handler on every enabled component of the target that implements it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        /// <summary>Executes on the first object up the hierarchy that handles the event, and returns it.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            var handler = GetEventHandler<T>(root);
            if (handler == null) return null;
            Execute(handler, eventData, callbackFunction);
            return handler;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root == null ? null : root.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        public GameObject firstSelectedGameObject;
        public bool sendNavigationEvents = true;
        [NonSerialized] GameObject m_Selected;
        [NonSerialized] bool m_Selecting;
        [NonSerialized] internal BaseInputModule m_CurrentInputModule;

        internal static void ResetAll() { s_Systems.Clear(); }

        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
        }

        public GameObject currentSelectedGameObject { get { return m_Selected; } }

        public bool alreadySelecting { get { return m_Selecting; } }

        public BaseInputModule currentInputModule { get { return m_CurrentInputModule; } }

        protected virtual void OnEnable() { s_Systems.Insert(0, this); }

        protected virtual void OnDisable()
        {
            s_Systems.Remove(this);
            if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
            m_CurrentInputModule = null;
        }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        /// <summary>Deselects the old object and selects the new one, sending both events.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_Selecting)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_Selecting = true;
            try
            {
                if (selected == m_Selected) return;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
                m_Selected = selected;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_Selecting = false; }
        }

        /// <summary>Updates the modules, switches to the first that wants to be active, and runs it.</summary>
        protected virtual void Update()
        {
            if (current != this) return;
            var modules = GetComponents<BaseInputModule>();
            foreach (var m in modules)
                if (m.enabled) m.UpdateModule();
            bool changed = false;
            foreach (var m in modules)
            {
                if (!m.enabled || !m.IsModuleSupported() || !m.ShouldActivateModule()) continue;
                if (m_CurrentInputModule != m)
                {
                    ChangeModule(m);
                    changed = true;
                }
                break;
            }
            if (m_CurrentInputModule == null)
                foreach (var m in modules)
                    if (m.enabled && m.IsModuleSupported())
                    {
                        ChangeModule(m);
                        changed = true;
                        break;
                    }
            if (!changed && m_CurrentInputModule != null) m_CurrentInputModule.Process();
        }

        void ChangeModule(BaseInputModule module)
        {
            if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
            module.ActivateModule();
            m_CurrentInputModule = module;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        [NonSerialized] AxisEventData m_AxisEventData;
        [NonSerialized] BaseEventData m_BaseEventData;

        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();

        public virtual bool IsModuleSupported() { return true; }
        public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
        public virtual void UpdateModule() { }

        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
        {
            if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) return MoveDirection.None;
            if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            if (m_AxisEventData == null) m_AxisEventData = new AxisEventData(eventSystem);
            m_AxisEventData.Reset();
            m_AxisEventData.moveVector = new Vector2(x, y);
            m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return m_AxisEventData;
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null) m_BaseEventData = new BaseEventData(eventSystem);
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }

        /// <summary>Sends exit to the objects the pointer left and enter to those it is now over.</summary>
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (currentPointerData.pointerEnter == newEnterTarget) return;
            foreach (var go in currentPointerData.hovered.ToArray())
                if (newEnterTarget == null || !newEnterTarget.transform.IsChildOf(go.transform))
                {
                    ExecuteEvents.Execute(go, currentPointerData, ExecuteEvents.pointerExitHandler);
                    currentPointerData.hovered.Remove(go);
                }
            currentPointerData.pointerEnter = newEnterTarget;
            for (var t = newEnterTarget == null ? null : newEnterTarget.transform; t != null; t = t.parent)
            {
                if (currentPointerData.hovered.Contains(t.gameObject)) continue;
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                currentPointerData.hovered.Add(t.gameObject);
            }
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        public const int kMouseRightId = -2;
        public const int kMouseMiddleId = -3;

        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }

        public class MouseButtonEventData
        {
            public FramePressState buttonState;
            public PointerEventData buttonData;

            public bool PressedThisFrame() { return buttonState == FramePressState.Pressed || buttonState == FramePressState.PressedAndReleased; }
            public bool ReleasedThisFrame() { return buttonState == FramePressState.Released || buttonState == FramePressState.PressedAndReleased; }
        }

        public class ButtonState
        {
            public PointerEventData.InputButton button;
            public MouseButtonEventData eventData = new MouseButtonEventData();
        }

        public class MouseState
        {
            readonly List<ButtonState> m_States = new List<ButtonState>();

            public ButtonState GetButtonState(PointerEventData.InputButton button)
            {
                var state = m_States.Find(s => s.button == button);
                if (state == null)
                {
                    state = new ButtonState { button = button };
                    m_States.Add(state);
                }
                return state;
            }

            public void SetButtonState(PointerEventData.InputButton button, FramePressState stateForMouseButton, PointerEventData data)
            {
                var state = GetButtonState(button);
                state.eventData.buttonState = stateForMouseButton;
                state.eventData.buttonData = data;
            }
        }

        [NonSerialized] readonly Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();
        [NonSerialized] readonly MouseState m_MouseState = new MouseState();

        protected PointerInputModule() { }

        PointerEventData GetPointerData(int id)
        {
            if (!m_PointerData.TryGetValue(id, out var data))
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                m_PointerData[id] = data;
            }
            return data;
        }

        static FramePressState StateFor(int button)
        {
            bool down = Input.GetMouseButtonDown(button), up = Input.GetMouseButtonUp(button);
            if (down && up) return FramePressState.PressedAndReleased;
            if (down) return FramePressState.Pressed;
            if (up) return FramePressState.Released;
            return FramePressState.NotChanged;
        }

        /// <summary>The mouse's three buttons; nothing is drawn, so the pointer is over no graphic.</summary>
        protected virtual MouseState GetMousePointerEventData(int id)
        {
            var left = GetPointerData(kMouseLeftId);
            left.Reset();
            Vector2 pos = Input.mousePosition;
            // On the first call the stored position is still zero, so the delta equals the whole
            // mouse position. Unity sets the position of newly created pointer data before it
            // takes the delta, so its first delta is zero.
            left.delta = pos - left.position;
            left.position = pos;
            left.scrollDelta = Input.mouseScrollDelta;
            left.button = PointerEventData.InputButton.Left;
            left.pointerCurrentRaycast = new RaycastResult();
            var right = GetPointerData(kMouseRightId);
            var middle = GetPointerData(kMouseMiddleId);
            foreach (var d in new[] { right, middle })
            {
                d.Reset();
                d.delta = left.delta;
                d.position = pos;
                d.pointerCurrentRaycast = new RaycastResult();
            }
            right.button = PointerEventData.InputButton.Right;
            middle.button = PointerEventData.InputButton.Middle;
            m_MouseState.SetButtonState(PointerEventData.InputButton.Left, StateFor(0), left);
            m_MouseState.SetButtonState(PointerEventData.InputButton.Right, StateFor(1), right);
            m_MouseState.SetButtonState(PointerEventData.InputButton.Middle, StateFor(2), middle);
            return m_MouseState;
        }

        protected virtual void ProcessMove(PointerEventData pointerEvent)
        {
            HandlePointerExitAndEnter(pointerEvent, pointerEvent.pointerCurrentRaycast.gameObject);
        }

        protected virtual void ProcessDrag(PointerEventData pointerEvent)
        {
            // Unity's ProcessDrag also checks the drag threshold before it starts a drag. It sends
            // a begin-drag event, and it cancels the press when the dragged object differs from
            // the pressed one. This stub drags as soon as the pointer moves, with no begin-drag
            // event at all.
            if (pointerEvent.pointerDrag == null || !pointerEvent.IsPointerMoving()) return;
            pointerEvent.dragging = true;
            ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
        }

        protected void ClearSelection()
        {
            var baseEventData = GetBaseEventData();
            foreach (var pointer in m_PointerData.Values) HandlePointerExitAndEnter(pointer, null);
            m_PointerData.Clear();
            eventSystem.SetSelectedGameObject(null, baseEventData);
        }
    }
}
