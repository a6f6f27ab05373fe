/*
 * Defines a mission loaded from the "missions" config section: title, flags and ordering,
 * follow-up and prerequisite missions, rewards, texts, objectives, actions and the dialogue lines
 * before and after it. Objectives and actions are built from config children by class name, and
 * each one receives its own child config. Objectives are linked back to this mission, and the last
 * build in which the mission was shown is stored per mission through PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;

namespace RalsaNo 
{
	public class MissionType : TypeBase, ITextSlabContent
	{
		/// <summary>
		/// One dialogue line, made of the character who speaks it and the localization key of its
		/// text.
		/// </summary>
		public class DialogInfo
		{
			public string character;

			public string textKey;

			public DialogInfo(string character, string textKey)
			{
				this.character = character;
				this.textKey = textKey;
			}
		}

		/// <summary>
		/// Each mission gets its own PlayerPrefs key, so each stores its own LastBuildShown value.
		/// </summary>
		public string PrefKeyLastShown => "~LAST-SHOWN-MISSION-" + Key + "~";

		public string Title { get; protected set; }
		public List<TextWithVideoOrImage> MisionTexts { get; protected set; }
		public List<MissionObjectiveBase> Objectives { get; protected set; }
		public List<TutorialStepActions> Actions { get; protected set; }
		public HashSet<MissionType> NextMissions { get; protected set; }
		public bool IsStartingMission { get; protected set; }
		public float DisplayOrder { get; protected set; }
		public bool IsPopup { get; protected set; }
		public bool IsAutoComplete { get; protected set; }
		public bool IsSkipIfCompleteAtStart { get; protected set; }
		public bool IsSituational { get; protected set; }
		public HashSet<MissionType> PrereqMissions { get; protected set; }
		public bool IsTutorial { get; protected set; }
		public int ShowIfLastSeenEarlierThan { get; protected set; }
		public bool IsEndTutorial { get; protected set; }
		/// <summary>
		/// Reads 0 when nothing has been stored under PrefKeyLastShown yet.
		/// </summary>
		public int LastBuildShown
		{
			get
			{
				return PlayerPrefs.GetInt(PrefKeyLastShown, 0);
			}
			set
			{
				PlayerPrefs.SetInt(PrefKeyLastShown, value);
			}
		}
		public bool IsRepeating { get; protected set; }
		public Inventory Rewards { get; protected set; }
		public List<DialogInfo> DialogBefore { get; protected set; }
		public List<DialogInfo> DialogAfter { get; protected set; }
		public Color DisplayColor { get; protected set; }
		public bool CanExpandAlways { get; protected set; }

		protected override string TypeConfigKey => "missions";

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();

			Title = TextUtils.GetName("missions." + Key.ToString());
			Name = Title;
			NextMissions = configEntity.ParseSetType<MissionType>("next");
			IsStartingMission = configEntity.GetValueOrDefault<bool>("is-starting-mission");
			// A mission with no display order in its config gets 999.
			DisplayOrder = configEntity.GetValueOrDefault("display-order", 999f);
			IsPopup = configEntity.GetValueOrDefault<bool>("popup");
			IsAutoComplete = configEntity.GetValueOrDefault<bool>("auto-complete");
			IsSkipIfCompleteAtStart = configEntity.GetValueOrDefault<bool>("skip-if-complete-on-start");
			IsSituational = configEntity.GetValueOrDefault<bool>("situational");
			IsTutorial = configEntity.GetValueOrDefault<bool>("is-tutorial");
			IsEndTutorial = configEntity.GetValueOrDefault<bool>("tutorial-finished");
			IsRepeating = configEntity.GetValueOrDefault<bool>("repeating");
			CanExpandAlways = configEntity.GetValueOrDefault<bool>("always-expand");
			// Defaults to -1 when the config gives no value.
			ShowIfLastSeenEarlierThan = configEntity.GetValueOrDefault("show-if-last-seen-earlier", -1);
			// The config only names a color entry; the actual Color is read from the global config
			// under "display.colors.", using the "mission-default" entry when no name is given.
			DisplayColor = GameConfig.Config.GetValue<Color>("display.colors." + configEntity.GetValueOrDefault("display-color", "mission-default"));
			PrereqMissions = configEntity.ParseSetType<MissionType>("prereq-missions");
			Rewards = GameUtils.ParseInventory(configEntity, "rewards.items");
			MisionTexts = configEntity.ParseDictionary<object>("texts").Select(x => TextWithVideoOrImage.CreateFromMissionTextEntry(Key, x.Key, x.Value)).ToList();
			Objectives = new List<MissionObjectiveBase>();
			if (configEntity.HasChild("objectives"))
			{
				foreach (ConfigEntity item in configEntity.GetChild("objectives").GetChildEntities())
				{
					// The child's class property names the concrete MissionObjectiveBase type,
					// which is created with the child config as its single constructor argument.
					MissionObjectiveBase missionObjectiveBase = Utils.InstantiateByClass<MissionObjectiveBase>(item.GetValue<string>(InfraConfigConstants.PropertyClass), typeof(MissionObjectiveBase), new object[1] { item });
					// Links the objective back to this mission before it is stored.
					missionObjectiveBase.SetMission(this);
					Objectives.Add(missionObjectiveBase);
				}
			}
			Actions = new List<TutorialStepActions>();
			if (configEntity.HasChild("actions"))
			{
				foreach (ConfigEntity actionConfig in configEntity.GetChild("actions").GetChildEntities())
				{
					// Actions are created the same way as objectives, but they get no link back to
					// the mission.
					Actions.Add(Utils.InstantiateByClass<TutorialStepActions>(actionConfig.GetValue<string>(InfraConfigConstants.PropertyClass), typeof(TutorialStepActions), new object[1] { actionConfig }));
				}
			}
			// Each dictionary entry maps a line key to a speaker: an entry intro with value guide
			// in mission m1 gives character guide and text key missions.m1.dialogue.intro.
			DialogBefore = (from x in configEntity.ParseDictionary<string>("dialogue-before")
				select new DialogInfo(x.Value, "missions." + configEntity.Key + ".dialogue." + x.Key)).ToList();
			DialogAfter = (from x in configEntity.ParseDictionary<string>("dialogue-after")
				select new DialogInfo(x.Value, "missions." + configEntity.Key + ".dialogue." + x.Key)).ToList();
		}

		/// <summary>
		/// Returns the position of the first objective whose Key equals objectiveKey, or -1 if none
		/// does.
		/// </summary>
		public int GetObjectiveIndex(string objectiveKey)
		{
			return Objectives.FindIndex((MissionObjectiveBase x) => x.Key == objectiveKey);
		}
	}
}
