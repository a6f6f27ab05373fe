/*
 * Collects end-of-game scoring facts in a serializable State as gameplay events report them: the
 * highest raid difficulty defeated, a victory flag, purchased expansions and summed expedition
 * time. CalculateScore combines these with live counts read from other managers. Each category is
 * multiplied by its weight under "config.score.values", rounded separately, and then summed. The
 * constructor registers the newest instance as the static Instance, so events recorded through
 * Instance land in the State passed to that constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
  public class ScoreManager {
    [Serializable]
    public class State {
      public float maxDefeatedRaidDifficulty = 0;
      public bool isVictory = false;
      public int expansionsPurchased = 0;
      public float expeditionTime = 0;
    }

    public static ScoreManager Instance { get; protected set; }

    private State state;

    public ScoreManager(State state) {
      this.state = state;
      Instance = this;
    }

    public void RaidDefeated(float difficultyVal) {
      // Only the hardest raid counts, not the total: defeating difficulty 3 and then 2 leaves 3.
      state.maxDefeatedRaidDifficulty = Mathf.Max(difficultyVal, state.maxDefeatedRaidDifficulty);
    }

    public void GameWon() {
      state.isVictory = true;
    }

    public void QuadPurchased() {
      state.expansionsPurchased++;
    }

    public void ExpeditionComplete(ExpeditionOption ex) {
      // Preparation and travel time both count toward exploration, so 5 + 2 adds 7.
      state.expeditionTime += ex.ExpeditionTime + ex.PreparationTime;
    }

    public int CalculateScore(MapInstance map, out Dictionary<string, int> scorePerCat) {
      var valuesConfig = GameConfig.Config.GetValue<ConfigEntity>("config.score.values");
      // The out dictionary is rebuilt on every call. Each category is rounded on its own before
      // summing, so the total can differ from rounding one weighted sum.
      scorePerCat = new Dictionary<string, int>();
      scorePerCat["population"] = Mathf.RoundToInt(GameUtils.GetSharedItemCount("worker") * valuesConfig.GetValue<float>("population"));
      scorePerCat["raid-defeated"] = Mathf.RoundToInt(state.maxDefeatedRaidDifficulty * valuesConfig.GetValue<float>("raid-defeated"));
      scorePerCat["research"] = GetResearchScore(valuesConfig);
      scorePerCat["infrastructure"] = Mathf.RoundToInt(PlayerCharacter.Instance.SkillsManager.Level * valuesConfig.GetValue<float>("infrastructure"));
      scorePerCat["expansion"] = Mathf.RoundToInt(state.expansionsPurchased * valuesConfig.GetValue<float>("expansion"));
      scorePerCat["exploration"] = GetExplorationScore(valuesConfig);
      scorePerCat["victory"] = Mathf.RoundToInt(state.isVictory ? valuesConfig.GetValue<float>("victory") : 0);
      // The "other" category is whatever the "game-score" stat modifiers make of a base value of
      // 0.
      scorePerCat["other"] = Mathf.RoundToInt(StatModifiersManager.Instance.ApplyModifiers(0, null, TypesManager.Instance.GetByKey<StatModifierType>("game-score"), null));
      return scorePerCat.Values.Sum();
    }

    protected int GetResearchScore(ConfigEntity scoreValuesConfig) {
      // Adds up the adjusted costs of the completed non-hidden research, then weights and rounds
      // once. Repeating research then adds a per-completion weight for each time it was finished.
      var researchVal = Mathf.RoundToInt(ResearchType.AllNonHidden
        .Where(x => ResearchManager.Instance.IsResearchComplete(x))
        .Select(ResearchManager.Instance.GetAdjustedResearchCosts)
        .Sum() * scoreValuesConfig.GetValue<float>("research"));
      var researchRepeatingVal = Mathf.RoundToInt(ResearchType.AllNonHidden
        .Where(x => x.IsRepeating)
        .Select(x => ResearchManager.Instance.GetRepeatingResearchCompleteTimes(x) * scoreValuesConfig.GetValue<float>("repeating-research"))
        .Sum());

      return researchVal + researchRepeatingVal;
    }

    protected int GetExplorationScore(ConfigEntity scoreValuesConfig) {
      float archeologyScore = 0;
      float archeologyConfigVal = scoreValuesConfig.GetValue<float>("archeology");
      foreach (var item in SystemsManager.Instance.ArcheologyManager.CompletedProjects) {
        // Each completed archeology project is weighted by its build time.
        archeologyScore += item.TimetoBuild * archeologyConfigVal;
      }

      var expeditionConfigVal = scoreValuesConfig.GetValue<float>("expedition");

      return Mathf.RoundToInt(state.expeditionTime * expeditionConfigVal + archeologyScore);
    }

  }
}
