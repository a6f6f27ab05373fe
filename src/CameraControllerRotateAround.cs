/*
 * Orbits the camera around a point on the ground plane at a fixed rate for a set duration. It
 * rotates both the camera's position offset and its facing by the same yaw, so the camera keeps
 * looking the same way relative to the centre. Simulate does nothing here; ExecuteRotateAround
 * does the per-step work and sets IsFinished once the duration runs out.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class RotateAroundData {
		/// <summary>
		/// Mapped to the XZ plane as (x, 0, y); the height of the camera offset is kept by the
		/// Y-axis rotation.
		/// </summary>
		public Vector2 center;
		public float rotateTime;
		public float duration;
		public float direction = 1;
	}

	public class CameraControllerRotateAround : CameraControlMode
	{
        private RotateAroundData data;

        public bool IsFinished { get; protected set; }
        private float remainingRotateTime;

		public CameraControllerRotateAround(CameraScript cameraScript, RotateAroundData data) : base(cameraScript)
		{
			this.data = data;
			IsFinished = false;
			remainingRotateTime = data.duration;
        }

		public override void Simulate(float deltaTime, float unscaledTime)
        {
        }

        protected void ExecuteRotateAround(RotateAroundData rotateAroundData, float deltaTime)
        {
            if (IsFinished) {
                return;
            }
            
            // Example: rotateTime 10 s, deltaTime 0.02 and direction 1 give 360/10*0.02 = 0.72
            // degrees this step; direction -1 turns the other way.
            float deltaAngle = 360 / rotateAroundData.rotateTime * deltaTime * rotateAroundData.direction;
            Vector3 point = new Vector3(rotateAroundData.center.x, 0, rotateAroundData.center.y);
            Vector3 direction = cameraTransform.position - point;
            
            Quaternion rotation = Quaternion.Euler(0, deltaAngle, 0);

            Vector3 newDirection = rotation * direction;

            cameraTransform.position = point + newDirection;
            cameraTransform.forward = rotation * cameraTransform.forward;
            
            remainingRotateTime -= deltaTime;
            if (remainingRotateTime <= 0) {
                IsFinished = true;
            }
            cameraScript.SetPositionAndZoomFromTransform(); // to save the new position
            cameraScript.PositionCamera(cameraScript.GroundPosition, false);
        }
    }

}
