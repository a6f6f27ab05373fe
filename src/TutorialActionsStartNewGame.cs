/*
 * A tutorial step action that starts a new game when the step's after-actions run.
 */
using Infrastructure;

namespace RalsaNo
{
	public class TutorialActionsStartNewGame : TutorialStepActions
	{
		public TutorialActionsStartNewGame(ConfigEntity actionConfig) : base(actionConfig)
		{
		}

		public override void PerformAfter()
		{
			base.PerformAfter();
			GameStarterScript.StartNewGame();
		}
	}
}
