/*
 * Keeps a running play-time total across sessions in PlayerPrefs and holds a hidden popup whose
 * buttons either open the feedback page and then quit, or just quit. Awake sets the static
 * instance and reads the stored counters. RunOnStart hooks WantsToQuit into
 * Application.wantsToQuit at startup, and that handler saves the total and then lets
 * SystemsManager veto the quit. IncreaseTimeInGame has to be called from elsewhere and does
 * nothing before Awake.
 */
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	/// <summary>
	/// Popup asking for feedback when quitting the game
	/// </summary>
	public class QuitFeedbackPopup : MonoBehaviour
	{
		private static QuitFeedbackPopup instance;

		[SerializeField] private Button feedbackButton;
		[SerializeField] private Button quitButton;
		[SerializeField] private GameObject lastTimeText;

		private const string feedbackLeftKey = "_Feedback_Quit_Left_";
		private const string feedbackLeftBuildKey = "_Feedback_Quit_Left_Build_";
		private const string timeInGameKey = "_Total_Time_In_Game_";
		private const string timesAskedFeedbackKey = "_Times_Asked_Feedback_";

		private const float minTotalTimeForFeedback = 5f * 60f;
		private const float minTimeForFeedback = 5f * 60f;
		private const float maxFeedbackAskTimes = 3f;
		
		private float totalTimeInGame;
		private float timeInGame;

		/// <summary>
		/// Checks if the game is allowed to quit
		/// </summary>
		static bool WantsToQuit()
		{
			if (instance != null)
			{
				// Saved on every quit attempt, even one that SystemsManager then cancels.
				PlayerPrefs.SetFloat(timeInGameKey, instance.totalTimeInGame);
			}
			if (SystemsManager.Instance != null)
			{
				bool managerAllowsQuit = SystemsManager.Instance.WantsToQuit();

				if (managerAllowsQuit == false)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Runs at startup without any instance, so the quit hook exists even before Awake.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		static void RunOnStart()
		{
			Application.wantsToQuit += WantsToQuit;
		}

		private void Awake()
		{
			instance = this;
			// The popup starts hidden.
			gameObject.SetActive(false);
			totalTimeInGame = PlayerPrefs.GetFloat(timeInGameKey, 0);
			Debug.Log("Time in game on start: " + totalTimeInGame);
			
			int askedTimes = PlayerPrefs.GetInt(timesAskedFeedbackKey, 0);
			// The "last time" text appears only when the stored ask count is one below the
			// maximum, i.e. 2 with a maximum of 3.
			lastTimeText.gameObject.SetActive(askedTimes == maxFeedbackAskTimes - 1);
			feedbackButton.SetOnClick(LeaveFeedbackAndQuit);
			quitButton.SetOnClick(JustQuit);
			// Survives scene loads, so the instance and its timers persist for the whole session.
			DontDestroyOnLoad(this);
		}

		public static void IncreaseTimeInGame(float time)
		{
			if (instance != null)
			{
				instance.timeInGame += time;
				instance.totalTimeInGame += time;
			}
		}

		protected void LeaveFeedbackAndQuit()
		{
			Application.OpenURL(GameConfig.FeedbackUrl);
			int feedbackLeft = PlayerPrefs.GetInt(feedbackLeftKey, 0);
			// Counts each feedback submission and records the build it was left on.
			PlayerPrefs.SetInt(feedbackLeftKey, feedbackLeft + 1);
			PlayerPrefs.SetInt(feedbackLeftBuildKey, GameConfig.VersionBuildNumber);
			JustQuit();
		}

		protected void JustQuit()
		{
			Application.Quit();
		}
	}
}
