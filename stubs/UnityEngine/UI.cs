// Stand-in for the Unity engine: UI graphics, selectables and their events. Nothing is drawn;
// graphics keep their colours, alphas and sprites, and fades run over time.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    /// <summary>A call set up in the scene: a method of an object, with an optional object argument.
    /// Being data, it follows Instantiate, which points it at the copy.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public Object argument;

        internal void Invoke(object dynamicArg, bool hasDynamic)
        {
            if (target == null) return;
            foreach (var m in target.GetType().GetMethods())
            {
                if (m.Name != methodName) continue;
                var ps = m.GetParameters();
                if (ps.Length == 0) { m.Invoke(target, null); return; }
                if (ps.Length == 1 && argument != null && ps[0].ParameterType.IsInstanceOfType(argument)) { m.Invoke(target, new object[] { argument }); return; }
                if (ps.Length == 1 && hasDynamic && argument == null) { m.Invoke(target, new[] { dynamicArg }); return; }
            }
            Debug.LogError("Method " + methodName + " not found on " + target.name);
        }
    }

    [Serializable]
    public class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary>Host side: wires a call as the scene's inspector does.</summary>
        public void AddPersistentListener(Object target, string methodName, Object argument = null)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<Action> m_Calls = new List<Action>();
        public void AddListener(Action call) { (m_Calls ?? (m_Calls = new List<Action>())).Add(call); }
        public void RemoveAllListeners() { m_Calls?.Clear(); }

        public void Invoke()
        {
            foreach (var p in persistentCalls.ToArray()) p.Invoke(null, false);
            if (m_Calls != null) foreach (var c in m_Calls.ToArray()) c();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<Action<T0>> m_Calls = new List<Action<T0>>();
        public void AddListener(Action<T0> call) { (m_Calls ?? (m_Calls = new List<Action<T0>>())).Add(call); }
        public void RemoveAllListeners() { m_Calls?.Clear(); }

        public void Invoke(T0 arg)
        {
            foreach (var p in persistentCalls.ToArray()) p.Invoke(arg, true);
            if (m_Calls != null) foreach (var c in m_Calls.ToArray()) c(arg);
        }
    }
}

namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
        Color m_Color = Color.white;

        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public float GetAlpha() { return m_Color.a; }
        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : UIBehaviour
    {
        static readonly List<Graphic> s_Fading = new List<Graphic>();

        public Color color = Color.white;
        public Material material;
        [NonSerialized] Color m_FadeFrom, m_FadeTo;
        [NonSerialized] float m_FadeTime, m_FadeDuration;
        [NonSerialized] bool m_FadeUnscaled;

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFade(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFade(new Color(1, 1, 1, alpha), duration, ignoreTimeScale, true, false);
        }

        /// <summary>Moves the canvas renderer's colour to the target over the duration; at once when
        /// the duration is zero or the object is inactive, as Unity's tween runner does.</summary>
        void CrossFade(Color target, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var from = canvasRenderer.GetColor();
            if (!useRGB) target = new Color(from.r, from.g, from.b, target.a);
            if (!useAlpha) target.a = from.a;
            m_FadeFrom = from;
            m_FadeTo = target;
            m_FadeTime = 0;
            m_FadeDuration = duration;
            m_FadeUnscaled = ignoreTimeScale;
            if (duration <= 0 || !gameObject.activeInHierarchy)
            {
                canvasRenderer.SetColor(target);
                s_Fading.Remove(this);
                return;
            }
            if (!s_Fading.Contains(this)) s_Fading.Add(this);
        }

        internal static void StepFades()
        {
            foreach (var g in s_Fading.ToArray())
            {
                if (g.m_Destroyed || !g.gameObject.activeInHierarchy) { s_Fading.Remove(g); continue; }
                g.m_FadeTime += g.m_FadeUnscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                float t = Mathf.Clamp01(g.m_FadeTime / g.m_FadeDuration);
                g.canvasRenderer.SetColor(Color.Lerp(g.m_FadeFrom, g.m_FadeTo, t));
                if (t >= 1) s_Fading.Remove(g);
            }
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        /// <summary>
        /// A plain field, so values outside 0 to 1 are kept as set; Unity's fillAmount property
        /// clamps them to that range.
        /// </summary>
        public float fillAmount = 1;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        /// <summary>
        /// A plain field, so null is kept as given; Unity's text property stores an empty string
        /// when given null or empty text.
        /// </summary>
        public string text = "";
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white,
                    highlightedColor = new Color(0.96f, 0.96f, 0.96f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f),
                    selectedColor = new Color(0.96f, 0.96f, 0.96f),
                    disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
                    colorMultiplier = 1,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;

        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        static readonly List<Selectable> s_Selectables = new List<Selectable>();

        public Navigation navigation = Navigation.defaultNavigation;
        public Transition transition = Transition.ColorTint;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic;
        [SerializeField] bool m_Interactable = true;
        [NonSerialized] bool m_HasSelection, m_PointerInside, m_PointerDown;

        /// <summary>Every selectable that is enabled on an active object.</summary>
        public static List<Selectable> allSelectables { get { return s_Selectables.FindAll(s => s.isActiveAndEnabled); } }

        internal static void ResetAll() { s_Selectables.Clear(); }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSelectionStateChanged(false);
            }
        }

        /// <summary>
        /// Only the flag counts here; Unity also returns false when an enclosing CanvasGroup has
        /// interactable off, so groups never disable selectables in this stub.
        /// </summary>
        public bool IsInteractable() { return m_Interactable; }

        protected virtual void Awake()
        {
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
        }

        protected virtual void OnEnable()
        {
            s_Selectables.Add(this);
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) m_HasSelection = true;
            OnSelectionStateChanged(true);
        }

        protected virtual void OnDisable()
        {
            s_Selectables.Remove(this);
            m_HasSelection = m_PointerDown = m_PointerInside = false;
            // Unity clears the tint to white at once on disable; here the tint of the reset state
            // is applied instead (normalColor times colorMultiplier, or disabledColor when not
            // interactable), and only while the object is still active.
            OnSelectionStateChanged(true);
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (m_PointerDown) return SelectionState.Pressed;
                if (m_HasSelection) return SelectionState.Selected;
                if (m_PointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        void OnSelectionStateChanged(bool instant) { DoStateTransition(currentSelectionState, instant); }

        /// <summary>Tints the target graphic with the colour of the state.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // Only ColorTint has an effect here; Unity's SpriteSwap changes the target Image's
            // sprite and its Animation sets a trigger on the Animator, while this stub leaves both
            // untouched.
            if (!gameObject.activeInHierarchy || transition != Transition.ColorTint || targetGraphic == null) return;
            Color tint;
            switch (state)
            {
                case SelectionState.Highlighted: tint = colors.highlightedColor; break;
                case SelectionState.Pressed: tint = colors.pressedColor; break;
                case SelectionState.Selected: tint = colors.selectedColor; break;
                case SelectionState.Disabled: tint = colors.disabledColor; break;
                default: tint = colors.normalColor; break;
            }
            targetGraphic.CrossFadeColor(tint * colors.colorMultiplier, instant ? 0 : colors.fadeDuration, true, true);
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        /// <summary>The nearest interactable selectable in the direction, by Unity's automatic rule.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            // Distances run between transform positions; Unity starts from the point on this
            // RectTransform's edge facing the direction and aims at the centre of each candidate's
            // rect, so sizes and pivots can change which control wins there.
            Vector3 pos = transform.position;
            float best = float.NegativeInfinity;
            Selectable found = null;
            foreach (var s in s_Selectables)
            {
                if (s == this || !s.isActiveAndEnabled || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                Vector3 to = s.transform.position - pos;
                float dot = Vector3.Dot(dir, to);
                if (dot <= 0) continue;
                float score = dot / to.sqrMagnitude;
                if (score > best) { best = score; found = s; }
            }
            return found;
        }

        Selectable Next(MoveDirection dir)
        {
            var nav = navigation;
            if (nav.mode == Navigation.Mode.Explicit)
            {
                switch (dir)
                {
                    case MoveDirection.Up: return nav.selectOnUp;
                    case MoveDirection.Down: return nav.selectOnDown;
                    case MoveDirection.Left: return nav.selectOnLeft;
                    case MoveDirection.Right: return nav.selectOnRight;
                }
                return null;
            }
            bool horizontal = dir == MoveDirection.Left || dir == MoveDirection.Right;
            if (nav.mode == Navigation.Mode.None || (nav.mode == Navigation.Mode.Horizontal && !horizontal)
                || (nav.mode == Navigation.Mode.Vertical && horizontal)) return null;
            switch (dir)
            {
                case MoveDirection.Up: return FindSelectable(transform.rotation * Vector3.up);
                case MoveDirection.Down: return FindSelectable(transform.rotation * Vector3.down);
                case MoveDirection.Left: return FindSelectable(transform.rotation * Vector3.left);
                case MoveDirection.Right: return FindSelectable(transform.rotation * Vector3.right);
            }
            return null;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            var next = Next(eventData.moveDir);
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
                eventData.Use();
            }
        }

        public virtual void OnSelect(BaseEventData eventData) { m_HasSelection = true; OnSelectionStateChanged(false); }
        public virtual void OnDeselect(BaseEventData eventData) { m_HasSelection = false; OnSelectionStateChanged(false); }
        /// <summary>
        /// Any mouse button counts here, and nothing becomes selected; Unity's OnPointerDown and
        /// OnPointerUp act only on the left button, and a press also makes an interactable,
        /// navigable selectable the current selection.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { m_PointerDown = true; OnSelectionStateChanged(false); }
        public virtual void OnPointerUp(PointerEventData eventData) { m_PointerDown = false; OnSelectionStateChanged(false); }
        public virtual void OnPointerEnter(PointerEventData eventData) { m_PointerInside = true; OnSelectionStateChanged(false); }
        public virtual void OnPointerExit(PointerEventData eventData) { m_PointerInside = false; OnSelectionStateChanged(false); }

        /// <summary>Shows the pressed state for a moment, as a submit does.</summary>
        protected void FlashPressed()
        {
            // Unity's Button holds the pressed tint for fadeDuration on unscaled time before
            // fading back; here both fades start in the same call, so the second starts from the
            // unchanged colour and the pressed tint is not reached.
            DoStateTransition(SelectionState.Pressed, false);
            DoStateTransition(currentSelectionState, false);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
            if (IsActive() && IsInteractable()) FlashPressed();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        void InternalToggle()
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        /// <summary>
        /// Plain fields: changing minValue, maxValue or wholeNumbers leaves the current value as it
        /// is and sends no event, whereas Unity's properties re-clamp the value at once.
        /// </summary>
        public float minValue = 0;
        public float maxValue = 1;
        public bool wholeNumbers;
        [SerializeField] float m_Value;

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(minValue, maxValue) ? 0 : (m_Value - minValue) / (maxValue - minValue); }
            set { this.value = minValue + (maxValue - minValue) * value; }
        }

        float Step { get { return wholeNumbers ? 1 : (maxValue - minValue) * 0.1f; } }

        /// <summary>Left and right change the value; up and down move the selection.</summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            // Left and right always change the value here; Unity does so only for a horizontal
            // slider with nothing to select on that side, and changes a vertical slider on up and
            // down instead.
            if (eventData.moveDir == MoveDirection.Left) value -= Step;
            else if (eventData.moveDir == MoveDirection.Right) value += Step;
            else { base.OnMove(eventData); return; }
            eventData.Use();
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        public ScrollEvent onValueChanged = new ScrollEvent();
        [SerializeField] float m_Value;

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        /// <summary>
        /// Plain fields: setting either position moves no content and sends no event, unlike
        /// Unity's ScrollRect, whose normalized position properties move the content.
        /// </summary>
        public float horizontalNormalizedPosition;
        public float verticalNormalizedPosition = 1;
    }

    /// <summary>A drop-down: Submit opens its list, up and down pick an option, Submit takes it and
    /// Cancel closes the list unchanged.</summary>
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;

            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        public Text captionText;
        [SerializeField] int m_Value;
        [NonSerialized] int m_Highlight = -1;

        public bool expanded { get { return m_Highlight >= 0; } }
        public int highlighted { get { return m_Highlight; } }

        public int value
        {
            get { return m_Value; }
            set
            {
                int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (v == m_Value) return;
                m_Value = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)].text : "";
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> list)
        {
            options.AddRange(list);
            RefreshShownValue();
        }

        public void AddOptions(List<string> list)
        {
            foreach (var s in list) options.Add(new OptionData(s));
            RefreshShownValue();
        }

        void Toggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            if (expanded)
            {
                int picked = m_Highlight;
                m_Highlight = -1;
                value = picked;
            }
            else m_Highlight = m_Value;
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Toggle(); }
        public virtual void OnSubmit(BaseEventData eventData) { Toggle(); }

        public virtual void OnCancel(BaseEventData eventData)
        {
            if (expanded) { m_Highlight = -1; eventData.Use(); }
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!expanded) { base.OnMove(eventData); return; }
            if (eventData.moveDir == MoveDirection.Down) m_Highlight = Mathf.Min(m_Highlight + 1, options.Count - 1);
            else if (eventData.moveDir == MoveDirection.Up) m_Highlight = Mathf.Max(m_Highlight - 1, 0);
            eventData.Use();
        }
    }
}
