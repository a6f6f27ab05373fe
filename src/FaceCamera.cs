/*
 * Copies the main camera's world rotation onto this object after each frame's updates, so it
 * points the same way as the camera.
 */
using UnityEngine;

namespace RalsaNo
{
    public class FaceCamera : MonoBehaviour
    {
        Transform cameraTransform;

        void Start()
        {
            cameraTransform = Camera.main.transform;
        }

        private void LateUpdate()
        {
            transform.eulerAngles = cameraTransform.eulerAngles;
        }
    }
}
