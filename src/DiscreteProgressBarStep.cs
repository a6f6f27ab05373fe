using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    /// <summary>
    /// Shows a progress bar broken up into chunks by enabling and disabling images on or off
    /// </summary>
    public class DiscreteProgressBarStep : MonoBehaviour
    {
        [SerializeField] protected Image fillImage;

        /// <summary>
        /// A step counts as filled when its fill image is enabled; setting Value shows or hides
        /// that image.
        /// </summary>
        public bool Value { get => fillImage.enabled; set => fillImage.enabled = value; }

        public void SetColor(Color color)
        {
            fillImage.color = color;
        }
    }
}
