/*
 * Base class for input modes. ActivateMode registers the Esc and right-click handlers, sets the
 * cursor and shows an optional context hint. DeactivateMode undoes these steps and calls the
 * caller's callback. Simulate is called each frame and turns left-button state into DragStarted,
 * DragMoved, DragEnded or MouseMovedNoDrag calls, which subclasses override. It also turns a right
 * press and release into RightMouseClicked, which by default leaves the mode.
 */
using System;
using UnityEngine;
using Infrastructure;
using System.Collections.Generic;

namespace RalsaNo
{
    /// <summary>
    /// Base class for controlling the input modes
    /// </summary>
    public abstract class InputModeSystem
    {
        /// <summary>
        /// Raised only when an onModeDeactivated callback was supplied, and right after that
        /// callback runs.
        /// </summary>
        public event Action onExitMode;
        /// <summary>
        /// True if the mode is currently active
        /// </summary>
        protected bool active;

        protected InputManager inputManager;
        protected Action onModeDeactivated;

        protected WorldPosition lastMousePosition;
        /// <summary>
        /// Null when no drag is in progress. Simulate treats a non-null value as an active drag.
        /// </summary>
        protected WorldPosition dragStartWorldPosition;

        /// <summary>
        /// Remembered so the same hint window can be hidden on reactivation or deactivation.
        /// </summary>
        protected string shownContextHint = null;

        protected bool rightMouseDown = false;
        protected float rightMouseDownRealTime = 0;
        /// <summary>
        /// Read from GameConfig in the constructor and used only to tell a right click from a
        /// camera drag.
        /// </summary>
        private float minDragTime = 0;
        private float maxClickDistance = 0;
        protected Vector3 rightMouseDownStartPos = Vector3.zero;

        public bool IsActive { get { return active; } }

        public virtual bool HideStrategicMode { get; set; }
        public virtual string DefaultCursor
        {
            get
            {
                return "cursor-generic";
            }
        }

        public InputModeSystem(InputManager inputManager)
        {
            this.inputManager = inputManager;

            // Register and Unregister both read this flag to decide whether ManagementModeSystem
            // is told the mode was entered or left.
            HideStrategicMode = true;

            minDragTime = GameConfig.Config.GetValue<float>("config.input.min-drag-time");
            maxClickDistance = GameConfig.Config.GetValue<float>("config.input.max-click-distance");
        }

        /// <summary>
        /// Called when the mode is activated.
        /// </summary>
        /// <param name="onModeDeactivated">Callback to be invoked when the mode is no longer active</param>
        public virtual void ActivateMode(Action onModeDeactivated)
        {
            this.onModeDeactivated = onModeDeactivated;
            Register();
            SystemsManager.Instance.CursorManager.SetCursor(DefaultCursor);
            active = true;
            dragStartWorldPosition = null;
            lastMousePosition = null;

            if (!string.IsNullOrEmpty(ContextHintsText))
            {
                // A hint left from an earlier activation is hidden first, so only one hint window
                // is shown.
                if (shownContextHint != null)
                {
                    SystemsManager.Instance.PanelManager.HideContextHintsWindow(shownContextHint);
                }

                //Dragging may create a huge amount of gameobjects. Because the ordering of the Create/Destroy calls can be unexpected,
                //we want to ensure that the hint panels are on top of them. So increasing the order in layer.
                shownContextHint = ContextHintsText;
                SystemsManager.Instance.PanelManager.ShowContextHintsWindow(shownContextHint, 100);
            }
        }

        public virtual void EscClicked()
        {
            // Clearing this flag marks the Esc press as consumed by this mode.
            SystemsManager.Instance.EscClickedAndNotHandled = false;
            DeactivateMode();
        }

        public virtual void DeactivateMode()
        {
            // A second deactivation is logged and ignored, so Unregister and the callbacks run
            // once per activation.
            if (!active)
            {
                Debug.LogException(new LoggedException($"Deactivating inactive input mode {GetType().Name}"));
                return;
            }

            active = false;
            Unregister();

            if (shownContextHint != null)
            {
                SystemsManager.Instance.PanelManager.HideContextHintsWindow(shownContextHint);
            }

            if (onModeDeactivated != null)
            {
                onModeDeactivated();
                onExitMode?.Invoke();
            }
        }

