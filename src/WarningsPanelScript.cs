/*
 * Binds the UI list to the warnings system's live container of active warnings, starting blinking
 * on each slab as it is initialized when needed; slabInitialized is assigned before Initialize so
 * the first slabs get it.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class WarningsPanelScript : MonoBehaviour
    {
        public void Initialize(WarningsSystem warningsSystem)
        {
            this.warningsSystem = warningsSystem;
            warningsList.slabInitialized = SlabInitialized;
            warningsList.Initialize(warningsSystem.ActiveWarnings);
            warningsList.ResetDisplay();
        }

        protected void SlabInitialized(IconTextSlabBase slab, IIconTextSlabData slabData, int index)
        {
            // Assumes the list produces WarningSlabScript slabs; any other slab type throws on
            // this cast.
            WarningSlabScript warningSlabScript = (WarningSlabScript) slab;
            IWarningData warningData = warningSlabScript.WarningData;
            warningSlabScript.StartBlinkIfNeeded();
        }


        [SerializeField]
        protected IconTextAutoListScript warningsList;

        protected WarningsSystem warningsSystem;
    }
}
