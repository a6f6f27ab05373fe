/*
 * A tutorial step action that applies the time manager's system pause when the step's
 * before-actions run.
 */
using Infrastructure;

namespace RalsaNo
{
	public class TutorialActionsPauseOnStart : TutorialStepActions
	{
		public TutorialActionsPauseOnStart(ConfigEntity actionConfig) : base(actionConfig)
		{
		}

		public override void PerformBefore()
		{
			base.PerformBefore();
			SystemsManager.Instance.TimeManager.SystemPause();
		}
	}
}
