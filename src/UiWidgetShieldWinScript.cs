/*
 * Shows a win shield's progress as a bar and a percentage, redrawn every frame by Update from the
 * component, so no event subscriptions are needed.
 */
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class UiWidgetShieldWinScript : UiWidgetBase
    {
        [SerializeField]
        protected WidgetProgressBar progressBar;
        [SerializeField]
        private TextMeshProUGUI progressText;

        protected MapObjectComponentWinShield shieldComp;


        public static UiWidgetShieldWinScript Create(MapObjectComponentWinShield comp)
        {
            var obj = UnityEngine.Object.Instantiate(ResourceLoader<UiWidgetShieldWinScript>.GetResource("Prefabs/UiWidgets", "SelectedWidgetShieldWin"));
            obj.Initialize(comp);
            return obj;
        }

        protected void Update()
        {
            this.Refresh();
        }

        public void Initialize(MapObjectComponentWinShield comp)
        {
            // Create sets this right after Instantiate, before Unity runs the first Update that
            // reads it.
            this.shieldComp = comp;
        }

        protected void Refresh()
        {
            this.progressBar.Value = this.shieldComp.Progress;

            // Progress is scaled by 100 and formatted with one decimal, so 0.4567 becomes 45.7.
            this.progressText.text = TextUtils.GetText("widgets.shieldwin.progress", (this.shieldComp.Progress * 100).ToString("0.0"));
        }
    }
}
