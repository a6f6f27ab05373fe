/*
 * Third-person camera mode that centres the camera on the player character each frame, on top of
 * the base zoom handling. It can be toggled into a free-look state. While free-look is on, a
 * coroutine hosted on the CameraScript rotates the camera from raw mouse motion every frame, with
 * no button check or dead zone, and the cursor stays hidden and locked. EndMode stops the
 * coroutine and restores the cursor.
 */
using Infrastructure;
using System.Collections;
using UnityEngine;

namespace RalsaNo
{
    public class CameraControlThird : CameraControlMode
    {
        protected const int rotateMouseButton = 2;

        /// <summary>
        /// Pitch limits are read once in the constructor from display.camera.min-angle and
        /// display.camera.max-angle.
        /// </summary>
        protected float minAngle;
        protected float maxAngle;

        /// <summary>
        /// Non-null exactly while free-look runs. StartMode and EndMode check it, so repeated calls
        /// do nothing.
        /// </summary>
        protected Coroutine activeCoroutine = null;

        public bool IsActive => activeCoroutine != null;

        public CameraControlThird(CameraScript cameraScript) : base(cameraScript)
        {
            minAngle = GameConfig.Config.GetValue<float>("display.camera.min-angle");
            maxAngle = GameConfig.Config.GetValue<float>("display.camera.max-angle");
        }

        public override void Simulate(float deltaTime, float unscaledTime)
        {
            base.Simulate(deltaTime, unscaledTime);
            // Re-centres on the player every frame, after the base zoom step.
            cameraScript.PositionCamera(PlayerCharacterScript.Instance.transform.position, true);
            Vector3 direction = cameraScript.transform.forward + cameraScript.transform.up;
            direction.y = 0;
            WorldPosition wp = WorldPosition.FromVector3(direction);
        }

        public void ToggleMode()
        {
            if (IsActive)
            {
                EndMode();
            }
            else
            {
                StartMode();
            }
        }

        public void StartMode()
        {
            if (activeCoroutine != null)
            {
                return;
            }
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
			// Started on cameraScript, so EndMode must stop it through that same object.
			activeCoroutine = cameraScript.StartCoroutine(DragRotate3rdCoroutine(minAngle, maxAngle));
		}

        public void EndMode()
        {
            if (activeCoroutine == null)
            {
                return;
            }
            cameraScript.StopCoroutine(activeCoroutine);
            activeCoroutine = null;
            Cursor.visible = true;
            SettingsWindowScript.SetMouseConfinement();
        }

		protected IEnumerator DragRotate3rdCoroutine(float minAngle, float maxAngle)
		{
			yield return null;
            

			// Loops until EndMode stops it; nothing inside the loop ends it.
			while (true)
			{
                // Movement is per frame here, not accumulated, so each frame applies only that
                // frame's mouse delta.
                Vector2 movement = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")) * cameraScript.rotateSpeed;
				Vector3 targetAngle = new Vector3(cameraTransform.eulerAngles.x - movement.y,
												cameraTransform.eulerAngles.y + movement.x,
												cameraTransform.eulerAngles.z);
				targetAngle.x = Mathf.Clamp(targetAngle.x, minAngle, maxAngle);

                cameraScript.RotatedThisFrame = targetAngle != cameraTransform.eulerAngles;

                cameraScript.SetRotation(targetAngle, false, false);
                
                yield return null;
            }
        }
    }
}
