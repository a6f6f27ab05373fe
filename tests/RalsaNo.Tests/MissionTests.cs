/*
 * Checks the mission system in a fresh game with seed 1234, each test in its own
 * GameTestEnvironment. The starting mission's single objective completes once a shack stands, and
 * the HUD display then offers a complete button that finishes the mission. Another test finalizes
 * that mission and expects one requiring it to count as complete, and another keeps its progress
 * through a quicksave and load. BuildShack serves three of the tests, and the last test drives the
 * player character with a held key.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace RalsaNo.Tests
{
	public class MissionTests
	{
		/// <summary>
		/// Builds a shack on the first free site beside the command centre, as the first mission asks.
		/// </summary>
		private static void BuildShack(MapInstance map)
		{
			var shack = TypesManager.Instance.GetByKey<ConstructionType>("shack");
			// The funds go in before the site search and the build, so the build has money to draw
			// on.
			PlayerCharacter.Instance.Inventory.AddItem("funds", 30);
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition;
			// Tries a 17 by 17 square of positions, offsets -8 to 8 around the command centre, x
			// outer and y inner, so (-8,-8) comes first. The first position IsMatchBuildLimits
			// accepts is taken, and First throws if none passes.
			var site = Enumerable.Range(-8, 17).SelectMany(dx => Enumerable.Range(-8, 17).Select(dy => new WorldPosition(center.x + dx, center.y + dy)))
				.First(p => SystemsManager.Instance.BuildManager.IsMatchBuildLimits(shack, map, p, 0, false, out _));
			// A null result means the build was refused.
			Assert.NotNull(SystemsManager.Instance.BuildManager.BuildObject(shack, map, site, 0));
			// The frames let the game update after the build, before the callers check objectives.
			NewGame.RunFrames(5);
		}

		[Fact]
		public void TheFirstMissionStartsAndItsObjectiveCompletesWhenItsBuildingStands()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var missions = SystemsManager.Instance.MissionSystem;
			// Assert.Single fails if there is not exactly one starting mission, and returns that
			// mission.
			var mission = Assert.Single(missions.ActiveMissions, m => m.IsStartingMission);
			var objective = mission.Objectives.Single();
			// The objective starts incomplete, so the later true can only come from the shack.
			Assert.False(missions.IsObjectiveComplete(mission, objective.Key));

			BuildShack(map);

			Assert.True(missions.IsObjectiveComplete(mission, objective.Key));
		}

		[Fact]
		public void TheCompleteButtonOnTheHudFinishesAMissionWhoseObjectivesAreMet()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var missions = SystemsManager.Instance.MissionSystem;
			var first = missions.ActiveMissions.Single(m => m.IsStartingMission);
			// One frame lets the HUD create its mission displays before one is looked up.
			NewGame.RunFrames(1);
			var display = Object.FindObjectsOfType<HudMissionDisplay>().Single(d => d.Mission == first);
			// No button shows while the objective is unmet.
			Assert.Empty(display.GetComponentsInChildren<TextButtonSlabScript>());

			BuildShack(map);
			// Single asserts the shack made exactly one button appear.
			display.GetComponentsInChildren<TextButtonSlabScript>().Single().OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
			NewGame.RunFrames(1);

			Assert.True(missions.IsMissionComplete(first));
			Assert.DoesNotContain(first, missions.ActiveMissions);
			// Unity's bool conversion of the display is false once it has been destroyed.
			Assert.False(display);
		}

		[Fact]
		public void ANextMissionThatRequiresTheFinishedOneStarts()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var missions = SystemsManager.Instance.MissionSystem;
			var first = missions.ActiveMissions.Single(m => m.IsStartingMission);
			// This edits the loaded mission type in memory, making tutorial-end depend on the
			// first mission.
			TypesManager.Instance.GetByKey<MissionType>("tutorial-end").PrereqMissions.Add(first);

			missions.FinalizeMission(first);
			NewGame.RunFrames(1);

			Assert.True(missions.IsMissionComplete("tutorial-end"));
		}

		[Fact]
		public void AMissionsProgressIsKeptThroughASaveAndLoad()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var first = SystemsManager.Instance.MissionSystem.ActiveMissions.Single(m => m.IsStartingMission);
			BuildShack(map);

			SystemsManager.Instance.SaveSystem.QuickSave();
			// SavedGame.Load runs a frame itself, and one more follows.
			SavedGame.Load(SaveGameSystem.GetLatestQuicksave());
			NewGame.RunFrames(1);

			// The system and mission are looked up again after the load, and the mission is
			// matched by key rather than by the old reference.
			var missions = SystemsManager.Instance.MissionSystem;
			var loaded = missions.ActiveMissions.Single(m => m.Key == first.Key);
			Assert.True(missions.IsObjectiveComplete(loaded, first.Objectives.Single().Key));
		}

		[Fact]
		public void ThePlayerCharacterWalksWhileAMoveKeyIsHeld()
		{
			using var environment = new GameTestEnvironment();
			NewGame.Start(environment, 1234);
			var start = PlayerCharacter.Instance.Position;

			Input.SetKey(KeyCode.D, true);
			// Thirty frames of 1/30 s hold D for one second, and ten more run after release.
			NewGame.RunFrames(30);
			Input.SetKey(KeyCode.D, false);
			NewGame.RunFrames(10);

			// A squared distance above 1 means the character moved more than one unit.
			Assert.True(MapUtils.GetDistanceSquared(start, PlayerCharacter.Instance.Position) > 1f);
		}
	}
}
