/*
 * Shared helpers for the progress tests: one builds a shack next to the command centre, and one
 * sends a left click to every pointer-click handler under a GameObject.
 */
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo.Tests
{
	/// <summary>
	/// Shared setup of the progress tests: a shack built next to the command center, and the
	/// player's clicks on a window's controls.
	/// </summary>
	internal static class Progress
	{
		public static MapObject BuildShack(MapInstance map)
		{
			var shack = TypesManager.Instance.GetByKey<ConstructionType>("shack");
			var build = SystemsManager.Instance.BuildManager;
			PlayerCharacter.Instance.Inventory.AddItem("funds", 20);
			var center = map.MapObjects.First(o => o.Type.Key == "commandcenter").CenterPosition;
			// Distances run from 3 to 22, and at each one the order is +x, -x, +y, -y. So (cx+3,
			// cy) is tried first.
			var place = Enumerable.Range(3, 20).SelectMany(d => new[] { new WorldPosition(center.x + d, center.y), new WorldPosition(center.x - d, center.y), new WorldPosition(center.x, center.y + d), new WorldPosition(center.x, center.y - d) })
				.First(p => build.IsMatchBuildLimits(shack, map, p, 0, true, out _));
			// The result is returned without a null check, so callers see a refused build as null.
			var obj = build.BuildObject(shack, map, place, 0);
			NewGame.RunFrames(5);
			return obj;
		}

		public static void Click(GameObject target)
		{
			// This includes the target itself and its children. Unlike WorldSetup.Click, no frame
			// runs afterwards.
			foreach (var handler in target.GetComponentsInChildren<IPointerClickHandler>())
			{
				handler.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
			}
		}
	}
}
