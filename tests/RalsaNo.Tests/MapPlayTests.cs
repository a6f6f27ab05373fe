using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using Xunit;

namespace RalsaNo.Tests
{
	/// <summary>
	/// Playing on the map as the player joins it: the mouse over map objects, the mech's weapons and
	/// turrets under fog of war.
	/// </summary>
	public class MapPlayTests
	{
		/// <summary>
		/// Each test starts a seeded game and acts through clicks, key presses, drags or the mouse.
		/// The tests click a turret to select it, lay two road tiles from a laboratory after Tab
		/// and then N, fire a right click at the nearest raider, and let two turrets beside the
		/// command centre clear a raid with fog of war on. The command centre must survive.
		/// </summary>
		[Fact]
		public void AClickOnABuildingOpensItsWindow()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			var turret = Defence.Build(map, "turret");
			// One frame lets the new turret register before it is clicked.
			NewGame.RunFrames(1);

			BuildEconomy.Click(turret.CenterPosition);

			Assert.Same(turret, SelectedObjectPanelScript.Instance.SelectedObject);
			Assert.True(SelectedObjectPanelScript.Instance.gameObject.activeInHierarchy);
		}

		[Fact]
		public void ADragInRailModeLaysRailsFromALaboratoryToTheCommandCentre()
		{
			using var environment = new GameTestEnvironment();
			var map = NewGame.Start(environment, 1234);
			// The laboratory is placed at (35, 30) with rotation 0.
			var lab = SystemsManager.Instance.BuildManager.BuildObject(TypesManager.Instance.GetByKey<ConstructionType>("laboratory"), map, new WorldPosition(35, 30), 0);
			NewGame.Press(KeyCode.Tab);
			NewGame.Press(KeyCode.N);

			// The map lies on the x–z plane, so the drag runs between the tile centres (34.5,
			// 29.5) and (32.5, 32.5) with y at 0. Exactly two road tiles must result, and the
			// laboratory must gain an output slot.
			Player.Program.Drag(new Vector3(34.5f, 0f, 29.5f), new Vector3(32.5f, 0f, 32.5f));

			Assert.Equal(2, map.MapObjects.Count(o => o.Type.Key == "roadtile"));
			Assert.Contains(map.TransportSystem.InputOutputManager.GetObjSlots(lab), slot => slot.IsOutput);
		}

		[Fact]
		public void TheMechsShotLowersARaidersHealth()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			var mech = PlayerCharacter.Instance.PlayerUnit.CenterPosition;
			// The block-enemy-spawn filter marks the tiles where a raid may not appear.
			var blocked = map.BlockedTilesManager.GetOrCreateBlockerMap(TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy-spawn")).blockedTiles;
			// This picks the nearest spawnable tile at least 3 units from the mech, since a
			// squared distance of 9 or more means 3 or more.
			var near = Enumerable.Range(0, map.Size.x).SelectMany(x => Enumerable.Range(0, map.Size.y).Select(y => new GridPosition(x, y)))
				.Where(p => !blocked[p.x, p.y] && MapUtils.GetDistanceSquared(p.ToWorldCenter(), mech) >= 9)
				.OrderBy(p => MapUtils.GetDistanceSquared(p.ToWorldCenter(), mech)).First();
			map.EnemyRaidSystem.SpawnEnemyRaid(0, 1f, near);
			NewGame.RunFrames(1);
			var raiders = Defence.Raiders(map);
			// The raider nearest the mech is the one aimed at.
			var target = raiders.OrderBy(r => MapUtils.GetDistanceSquared(r.CenterPosition, mech)).First();

			// The cannon is the second weapon, fired with the right mouse button at the raider.
			Input.mousePosition = Camera.main.WorldToScreenPoint(target.CenterPosition.ToVector3());
			Input.SetMouseButton(1, true);
			NewGame.RunFrames(1);
			Input.SetMouseButton(1, false);

			// Within 15, any raider's health must drop below its maximum, not only the target's.
			Assert.True(Defence.RunUntil(() => raiders.Any(r => r.HealthComponent.Health < r.HealthComponent.MaxHealth), 15));
		}

		[Fact]
		public void TwoTurretsBesideTheCommandCentreKillARaidWithFogOfWarOn()
		{
			using var environment = new GameTestEnvironment();
			var map = Defence.Start(environment);
			// This confirms that fog of war is on before the raid.
			Assert.False(CameraScript.Instance.RemoveFogOfWar);
			var commandCenter = Defence.CommandCenter(map);
			var center = commandCenter.CenterPosition;
			// The two turrets stand 3 units east and 3 units west of the command centre, and the
			// raid spawns near the eastern one.
			var turret = Defence.Build(map, "turret", new WorldPosition(center.x + 3, center.y));
			Defence.Build(map, "turret", new WorldPosition(center.x - 3, center.y));
			map.EnemyRaidSystem.SpawnEnemyRaid(0, 1f, Defence.SpawnTileNear(map, turret));
			Assert.NotEmpty(Defence.Raiders(map));

			// The raid must be cleared within 900, and the command centre must still be on the map
			// afterwards.
			Assert.True(Defence.RunUntil(() => Defence.Raiders(map).Length == 0, 900));

			Assert.Contains(commandCenter, map.MapObjects);
		}
	}
}
