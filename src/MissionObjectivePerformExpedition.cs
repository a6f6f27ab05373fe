/*
 * When the step starts on a new map, it adds one expedition option built from configured
 * parameters. It completes once that option has been selected and its expedition reaches the
 * complete stage. The added option number and the map it was added on are kept in an
 * ObjectiveState obtained from the mission system rather than in fields of this object.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MissionObjectivePerformExpedition : MissionObjectiveBase
	{
		public MissionObjectivePerformExpedition(ConfigEntity objectiveConfig) : base(objectiveConfig)
		{
			this.name = TextUtils.GetText(objectiveConfig.GetValue<string>("name-key"), Array.Empty<object>());
			base.SetTexts(new object[]
			{
				this.name
			});
		}

		public override void StepStarted()
		{
			this.state = MissionSystem.Instance.GetObjectiveStateOrCreateNew<MissionObjectivePerformExpedition.ObjectiveState>(this.mission, this);
			ExpeditionManager expeditionManager = ExpeditionManager.Instance;
			MapInstance cityMap = SystemsManager.Instance?.MapManager?.CityMap;
			// Both state fields start at -1. Once a map number is recorded, later starts on that
			// same map skip adding another option.
			if (cityMap.GenParams.mapNum > this.state.addedExpeditionMapNum)
			{
				this.state.addedExpeditionMapNum = cityMap.GenParams.mapNum;
				ExpeditionOption expeditionOption = expeditionManager.AddExpeditionOption((int expeditionNum) => ExpeditionGenSettings.GenerateExpeditionOptionManual(expeditionNum, this.name, this.objectiveConfig.GetChild("expedition-params", false)));
				this.state.expeditionOptionNum = expeditionOption.ExpeditionNum;
			}
			base.StepStarted();
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
		{
			ExpeditionManager expeditionManager = ExpeditionManager.Instance;
			return expeditionManager.SelectedExpedition != null && expeditionManager.SelectedExpedition.ExpeditionNum == this.state.expeditionOptionNum && expeditionManager.Stage == ExpeditionManager.ExpeditionStage.Complete;
		}

		private string name;

		private MissionObjectivePerformExpedition.ObjectiveState state;

		[Serializable]
		public class ObjectiveState
		{
			public int expeditionOptionNum = -1;

			public int addedExpeditionMapNum = -1;
		}
	}
}
