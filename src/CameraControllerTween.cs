/*
 * Plays a scripted camera move from a start to an end position, rotation and zoom. The constructor
 * only creates the TweenCoroutine iterator. Each Simulate call advances it one step with MoveNext
 * rather than through Unity's coroutine scheduler, and IsFinished is set on the call where it
 * ends. While running, the tween registers its type in cameraLockingObjects, and EndTween snaps to
 * the end values and removes that entry.
 */
using Infrastructure;
using System.Collections;
using UnityEngine;

namespace RalsaNo
{
	public class CameraControllerTween : CameraControlMode
	{
        private TweenData data;
        protected IEnumerator ongoingTween;

        public bool IsFinished { get; protected set; }

		public CameraControllerTween(CameraScript cameraScript, TweenData data) : base(cameraScript)
		{
			this.data = data;
			IsFinished = false;
            ongoingTween = TweenCoroutine();
        }

		public override void Simulate(float deltaTime, float unscaledTime)
        {
            if (IsFinished)
            {
                return;
            }
            // MoveNext returns false on the same call in which the iterator runs EndTween or
            // reaches yield break.
            if (!ongoingTween.MoveNext())
            {
                IsFinished = true;
            }
        }

        public void EndTween() {
            if (data.tweenPosition)
            {
                cameraScript.PositionCamera(data.endGroundPos, true);
            }
            cameraScript.SetRotation(data.endRotation, true, true);
            cameraScript.SetZoom(data.endZoom, true, true);
            cameraScript.cameraLockingObjects.Remove(typeof(CameraControllerTween));
        }

        protected IEnumerator TweenCoroutine()
        {
            // A zero or negative time snaps to the end pose on the first step and never adds the
            // lock.
            if (data.tweenTime <= 0)
            {
                if (data.tweenPosition)
                {
                    cameraScript.PositionCamera(data.endGroundPos, true);
                }
                cameraScript.SetRotation(data.endRotation, true, true);
                cameraScript.SetZoom(data.endZoom, true, true);
                yield break;
            }

            if (data.tweenPosition)
            {
                cameraScript.PositionCamera(data.startGroundPos, true);
            }
            cameraScript.SetRotation(data.startRotation, true, true);
            cameraScript.SetZoom(data.startZoom, true, true);

            cameraScript.cameraLockingObjects.Add(typeof(CameraControllerTween));

            float time = 0;

            while (time < data.tweenTime)
            {
                // Yields before advancing time, so the start pose is shown for one step.
                yield return null;
                time += TimeManager.UnscaledDeltaTime;
                // t can pass 1 on the last step: tweenTime 1 with steps of 0.4 gives 0.4, 0.8 and
                // 1.2. Mathf.Lerp and Vector3.Lerp clamp t, and EndTween then sets the exact end
                // values.
                float t = time / data.tweenTime;
                if (data.tweenPosition)
                {
                    cameraScript.PositionCamera(Vector3.Lerp(data.startGroundPos, data.endGroundPos, t), true);
                }
                cameraScript.SetRotation(Utils.LerpEuler(data.startRotation, data.endRotation, t), true, true);
                cameraScript.SetZoom(Mathf.Lerp(data.startZoom, data.endZoom, t), true, true);
            }
            EndTween();
        }
    }

}
