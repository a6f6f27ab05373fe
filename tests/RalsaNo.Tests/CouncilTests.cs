using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class CouncilTests
	{
		[Fact]
		public void ElectingACouncilmanShiftsFactionInfluence()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var council = SystemsManager.Instance.CouncilManager;

			// Reaching a city size that activates elections calls this.
			council.SetElectionsActive();
			NewGame.RunFrames(2);
			var candidates = council.GetPotentialCouncilmen().ToList();
			Assert.Equal(3, candidates.Count);
			var chosen = candidates.First(c => c.Type.Key == "quartermaster");

			// The council window calls this once the player confirms the choice.
			council.SelectedNewCouncilHead(chosen);
			NewGame.RunFrames(2);

			Assert.Same(chosen, council.ActiveCouncilman);
			Assert.False(council.IsNeedsSelectCouncilman);
			Assert.All(council.Factions, f => Assert.Equal(f == chosen.Faction ? 60 : 45, council.GetFactionInfluence(f)));
			Assert.Equal(1.25f, StatModifiersManager.Instance.ApplyModifiers(1, null, "expedition-speed"), 3);
		}

		[Fact]
		public void InfluenceStopsAtItsLimitAndTheHighestLevelGrantsItsBonus()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var council = SystemsManager.Instance.CouncilManager;
			var traders = TypesManager.Instance.GetByKey<CouncilFactionType>("traders");

			council.ChangeFactionInfluence(traders, 70);

			Assert.Equal(council.MaxInfluence, council.GetFactionInfluence(traders));
			Assert.True(council.GetFactionInfluenceLevel(traders).IsHighest);
			Assert.Equal(0.9f, StatModifiersManager.Instance.ApplyModifiers(1, null, "expedition-costs"), 3);

			council.ChangeFactionInfluence(traders, -40);
			Assert.Equal(1f, StatModifiersManager.Instance.ApplyModifiers(1, null, "expedition-costs"), 3);
		}
	}
}
