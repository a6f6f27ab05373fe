using System;
using System.Linq;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	/// <summary>
	/// The settings of a new game for the chosen tribe: city name, tutorial, difficulty over time,
	/// each difficulty setting with the score multiplier they give, and the tribe's game modes.
	/// Starting remembers the difficulty pick and hands the settings to the callback; NewGameStarter
	/// reads them from CurrentNewGameData.
	/// </summary>
	public class NewGameWindowScript : WindowPanelBaseScript
	{
		private const string PrefKeyTutorial = "~NEWGAME-TUTORIAL~";

		[SerializeField]
		private TMP_InputField cityNameInput;
		[SerializeField]
		private WidgetToggleScript tutorialToggle;
		[SerializeField]
		private WidgetToggleScript difficultyOverTimeToggle;
		[SerializeField]
		private Transform difficultyParent;
		[SerializeField]
		private TextMeshProUGUI scoreMultiplierText;
		[SerializeField]
		private TextMeshProUGUI gameModesText;
		[SerializeField]
		private TextButtonSlabScript startButton;

		private Action<NewGameSettingsData> onStart;
		private NewGameSettingsData data;

		public static NewGameSettingsData CurrentNewGameData { get; set; }

		public static void SetTutorialOnDefault(bool on)
		{
			PlayerPrefs.SetInt(PrefKeyTutorial, on ? 1 : 0);
		}

		public void Initialize(Action<NewGameSettingsData> onStart, TribeType tribe)
		{
			// As in the tribe window, a fresh global state holds the types that the difficulty
			// values read while the window is open; starting destroys it again.
			GlobalSystemsManager.DestroyInstance();
			GlobalSystemsManager.CreateNew(new RalsaNo.State.GameState());
			Initialize(TextUtils.GetText("windows.newgame.title"));
			this.onStart = onStart;
			data = new NewGameSettingsData
			{
				tribeKey = tribe.Key,
				cityName = TextUtils.GetRandomNameFromPool("city-names"),
				tutorial = PlayerPrefs.GetInt(PrefKeyTutorial, 1) == 1,
				difficultyOverTime = true,
				difficulty = DifficultyManager.CreateDefaultState(true),
				gameModes = tribe.GameModes
			};
			cityNameInput.text = data.cityName;
			tutorialToggle.Initialize(TextUtils.GetText("windows.newgame.tutorial"), data.tutorial, on => data.tutorial = on);
			difficultyOverTimeToggle.Initialize(TextUtils.GetText("windows.newgame.difficulty-over-time"), data.difficultyOverTime, on => data.difficultyOverTime = on);
			startButton.Initialize(TextSlabContent.CreateFromKey("windows.newgame.start"), new UnityActions { onClick = StartClicked }, null);
			gameModesText.text = data.gameModes.Length == 0 ? "" : TextUtils.GetText("windows.newgame.game-modes", string.Join(", ", data.gameModes));

			// One dropdown a setting, its options the setting's values with their hovers; the
			// dropdown's button carries the setting's key as its name.
			difficultyParent.DestroyChildren();
			foreach (var setting in DifficultyManager.GetAllDifficulties())
			{
				string settingId = setting.Key;
				var values = setting.Value.possibleValues.Keys.ToArray();
				var dropdown = SettingsDropdownScript.Create(values,
					values.Select(x => TextUtils.GetText("difficulty.settings." + settingId + ".options." + x)).ToArray(),
					setting.Value.possibleValues.Values.Select(x => x.GetHover(settingId)).ToArray(),
					(index, value) => SelectDifficulty(settingId, value), settingId,
					Array.IndexOf(values, data.difficulty.difficultySettings[settingId]), difficultyParent, "difficulty.settings");
				dropdown.GetComponentInChildren<Button>(true).name = settingId;
			}
			ShowScoreMultiplier();
		}

		private void SelectDifficulty(string settingId, string value)
		{
			data.difficulty.difficultySettings[settingId] = value;
			ShowScoreMultiplier();
		}

		private void ShowScoreMultiplier()
		{
			scoreMultiplierText.text = TextUtils.GetText("windows.newgame.score-multiplier", DifficultyManager.GetScoreMultiplier(data.difficulty));
		}

		private void StartClicked()
		{
			if (!string.IsNullOrWhiteSpace(cityNameInput.text))
			{
				data.cityName = cityNameInput.text;
			}
			SetTutorialOnDefault(data.tutorial);
			DifficultyManager.SaveLastDifficulties(data.difficulty);
			GlobalSystemsManager.DestroyInstance();
			Close();
			onStart(data);
		}

		public class NewGameSettingsData
		{
			public string tribeKey;
			public string cityName;
			public bool tutorial;
			public bool difficultyOverTime;
			public DifficultyManager.State difficulty;
			public string[] gameModes;
		}
	}
}
