/*
 * Runs council elections: pending candidates, the active council head and per-faction influence,
 * all persisted in a serializable State that the manager edits alongside its live objects. Once
 * SetElectionsActive is called, Simulate counts down to each election, where DoElections draws
 * random councilman types, factions, names and icons into a candidate list. While candidates wait,
 * a second timer counts down and then opens the council window. SelectedNewCouncilHead swaps the
 * head's modifiers on the player unit, clears candidates and shifts faction influence. Influence
 * is clamped and mapped to a level whose modifiers replace the previous level's, with achievements
 * at the highest and lowest levels.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using System.Linq;

namespace RalsaNo {
	/// <summary>
	/// Live view of one councilman built from saved State; sprite, type and faction are resolved
	/// from the state's keys once, in the constructor.
	/// </summary>
	public class CouncilmanInstance : IIdentifiable {

		protected State state;

		public string Name => state.name;
		public Sprite Sprite { get; private set; }
		public CouncilmanType Type { get; private set; }
		public CouncilFactionType Faction { get; private set; }

		public string Key => Type.Key;

		public CouncilmanInstance(State state) {
			this.state = state;
			Sprite = Utils.GetSprite($"Sprites/Councilmen/{state.icon}", false);
			Type = TypesManager.GetByKeyWithNull<CouncilmanType>(state.councilmanTypeKey);
			Faction = TypesManager.GetByKeyWithNull<CouncilFactionType>(state.factionKey);
		}

		/// <summary>
		/// Returns the held state object itself, which CouncilManager stores as the saved active
		/// head.
		/// </summary>
		public State GetState() {
			return state;
		}

		[System.Serializable]
		public class State {
			public string name;
			public string icon;
			public string councilmanTypeKey;
			public string factionKey;

			public State(string name, string icon, string typeKey, string factionKey) {
				this.name = name;
				this.icon = icon;
				this.councilmanTypeKey = typeKey;
				this.factionKey = factionKey;
			}
		}

	}

	public class CouncilManager {
		/// <summary>
		/// Saved data; its activeCouncilman and potentialCouncilmen are updated together with
		/// ActiveCouncilman and the live candidate list.
		/// </summary>
		State state;
		ModifiersManager modifiersManager;

		List<IconNameSet> iconNameSets;

		public CouncilmanInstance ActiveCouncilman { get; private set; }

		public bool IsNeedsSelectCouncilman => potentialCouncilmen.Count > 0;

		/// <summary>
		/// True once candidates are pending and the force timer has run out, and it stays true
		/// until the list is cleared, so Simulate reopens the council window on every ticking frame
		/// in that state.
		/// </summary>
		public bool IsForceSelectCouncilman => IsNeedsSelectCouncilman && state.timeToForceElections <= 0f;

		public float TimeToForce => state.timeToForceElections;

		public bool IsElectionsActive => state.electionsActive;

		public float TimeToNextElections => state.timeToNextElections;

		public float TimeBetweenElectionsAndForce { get; private set; }

		public List<CouncilFactionType> Factions { get; private set; }

		public int MinInfluence { get; private set; }

		public int MaxInfluence { get; private set; }

		public int ChosenInfluenceDelta { get; private set; }

		public int NotChosenInfluenceDelta { get; private set; }

		List<CouncilmanInstance> potentialCouncilmen = new List<CouncilmanInstance>();
		/// <summary>
		/// Faction level whose modifiers are currently applied, per faction; modifiers are swapped
		/// only when the level from current influence differs from this one.
		/// </summary>
		Dictionary<CouncilFactionType, FactionInfluenceLevel> activeFactionLevels = new Dictionary<CouncilFactionType, FactionInfluenceLevel>();

		public CouncilManager(State state, ModifiersManager modifiersManager) {
			this.state = state;
			this.modifiersManager = modifiersManager;
			Factions = TypesManager.Instance.GetAllEntities<CouncilFactionType>().ToList();
			ActiveCouncilman = state.activeCouncilman == null ? null : new CouncilmanInstance(state.activeCouncilman);
			// A null saved list is replaced by an empty one, so later Clear and Add calls on it
			// succeed.
			if (state.potentialCouncilmen == null) {
				state.potentialCouncilmen = new List<CouncilmanInstance.State>();
			}
			potentialCouncilmen = state.potentialCouncilmen.Select(x => new CouncilmanInstance(x)).ToList();

			MinInfluence = GameConfig.Config.GetValue<int>("config.elections.min-influence");
			MaxInfluence = GameConfig.Config.GetValue<int>("config.elections.max-influence");
			ChosenInfluenceDelta = GameConfig.Config.GetValue<int>("config.elections.selected-influence");
			NotChosenInfluenceDelta = GameConfig.Config.GetValue<int>("config.elections.not-selected-influence");
			TimeBetweenElectionsAndForce = GameConfig.Config.GetValue<int>("config.elections.time-to-select-councilman");

			// Each entry under icon-name-sets becomes a pool of names and icons that candidates
			// are drawn from.
			iconNameSets = ConfigUtils.ParseDictionary<ConfigEntity>(GameConfig.Config.GetChild("councilmen.base"), "icon-name-sets").Select(x => new IconNameSet(x.Key, x.Value)).ToList();
		}

		/// <summary>
		/// Reapplies effects: the head's modifiers, then each faction's level. activeFactionLevels
		/// starts empty, so every faction with a non-null level gets its modifiers applied here.
		/// </summary>
		public void ApplyActiveModifiers() {
			if (ActiveCouncilman != null) {
				ApplyModifier(ActiveCouncilman.Type);
			}
			foreach (var faction in Factions) {
				CheckAndReplaceFactionInfluence(faction);
			}
		}

		/// <summary>
		/// Accepts null to clear the head. The old head's modifiers come off before the new ones go
		/// on, and pending candidates are dropped from both the live list and the saved state.
		/// </summary>
		public void SelectedNewCouncilHead(CouncilmanInstance newCouncilman) {
			if (ActiveCouncilman != null) {
				RemoveModifier(ActiveCouncilman.Type);
			}
			state.activeCouncilman = newCouncilman?.GetState();
			ActiveCouncilman = newCouncilman;
			if (ActiveCouncilman != null) {
				ApplyModifier(ActiveCouncilman.Type);
			}
			
			potentialCouncilmen.Clear();
			state.potentialCouncilmen.Clear();
			foreach (var faction in Factions) {
				// The chosen leader's faction gains ChosenInfluenceDelta and every other faction
				// gets NotChosenInfluenceDelta. A null newCouncilman gives every faction
				// NotChosenInfluenceDelta.
				if (faction == newCouncilman?.Faction) {
					ChangeFactionInfluence(faction, ChosenInfluenceDelta);
				} else {
					ChangeFactionInfluence(faction, NotChosenInfluenceDelta);
				}
			}
		}

		/// <summary>
		/// Does nothing until elections are active or while deltaTime is 0. The force timer runs
		/// only while candidates wait; the election timer runs regardless.
		/// </summary>
		public void Simulate(float deltaTime, float unscaledTime) {
			if (state.electionsActive && deltaTime > 0f) {
				if (potentialCouncilmen.Count > 0) {
					state.timeToForceElections -= deltaTime;
					if (IsForceSelectCouncilman) {
						ForceElections();
					}
					
				}
				state.timeToNextElections -= deltaTime;
				if (state.timeToNextElections <= 0f) {
					DoElections();
					state.timeToNextElections = GetNextElectionsTime();
				}
			}
		}

		public void SetElectionsActive() {
			state.electionsActive = true;
		}

		public List<CouncilmanInstance> GetPotentialCouncilmen() {
			return potentialCouncilmen;
		}

		public int GetFactionInfluence(CouncilFactionType faction) {
			// A faction with no saved value reads the configured start influence; nothing is
			// written back until influence is set.
			return state.factionRelations.GetOrDefault(faction.Key, GameConfig.Config.GetValue<int>("config.elections.start-influence"));
		}

		public FactionInfluenceLevel GetFactionInfluenceLevel(CouncilFactionType faction) {
			return faction.InfluenceLevels.GetValue(GetFactionInfluence(faction));
		}

		public void SetFactionInfluence(CouncilFactionType faction, int influence) {
			// Clamped to MinInfluence..MaxInfluence: with a range of 0 to 10, influence 9 changed
			// by a delta of 3 is stored as 10.
			state.factionRelations[faction.Key] = Mathf.Clamp(influence, MinInfluence, MaxInfluence);
			Debug.LogFormat("Set influence with {0} to: {1}", faction.Name, state.factionRelations[faction.Key]);
			CheckAndReplaceFactionInfluence(faction);
		}

		public void ChangeFactionInfluence(CouncilFactionType faction, int delta) {
			SetFactionInfluence(faction, GetFactionInfluence(faction) + delta);
		}

		public void RefreshCouncilMembers() {
			potentialCouncilmen.Clear();
			state.potentialCouncilmen.Clear();
			DoElections();
		}

		void ApplyModifier(CouncilmanType councilman) {
			modifiersManager.SetModifiers(PlayerCharacter.Instance.PlayerUnit, councilman.Modifiers, true, true);			
		}

		void RemoveModifier(CouncilmanType councilman) {
			modifiersManager.RemoveModifiers(PlayerCharacter.Instance.PlayerUnit, councilman.Modifiers, true, true);
		}

		/// <summary>
		/// Swaps modifiers only when the level has changed, so repeated calls at the same influence
		/// do nothing.
		/// </summary>
		void CheckAndReplaceFactionInfluence(CouncilFactionType faction) {
			var current = GetFactionInfluenceLevel(faction);
			var active = activeFactionLevels.GetOrDefault(faction);
			if (current != active) {
				ReplaceFactionInfluence(faction, current);
			}
		}

		/// <summary>
		/// Removes the previous level's modifiers before applying the new one; a null level leaves
		/// the faction with none applied. Reaching the highest or lowest level grants an
		/// achievement, plus a second one if another faction is at that same extreme.
		/// </summary>
		void ReplaceFactionInfluence(CouncilFactionType faction, FactionInfluenceLevel newLevel) {
			var active = activeFactionLevels.GetOrDefault(faction);
			if (active == newLevel) {
				return;
			}
			if (active != null) {
				RemoveModifier(active);
			}
			activeFactionLevels[faction] = newLevel;
			if (newLevel != null) {
				ApplyModifier(newLevel);
				if (newLevel.IsHighest) {
					SystemsManager.Instance.AchievementsManager.SetAchievement("highest-influence");
					foreach (var f in TypesManager.Instance.GetAllEntities<CouncilFactionType>()) {
						if (f != faction && GetFactionInfluenceLevel(f).IsHighest) {
							SystemsManager.Instance.AchievementsManager.SetAchievement("highest-influence-twice");
						}
					}
				}
				if (newLevel.IsLowest) {
					SystemsManager.Instance.AchievementsManager.SetAchievement("lowest-influence");
					foreach (var f in TypesManager.Instance.GetAllEntities<CouncilFactionType>()) {
						if (f != faction && GetFactionInfluenceLevel(f).IsLowest) {
							SystemsManager.Instance.AchievementsManager.SetAchievement("lowest-influence-twice");
						}
					}
				}
			}
		}

		void ApplyModifier(FactionInfluenceLevel factionLevel) {
			Debug.Log("Activating faction influence bonuses: " + factionLevel.Key);
			modifiersManager.SetModifiers(PlayerCharacter.Instance.PlayerUnit, factionLevel.Modifiers, true, true);
		}

		void RemoveModifier(FactionInfluenceLevel factionLevel) {
			Debug.Log("Removing faction influence bonuses: " + factionLevel.Key);
			modifiersManager.RemoveModifiers(PlayerCharacter.Instance.PlayerUnit, factionLevel.Modifiers, true, true);
		}

		void DoElections() {
			// Elections are skipped when the df-elections-off stat, applied to a base of 0, comes
			// out positive; Simulate still resets the next-election timer.
			if (StatModifiersManager.Instance.ApplyModifiers(0, null, "df-elections-off") > 0) {
				return;
			}
			var count = GameConfig.Config.GetValue<int>("config.elections.max-councilmen-per-elections");
			// The current head's type is excluded from the draw. Types and factions are each drawn
			// without repeats, up to the configured count.
			var allCouncilmen = TypesManager.Instance.GetAllEntities<CouncilmanType>().Where(x => x!=ActiveCouncilman?.Type).ToList();
			var newCouncilmen = Utils.GetMultiNonRecurringRandom(allCouncilmen, count);
			var councilFactions = Utils.GetMultiNonRecurringRandom(Factions, count);

			int elCount = newCouncilmen.Count;
			var namesPool = new HashSet<string>();
			var iconsPool = new HashSet<string>();
			for (int i = 0; i < elCount; i++) {
				var type = newCouncilmen[i];

				var nameAndIconSet = Utils.GetRandomElement(iconNameSets);

				string name;
				string icon;

				// Rerolls while the name or icon is already used in this election. The counter
				// stops after 102 draws, and the last draw is kept even if it repeats.
				int attemptsCounter = 0;
				do {
					nameAndIconSet.GenerateRandomSet(out var fname, out var lname, out icon);
					name = $"{fname} {lname}";
					attemptsCounter++;
				} while (attemptsCounter <= 101 && (namesPool.Contains(name) || iconsPool.Contains(icon)));

				namesPool.Add(name);
				iconsPool.Add(icon);

				// With fewer factions than candidates, later candidates get a random faction from
				// those already drawn.
				var faction = i < councilFactions.Count ? councilFactions[i] : Utils.GetRandomElement(councilFactions);
				var st = type == null ? null : new CouncilmanInstance.State(name, icon, type.Key, faction.Key);
				if (st != null) {
					// Appended to any candidates still pending; RefreshCouncilMembers clears the
					// list first to get a fresh set.
					state.potentialCouncilmen.Add(st);
					potentialCouncilmen.Add(new CouncilmanInstance(st));
				}
			}

			// Each election restarts the countdown before the council window is forced open.
			state.timeToForceElections = TimeBetweenElectionsAndForce;
			SplashMessageSystem.Instance.ShowNotificationSplash(
				TextUtils.GetText("windows.council-window.title"), 
				TextUtils.GetText("windows.council-window.select-leader"),
				"elections-notification",
				SplashMessageSystem.PriorityDefaultNotification);
		}

		float GetNextElectionsTime() {
			// Elections repeat every configured number of cycles, converted to seconds.
			return GameConfig.Config.GetValue<float>("config.elections.cycles-between-elections") * GameConfig.CycleTimeInSeconds;
		}

		void ForceElections() {
			SystemsManager.Instance.PanelManager.OpenCouncilWindow();
		}

		/// <summary>
		/// Name and icon pools for one config set, each with a random selector that weights every
		/// entry 1.
		/// </summary>
		public class IconNameSet {
			public string key;
			public ConfigEntity config;
			public List<string> firstNames;
			public List<string> lastNames;
			public List<string> icons;

			public RandomSelectionWithMemory<string> fnameSelector;
			public RandomSelectionWithMemory<string> lnameSelector;
			public RandomSelectionWithMemory<string> iconSelector;

			public IconNameSet(string key, ConfigEntity config) {
				this.config = config;
				this.key = key;

				parseSet("first-name-pool", out firstNames);
				parseSet("last-name-pool", out lastNames);

				icons = new List<string>();
				// An icon containing # expands to numbered sprites from 1 upward and stops at the
				// first number with no sprite. If only x1 and x2 exist, x# gives x1 and x2.
				foreach (var s in ConfigUtils.ParseSet(this.config, "icons")) {
					if (s.Contains("#")) {
						int cur = 1;
						while (true) {
							var k = s.Replace("#", cur.ToString());
							if (Utils.GetSprite("Sprites/Councilmen", k, true) == null) {
								break;
							}
							icons.Add(k);
							cur++;
						}

					} else {
						icons.Add(s);
					}
				}

				// ToDictionary throws on a repeated key, so each pool's entries must be unique.
				fnameSelector = new RandomSelectionWithMemory<string>(firstNames.ToDictionary(x => x, x => 1f), 1f);
				lnameSelector = new RandomSelectionWithMemory<string>(lastNames.ToDictionary(x => x, x => 1f), 1f);
				iconSelector = new RandomSelectionWithMemory<string>(icons.ToDictionary(x => x, x => 1f), 1f);
			}

			public void GenerateRandomSet(out string fname, out string lname, out string icon) {
				fname = fnameSelector.GetRandomKey();
				lname = lnameSelector.GetRandomKey();
				icon = iconSelector.GetRandomKey();
			}

			/// <summary>
			/// Merges every named text pool into one list; names that resolve to no pool are
			/// skipped.
			/// </summary>
			void parseSet(string configName, out List<string> result) {
				result = new List<string>();
				foreach (var poolName in ConfigUtils.ParseSet(config, configName)) {
					var pool = TextUtils.GetRandomNamePool(poolName);
					if (pool != null) {
						result.AddRange(pool);
					}
				}
			}
		}


		[System.Serializable]
		public class State {
			public CouncilmanInstance.State activeCouncilman;
			public List<CouncilmanInstance.State> potentialCouncilmen = new List<CouncilmanInstance.State>();
			public float timeToForceElections;

			public Dictionary<string, int> factionRelations = new Dictionary<string, int>();

			public bool electionsActive;
			/// <summary>
			/// Starts at -1, so the first ticking Simulate after elections start holds an election
			/// at once.
			/// </summary>
			public float timeToNextElections = -1f;
		}
	}

}
