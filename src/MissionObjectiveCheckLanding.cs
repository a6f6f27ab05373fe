/*
 * Completes when the player is on a map whose biome and difficulty meet the configured
 * requirements, optionally only after flying on to a later map. The required map number lives in a
 * serializable state object that the mission system keeps for each mission and objective.
 */
using Infrastructure;
namespace RalsaNo {
	public class MissionObjectiveCheckLanding : MissionObjectiveBase {

		protected BiomeType requiredBiome;
		protected int requiredDifficulty;
		protected bool requireFlying;
		protected bool reached;
		ObjectiveState state;

		public BiomeType RequiredBiome { get { return requiredBiome; } }
		public int RequiredDifficulty { get { return requiredDifficulty; } }


		public MissionObjectiveCheckLanding(ConfigEntity objectiveConfig) : base(objectiveConfig) {
			requiredBiome = objectiveConfig.GetValueOrDefault<BiomeType>("required-biome");
			requiredDifficulty = objectiveConfig.GetValueOrDefault<int>("required-difficulty", 0);
			requireFlying = objectiveConfig.GetValueOrDefault<bool>("requires-flying", false);
			SetTexts(requiredBiome?.Name, requiredDifficulty);
		}

		public override void StepStarted() {
			base.StepStarted();
			state = MissionSystem.Instance.GetObjectiveStateOrCreateNew<ObjectiveState>(mission, this);
			// -1 marks unset state; requiring flight asks for the next map number, while 0 lets
			// the current map qualify.
			if (state.requiredMapNum < 0) {
				var map = SystemsManager.Instance?.MapManager?.CityMap;
				state.requiredMapNum = requireFlying ? map.GenParams.mapNum + 1 : 0;
			}
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime) {
			// reached is held in memory only and keeps the result true once met.
			if (reached) {
				return true;
			}

			var map = SystemsManager.Instance?.MapManager?.CityMap;
			var complete = map.GenParams.mapNum >= state.requiredMapNum && CheckRequirements(map);
			// After each check only a later map can qualify; e.g. a non-matching map 3 sets the
			// requirement to 4, so the player must move on.
			state.requiredMapNum = map.GenParams.mapNum + 1;

			if (complete) {
				reached = true;
			}
			return complete;
		}

		private bool CheckRequirements(MapInstance map) {
			var biome = requiredBiome == null || map.GenParams.biome == requiredBiome;
			var diff = map.GenParams.mapDifficulty >= requiredDifficulty;
			return biome && diff;
		}

		[System.Serializable]
		public class ObjectiveState {
			public int requiredMapNum = -1;
		}
	}
}
