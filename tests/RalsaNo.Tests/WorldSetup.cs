using System;
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace RalsaNo.Tests
{
	/// <summary>
	/// Shared steps of the tests of the world beyond the city: a building placed beside the command
	/// centre, workers, a player's click, and frames run until something happens.
	/// </summary>
	internal static class WorldSetup
	{
		public static MapObject Build(MapInstance map, string construction)
		{
			PlayerCharacter.Instance.Inventory.AddItem("funds", 100);
			var type = TypesManager.Instance.GetByKey<ConstructionType>(construction);
			var obj = SystemsManager.Instance.BuildManager.BuildObject(type, map, BuildEconomy.FreeSpot(map, type), 0);
			NewGame.RunFrames(5);
			Assert.NotNull(obj);
			return obj;
		}

		/// <summary>
		/// Workers are a global item, which the city's housing would otherwise supply.
		/// </summary>
		public static void AddWorkers(int count)
		{
			SystemsManager.Instance.GlobalStorageSystem.AddItem(TypesManager.Instance.GetByKey<ItemType>("worker"), count);
		}

		public static void Click(Component target)
		{
			((IPointerClickHandler)target).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
			NewGame.RunFrames(1);
		}

		public static void RunUntil(Func<bool> condition, int maxSeconds)
		{
			for (int i = 0; i < maxSeconds * 30 && !condition(); i++)
			{
				NewGame.RunFrames(1);
			}
			Assert.True(condition());
		}
	}
}
