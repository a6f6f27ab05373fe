/*
 * Completes once the city map has no active raid or raid warning. On start it spawns a raid at
 * most once per saved state, and skips spawning when a warning already exists. It can also block
 * takeoff until the step ends.
 */
using Infrastructure;

namespace RalsaNo {
	public class MissionObjectiveDefeatAttackWave : MissionObjectiveBase {
		bool canFly;
		bool spawnRaid;
		ObjectiveState state;

		public MissionObjectiveDefeatAttackWave(ConfigEntity objectiveConfig) : base(objectiveConfig) {
			SetTexts();
			canFly = objectiveConfig.GetValueOrDefault("can-fly", true);
			spawnRaid = objectiveConfig.GetValueOrDefault("spawn", true);
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime) {
			return !SystemsManager.Instance.MapManager.CityMap.EnemyRaidSystem.HasActiveRaidOrWarning;
		}

		public override void StepStarted() {
			state = MissionSystem.Instance.GetObjectiveStateOrCreateNew<ObjectiveState>(mission, this);
			if (!canFly) {
				// Takeoff is disabled on the next frame rather than immediately.
				Utils.RunNextFrame(() => {
					MapInstance.CurrentMap.TakeoffManager.SetTakeoffDisabled(true);
				});
			}
			if (!state.alreadySpawned && spawnRaid && !MapInstance.CurrentMap.EnemyRaidSystem.HasRaidWarning) {
				MapInstance.CurrentMap.EnemyRaidSystem.CreateIncomingRaidNow();
			}
			// Set even when nothing was spawned, so a restarted step never spawns a raid.
			state.alreadySpawned = true;
			base.StepStarted();
		}

		public override void StepEnded() {
			if (!canFly) {
				MapInstance.CurrentMap.TakeoffManager.SetTakeoffDisabled(false);
			}
			base.StepEnded();
		}

		[System.Serializable]
		public class ObjectiveState {
			public bool alreadySpawned;
		}
	}
}
