/*
 * Keeps every live instance facing one shared direction. Instances join a static set in Start and
 * leave it in OnDestroy, and SetRotationForAll stores the new direction and reapplies it to each
 * registered object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public class ConstantRotationForAll : MonoBehaviour
    {
        public static HashSet<ConstantRotationForAll> allObjects = new HashSet<ConstantRotationForAll>();
        /// <summary>
        /// An object whose Start runs later picks up the most recent direction, not this default.
        /// </summary>
        public static Vector3 forwardDirection = Vector3.forward;

        void Start()
        {
            allObjects.Add(this);
            SetRotation();
        }

        void OnDestroy()
        {
            allObjects.Remove(this);
        }

        public void SetRotation()
        {
            transform.forward = forwardDirection;
        }

        public static void SetRotationForAll(Vector3 newForward)
        {
            forwardDirection = newForward;
            foreach (var obj in allObjects)
            {
                obj.SetRotation();
            }
        }
    }
}
