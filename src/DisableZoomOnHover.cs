using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
    /// <summary>
    /// Basic script to disable zoom on camera when the cursor is hovering over this panel
    /// </summary>
    public class DisableZoomOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Each hovered panel adds itself to zoomDisabled and removes itself on exit.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (CameraScript.Instance != null)
                CameraScript.Instance.zoomDisabled.Add(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (CameraScript.Instance != null)
                CameraScript.Instance.zoomDisabled.Remove(this);
        }

        /// <summary>
        /// A panel hidden while hovered gets no exit event, so it removes itself here to keep zoom
        /// from staying blocked.
        /// </summary>
        public void OnDisable()
        {
            if (CameraScript.Instance != null)
                CameraScript.Instance.zoomDisabled.Remove(this);
        }
    }
}
