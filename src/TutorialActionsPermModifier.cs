/*
 * A tutorial step action that adds one configured permanent modifier, in PerformBefore by default
 * or in PerformAfter when do-after is set, so only one of the two hooks adds it.
 */
using Infrastructure;

namespace RalsaNo
{
	public class TutorialActionsPermModifier : TutorialStepActions
	{
		public TutorialActionsPermModifier(ConfigEntity actionConfig) : base(actionConfig)
		{
			this.mod = actionConfig.GetValue<PermanentModifierType>("perm-mod");
			this.isDoAfter = actionConfig.GetValueOrDefault<bool>("do-after", false);
		}

		public override void PerformBefore()
		{
			base.PerformBefore();
			if (!this.isDoAfter)
			{
				SystemsManager.Instance.PermanentModifiersManager.AddPermanentModifier(this.mod);
			}
		}

		public override void PerformAfter()
		{
			base.PerformAfter();
			if (this.isDoAfter)
			{
				SystemsManager.Instance.PermanentModifiersManager.AddPermanentModifier(this.mod);
			}
		}

		private PermanentModifierType mod;

		private bool isDoAfter;
	}
}
