/*
 * Completes once the research named in config is finished; that research's name fills the
 * objective text.
 */
using Infrastructure;

namespace RalsaNo {
	public class MisisonObjectivePerformResearch : MissionObjectiveBase {

		ResearchType neededResearch;

		public MisisonObjectivePerformResearch(ConfigEntity objectiveConfig) : base(objectiveConfig) {
			neededResearch = objectiveConfig.GetValue<ResearchType>(ConfigConstants.PropertyResearchRequired);
			SetTexts(neededResearch.Name);
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime) {
			return SystemsManager.Instance.ResearchManager.IsResearchComplete(neededResearch);
		}
	}
}