        public virtual void Simulate(float deltaTime, float unscaledTime)
        {
            // Only the right press is registered, so the release is found by polling here.
            if (rightMouseDown && !InputManager.Instance.IsMouseHeld(MouseId.Right))
            {
                rightMouseDown = false;
                if (CameraScript.Instance.CurrentlyFreeCamera)
                {
                    float dist = (rightMouseDownStartPos - Input.mousePosition).magnitude;
                    // In free camera mode a right drag moves the camera, so a release counts as a
                    // click only in two cases. Either the pointer moved at most minDragDistance,
                    // or it was released within minDragTime after moving no more than
                    // maxClickDistance. For example, with minDragDistance 5, minDragTime 0.2 and
                    // maxClickDistance 10, a 8-pixel move released after 0.1 s still counts as a
                    // click.
                    if (dist <= CameraScript.Instance.minDragDistance || (Time.realtimeSinceStartup - rightMouseDownRealTime <= minDragTime && dist <= maxClickDistance))
                    {
                        RightMouseClicked(InputManager.Instance.GetMapMousePosition());
                    }
                }
                else
                {
                    RightMouseClicked(InputManager.Instance.GetMapMousePosition());
                }
            }

            if (!active)
            {
                return;
            }

            WorldPosition newMousePosition = inputManager.GetMapMousePosition();
            // A press starts a drag. A held button with an active drag reports a move only if the
            // position changed. A release with an active drag ends the drag and returns before any
            // hover update.
            if (inputManager.IsMouseDownStart(MouseId.Left))
            {
                DragStarted(newMousePosition);
            }
            else if (inputManager.IsMouseHeld(MouseId.Left) && dragStartWorldPosition != null)
            {
                if (lastMousePosition != newMousePosition)
                {
                    DragMoved(newMousePosition);
                }
            }
            else if (dragStartWorldPosition != null)
            {
                DragEnded();
                lastMousePosition = newMousePosition;
                return;
            }

            // Hover moves are reported only when no drag is active. In the frame a drag starts,
            // dragStartWorldPosition is already set, so this is skipped.
            if(lastMousePosition != newMousePosition && dragStartWorldPosition == null)
            {
                MouseMovedNoDrag(newMousePosition);
            }

            lastMousePosition = newMousePosition;
        }

        protected virtual void Register()
        {
            inputManager.RegisterKeyPressed(KeyId.Cancel, EscClicked);
            inputManager.RegisterMouseClick(MouseId.Right, RightMouseDown);

            if(HideStrategicMode)
            {
                ManagementModeSystem.Instance.EnterSpecificInputMode();
            }
        }

        protected virtual void Unregister()
        {
            inputManager.UnregisterKeyPressed(KeyId.Cancel, EscClicked);
            inputManager.UnregisterMouseClick(MouseId.Right, RightMouseDown);

            if (HideStrategicMode)
            {
                ManagementModeSystem.Instance.ExitSpecificInputMode();
            }
        }

        private void RightMouseDown(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position)
        {
            rightMouseDown = true;
            rightMouseDownStartPos = Input.mousePosition;
            rightMouseDownRealTime = Time.realtimeSinceStartup;
        }

        protected virtual void RightMouseClicked(WorldPosition position)
        {
            // By default a right click leaves the mode.
            DeactivateMode();
        }

        protected virtual void DragStarted(WorldPosition newMousePosition)
        {
            dragStartWorldPosition = newMousePosition;
        }

        protected virtual void DragMoved(WorldPosition newMousePosition)
        {

        }

        protected virtual void DragEnded()
        {
            dragStartWorldPosition = null;
        }

        protected virtual void MouseMovedNoDrag(WorldPosition newMousePosition)
        {

        }

        /// <summary>
        /// Override this to get dynamic context hints text
        /// </summary>
        protected virtual string ContextHintsText
        {
            get
            {
                return null;
            }
        }
    }
}
