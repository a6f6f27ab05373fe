/*
 * Holds a window frame's shared close button and title text references.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class WindowBaseRefScript : MonoBehaviour
    {
        public Button closeButton;
        public MyText titleText;
        public TextMeshProUGUI tmTitle;
    }
}
