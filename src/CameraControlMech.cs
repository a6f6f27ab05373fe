/*
 * Camera mode that recentres on the player character's position on every Simulate call and starts
 * a drag-rotate coroutine on the middle mouse button. The pitch limits are read from game config
 * once, in the constructor. It has no key or edge panning.
 */
using UnityEngine;

namespace RalsaNo
{
    public class CameraControlMech : CameraControlMode
    {
        protected const int rotateMouseButton = 2;
        protected float minAngle;
        protected float maxAngle;
        public CameraControlMech(CameraScript cameraScript) : base(cameraScript)
        {
            minAngle = GameConfig.Config.GetValue<float>("display.camera.min-angle");
            maxAngle = GameConfig.Config.GetValue<float>("display.camera.max-angle");
        }

        public override void Simulate(float deltaTime, float unscaledTime)
        {
            base.Simulate(deltaTime, unscaledTime);
            //Follow Player
            cameraScript.PositionCamera(PlayerCharacterScript.Instance.transform.position, true);
            //Drag Rotate
            if (InputManager.IsRotateStarted(rotateMouseButton))
                cameraScript.StartCoroutine(DragRotateCoroutine(rotateMouseButton, minAngle, maxAngle));
        }
    }
}
