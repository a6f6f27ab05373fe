using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// A single warning icon to show
    /// </summary>
    [ExecuteAlways]
    public class MapObjectWarningScript : MonoBehaviour
    {
        /// <summary>
        /// NonUiTooltip uses mouse events on a collider, not UI pointer events.
        /// </summary>
        public NonUiTooltip tooltip;
    }
}
