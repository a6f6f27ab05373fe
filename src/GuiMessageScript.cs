using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Message to display to the player
    /// </summary>
    public class GuiMessageScript : MonoBehaviour
    {
        /// <summary>
        /// Text that shows the message to the player.
        /// </summary>
        public MyText text;
    }
}
