/*
 * Each frame after updates, points this object along the main camera's forward direction flattened
 * onto the horizontal plane, so it turns with the camera while staying upright.
 */
using UnityEngine;

namespace RalsaNo
{
    public class MinimapIconFacing : MonoBehaviour
    {
        Transform cameraTransform;

        void Start()
        {
            cameraTransform = Camera.main.transform;
        }

        void LateUpdate()
        {
            var forward = cameraTransform.forward;
            forward.y = 0;
            transform.forward = forward;
        }
    }
}
