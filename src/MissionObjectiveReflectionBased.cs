/*
 * Runs a mission step whose completion test, and optional start and end actions, are public
 * methods of this class chosen by name in the config. The constructor binds each named method to a
 * delegate on this instance, and IsObjectiveComplete calls the check on each tick while a systems
 * manager exists. Checks that need settings read them from the config into the data dictionary on
 * their first call and then set initialized, a flag shared by every check on the instance.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	public class MissionObjectiveReflectionBased : MissionObjectiveBase
	{
		public MissionObjectiveReflectionBased(ConfigEntity objectiveConfig) : base(objectiveConfig)
		{
			// allowNull is true for all three, so a missing entry is not logged.
			this.checkObjective = this.GetMethod<Func<bool>>("method", true);
			this.stepStarted = this.GetMethod<Action>("start-method", true);
			this.stepEnded = this.GetMethod<Action>("end-method", true);
			base.SetTexts(Array.Empty<object>());
		}

		private T GetMethod<T>(string configKey, bool allowNull = true)
		{
			string methodName = this.objectiveConfig.GetValueOrDefault<string>(configKey, null);
			if (string.IsNullOrEmpty(methodName))
			{
				if (!allowNull)
				{
					Utils.LogException("MissionObjectiveReflectionBased - no method defined for " + configKey + " at " + this.objectiveConfig.ConfigPath, Array.Empty<object>());
				}
				return default(T);
			}
			// Looks up a public instance method of this class by name and binds it to this object;
			// its signature must match T, for example a parameterless bool method for the check.
			return (T)(object)Delegate.CreateDelegate(typeof(T), this, typeof(MissionObjectiveReflectionBased).GetMethod(methodName));
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
		{
			return !(SystemsManager.Instance == null) && this.checkObjective.Invoke();
		}

		public override void StepStarted()
		{
			this.stepStarted?.Invoke();
			base.StepStarted();
		}

		public override void StepEnded()
		{
			this.stepEnded?.Invoke();
			base.StepEnded();
		}

		public bool CheckInfrastructureAssigned()
		{
			if (!this.initialized)
			{
				this.data["amount"] = this.objectiveConfig.GetValue<int>("amount");
				this.initialized = true;
			}
			return SystemsManager.Instance.GameState.gameStats.skillsAssigned >= (int)this.data["amount"];
		}

		public bool CheckBuildingsUpgraded()
		{
			if (!this.initialized)
			{
				this.data["amount"] = this.objectiveConfig.GetValue<int>("amount");
				this.initialized = true;
			}
			return SystemsManager.Instance.GameState.gameStats.buildingsUpgraded >= (int)this.data["amount"];
		}

		public bool CheckStrategicMode()
		{
			if (!this.initialized)
			{
				this.data["combat"] = this.objectiveConfig.GetValueOrDefault<bool>("combat", false);
				this.initialized = true;
			}
			// With combat false the step waits for management mode to be active; with combat true
			// it waits for it to be off.
			if (!(bool)this.data["combat"])
			{
				return ManagementModeSystem.IsActive;
			}
			return !ManagementModeSystem.IsActive;
		}

		public bool CheckUpgradesLayer()
		{
			return ManagementModeSystem.Instance.IsUpgradeLayerOn;
		}

		public bool CheckHoverVideo()
		{
			return HudMissionTextDisplay.videoHovered;
		}

		public bool CheckMapDifficulty()
		{
			if (!this.initialized)
			{
				this.data["level"] = this.objectiveConfig.GetValue<int>("level");
				this.initialized = true;
			}
			return SystemsManager.Instance.MapManager.CityMap.GenParams.mapDifficulty >= (int)this.data["level"];
		}

		public bool CheckItemCrafted()
		{
			// Counts one per crafting event that is in the required set or carries the configured
			// tag, whatever the crafted amount.
			void CraftingComplete(CraftingType craft, int amount)
			{
				if (((HashSet<CraftingType>)this.data["required"]).Contains(craft) || craft.HasTag((string)this.data["req-tag"]))
				{
					this.data["done-amount"] = (int)this.data["done-amount"] + 1;
				}
			}
			if (!this.initialized)
			{
				this.data["required"] = ConfigUtils.ParseSetType<CraftingType>(this.objectiveConfig, "craft", false);
				// Without a tag setting, the literal "NULL" is the tag tested.
				this.data["req-tag"] = this.objectiveConfig.GetValueOrDefault<string>("tag", "NULL");
				this.data["amount"] = this.objectiveConfig.GetValue<int>("amount");
				this.data["done-amount"] = 0;
				// Subscribes only on the first check and unsubscribes once the target is reached.
				PubsubManager.Instance.onItemCrafted += new Action<CraftingType, int>(CraftingComplete);
				this.initialized = true;
			}
			bool done = (int)this.data["done-amount"] >= (int)this.data["amount"];
			if (done)
			{
				PubsubManager.Instance.onItemCrafted -= new Action<CraftingType, int>(CraftingComplete);
			}
			return done;
		}

		public bool CheckMoveBuilding()
		{
			return SystemsManager.Instance?.BuildManager?.DidMove == true;
		}

		public bool CheckDreamArchives()
		{
			return SystemsManager.Instance?.PanelManager?.CurrentOpenPanel is GamepediaWindowScript;
		}

		public bool CheckDisabledBuilding()
		{
			return SystemsManager.Instance?.WasPlayerDisabled ?? false;
		}

		public bool CheckCartPicked()
		{
			return SystemsManager.Instance?.WasCartPicked ?? false;
		}

		public bool CheckResearchSelected()
		{
			return ResearchManager.Instance?.CurrentResearch != null;
		}

		public bool CheckResearchComplete()
		{
			// The first call records the completed research count as a baseline, and the step
			// completes once one more research finishes after that.
			if (this.startResearch < 0)
			{
				this.startResearch = ResearchManager.Instance.CompletedResearchCount;
			}
			return ResearchManager.Instance.CompletedResearchCount > this.startResearch;
		}

		public bool CheckPurchasedInfrastructureUpgrade()
		{
			return PlayerCharacter.Instance?.SkillsManager.AssignedPoints > 0;
		}

		public bool CheckRuinsUsed()
		{
			foreach (MapObjectComponentRuinStore ruinStore in MapInstance.CurrentMap.ObjectsManager.GetAllComponentsOfType<MapObjectComponentRuinStore>())
			{
				// True as soon as any ruin store on the current map can no longer be scrapped.
				if (!ruinStore.CanScrap())
				{
					return true;
				}
			}
			return false;
		}

		public bool CheckCompleteTutorial()
		{
			return SystemsManager.Instance.GameState.tutorialFinished;
		}

		public bool CheckWonGame()
		{
			return SystemsManager.Instance.GameState.gameWon;
		}

		private Func<bool> checkObjective;

		private Action stepStarted;

		private Action stepEnded;

		private bool initialized;

		private Dictionary<string, object> data = new Dictionary<string, object>();

		/// <summary>
		/// -1 means no research baseline has been recorded yet.
		/// </summary>
		public int startResearch = -1;
	}
}
