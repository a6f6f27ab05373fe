/*
 * Skipping the starting mission through its HUD skip button and confirming in the yes/no window is
 * checked to end the tutorial. Raid time should then run again, and the tutorial-end speed bonus
 * should apply.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalsaNo.Tests
{
	public class TutorialEndTests
	{
		[Fact]
		public void SkippingTheLastTutorialStepEndsTheTutorialSoRaidTimeRunsAndItsBonusApplies()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var missions = SystemsManager.Instance.MissionSystem;
			var first = missions.ActiveMissions.Single(m => m.IsStartingMission);
			NewGame.RunFrames(1);
			// One frame after the start, threat and raid time are paused while the tutorial runs.
			Assert.True(SystemsManager.Instance.PauseThreatAndRaidTime);

			var display = Object.FindObjectsOfType<HudMissionDisplay>().Single(d => d.Mission == first);
			// The skip button opens a yes/no window, whose yes button confirms the skip.
			WorldSetup.Click(display.transform.Find("skipButton").GetComponent<Button>());
			WorldSetup.Click(Object.FindObjectsOfType<YesNoWindowScript>().Single().transform.Find("yesButton").GetComponent<Button>());
			NewGame.RunFrames(1);

			Assert.True(SystemsManager.Instance.GameState.tutorialFinished);
			Assert.True(missions.IsMissionComplete("tutorial-end"));
			Assert.False(SystemsManager.Instance.PauseThreatAndRaidTime);
			// A base speed of 1 becomes 1.1, compared to 3 decimal places.
			Assert.Equal(1.1f, StatModifiersManager.Instance.ApplyModifiers(1f, PlayerCharacter.Instance.PlayerUnit, "speed"), 3);
		}
	}
}
