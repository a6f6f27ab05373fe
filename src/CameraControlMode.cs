/*
 * Base behaviour for camera modes. Each frame, Simulate turns mouse-wheel or zoom-key input into a
 * multiplier on the camera script's target zoom. On F6 it also logs the current camera pose as a
 * camera-action config block. Subclasses override Simulate and call the base to keep zooming, and
 * they can start DragRotateCoroutine on a MonoBehaviour to turn held-button mouse motion into
 * clamped pitch and yaw. All state lives on the CameraScript passed in, including the zoom, the
 * rotation and the ZoomedThisFrame and RotatedThisFrame flags.
 */
using Infrastructure;
using System.Collections;
using UnityEngine;

namespace RalsaNo
{
    public class CameraControlMode
    {
        protected CameraScript cameraScript;
        protected Transform cameraTransform;

        public CameraControlMode(CameraScript cameraScript)
        {
            this.cameraScript = cameraScript;
            this.cameraTransform = cameraScript.transform;
        }

        public virtual void Simulate(float deltaTime, float unscaledTime)
        {
            // logging for setting animations
            if (Input.GetKeyDown(KeyCode.F6)) {
                MyStringBuilder stringBuilder = new MyStringBuilder();
                string tab = "\t\t\t";
                stringBuilder.AddTextNextLine(tab + "{");
                stringBuilder.AddTextNextLine(tab + "\tclass: \"ScriptActionSetCamera\"");
                stringBuilder.AddTextNextLine(tab + $"\tposition: \"{WorldPosition.FromVector3(cameraScript.GroundPosition)}\"");
                // Vector3.ToString gives "(x, y, z)", and trimming the parentheses leaves "x, y,
                // z". The block uses the same keys that CameraMoveData reads: position, angles,
                // zoom and transition-time.
                stringBuilder.AddTextNextLine(tab + $"\tangles: \"{cameraTransform.eulerAngles.ToString().Trim("()".ToCharArray())}\"");
                stringBuilder.AddTextNextLine(tab + $"\tzoom: {cameraScript.Zoom}");
                stringBuilder.AddTextNextLine(tab + "\ttransition-time: 0");
                stringBuilder.AddTextNextLine(tab + "}");
                Debug.Log(stringBuilder.ToString());
            }

            float scrollValue = Input.mouseScrollDelta.y;
            float scaleFactor = 0.25f;
            
            // Keys are only checked when the wheel reported nothing, and they give a quarter of a
            // unit wheel step per frame.
            if (scrollValue == 0) {
                if (InputManager.Instance.IsKeyHeld(KeyId.ZoomIn, true)) {
                    scrollValue = 1f * scaleFactor;
                }
                else if (InputManager.Instance.IsKeyHeld(KeyId.ZoomOut, true)) {
                    scrollValue = -1f * scaleFactor;
                }
            }

            // Cleared on every call, so the flag only reports zoom applied in the current frame.
            cameraScript.ZoomedThisFrame = false;

            // Example: zoomRate 2, delta 0.02 and scroll 1 give 1 + 2*0.02*1 = 1.04. Positive
            // scroll passes 1/1.04 ≈ 0.96, and negative scroll passes 1.04.
            float zoomDeltaMult = 1 + cameraScript.zoomRate * TimeManager.UnscaledDeltaTime * Mathf.Abs(scrollValue);

            if (!cameraScript.IsScrollZoomDisabled && scrollValue != 0)
            {
                if (scrollValue > 0)
                {
                    cameraScript.AdjustTargetZoom(1 / zoomDeltaMult);
                }
                else
                {
                    cameraScript.AdjustTargetZoom(zoomDeltaMult);
                }
                cameraScript.ZoomedThisFrame = true;
            }
        }

        public virtual void SwitchedToMode()
        {
        }
        
        protected IEnumerator DragRotateCoroutine(int mouseButton, float minAngle, float maxAngle)
        {
            // Skips the frame on which the coroutine was started before reading any input.
            yield return null;

            Vector2 movement = Vector2.zero;

            // Dead zone: mouse motion is only accumulated, not applied, until its squared length
            // reaches minRotateDistance or the button is released.
            while (InputManager.IsRotateHeld(mouseButton) && movement.sqrMagnitude < cameraScript.minRotateDistance)
            {
                movement += new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")) * cameraScript.rotateSpeed;
                yield return null;
            }
            // The cursor is hidden and locked only if the drag passed the dead zone while the
            // button is still held.
            if (InputManager.IsRotateHeld(mouseButton))
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }

            while (InputManager.IsRotateHeld(mouseButton))
            {
                // On the first pass, movement still holds the dead-zone total, so that motion is
                // applied at once; after that it is reset every frame.
                movement += new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")) * cameraScript.rotateSpeed;
                Vector3 targetAngle = new Vector3(cameraTransform.eulerAngles.x - movement.y,
                                                cameraTransform.eulerAngles.y + movement.x,
                                                cameraTransform.eulerAngles.z);
                // Only pitch is clamped to the given range; yaw is not limited.
                targetAngle.x = Mathf.Clamp(targetAngle.x, minAngle, maxAngle);
                
                cameraScript.RotatedThisFrame = targetAngle != cameraTransform.eulerAngles;

                cameraScript.SetRotation(targetAngle, false, false);
                
                movement = Vector2.zero;
                yield return null;
            }
            // Runs whether or not the dead zone was passed, restoring the cursor and clearing the
            // rotation flag.
            Cursor.visible = true;
            SettingsWindowScript.SetMouseConfinement();
            cameraScript.RotatedThisFrame = false;
        }
    }
}
