using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;
using Xunit.Abstractions;

namespace RalsaNo.Tests
{
	public class ExpeditionTests
	{
		private readonly ITestOutputHelper output;
		public ExpeditionTests(ITestOutputHelper output) { this.output = output; }

		[Fact]
		public void AnExpeditionSentFromTheCenterReturnsWithItsReward()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			WorldSetup.Build(map, "expeditioncenter");
			SystemsManager.Instance.GlobalStorageSystem.AddItem(TypesManager.Instance.GetByKey<ItemType>("worker"), 5);
			var manager = map.ExpeditionManager;
			output.WriteLine("options " + manager.Options.Count + " center " + manager.GetExpeditionCenter());
			output.WriteLine("workers " + GameUtils.GetSharedItemCount("worker") + " funds " + GameUtils.GetSharedItemCount("funds"));
			var option = manager.Options.First();
			output.WriteLine($"opt {option.Name} prep {option.PreparationTime} exp {option.ExpeditionTime} workers {option.Workers} rewards {option.Rewards.Count}");
			manager.SelectExpedition(option);
			for (int i = 0; i < 200; i++)
			{
				NewGame.RunFrames(30);
				output.WriteLine($"{i} {manager.Stage} {manager.ProgressPercent} enabled {manager.GetExpeditionCenter().IsEnabledAndNotNull()}");
				if (manager.Stage == ExpeditionManager.ExpeditionStage.Complete) break;
			}
			output.WriteLine("funds " + GameUtils.GetSharedItemCount("funds") + " fuel " + GameUtils.GetSharedItemCount("fuel") + " workers " + GameUtils.GetSharedItemCount("worker"));
			manager.ActivateSelectReward();
			NewGame.RunFrames(2);
			var slabs = UnityEngine.Object.FindObjectsOfType<ExpeditionRewardSlabScript>();
			output.WriteLine("slabs " + slabs.Length);
			slabs.First().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
			NewGame.RunFrames(2);
			output.WriteLine($"{manager.Stage} funds " + GameUtils.GetSharedItemCount("funds") + " fuel " + GameUtils.GetSharedItemCount("fuel") + " workers " + GameUtils.GetSharedItemCount("worker"));
		}
	}
}
