using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	/// <summary>
	/// Simple displaying of a warning with a balance. Can be settable tooltip and blinking.
	/// </summary>
	public class WarningSlabScript : IconTextSlabScript
	{
		[SerializeField] private Image background;
		[SerializeField] private UIBlinking uiBlink;
        
		/// <summary>
		/// Holds the visual data that is displayed by this slab.
		/// </summary>
		public IWarningData WarningData => (IWarningData) obj;

        /// <summary>
        /// The slab was created. The main object can call this immediately after instatiation to set the data object.
        /// </summary>
        public override void Initialize(IIconTextSlabData obj, UnityActions actions, object[] properties)
        {
            // A wrong data type is logged, but initialization still continues.
            if (!(obj is IWarningData))
            {
                Utils.LogException($"WarningSlab received a {obj.GetType().FullName} instead of IWarningData");
            }
            
            Initialize(actions, obj);

            background.color = WarningData.BgColor;
            // Blinking always starts off. Only StartBlinkIfNeeded turns it on, so it must be
            // called after Initialize for blinking warnings.
            uiBlink.enabled = false;
        }

        /// <summary>
        /// Sets up the blinking component.
        /// Should be called a few times during the object's life while refreshing.
        /// </summary>
		public void StartBlinkIfNeeded()
		{
			// Also switches blinking off once the warning stops blinking.
			uiBlink.enabled = WarningData.IsBlinking;
		}
	}
}
