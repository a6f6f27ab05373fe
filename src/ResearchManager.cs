/*
 * Tracks research progress, completions and the research queue, with all persistent data in a
 * serializable State. The queue is stored as ids. placeInQueue caches 1-based positions and
 * CurrentResearch is the head, so CacheResearchQueue must run after every queue change. Completing
 * a research records it, applies its modifiers to the player unit through CacheCompletedResearch,
 * removes it from the queue and dispatches events. Repeating researches count their completions,
 * cost more each time and reapply their modifiers scaled by that count. InitAfterCaching replays
 * saved completions so their modifiers are in effect after loading.
 */
namespace RalsaNo
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Infrastructure;
	using UnityEngine;

	public class ResearchManager
	{
		public static ResearchManager Instance { get; set; }
		public ResearchType CurrentResearch { get; protected set; }
		public int CompletedResearchCount => state.completedResearches.Count;

		protected State state;
		protected SystemsManager systemsManager;
		/// <summary>
		/// 1-based position in the queue; GetPlaceInQueue returns -1 for researches not in it.
		/// </summary>
		protected Dictionary<ResearchType, int> placeInQueue = new Dictionary<ResearchType, int>();
		/// <summary>
		/// Maps a research to the researches that list it directly as a prereq, so removing a
		/// research can also remove its queued dependents.
		/// </summary>
		protected Dictionary<ResearchType, HashSet<ResearchType>> reverseGraph;
		/// <summary>
		/// The scaled modifier set currently applied for each repeating research, kept so it can be
		/// removed before a larger one replaces it.
		/// </summary>
		protected Dictionary<ResearchType, ModifierSet> repeatingResearchSets = new Dictionary<ResearchType, ModifierSet>();
		private int totalRequiredResearchForAchievement;
		private int actualResearchForAchievement;

		public ResearchManager(State state, SystemsManager systemsManager)
		{
			this.state = state;
			this.systemsManager = systemsManager;

			if (this.state.completedRepeatingResearch == null)
			{
				this.state.completedRepeatingResearch = new Dictionary<int, int>();
			}

			// Ids that no longer resolve are dropped, so the queue never yields a null
			// CurrentResearch.
			this.state.researchQueue.RemoveAll(x => TypesManager.GetByIdWithNull<ResearchType>(x) == null);
			this.totalRequiredResearchForAchievement = TypesManager.Instance.GetAllEntities<ResearchType>().Where(x => x.RequiredForAchievement).Count();
			this.BuildReverseGraph();
			this.CacheResearchQueue();
		}

		public void InitAfterCaching()
		{
			// Iterates over a copy because stale ids are removed from the set inside the loop.
			foreach (int id in this.state.completedResearches.ToList())
			{
				ResearchType research = TypesManager.GetByIdWithNull<ResearchType>(id);
				if (research == null)
				{
					// on balance changes this happens -- that's ok
					this.state.completedResearches.Remove(id);
					continue;
				}

				this.CacheCompletedResearch(research);
			}

			// Each repeating research is replayed once, and its modifiers are scaled by the stored
			// completion count.
			foreach (ResearchType repeatResearch in this.state.completedRepeatingResearch.Select(x => TypesManager.GetByIdWithNull<ResearchType>(x.Key)).ToArray())
			{
				if (repeatResearch != null)
				{
					this.CacheCompletedResearch(repeatResearch);
				}
			}
		}

		public bool IsResearchComplete(ResearchType research)
		{
			// A null research counts as complete, so a null prereq never blocks anything.
			return research == null || this.state.completedResearches.Contains(research.Id);
		}

		public bool IsResearchUnlocked(ResearchType research)
		{
			// GetResearchProgress returns -1 only when a research is incomplete and has no
			// progress entry, so an entry created by UnlockResearch or AdvanceResearch makes it
			// unlocked.
			return research.StartCosts.IsEmpty || this.GetResearchProgress(research) >= 0;
		}

		public void CacheResearchQueue()
		{
			this.CurrentResearch = this.state.researchQueue.Count == 0 ? null : TypesManager.GetByIdWithNull<ResearchType>(this.state.researchQueue.First());
			this.placeInQueue.Clear();

			for (int index = 0; index < this.state.researchQueue.Count; index++)
			{
				this.placeInQueue[TypesManager.GetByIdWithNull<ResearchType>(this.state.researchQueue[index])] = index + 1;
			}
		}

		public int GetPlaceInQueue(ResearchType research)
		{
			return this.placeInQueue.GetOrDefault(research, -1);
		}

		public void SetQueue(ResearchType research)
		{
			this.state.researchQueue.Clear();
			this.placeInQueue.Clear();
			this.AddToQueue(research);
		}

		public void AddToQueue(ResearchType research)
		{
			// Adding a research that is already queued toggles it off, and also removes its queued
			// dependents.
			if (this.placeInQueue.ContainsKey(research))
			{
				this.RemoveFromQueue(research);
				this.CacheResearchQueue();
				return;
			}

			HashSet<ResearchType> newRequirements = new HashSet<ResearchType>();
			this.GetUncompletePrereqs(research, newRequirements);

			// The research and its incomplete prereqs are appended in order of Position.x * 100 +
			// Position.y, so for example (2,5) gives 205 and comes before (3,0) at 300; entries
			// already queued are skipped.
			foreach (ResearchType requirement in newRequirements.OrderBy(x => x.Position.x * 100 + x.Position.y))
			{
				if (!this.placeInQueue.ContainsKey(requirement))
				{
					this.state.researchQueue.Add(requirement.Id);
				}
			}

			this.CacheResearchQueue();
		}

		public void GetUncompletePrereqs(ResearchType research, HashSet<ResearchType> result)
		{
			// Recursion stops at completed researches, and the HashSet absorbs prereqs reached
			// through more than one path.
			if (this.IsResearchComplete(research))
			{
				return;
			}

			result.Add(research);

			foreach (ResearchType prereq in research.Prereqs)
			{
				this.GetUncompletePrereqs(prereq, result);
			}
		}

		public void UnlockResearch(ResearchType research)
		{
			// only unlock once, so we don't lose progress
			if (!this.state.researchProgress.ContainsKey(research.Id))
			{
				AnalyticsManager.LogGenericEvent("PlayerActions:Research:Unlock:" + research.Key);
				// A zero entry is enough to count as unlocked, and the ContainsKey check keeps
				// existing progress from being overwritten.
				this.state.researchProgress[research.Id] = 0;
			}
		}

		public int AdvanceResearch(ResearchType researchType, int progress)
		{
			if (this.IsResearchComplete(researchType))
			{
				return 0;
			}

			if (!this.state.researchProgress.ContainsKey(researchType.Id))
			{
				this.state.researchProgress[researchType.Id] = 0;
			}

			this.state.researchProgress[researchType.Id] += progress;
			int required = this.GetAdjustedResearchCosts(researchType);

			if (this.state.researchProgress[researchType.Id] >= required)
			{
				// The return value is the progress actually consumed. Example: required 100 and
				// stored 90, then adding 30 gives 120, unused 20, and 10 is returned.
				int unused = Mathf.RoundToInt(this.state.researchProgress[researchType.Id]) - required;
				this.CompleteResearch(researchType);
				return progress - unused;
			}

			return progress;
		}

		public void CompleteResearch(ResearchType researchType)
		{
			if (researchType.IsRepeating)
			{
				this.state.completedRepeatingResearch[researchType.Id] = this.state.completedRepeatingResearch.GetOrDefault(researchType.Id, 0) + 1;
			}
			else
			{
				// A non-repeating research is stored as complete; a repeating one never enters
				// completedResearches, so IsResearchComplete stays false and it can keep
				// advancing.
				this.state.completedResearches.Add(researchType.Id);
			}

			// Progress is reset so a repeating research starts again from zero with its higher
			// cost, and stays unlocked.
			if (researchType.IsRepeating)
			{
				this.state.researchProgress[researchType.Id] = 0;
			}
			else
			{
				this.state.researchProgress.Remove(researchType.Id);
			}

			this.CacheCompletedResearch(researchType);

			SplashMessageSystem.Instance.ShowUnlockSplash(TextUtils.GetText("unlocks.research-complete"), 
														researchType.Name, 
														researchType.Modifiers);

			if (!researchType.IsRepeating)
			{
				// A repeating research stays in the queue, so it remains CurrentResearch while it
				// is at the head.
				this.state.researchQueue.Remove(researchType.Id);
				this.CacheResearchQueue();
			}

			PubsubManager.Instance?.DispatchConstructionTypeChanged();
			PubsubManager.Instance?.DispatchResearchComplete(researchType);
			Debug.Log("Research complete: " + researchType.Key);
			AnalyticsManager.LogGenericEvent("PlayerActions:Research:Complete:" + researchType.Key);
		}

		public IEnumerable<ResearchType> GetPossibleResearches()
		{
			return ResearchType.AllNonHidden.Where(x => !this.IsResearchComplete(x) && x.IsUnlocked && this.ArePrereqsMet(x));
		}

		public float GetResearchProgress(ResearchType researchType)
		{
			if (this.IsResearchComplete(researchType))
			{
				return this.GetAdjustedResearchCosts(researchType);
			}

			return this.state.researchProgress.GetOrDefault(researchType.Id, -1);
		}

		public void GetResearchProgressExact(ResearchType researchType, out int have, out int need)
		{
			need = this.GetAdjustedResearchCosts(researchType);
			have = Mathf.RoundToInt(this.state.researchProgress.GetOrDefault(researchType.Id, 0));
		}

		public bool ArePrereqsMet(ResearchType research)
		{
			foreach (ResearchType prereq in research.Prereqs)
			{
				if (!this.IsResearchComplete(prereq))
				{
					return false;
				}
			}

			return true;
		}

		public int GetRepeatingResearchCompleteTimes(ResearchType research)
		{
			return this.state.completedRepeatingResearch.GetOrDefault(research.Id, 0);
		}

		public int GetAdjustedResearchCosts(ResearchType research)
		{
			if (!research.IsRepeating)
			{
				return research.ResearchPointsBase;
			}

			// Example: base 100, 50 extra per repeat and 2 completions gives 200.
			return research.ResearchPointsBase + (research.ExtraPerRepeat * this.GetRepeatingResearchCompleteTimes(research));
		}

		protected void CacheCompletedResearch(ResearchType researchType)
		{
			if (!string.IsNullOrEmpty(researchType.AchievementOnBuild))
			{
				SystemsManager.Instance.AchievementsManager.SetAchievement(researchType.AchievementOnBuild);
			}

			if (researchType.RequiredForAchievement)
			{
				// Counted on every call, including the replay in InitAfterCaching and each
				// completion of a repeating research.
				actualResearchForAchievement++;
				if (actualResearchForAchievement >= totalRequiredResearchForAchievement)
				{
					systemsManager.AchievementsManager.SetAchievement("all-research");
				}
			}

			if (researchType.IsRepeating)
			{
				this.CacheRepeatingResearch(researchType);
				return;
			}

			if (researchType.Modifiers != null)
			{
				ModifiersManager.Instance.SetModifiers(PlayerCharacter.Instance.PlayerUnit, researchType.Modifiers);
			}
		}

		protected void CacheRepeatingResearch(ResearchType researchType)
		{
			// The set for the previous count is removed first, so sets for earlier counts do not
			// stack with the new one.
			if (this.repeatingResearchSets.ContainsKey(researchType))
			{
				ModifiersManager.Instance.RemoveModifiers(PlayerCharacter.Instance.PlayerUnit, this.repeatingResearchSets[researchType]);
				this.repeatingResearchSets.Remove(researchType);
			}

			if (researchType.Modifiers != null)
			{
				// The multiplier is the completion count; for example, a third completion applies
				// the modifiers scaled by 3.
				ModifierSet set = ModifierSet.CopyWithStatMultiplier(researchType.Modifiers, this.GetRepeatingResearchCompleteTimes(researchType));
				ModifiersManager.Instance.SetModifiers(PlayerCharacter.Instance.PlayerUnit, set);
				this.repeatingResearchSets[researchType] = set;
			}
		}

		protected void BuildReverseGraph()
		{
			// Built only once; later calls keep the existing graph.
			if (this.reverseGraph != null)
			{
				return;
			}

			this.reverseGraph = new Dictionary<ResearchType, HashSet<ResearchType>>();

			foreach (ResearchType research in ResearchType.AllNonHidden)
			{
				if (research.Prereqs != null)
				{
					foreach (ResearchType prereq in research.Prereqs)
					{
						this.reverseGraph.GetOrAddNew(prereq).Add(research);
					}
				}
			}
		}

		private void RemoveFromQueue(ResearchType research)
		{
			// Dependents still in the queue are removed first, recursively. placeInQueue is not
			// refreshed here, so the caller must run CacheResearchQueue afterwards.
			foreach (ResearchType revdep in this.reverseGraph.GetOrDefault(research, new HashSet<ResearchType>()))
			{
				if (this.placeInQueue.ContainsKey(revdep))
				{
					this.RemoveFromQueue(revdep);
				}
			}

			this.state.researchQueue.Remove(research.Id);
		}

		[Serializable]
		public class State
		{
			/// <summary>
			/// Progress keyed by research id; a missing entry means the research is not unlocked.
			/// </summary>
			public Dictionary<int, float> researchProgress;
			public HashSet<int> completedResearches;
			public Dictionary<int, int> completedRepeatingResearch;
			public List<int> researchQueue;

			public State()
			{
				this.researchProgress = new Dictionary<int, float>();
				this.completedResearches = new HashSet<int>();
				this.completedRepeatingResearch = new Dictionary<int, int>();
				this.researchQueue = new List<int>();
			}
		}
	}
}
