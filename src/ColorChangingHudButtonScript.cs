/*
 * Button variant that tints its sprite one color when selected and another when not, and uses the
 * button's disabled color while not interactable.
 */
using UnityEngine;
using UnityEngine.Events;

namespace RalsaNo
{
    public class ColorChangingHudButtonScript : HudButtonScript
    {
        [Header("Color Changing")] [SerializeField]
        protected Color unselectedColor;

        [SerializeField] protected Color selectedColor;

        private bool selected;

        public override void MarkSelected(bool val)
        {
            base.MarkSelected(val);
            // Unity's overloaded equality reports a destroyed component as null, so a destroyed
            // button skips the tint.
            if (this == null)
            {
                return;
            }

            // Remembered so SetInteractible can restore the right tint when the button is enabled
            // again.
            selected = val;
            sprite.color = selected ? selectedColor : unselectedColor;
        }

        public override void SetInteractible(bool val)
        {
            base.SetInteractible(val);
            sprite.color = val ? selected ? selectedColor : unselectedColor : button.colors.disabledColor;
        }
    }
}
