/*
 * Extension helpers that answer map-object queries through the owning map's disable and power
 * systems. They also check entities and loot chances, and set up hover text and button actions on
 * UI objects.
 */
using UnityEngine;

namespace RalsaNo
{
	public static class GameExtensionUtils
	{
		public static bool IsEnabled(this MapObject obj)
		{
			return obj.MapInstance.DisableSystem.IsObjectEnabled(obj);
		}
		
		public static bool IsEnabled(this MapObjectComponent comp)
		{
			return comp.MapObject.IsEnabled();
		}

		public static bool IsEnabledAndNotNull(this MapObjectComponent comp)
		{
			// An extension method can be called on a null reference, so this check returns false
			// where IsEnabled would throw.
			if (comp == null) return false;
			return comp.MapObject.IsEnabled();
		}

		public static bool IsEntityPlayerCharacter(this MapEntity entity)
		{
			if (entity is Unit unit)
			{
				return unit.IsPlayerCharacter;
			}

			return false;
		}

		public static bool DoesDropLoot(this ILootGiver lootGiver, float chanceMul = 1)
		{
			return BoolWithMemoryManager.GetBool(lootGiver.DropChanceEntity, lootGiver.DropChance * chanceMul);
		}
		
		public static HoverFromKey SetHover(this GameObject obj, string title, string hoverText, HoverFromKey cachedHover = null)
		{
			// Reuses the passed hover, else an existing component, else adds a new one. Returning
			// it lets callers pass it back and skip GetComponent next time.
			if (cachedHover == null)
			{
				cachedHover = obj.GetComponent<HoverFromKey>();
				if (cachedHover == null)
				{
					cachedHover = obj.AddComponent<HoverFromKey>();
				}
			}
			cachedHover.SetTexts(title, hoverText);

			return cachedHover;
		} 
		
		public static void SetActionOnly(this TextButtonSlabScript obj, UnityEngine.Events.UnityAction action)
		{
			obj.Initialize(null, new UnityActions
			{
				onClick = action
			});
		}

		public static bool IsConnectedToPower(this MapObject obj)
		{
			return obj.MapInstance.PowerSystem.IsConnected(obj);
		}
	}
}
