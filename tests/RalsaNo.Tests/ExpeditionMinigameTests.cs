using System.Linq;
using RalsaNo;
using UnityEngine;
using Xunit;

namespace RalsaNo.Tests
{
	public class ExpeditionMinigameTests
	{
		/// <summary>
		/// The test expedition starts in the middle room of its cross with 25 food for 10 workers,
		/// one food each a move: entering the start room leaves 15, the room above 5, and the top
		/// room runs the food out, which ends it.
		/// </summary>
		[Fact]
		public void TheDebugToolsTestExpeditionRunsUpItsRoomsUntilTheFoodEndsIt()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			Input.SetKey(KeyCode.LeftShift, true);
			for (int i = 0; i < 3; i++)
			{
				NewGame.Press(KeyCode.BackQuote);
			}
			Input.SetKey(KeyCode.LeftShift, false);
			Assert.True(DebugSettings.Instance.enableDebugTools);
			var button = DebugToolsWindowScript.Instance.GetComponentsInChildren<TextButtonSlabScript>(true).Single(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text == "Test Expedition");
			WorldSetup.Click(button);

			var window = Object.FindObjectsOfType<ExpeditionWindowScript>().Single();
			var manager = ExpeditionMinigameManager.Instance;
			var rooms = window.GetComponentsInChildren<ExpeditionMinigameRoomSlabScript>();
			Assert.Equal(25, rooms.Length);
			Assert.Equal(15, manager.ExpeditionData.Food);
			WorldSetup.Click(rooms[3 * 5 + 2]);
			Assert.Equal(new Infrastructure.GridPosition(2, 3), manager.CurrentPosition);
			Assert.Equal(5, manager.ExpeditionData.Food);
			Assert.True(manager.Map.GetRoom(new Infrastructure.GridPosition(2, 4)).IsVisible);

			WorldSetup.Click(rooms[4 * 5 + 2]);

			Assert.Null(ExpeditionMinigameManager.Instance);
			Assert.Empty(Object.FindObjectsOfType<ExpeditionWindowScript>());
		}
	}
}
