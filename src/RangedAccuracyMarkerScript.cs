/*
 * Shows an accuracy cone as two lines spread evenly around a facing direction; it is created from
 * a prefab under a parent and kept level every frame.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class RangedAccuracyMarkerScript : MonoBehaviour
    {
        [SerializeField] private GameObject[] lines = new GameObject[2];

        private void LateUpdate()
        {
            // Keeps only the yaw, so the marker stays flat even when its parent tilts.
            this.transform.eulerAngles = new Vector3(0, this.transform.eulerAngles.y, 0);
        }

        public static RangedAccuracyMarkerScript CreateObject(Transform parent, Vector3 facing, float angle)
        {
            var prefab = ResourceLoader<RangedAccuracyMarkerScript>.GetResource("Prefabs/Markers", "RangedAccuracyMarkerPrefab", false);
            var createdObject = GameObject.Instantiate(prefab);
            createdObject.transform.SetParent(parent);
            // Restores the prefab's scale, which reparenting may have adjusted to preserve world
            // scale.
            createdObject.transform.localScale = prefab.transform.localScale;
            createdObject.transform.localPosition = Vector3.zero;
            createdObject.transform.forward = facing;
            createdObject.SetAngle(angle);
            return createdObject;
        }

        /// <summary>
        /// Example: angle 15 turns the lines to +15 and -15 degrees, a 30-degree spread.
        /// </summary>
        public void SetAngle(float angle)
        {
            lines[0].transform.localEulerAngles = new Vector3(0, angle, 0);
            lines[1].transform.localEulerAngles = new Vector3(0, -angle, 0);
        }
    }
}
