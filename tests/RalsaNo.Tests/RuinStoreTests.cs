/*
 * Tests a ruin store's scrap action. PlaceRuin starts a new game, finds free ground, adds a ruin
 * and runs a frame. It then creates the store's widget to get the button named scrapButton. The
 * scrap test clicks that button and runs frames. The other test spends a charge directly and reads
 * the button's state from a freshly built widget.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine.EventSystems;
using Xunit;

namespace RalsaNo.Tests
{
	public class RuinStoreTests
	{
		/// <summary>
		/// Places a ruin on the first free site of a new game and gives its store and its scrap button.
		/// </summary>
		private static MapObjectComponentRuinStore PlaceRuin(GameTestEnvironment environment, out TextButtonSlabScript scrapButton)
		{
			var map = NewGame.Start(environment, 1234);
			var type = TypesManager.Instance.GetByKey<MapObjectType>("ruins");
			// Candidate positions run from 2 to size − 3 on each axis. Each is checked with the
			// ruin's footprint at rotation 0, and the first where no tile holds any object is
			// used.
			var site = Enumerable.Range(2, map.Size.x - 4).SelectMany(x => Enumerable.Range(2, map.Size.y - 4).Select(y => new WorldPosition(x, y)))
				.First(p => new MapObjectPositionCalc(p, type.Size, 0, true).gridPositions.All(t => !map.ObjectsManager.GetObjectsInTile(t).Any()));
			var store = map.AddMapObject(type.CreateObjectState(site, 0)).GetComponentOfType<MapObjectComponentRuinStore>();
			NewGame.RunFrames(1);
			// Single fails the test if the widget has no button named scrapButton, or more than
			// one.
			scrapButton = store.CreateWidget().GetComponentsInChildren<TextButtonSlabScript>().Single(b => b.name == "scrapButton");
			return store;
		}

		[Fact]
		public void ScrappingARuinStoreSpendsItsChargesAndDropsItsLootForThePlayer()
		{
			using var environment = new GameTestEnvironment();
			var store = PlaceRuin(environment, out var scrapButton);
			int before = GameUtils.GetSharedItemCount("funds");
			Assert.Equal(2, store.GetCharges());
			Assert.True(scrapButton.Enabled);

			scrapButton.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
			// 240 frames give the scrap time to finish before charges and funds are checked.
			NewGame.RunFrames(240);

			Assert.Equal(0, store.GetCharges());
			Assert.False(store.CanScrap());
			// Scrapping both charges adds 4 funds to the shared storage.
			Assert.Equal(before + 4, GameUtils.GetSharedItemCount("funds"));
		}

		[Fact]
		public void ARuinStoreWithASpentChargeCanNoLongerBeScrapped()
		{
			using var environment = new GameTestEnvironment();
			var store = PlaceRuin(environment, out _);

			Assert.True(store.DecreaseCharge());

			Assert.Equal(1, store.GetCharges());
			// With one of two charges spent the store can no longer be scrapped, and a widget
			// built now shows the button disabled.
			Assert.False(store.CreateWidget().GetComponentsInChildren<TextButtonSlabScript>().Single(b => b.name == "scrapButton").Enabled);
		}
	}
}
