/*
 * Runs one of several small ability effects, picked by name from config. The constructor binds the
 * public method named in the "method" key to this instance, and PerformActionInternal only invokes
 * that delegate. Each target method has the (PlayerCharacter, PlayerActionInfo) signature and
 * reads its own parameters, such as "amount", from the same config entry when it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {

    public class PlayerActionReflection : PlayerActionBase {

        protected Action<PlayerCharacter, PlayerActionInfo> action;

        public PlayerActionReflection(Infrastructure.ConfigEntity config, ActiveAbilityType ability)
            : base(config, ability) {
            string methodName = config.GetValue<string>("method");
            // Delegate.CreateDelegate needs a method that matches Action<PlayerCharacter,
            // PlayerActionInfo> and otherwise throws ArgumentException, so config may only name
            // methods with that shape.
            MethodInfo method = typeof(PlayerActionReflection).GetMethod(methodName);
            Delegate del = Delegate.CreateDelegate(typeof(Action<PlayerCharacter, PlayerActionInfo>), this, method);
            action = (Action<PlayerCharacter, PlayerActionInfo>)del;
        }

        public override void PerformActionInternal(PlayerCharacter player, PlayerActionInfo actionInfo) {
            action(player, actionInfo);
        }

        public override string GetDesctiprionText(PlayerCharacter player) {
            return FullDescription;
        }

        protected override string GetFullDescription() {
            return "";
        }

        public void AddSkillPoints(PlayerCharacter player, PlayerActionInfo actionInfo) {
            // The amount defaults to one point, and each point is granted by a separate
            // GiveUpgradePoint call.
            int amount = config.GetValueOrDefault<int>("amount", 1);
            for (int i = 0; i < amount; i++) {
                player.SkillsManager.GiveUpgradePoint(false);
            }
        }

        public void ResetSkillPoints(PlayerCharacter player, PlayerActionInfo actionInfo) {
            player.SkillsManager.ResetSkillPoints();
        }

        public void ChangeThreatTime(PlayerCharacter player, PlayerActionInfo actionInfo) {
            // The amount is in cycles and is converted to seconds; 0.5 advances threat time by
            // half of CycleTimeInSeconds.
            float amount = config.GetValue<float>("amount");
            SystemsManager.Instance.TimeManager.AdvanceThreatTime(amount * GameConfig.CycleTimeInSeconds);
        }

        public void ReduceGlobalDifficulty(PlayerCharacter player, PlayerActionInfo actionInfo) {
            int amount = config.GetValueOrDefault<int>("amount", 1);
            MapManager mapManager = SystemsManager.Instance.MapManager;
            int currWorldDifficulty = mapManager.WorldDifficulty;
            // Difficulty never drops below 1. At difficulty 3 with amount 5 the result is max(1,
            // -2) = 1, and at difficulty 1 nothing is set.
            if (currWorldDifficulty > 1) {
                mapManager.SetWorldDifficulty(Mathf.Max(1, currWorldDifficulty - amount), false);
            }
        }

        public void SelectExpeditionReward(PlayerCharacter player, PlayerActionInfo actionInfo) {
            ExpeditionRewardType rewardType = TypesManager.GetByKeyWithNull<ExpeditionRewardType>(config.GetValue<string>("reward-type"));
            // The reward data is chosen by the current map's difficulty, and the number of items
            // offered comes from global config.
            ExpeditionRewardLevelData rewardData = rewardType.GetRewardData(MapInstance.CurrentMap.GenParams.mapDifficulty);

            List<ItemInstance> options = ExpeditionManager.GetRewardOptions(rewardData, GameConfig.Config.GetValue<int>("config.expeditions.reward-options"));
            PanelManagerScript.OpenExpeditionRewardsWindow(TextUtils.GetText("widgets.archeologist.select-unlock"), rewardData, options);
        }
    }

}
