using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Demolishes the demolishable objects in a clicked tile or dragged rectangle, refunding part of
	/// their costs; several at once are confirmed first when the setting asks for it.
	/// </summary>
	public class BulldozeInputMode : GridDragInputMode
	{
		public BulldozeInputMode(InputManager inputManager) : base(inputManager)
		{
			HideStrategicMode = true;
		}

		protected override void PerformAction(GridPosition startPos, GridPosition endPos)
		{
			var targetMap = map;
			var objects = new HashSet<MapObject>();
			MapUtils.IterateSquareGrid(targetMap, startPos, endPos, (x, y) =>
			{
				objects.UnionWith(targetMap.ObjectsManager.GetObjectsInTile(x, y).Where(obj => obj.Type.CanDemolish));
			});
			if (objects.Count == 0)
			{
				return;
			}

			if (objects.Count > 1 && SettingsWindowScript.IsMultiDemolishConfirm)
			{
				PanelManagerScript.OpenYesNoWindow("multi-demolish-confirm", confirm =>
				{
					if (confirm)
						DemolishAll(targetMap, objects);
				});
				return;
			}

			DemolishAll(targetMap, objects);
		}

		protected static void DemolishAll(MapInstance map, IEnumerable<MapObject> objects)
		{
			foreach (var obj in objects)
			{
				DemolishBuilding(map, obj, true);
			}
			AudioManager.PlayClipAtCamera("destroy");
			PubsubManager.Instance.DispatchBalanceDirty();
		}

		/// <summary>
		/// Removes the object; with refund set, and if its construction gives refunds, the player
		/// gets back the configured share of the costs, floored per item.
		/// </summary>
		public static void DemolishBuilding(MapInstance map, MapObject obj, bool refund)
		{
			var construction = obj.Type.GetConstruction();
			if (refund && construction != null && construction.DoesRefund)
			{
				var refundAmount = GameConfig.Config.GetValue<float>("config.demolish.refund-amount");
				var refundGlobal = GameConfig.Config.GetValue<bool>("config.demolish.refund-global");
				refundAmount += StatModifiersManager.Instance.ApplyModifiers(1f, obj, "demolish-refund", obj.Type.ModifierSpecifiers) - 1f;
				refundAmount = Mathf.Clamp(refundAmount, 0f, 1f);
				if (!Utils.FloatEqual(refundAmount, 0f, 0.0001f))
				{
					var refundInventory = construction.GetModifiedCosts().MakeCopy();
					if (refundAmount < 1)
						refundInventory.Multiply(refundAmount, Mathf.FloorToInt);
					foreach (var item in refundInventory.Items.ToArray())
					{
						if (!refundGlobal && item.ItemType.IsGlobal)
							refundInventory.RemoveItem(item.ItemType, item.Amount);
					}
					GameUtils.GivePlayerItems(refundInventory, true, obj.CenterPosition);
				}
			}

			map.RemoveMapObject(obj);
		}
	}
}
