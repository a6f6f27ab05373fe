/*
 * Tracks one tutorial control step, chosen by the objective's config key, and reports when the
 * player has done it. Timed steps accumulate the time argument only on calls where the action
 * happened. Attack steps count weapon attacks delivered through an event that is subscribed
 * between StepStarted and StepEnded. The other steps poll pause, panel or camera state. The config
 * value time is a duration for timed steps and a required count for attack steps.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class MisisonObjectiveBasicControls : MissionObjectiveBase {
		private Step step;

		float timePassed;
		float neededTime;

		bool journalWasOpen;
		WorldPosition startPosition;
		protected int switchedPause;
		protected bool lastPlayerPaused;
		int meleeAttacks;
		int rangeAttacks;

		public MisisonObjectiveBasicControls(ConfigEntity objectiveConfig) : base(objectiveConfig) {
			// The key must equal a Step name exactly, or Enum.Parse throws.
			step = (Step)System.Enum.Parse(typeof(Step), objectiveConfig.Key);
			neededTime = objectiveConfig.GetValueOrDefault("time", 0.5f);
			SetTexts();
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime) {
			switch (step) {
				case Step.unpause: return CheckPauseUnpause(deltaTime, unscaledTime);
				case Step.movemech: return CheckMechMove(deltaTime, unscaledTime);
				case Step.rotate: return CheckRotateCamera(deltaTime, unscaledTime);
				case Step.zoom: return CheckZoom(deltaTime, unscaledTime);
				case Step.openresearch: return CheckOpenResearch();
				case Step.hovertip: return CheckHoverTip(deltaTime, unscaledTime);
				case Step.openjournal: return CheckOpenJournal();
				case Step.meleeattack: return CheckMeleeAttack();
				case Step.rangedattack: return CheckRangedAttack();
				default: return true;
			}
		}

		public override void StepStarted() {
			// Captured here so that movement is measured from where the step began.
			startPosition = PlayerCharacter.Instance.PlayerUnit.CenterPosition;
			base.StepStarted();
			// The handler is added only for attack steps, and StepEnded removes it under the same
			// condition, so each subscription is paired with a removal.
			if (step == Step.meleeattack || step == Step.rangedattack) {
				PubsubManager.Instance.onPlayerAttack += OnPlayerAttack;
			}
		}

		public override void StepEnded() {
			base.StepEnded();
			if (step == Step.meleeattack || step == Step.rangedattack) {
				PubsubManager.Instance.onPlayerAttack -= OnPlayerAttack;
			}
		}
		public override string GetStatusText() {
			switch (step) {
				case Step.unpause: return switchedPause + " / 2";
				case Step.movemech: return GetCompletePercent() + " / 1";
				case Step.rotate: return GetCompletePercent() + " / 1";
				case Step.zoom: return GetCompletePercent() + " / 1";
				case Step.openresearch: return (CheckOpenResearch() ? "1" : "0") + " / 1";
				// The needed count is rounded up for display, which matches the >= test; e.g. time
				// 2.5 needs 3 attacks and shows 0 / 3.
				case Step.meleeattack: return meleeAttacks + " / " + Mathf.CeilToInt(neededTime);
				case Step.rangedattack: return rangeAttacks + " / " + Mathf.CeilToInt(neededTime);
				default: return "";
			}
		}
		/// <summary>
		/// Counts changes of the pause flag, starting from unpaused, so pausing and then unpausing
		/// gives 2; if the game is already paused when checking starts, the first call counts as a
		/// change.
		/// </summary>
		protected bool CheckPauseUnpause(float deltaTime, float unscaledTime) {
			if (SystemsManager.Instance.TimeManager.IsPlayerPaused != lastPlayerPaused) {
				switchedPause++;
				lastPlayerPaused = SystemsManager.Instance.TimeManager.IsPlayerPaused;
			}
			return switchedPause >= 2;
		}

		/// <summary>
		/// Fraction of the needed time, clamped to 0..1 and shown with one decimal; e.g. 0.2 of 0.5
		/// gives 0.4.
		/// </summary>
		protected string GetCompletePercent() {
			return Mathf.Clamp(timePassed / neededTime, 0, 1).ToString("0.#");
		}

		/// <summary>
		/// Time only accrues on calls where the unit moved since the previous call; the reference
		/// position is updated each time, so continued movement keeps counting.
		/// </summary>
		protected bool CheckMechMove(float deltaTime, float unscaledTime) {
			if (PlayerCharacter.Instance.PlayerUnit.CenterPosition != startPosition) {
				startPosition = PlayerCharacter.Instance.PlayerUnit.CenterPosition;
				return IncreaseTimeAndCheck(unscaledTime);
			}
			return false;
		}

		protected bool CheckRotateCamera(float deltaTime, float unscaledTime) {
			// A missing systems manager or camera counts as no rotation.
			return SystemsManager.Instance?.CameraScript?.RotatedThisFrame == true && IncreaseTimeAndCheck(unscaledTime);
		}

		protected bool CheckZoom(float deltaTime, float unscaledTime) {
			return SystemsManager.Instance?.CameraScript?.ZoomedThisFrame == true && IncreaseTimeAndCheck(unscaledTime);
		}

		protected bool CheckOpenResearch() {
			return SystemsManager.Instance.PanelManager.CurrentOpenPanel is ResearchWindowScript;
		}

		/// <summary>
		/// Adds the unscaledTime argument; completion needs strictly more than neededTime.
		/// </summary>
		protected bool IncreaseTimeAndCheck(float unscaledTime) {
			timePassed += unscaledTime;
			return timePassed > neededTime;
		}

		protected bool CheckHoverTip(float deltaTime, float unscaledTime) {
			return true;
		}

		/// <summary>
		/// Completes only after the journal has been opened and then closed again.
		/// </summary>
		protected bool CheckOpenJournal() {
			var newVal = SystemsManager.Instance.PanelManager.CurrentOpenPanel is JournalWindowScript;
			journalWasOpen |= newVal;
			return journalWasOpen && !newVal;
		}

		protected bool CheckMeleeAttack() {
			return meleeAttacks >= neededTime;
		}

		protected bool CheckRangedAttack() {
			return rangeAttacks >= neededTime;
		}

		/// <summary>
		/// Weapons with range above 2 count as ranged and the rest as melee, whichever attack step
		/// is running.
		/// </summary>
		protected void OnPlayerAttack(ItemComponentWeapon wpn) {
			if (wpn.Range > 2) {
				rangeAttacks++;
			} else {
				meleeAttacks++;
			}
		}

		enum Step {
			unpause,
			movemech,
			rotate,
			zoom,
			openresearch,
			hovertip,
			openjournal,
			meleeattack,
			rangedattack
		}
	}
}
