/*
 * Drives the expedition flow in a new game with seed 1234 that has an expedition centre and five
 * extra workers. The first test plays it through the interface: the centre's widget, the selection
 * window, the wait for completion and the reward slab. The second calls the manager directly to
 * cancel an expedition and then to remove the centre. Both tests check the manager's
 * SelectedExpedition, Stage and Options together with shared item counts. Each step relies on the
 * state left by the one before it.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalsaNo.Tests
{
	public class ExpeditionTests
	{
		/// <summary>
		/// The centre is handed back through the out parameter so that a test can open its widget
		/// or remove it from the map.
		/// </summary>
		private static ExpeditionManager StartWithCenter(GameTestEnvironment environment, out MapObject center)
		{
			var map = NewGame.Start(environment, 1234);
			center = WorldSetup.Build(map, "expeditioncenter");
			WorldSetup.AddWorkers(5);
			return map.ExpeditionManager;
		}

		[Fact]
		public void AnExpeditionSentFromTheCenterReturnsWithItsReward()
		{
			using var environment = new GameTestEnvironment();
			var manager = StartWithCenter(environment, out var center);
			var option = manager.Options.First();
			// Funds are read before anything is selected, so the upfront cost can be checked as
			// the drop from this number.
			int funds = GameUtils.GetSharedItemCount("funds");

			// The player opens the selection from the center's widget, picks the option and sends it.
			var widget = center.GetComponentOfType<MapObjectComponentExpedition>().CreateWidget();
			WorldSetup.Click(widget.GetComponentsInChildren<Button>().First(b => b.name == "selectExpeditionButton"));
			var window = Object.FindObjectsOfType<ExpeditionSelectWindowScript>().First(w => w.IsOpen);
			// Option slabs are told apart only by their object name, which carries the option key
			// in parentheses.
			WorldSetup.Click(window.GetComponentsInChildren<IconTextSlabScript>().First(s => s.name == "slabPrefab (" + option.Key + ")"));
			WorldSetup.Click(window.GetComponentsInChildren<TextButtonSlabScript>().First(b => b.name == "selectButton"));
			Assert.Same(option, manager.SelectedExpedition);
			Assert.Equal(funds - option.GetUpfrontCosts().GetItemCount("funds"), GameUtils.GetSharedItemCount("funds"));

			// The time limit is the option's preparation time plus its expedition time, with 5 to
			// spare.
			WorldSetup.RunUntil(() => manager.Stage == ExpeditionManager.ExpeditionStage.Complete, option.PreparationTime + option.ExpeditionTime + 5);
			// The first option must show up under "scouting" in the game stats, counted exactly
			// once.
			Assert.Equal(1, SystemsManager.Instance.GameState.gameStats.completedExpeditions["scouting"]);

			// Funds and fuel are added together, so a reward paid in either one passes the check
			// below.
			int before = GameUtils.GetSharedItemCount("funds") + GameUtils.GetSharedItemCount("fuel");
			// Passing true includes inactive children, so the reward button is found even if it is
			// not active yet.
			WorldSetup.Click(widget.GetComponentsInChildren<Button>(true).First(b => b.name == "selectRewardButton"));
			var reward = Object.FindObjectsOfType<ExpeditionRewardSlabScript>().First(s => s.transform.parent.name == "optionsParent");
			WorldSetup.Click(reward);

			Assert.True(GameUtils.GetSharedItemCount("funds") + GameUtils.GetSharedItemCount("fuel") > before);
			Assert.Equal(ExpeditionManager.ExpeditionStage.NotSelected, manager.Stage);
			// A collected option leaves the list, unlike the cancelled one in the next test.
			Assert.DoesNotContain(option, manager.Options);
		}

		[Fact]
		public void CancellingOrLosingTheCenterEndsTheExpedition()
		{
			using var environment = new GameTestEnvironment();
			var manager = StartWithCenter(environment, out var center);
			var option = manager.Options.First();
			// The worker count is read before selecting, so the test can check that cancelling
			// returns every worker.
			int workers = GameUtils.GetSharedItemCount("worker");

			manager.SelectExpedition(option);
			WorldSetup.RunUntil(() => manager.Stage == ExpeditionManager.ExpeditionStage.Ongoing, option.PreparationTime + 5);
			manager.CancelExpedition(false);
			Assert.Equal(ExpeditionManager.ExpeditionStage.NotSelected, manager.Stage);
			// Cancelling keeps the option on offer.
			Assert.Contains(option, manager.Options);
			Assert.Equal(workers, GameUtils.GetSharedItemCount("worker"));

			manager.SelectExpedition(option);
			// Two frames pass so the new selection takes effect before the centre is removed.
			NewGame.RunFrames(2);
			MapInstance.CurrentMap.ObjectsManager.RemoveObject(center);
			NewGame.RunFrames(2);
			Assert.Null(manager.SelectedExpedition);
			Assert.Equal(ExpeditionManager.ExpeditionStage.NotSelected, manager.Stage);
			// When the centre is lost, the option is dropped. A plain cancel keeps it.
			Assert.DoesNotContain(option, manager.Options);
		}
	}
}
