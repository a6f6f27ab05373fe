using System;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// The settings of a new game for the chosen tribe: city name, tutorial and difficulty over
	/// time. Starting hands them to the callback; NewGameStarter reads them from CurrentNewGameData.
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
			Initialize(TextUtils.GetText("windows.newgame.title"));
			this.onStart = onStart;
			data = new NewGameSettingsData
			{
				tribeKey = tribe.Key,
				cityName = TextUtils.GetRandomNameFromPool("city-names"),
				tutorial = PlayerPrefs.GetInt(PrefKeyTutorial, 1) == 1,
				difficultyOverTime = true,
				difficulty = DifficultyManager.CreateDefaultState(true),
				gameModes = new string[0]
			};
			cityNameInput.text = data.cityName;
			tutorialToggle.Initialize(TextUtils.GetText("windows.newgame.tutorial"), data.tutorial, on => data.tutorial = on);
			difficultyOverTimeToggle.Initialize(TextUtils.GetText("windows.newgame.difficulty-over-time"), data.difficultyOverTime, on => data.difficultyOverTime = on);
			startButton.Initialize(TextSlabContent.CreateFromKey("windows.newgame.start"), new UnityActions { onClick = StartClicked }, null);
		}

		private void StartClicked()
		{
			if (!string.IsNullOrWhiteSpace(cityNameInput.text))
			{
				data.cityName = cityNameInput.text;
			}
			SetTutorialOnDefault(data.tutorial);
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
