/*
 * Runs the UI event system for mouse, keyboard and controller together, reading navigation buttons
 * and axes through InputManager.Instance. Each frame UpdateModule tracks the mouse position.
 * Process then sends an update-selected event, a move event and submit/cancel events, each only
 * when the earlier ones did not mark their event used. Mouse press, move, drag and scroll events
 * follow, and finally a navigable Selectable is picked if nothing active is selected.
 * InventoryMenu also reads GetRawMoveVector through the static Instance.
 */
using System;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// A BaseInputModule designed for mouse / keyboard / controller input.
    /// </summary>
    /// <remarks>
    /// Input module for working with, mouse, keyboard, or controller.
    /// Custome InputManager script.
    /// </remarks>
    [AddComponentMenu("Event/Custom Input Module")]
    public class CustomInputModule : PointerInputModule
    {
        // Mode is now redundant as InputMode was preventing mouse/keyboard being used at the same time...so removed.
        [Obsolete("Mode is no longer needed on input module as it handles both mouse and keyboard simultaneously.", false)]
        public enum InputMode
        {
            Mouse,
            Buttons
        }

        [Obsolete("Mode is no longer needed on input module as it handles both mouse and keyboard simultaneously.", false)]
        public InputMode inputMode
        {
            get { return InputMode.Mouse; }
        }

        /// <summary>
        /// Time and direction of the last move event sent, and how many moves in a similar
        /// direction have been sent in a row. SendMoveEventToSelectedObject uses them to space out
        /// repeats.
        /// </summary>
        private float m_PrevActionTime;
        private Vector2 m_LastMoveVector;
        private int m_ConsecutiveMoveCount;

        /// <summary>
        /// Mouse position this frame and last frame, updated in UpdateModule. Any difference
        /// between them counts as activity in ShouldActivateModule.
        /// </summary>
        private Vector2 m_LastMousePosition;
        private Vector2 m_MousePosition;

        /// <summary>
        /// Several axis names may be listed; GetRawMoveVector sums their values.
        /// </summary>
        public string[] m_HorizontalAxis = { "Horizontal" };
        public string[] m_VerticalAxis = { "Vertical" };
        public string m_SubmitButton = "Submit";
        public string m_CancelButton = "Cancel";

        [SerializeField]
        private float m_InputActionsPerSecond = 10f;

        [SerializeField]
        private float m_RepeatDelay = 0.5f;

        /// <summary>
        /// When set, IsModuleSupported is true, and ShouldActivateModule is true once the base
        /// check passes, whatever the input.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_AllowActivationOnMobileDevice")]
        private bool m_ForceModuleActive;

        [Obsolete("allowActivationOnMobileDevice has been deprecated. Use forceModuleActive instead (UnityUpgradable) -> forceModuleActive")]
        public bool allowActivationOnMobileDevice
        {
            get { return m_ForceModuleActive; }
            set { m_ForceModuleActive = value; }
        }

        public bool forceModuleActive
        {
            get { return m_ForceModuleActive; }
            set { m_ForceModuleActive = value; }
        }

        public float inputActionsPerSecond
        {
            get { return m_InputActionsPerSecond; }
            set { m_InputActionsPerSecond = value; }
        }

        public float repeatDelay
        {
            get { return m_RepeatDelay; }
            set { m_RepeatDelay = value; }
        }

        protected CustomInputModule()
        {
            // Instance points at the most recently constructed module.
            CustomInputModule.Instance = this;
        }

        public static CustomInputModule Instance { get; private set; }

        public override void UpdateModule()
        {
            m_LastMousePosition = m_MousePosition;
            m_MousePosition = Input.mousePosition;
        }

        public override bool IsModuleSupported()
        {
            // Check for mouse presence instead of whether touch is supported,
            // as you can connect mouse to a tablet either when using USB OTG or via adb port forwarding.
            return m_ForceModuleActive || Input.mousePresent;
        }

        public override bool ShouldActivateModule()
        {
            if (!base.ShouldActivateModule())
                return false;

            // Any activity activates the module: forced mode, a submit or cancel press, a non-zero
            // move, mouse movement or a left click.
            var shouldActivate = m_ForceModuleActive;
            shouldActivate |= InputManager.Instance.GetInputDown(m_SubmitButton);
            shouldActivate |= InputManager.Instance.GetInputDown(m_CancelButton);
            shouldActivate |= !Mathf.Approximately(GetRawMoveVector().x, 0f);
            shouldActivate |= !Mathf.Approximately(GetRawMoveVector().y, 0f);
            shouldActivate |= (m_MousePosition - m_LastMousePosition).sqrMagnitude > 0f;
            shouldActivate |= Input.GetMouseButtonDown(0);
            return shouldActivate;
        }

        public override void ActivateModule()
        {
            base.ActivateModule();
            m_MousePosition = Input.mousePosition;
            m_LastMousePosition = Input.mousePosition;

            // The initial selection falls back from the current one to the event system's first
            // selected object, then to the first Selectable. It may stay null when there are none.
            var toSelect = eventSystem.currentSelectedGameObject;
            if (toSelect == null)
                toSelect = eventSystem.firstSelectedGameObject;
            if (toSelect == null && Selectable.allSelectables.Count > 0)
                toSelect = Selectable.allSelectables[0].gameObject;

            eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            // The selection is cleared when the event system switches away from this module.
            ClearSelection();
        }

        /// <summary>
        /// See BaseInputModule.
        /// </summary>
        public override void Process()
        {
            bool usedEvent = SendUpdateEventToSelectedObject();

            if (eventSystem.sendNavigationEvents)
            {
                if (!usedEvent)
                    usedEvent |= SendMoveEventToSelectedObject();

                if (!usedEvent)
                    SendSubmitEventToSelectedObject();
            }

            // Process mouse events first to determine if we have control
            ProcessMouseEvent();

            var selectedGameObject = eventSystem.currentSelectedGameObject;
            if (Selectable.allSelectables.Count > 0)
            {
                // When nothing is selected or the selection has become inactive, the first
                // Selectable whose navigation is not None is picked, so keys and controllers
                // always have a target. If none qualifies, the old value is set again.
                if (selectedGameObject == null || !selectedGameObject.activeInHierarchy)
                {
                    // Look for interactable
                    foreach (var s in Selectable.allSelectables)
                    {
                        // Only force newly selected object if in navigation mode.
                        if (s.navigation.mode != Navigation.Mode.None)
                        {
                            selectedGameObject = s.gameObject;
                            break;
                        }
                    }
                }
            }
            eventSystem.SetSelectedGameObject(selectedGameObject, GetBaseEventData());
        }

        /// <summary>
        /// Process submit keys.
        /// </summary>
        protected bool SendSubmitEventToSelectedObject()
        {
            if (eventSystem.currentSelectedGameObject == null)
                return false;

            var data = GetBaseEventData();
            // Submit and cancel can both fire in one frame, and the result reports whether either
            // handler used the shared event data.
            if (InputManager.Instance.GetInputDown(m_SubmitButton))
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);

            if (InputManager.Instance.GetInputDown(m_CancelButton))
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
            return data.used;
        }

        public Vector2 GetRawMoveVector()
        {
            // Axis values are summed per direction. On the frame a direction button goes down, a
            // sum beyond ±0.1 snaps to ±1. The result is normalized, so a diagonal press of (1, 1)
            // gives about (0.71, 0.71), and no input stays (0, 0).
            Vector2 move = Vector2.zero;
            
            foreach (var h in m_HorizontalAxis)
                move.x += InputManager.Instance.GetAxis(h);
            
            foreach (var v in m_VerticalAxis)
                move.y += InputManager.Instance.GetAxis(v);
            if (IsInputDown(m_HorizontalAxis))
            {
                if (move.x < -0.1f)
                    move.x = -1f;
                else if (move.x > 0.1f)
                    move.x = 1f;
            }
            if (IsInputDown(m_VerticalAxis))
            {
                if (move.y < -0.1f)
                    move.y = -1f;
                else if (move.y > 0.1f)
                    move.y = 1f;
            }
            return move.normalized;
        }

        /// <summary>
        /// True when any of the listed names reports a press this frame through InputManager.
        /// </summary>
        public bool IsInputDown(string[] inputs)
        {
            foreach (var i in inputs)
            {
                if (InputManager.Instance.GetInputDown(i))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Process keyboard events.
        /// </summary>
        protected bool SendMoveEventToSelectedObject()
        {
            float time = Time.unscaledTime;

            Vector2 movement = GetRawMoveVector();
            // Releasing every direction resets the consecutive count, so the next press starts
            // with the long repeat delay again.
            if (Mathf.Approximately(movement.x, 0f) && Mathf.Approximately(movement.y, 0f))
            {
                m_ConsecutiveMoveCount = 0;
                return false;
            }

            // If user pressed key again, always allow event
            bool allow = IsInputDown(m_HorizontalAxis) || IsInputDown(m_VerticalAxis);
            // A positive dot product means the new direction is within 90 degrees of the last one.
            bool similarDir = (Vector2.Dot(movement, m_LastMoveVector) > 0);
            if (!allow)
            {
                // Otherwise, user held down key or axis.
                // If direction didn't change at least 90 degrees, wait for delay before allowing consequtive event.
                if (similarDir && m_ConsecutiveMoveCount == 1)
                    allow = (time > m_PrevActionTime + m_RepeatDelay);
                // If direction changed at least 90 degree, or we already had the delay, repeat at repeat rate.
                else
                    allow = (time > m_PrevActionTime + 1f / m_InputActionsPerSecond);
            }
            // With the defaults, holding right sends a move on the press, the next one after 0.5
            // s, then one every 0.1 s.
            if (!allow)
                return false;

            // The selection sound plays only when some Selectable exists, at the player position
            // or at a fixed point when there is no player.
            if (Selectable.allSelectables.Count > 0)
                AudioManager.Instance.PlaySound("SelectionChange", PlayerMovement.Instance != null? PlayerMovement.Instance.transform.position: new Vector3(0, 1, -9), 1.0f, 1.0f);
            
            // 0.6 is the dead zone Unity's axis event data uses to turn the vector into a move
            // direction.
            var axisEventData = GetAxisEventData(movement.x, movement.y, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEventData, ExecuteEvents.moveHandler);

            // A turn of 90 degrees or more restarts the count at 1, so after the turn a held
            // direction waits the repeat delay again.
            if (!similarDir)
                m_ConsecutiveMoveCount = 0;
            m_ConsecutiveMoveCount++;

            m_PrevActionTime = time;
            m_LastMoveVector = movement;

            return axisEventData.used;
        }

        protected void ProcessMouseEvent()
        {
            ProcessMouseEvent(0);
        }

        protected void ProcessMouseEvent(int id)
        {
            // Only the left button gets move handling; right and middle get press and drag only.
            // Scroll goes to the scroll handler above the object under the left button's raycast.
            var mouseData = GetMousePointerEventData(id);
            var pressed = mouseData.GetButtonState(PointerEventData.InputButton.Left).eventData;

            // Process the first mouse button fully
            ProcessMousePress(pressed);
            ProcessMove(pressed.buttonData);
            ProcessDrag(pressed.buttonData);

            // Now process right / middle clicks
            ProcessMousePress(mouseData.GetButtonState(PointerEventData.InputButton.Right).eventData);
            ProcessDrag(mouseData.GetButtonState(PointerEventData.InputButton.Right).eventData.buttonData);
            ProcessMousePress(mouseData.GetButtonState(PointerEventData.InputButton.Middle).eventData);
            ProcessDrag(mouseData.GetButtonState(PointerEventData.InputButton.Middle).eventData.buttonData);

            if (!Mathf.Approximately(pressed.buttonData.scrollDelta.sqrMagnitude, 0.0f))
            {
                var scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(pressed.buttonData.pointerCurrentRaycast.gameObject);
                ExecuteEvents.ExecuteHierarchy(scrollHandler, pressed.buttonData, ExecuteEvents.scrollHandler);
            }
        }

        protected bool SendUpdateEventToSelectedObject()
        {
            // The selected object gets this event every frame, and if it marks the event used,
            // this frame's navigation and submit are skipped.
            if (eventSystem.currentSelectedGameObject == null)
                return false;

            var data = GetBaseEventData();
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
            return data.used;
        }

        /// <summary>
        /// Process the current mouse press.
        /// </summary>
        protected void ProcessMousePress(MouseButtonEventData data)
        {
            var pointerEvent = data.buttonData;
            // Object hit by this frame's raycast, which can be null over empty space.
            var currentOverGo = pointerEvent.pointerCurrentRaycast.gameObject;

            // PointerDown notification
            if (data.PressedThisFrame())
            {
                pointerEvent.eligibleForClick = true;
                pointerEvent.delta = Vector2.zero;
                pointerEvent.dragging = false;
                pointerEvent.useDragThreshold = true;
                pointerEvent.pressPosition = pointerEvent.position;
                pointerEvent.pointerPressRaycast = pointerEvent.pointerCurrentRaycast;

                // The press goes to the first object up the hierarchy that handles pointer down,
                // or else to the one that would handle a click.
                var newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.pointerDownHandler);

                if (newPressed == null)
                    newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

                float time = Time.unscaledTime;

                // A press on the same handler within 0.3 s of the last one counts as a repeat
                // click, so clickCount goes 1, 2, 3. A slower press or a different handler resets
                // it to 1.
                if (newPressed == pointerEvent.lastPress)
                {
                    var diffTime = time - pointerEvent.clickTime;
                    if (diffTime < 0.3f)
                        ++pointerEvent.clickCount;
                    else
                        pointerEvent.clickCount = 1;

                    pointerEvent.clickTime = time;
                }
                else
                {
                    pointerEvent.clickCount = 1;
                }

                pointerEvent.pointerPress = newPressed;
                pointerEvent.rawPointerPress = currentOverGo;

                pointerEvent.clickTime = time;

                // Save the drag handler as well
                pointerEvent.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);

                // initializePotentialDrag lets the drag handler prepare before any drag starts.
                if (pointerEvent.pointerDrag != null)
                    ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.initializePotentialDrag);
            }

            // PointerUp notification
            if (data.ReleasedThisFrame())
            {
                // Pointer up goes to the pressed object even if the pointer has left it.
                ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);

                // see if we mouse up on the same element that we clicked on...
                var pointerUpHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

                // PointerClick and Drop events
                if (pointerEvent.pointerPress == pointerUpHandler && pointerEvent.eligibleForClick)
                {
                    ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerClickHandler);
                }
                else if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
                {
                    ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.dropHandler);
                }

                pointerEvent.eligibleForClick = false;
                pointerEvent.pointerPress = null;
                pointerEvent.rawPointerPress = null;

                if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
                    ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.endDragHandler);

                pointerEvent.dragging = false;
                pointerEvent.pointerDrag = null;

                // When the pointer is now over a different object, hover is refreshed by exiting
                // everything and then entering the current object.
                if (currentOverGo != pointerEvent.pointerEnter)
                {
                    HandlePointerExitAndEnter(pointerEvent, null);
                    HandlePointerExitAndEnter(pointerEvent, currentOverGo);
                }
            }
        }
    }
}
