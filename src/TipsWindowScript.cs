/*
 * Cycles through the localized loading tips. Initialize collects the subkeys under loading-tips,
 * wires the previous and next buttons and shows a random tip. Every change of currentIndex goes
 * through ShowTip, which sets the tip text and rewrites the title as position and count.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    public class TipsWindowScript : WindowPanelBaseScript
    {
        [SerializeField]
        protected TextMeshProUGUI tipText;
        [SerializeField]
        protected HudButtonScript prevButton;
        [SerializeField]
        protected HudButtonScript nextButton;

        protected string[] tipKeys;
        protected int currentIndex = -1;

        public void Initialize()
        {
            tipKeys = TextUtils.GetTextSubkeys("loading-tips");
            Initialize(TextUtils.GetText("windows.loadingscreen.tip", 1, tipKeys.Length));
            prevButton.Initialize(new HudButtonData
            {
                onClick = PrevTip
            });
            nextButton.Initialize(new HudButtonData
            {
                onClick = NextTip
            });
            Randomizetip();
        }

        public void Randomizetip()
        {
            // The int overload of Random.Range excludes its upper bound, so this yields 0 to
            // Length - 1. At least one tip key is needed.
            currentIndex = UnityEngine.Random.Range(0, tipKeys.Length);
            ShowTip();
        }

        protected void NextTip()
        {
            currentIndex++;
            // Wraps forward: with 4 tips, index 3 becomes 4 % 4 = 0.
            currentIndex %= tipKeys.Length;
            ShowTip();
        }

        protected void PrevTip()
        {
            currentIndex--;
            // Wraps backward from the first tip to the last one.
            if (currentIndex < 0)
            {
                currentIndex = tipKeys.Length - 1;
            }

            ShowTip();
        }

        protected void ShowTip()
        {
            tipText.text = TextUtils.GetText("loading-tips." + tipKeys[currentIndex]);
            // The title shows a one-based position: index 2 of 5 tips is passed as 3 and 5.
            windowBase.tmTitle.text = TextUtils.GetText("windows.loadingscreen.tip", currentIndex + 1, tipKeys.Length);
        }
    }
}
