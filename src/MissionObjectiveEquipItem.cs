/*
 * Completes while the player has the configured item equipped; the status uses the same check, so
 * it reads 0 / 1 again if the item is unequipped.
 */
using Infrastructure;
namespace RalsaNo {
	public class MissionObjectiveEquipItem : MissionObjectiveBase {

		protected ItemType item;

		public MissionObjectiveEquipItem(ConfigEntity objectiveConfig) : base(objectiveConfig) {
			item = objectiveConfig.GetValue<ItemType>("item");
			SetTexts(item.Name);
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime) {
			return PlayerCharacter.Instance.IsEquipped(item);
		}

		public override string GetStatusText() {
			return (PlayerCharacter.Instance.IsEquipped(item) ? "1" : "0") + " / 1";
		}
	}
}
