/*
 * Free camera mode. Each Simulate call pans the camera's ground position from the movement keys or
 * from the mouse at the screen edge, with smoothed acceleration. It starts a drag-to-pan coroutine
 * when the move mouse button is pressed. It switches between centring on the city core and on the
 * player unit on the go-to-core key, and it starts a drag-rotate coroutine on the rotate button.
 * Pan speed, acceleration time and pitch limits are read from game config once, in the
 * constructor. The coroutines run on the CameraScript, so they keep going after the Simulate call
 * that started them returns.
 */
using System.Collections;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class CameraControlFree : CameraControlMode
    {
        /// <summary>
        /// Unity mouse button indices: 2 is the middle button and 1 is the right button.
        /// </summary>
        protected const int rotateMouseButton = 2;
        protected const int moveMouseButton = 1;

        protected const float keyboardPanMultiplier = 0.05f;

        protected float minAngle;
        protected float maxAngle;
        /// <summary>
        /// Lower pitch limit used instead of minAngle while the city is airborne with the takeoff
        /// view, or while the free-camera debug setting is on.
        /// </summary>
        protected const float minAngleDebug = 5f;

        private InputManager inputManager;
        /// <summary>
        /// Smoothed pan direction. Its length ramps between 0 and 1 rather than jumping.
        /// </summary>
        private Vector3 currentPanRateNormalized = Vector3.zero;

        /// <summary>
        /// panAccel is the reciprocal of the acceleration time. Example: a time of 0.25 gives 4, so
        /// panning reaches full speed after 0.25 seconds of steps.
        /// </summary>
        private float panRate, panAccel;

        /// <summary>
        /// Chooses the target of the next go-to-core press. It is reset on mode switch, so the
        /// first press always goes to the city core.
        /// </summary>
        bool lastFocusCore = false;

        public CameraControlFree(CameraScript cameraScript, InputManager inputManager) : base(cameraScript)
        {
            this.inputManager = inputManager;
            panRate = GameConfig.Config.GetValue<float>("display.camera.pan-speed");
            panAccel = 1f / GameConfig.Config.GetValue<float>("display.camera.pan-accel-time");
            minAngle = GameConfig.Config.GetValue<float>("display.camera.min-angle");
            maxAngle = GameConfig.Config.GetValue<float>("display.camera.max-angle");
        }

        public override void Simulate(float deltaTime, float unscaledTime)
        {
            base.Simulate(deltaTime, unscaledTime);
            //Pan
            Vector3 cameraMove = GetCameraMoveFromKeysAndEdge();
            // MoveTowards limits how much the direction changes per call to panAccel times the
            // step, which gives linear ease-in and ease-out. The unscaledTime argument is used as
            // the step, not deltaTime.
            currentPanRateNormalized = Vector3.MoveTowards(currentPanRateNormalized, cameraMove, panAccel * unscaledTime);
            // The displacement scales with Zoom. Example: full rate, panRate 20, step 0.02, zoom
            // 10 and multiplier 0.05 give 20×0.02×10×0.05 = 0.2 units.
            cameraScript.PositionCamera(cameraScript.GroundPosition + currentPanRateNormalized * panRate * unscaledTime * cameraScript.Zoom * keyboardPanMultiplier, false);
            //Drag Move
            if (Input.GetMouseButtonDown(moveMouseButton))
                cameraScript.StartCoroutine(DragMoveCoroutine());

            //Center on city
            if (InputManager.Instance.IsKeyDown(KeyId.GotoCore, true, false))
            {
                // When the flag is false the camera goes to the core, then the flag flips, so
                // presses alternate core, player, core.
                if (lastFocusCore)
                    cameraScript.PositionCamera(PlayerCharacter.Instance.PlayerUnit.CenterPosition);
                else
                    cameraScript.PositionCamera(GameUtils.CityCore.CenterPosition);
                lastFocusCore = !lastFocusCore;
            }

            //Drag Rotate
            if (InputManager.IsRotateStarted(rotateMouseButton))
            {
                // && binds tighter than ||, so this reads as (airborne and takeoff view) or free
                // camera.
                var isInFreeCameraTakeoffMode = TakeoffManager.IsCityInAir && SettingsWindowScript.IsTakeoffView ||
                                                DebugSettings.Instance.freeCamera;
                cameraScript.StartCoroutine(DragRotateCoroutine(rotateMouseButton,
                isInFreeCameraTakeoffMode ? minAngleDebug : minAngle, maxAngle));
            }
        }

        public override void SwitchedToMode()
        {
            base.SwitchedToMode();
            lastFocusCore = false;
        }

        private IEnumerator DragMoveCoroutine()
        {
            Vector3 dragStartPosition = Input.mousePosition;
            while (Input.GetMouseButton(moveMouseButton))
            {
                // Dragging takes over only once the mouse is more than minDragDistance from where
                // it was pressed. Squared lengths are compared to avoid a square root. Releasing
                // earlier ends the coroutine with no movement.
                if ((dragStartPosition - Input.mousePosition).sqrMagnitude > cameraScript.minDragDistance * cameraScript.minDragDistance)
                {
                    while (Input.GetMouseButton(moveMouseButton))
                    {
                        // The ground point under the cursor is sampled before and after one frame.
                        // The camera moves by the difference, so the same ground point stays under
                        // the cursor.
                        Vector3 startGroundPoint = cameraScript.GetGroundPointFromScreen(Input.mousePosition);

                        yield return null;

                        Vector3 mouseGroundPoint = cameraScript.GetGroundPointFromScreen(Input.mousePosition);
                        Vector3 moveAmount = startGroundPoint - mouseGroundPoint;
                        cameraScript.PositionCamera(cameraScript.GroundPosition + moveAmount);
                    }
                    // Ends the coroutine once the button is released after a drag.
                    yield break;
                }
                yield return null;
            }
        }

        protected Vector3 GetCameraMoveFromKeysAndEdge()
        {
            // Left wins over Right and Down wins over Up when both keys of a pair are held.
            int leftright = inputManager.IsKeyHeld(KeyId.Left) ? -1 : inputManager.IsKeyHeld(KeyId.Right) ? 1 : 0;
            int updown = inputManager.IsKeyHeld(KeyId.Down) ? -1 : inputManager.IsKeyHeld(KeyId.Up) ? 1 : 0;
            
            // Screen-edge panning is used only on an axis where no key is held.
            if (leftright == 0)
            {
                leftright = inputManager.GetMouseScreenEdgePosition(true);
            }
            
            if (updown == 0)
            {
                updown = inputManager.GetMouseScreenEdgePosition(false);
            }

            // Using the camera's tilted up vector gives a forward component. Zeroing y keeps
            // panning horizontal, and normalizing keeps diagonal panning at the same speed as
            // straight panning; a zero vector stays zero.
            var temp = cameraTransform.right * leftright + cameraTransform.up * updown;
            temp.y = 0;
            return temp.normalized;
        }

    }
}
