/*
 * Base for tutorial step actions, with empty hooks for before, during and after a step; subclasses
 * override only the hooks they need.
 */
using Infrastructure;

namespace RalsaNo
{
	public abstract class TutorialStepActions
	{
		public TutorialStepActions(ConfigEntity actionConfig)
		{
		}

		public virtual void PerformBefore()
		{
		}

		public virtual void PerformOngoing(float deltaTime, float unscaledTime)
		{
		}

		public virtual void PerformAfter()
		{
		}
	}
}
