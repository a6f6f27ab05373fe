/*
 * Each frame after updates, forces this object's world rotation to fixed Euler angles, regardless
 * of how its parent rotates.
 */
using UnityEngine;

namespace RalsaNo
{ 
    public class KeepConstantRotation : MonoBehaviour
    {
        [SerializeField] private Vector3 worldSpaceEuler = Vector3.zero;

        void LateUpdate()
        {
            transform.eulerAngles = worldSpaceEuler;
        }
    }
}
