using UnityEngine;
using TMPro;

namespace RalsaNo
{
    /// <summary>
    /// An easy way of putting text into the world for debugging - use SetText to set the text
    /// </summary>
    public class DebugWorldTextScript : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI text;

        /// <summary>
        /// Replaces the whole displayed text.
        /// </summary>
        public void SetText(string txt)
        {
            text.text = txt;
        }
    }
}
