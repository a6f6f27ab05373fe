/*
 * Exercises the council system inside a seeded game. StartElections starts a game, switches
 * elections on and advances two frames, and the tests then take one of three routes: pick a
 * candidate through the council window, wait for the window to be forced open, or push faction
 * influence directly. Every check reads the shared singletons SystemsManager.Instance and
 * StatModifiersManager.Instance. Each test owns a GameTestEnvironment that its using declaration
 * disposes.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalsaNo.Tests
{
	public class CouncilTests
	{
		private static CouncilManager StartElections(GameTestEnvironment environment)
		{
			NewGame.Start(environment, 1234);
			var council = SystemsManager.Instance.CouncilManager;
			// Reaching a city size that activates elections calls this.
			council.SetElectionsActive();
			NewGame.RunFrames(2);
			return council;
		}

		private static CouncilWindowScript OpenWindow()
		{
			// Returns null when no council window is open; the forced-window test relies on this
			// before the election is forced.
			return Object.FindObjectsOfType<CouncilWindowScript>().FirstOrDefault(w => w.IsOpen);
		}

		[Fact]
		public void ElectingACouncilmanInTheCouncilWindowShiftsFactionInfluence()
		{
			using var environment = new GameTestEnvironment();
			var council = StartElections(environment);
			var candidates = council.GetPotentialCouncilmen().ToList();
			Assert.Equal(3, candidates.Count);
			// The candidate's list index is reused as the child index of the slab container, so
			// the test assumes the window lists slabs in candidate order.
			int index = candidates.FindIndex(c => c.Type.Key == "quartermaster");
			var chosen = candidates[index];

			SystemsManager.Instance.PanelManager.OpenCouncilWindow();
			NewGame.RunFrames(1);
			// Only cloned slabs are searched, and the first one's parent is taken as the container
			// holding every option.
			var options = OpenWindow().GetComponentsInChildren<CouncilmanSlabScript>().First(s => s.name.EndsWith("(Clone)")).transform.parent;
			WorldSetup.Click(options.GetChild(index).GetComponent<CouncilmanSlabScript>());
			// Choosing a slab only asks for confirmation; the election completes when the yes
			// button of the yes/no window is clicked.
			WorldSetup.Click(Object.FindObjectsOfType<YesNoWindowScript>().SelectMany(w => w.GetComponentsInChildren<Button>()).First(b => b.name == "yesButton"));

			Assert.Same(chosen, council.ActiveCouncilman);
			Assert.False(council.IsNeedsSelectCouncilman);
			// The elected councilman's faction ends at 60 influence and every other faction at 45.
			Assert.All(council.Factions, f => Assert.Equal(f == chosen.Faction ? 60 : 45, council.GetFactionInfluence(f)));
			// Applied to a base of 1, the result is the total multiplier, so 1.25 means expedition
			// speed is raised by a quarter.
			Assert.Equal(1.25f, StatModifiersManager.Instance.ApplyModifiers(1, null, "expedition-speed"), 3);
		}

		[Fact]
		public void AnElectionLeftOpenForcesTheCouncilWindow()
		{
			using var environment = new GameTestEnvironment();
			var council = StartElections(environment);
			Assert.Null(OpenWindow());

			// The frame limit is the forcing delay plus a margin of five.
			WorldSetup.RunUntil(() => OpenWindow() != null, (int)council.TimeBetweenElectionsAndForce + 5);

			Assert.True(council.IsForceSelectCouncilman);
			Assert.Null(council.ActiveCouncilman);
		}

		[Fact]
		public void InfluenceStopsAtItsLimitAndTheHighestLevelGrantsItsBonus()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var council = SystemsManager.Instance.CouncilManager;
			var traders = TypesManager.Instance.GetByKey<CouncilFactionType>("traders");

			// Adding 70 is expected to clamp to MaxInfluence rather than overflow it.
			council.ChangeFactionInfluence(traders, 70);

			Assert.Equal(council.MaxInfluence, council.GetFactionInfluence(traders));
			Assert.True(council.GetFactionInfluenceLevel(traders).IsHighest);
			Assert.Equal(0.9f, StatModifiersManager.Instance.ApplyModifiers(1, null, "expedition-costs"), 3);

			// Taking 40 away drops traders below the highest level, so the expedition-costs
			// multiplier returns to exactly 1.
			council.ChangeFactionInfluence(traders, -40);
			Assert.Equal(1f, StatModifiersManager.Instance.ApplyModifiers(1, null, "expedition-costs"), 3);
		}

		[Fact]
		public void TheEngineersHighestLevelLowersTheBuildCostsThatABlueprintsTooltipShows()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var engineers = TypesManager.Instance.GetByKey<CouncilFactionType>("engineers");
			var shack = TypesManager.Instance.GetByKey<ConstructionType>("shack");

			SystemsManager.Instance.CouncilManager.ChangeFactionInfluence(engineers, 70);

			// Reads the costs the blueprint's hover tooltip would show, from the one container
			// widget among its init data.
			var costs = shack.HoverGenericGetter().Select(w => w.initData).OfType<DisplayBuilderWidgetItemList.CreateContainerInitData>().Single().costs;
			// With the engineers' top-level bonus active, the shack's funds cost shows as 18.
			Assert.Equal(18, costs.Single(i => i.ItemType.Key == "funds").Amount);
		}
	}
}
