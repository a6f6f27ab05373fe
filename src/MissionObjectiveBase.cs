/*
 * Base for mission objectives: it derives the text, hover and image keys from the config path,
 * highlights the configured HUD buttons while the step runs and supplies a default status.
 * Subclasses call SetTexts from their constructors, override IsObjectiveComplete and call the base
 * StepStarted and StepEnded. SetMission stores the owning mission, which subclasses pass on when
 * they fetch saved state.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo {
	public abstract class MissionObjectiveBase {
		protected string textKey;
		protected string hoverFormat;
		protected string imagesFormat;
		protected bool isComplete;
		protected int neededAmount = 1;
		protected MissionType mission;
		protected ConfigEntity objectiveConfig;
		protected HashSet<string> highlightButtons;

		public string Text { get; protected set; }
		public TutorialMessageInstance[] Messages { get; protected set; }
		public string Key { get; protected set; }
		public MessageSet ObjectiveStartMessages { get; protected set; }

		public MissionObjectiveBase(ConfigEntity objectiveConfig) {
			this.objectiveConfig = objectiveConfig;
			Key = objectiveConfig.Key;
			// For the path missions.intro.objectives.move, index Length-3 is intro, giving the
			// text key missions.intro.objectives.move, the hover format
			// missions.intro.objectives.move-hover{0} and the image format mission_intro_move{0}.
			var paths = objectiveConfig.ConfigPath.Split('.');
			var missionKey = paths[paths.Length - 3]; //missions.[missionkey].objectives, this class has no direct access
			textKey = objectiveConfig.GetValueOrDefault("text", "missions." + missionKey + ".objectives." + objectiveConfig.Key);
			// A configured text value overrides both the text key and the hover prefix.
			hoverFormat = objectiveConfig.GetValueOrDefault("text", "missions." + missionKey + ".objectives." + objectiveConfig.Key) + "-hover{0}";
			imagesFormat = "mission_" + missionKey + "_" + objectiveConfig.Key + "{0}";

			ObjectiveStartMessages = new MessageSet(hoverFormat, true);
			highlightButtons = ConfigUtils.ParseSet(objectiveConfig, "highlight-buttons");
		}

		public void SetMission(MissionType mission) {
			this.mission = mission;
		}

		public virtual void StepStarted() {
			foreach (var item in highlightButtons) {
				HudButtonHighlightSystem.Instance.HighlightButton(item);
			}
		}

		public virtual void StepEnded() {
			foreach (var item in highlightButtons) {
				HudButtonHighlightSystem.Instance.ClearButton(item);
			}
		}

		public virtual string GetStatusText() {
			// With neededAmount 1, reads 0 / 1 until SetComplete is called and 1 / 1 after.
			return (isComplete ? neededAmount : 0) + " / " + neededAmount;
		}

		public void SetComplete() {
			isComplete = true;
		}

		protected void SetTexts(params object[] data) {
			// data fills the placeholders of both the objective text and its tutorial messages.
			Text = TextUtils.FormatHighlight(TextUtils.GetText(textKey, data));
			Messages = TutorialMessageInstance.CreateSet(hoverFormat, imagesFormat, "Tutorial", data);
		}

		public abstract bool IsObjectiveComplete(float deltaTime, float unscaledTime);
	}
}
