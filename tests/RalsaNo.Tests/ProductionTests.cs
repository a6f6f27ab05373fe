/*
 * Tests a farm's food output on the BuildEconomy starting map. Time is given in production cycles,
 * which RunCycles turns into frames. Food is read from the farm's own output inventory.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
	public class ProductionTests
	{
		private static int Food(MapObject farm) => farm.GetComponentOfType<MapObjectComponentProduction>().OutputInventory.GetItemCount(TypesManager.Instance.GetByKey<ItemType>("food"));

		/// <summary>
		/// Frames = round(cycles × CycleTimeInSeconds / FrameSeconds). Half-cycle counts such as
		/// 2.5 stop mid-cycle, so only whole cycles are counted and frame rounding can't tip the
		/// result.
		/// </summary>
		private static void RunCycles(float cycles) => NewGame.RunFrames(UnityEngine.Mathf.RoundToInt(cycles * GameConfig.CycleTimeInSeconds / NewGame.FrameSeconds));

		[Fact]
		public void AStaffedFarmProducesAFoodEachCycle()
		{
			using var environment = new GameTestEnvironment();
			var map = BuildEconomy.Start(environment);
			var farm = BuildEconomy.Build(map, "farm");

			RunCycles(2.5f);

			Assert.Equal(2, Food(farm));
		}

		[Fact]
		public void OnlyAsManyFarmsProduceAsThereAreWorkers()
		{
			using var environment = new GameTestEnvironment();
			var map = BuildEconomy.Start(environment);
			var farms = new[] { BuildEconomy.Build(map, "farm"), BuildEconomy.Build(map, "farm") };

			RunCycles(2.5f);

			// Sorting makes the check independent of which farm got the worker: one farm has 2
			// food and the other has none.
			Assert.Equal(new[] { 0, 2 }, farms.Select(Food).OrderBy(x => x));
		}

		[Fact]
		public void AFarmStopsWhenItsOutputStorageIsFull()
		{
			using var environment = new GameTestEnvironment();
			var map = BuildEconomy.Start(environment);
			var farm = BuildEconomy.Build(map, "farm");

			RunCycles(6.5f);

			// After 6.5 cycles an unlimited farm would hold 6 food. It holds 3 because it stops
			// once its output storage is full.
			Assert.Equal(3, Food(farm));
			Assert.False(farm.GetComponentOfType<MapObjectComponentProduction>().IsProducing);
		}
	}
}
