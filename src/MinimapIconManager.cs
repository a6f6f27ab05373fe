/*
 * Keeps minimap icons in step with their world positions. Each tracked RectTransform is stored
 * with a world position and an edge margin, placed through
 * MinimapPanelScript.InternalAddObjectToMinimap, and placed again on UpdateAll. Icons can be
 * spawned from a prefab or supplied by the caller, and RemoveIconFromMinimap untracks an icon and
 * destroys it.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	public class MinimapIconManager
	{
		private MinimapPanelScript minimap;

		/// <summary>
		/// Both dictionaries share keys; every add and removal touches both, so the minDistances
		/// lookup in UpdateAll finds an entry.
		/// </summary>
		private Dictionary<RectTransform, WorldPosition> displayedIcons = new Dictionary<RectTransform, WorldPosition>();

		private Dictionary<RectTransform, float> minDistances = new Dictionary<RectTransform, float>();

		public MinimapIconManager(MinimapPanelScript minimap)
		{
			this.minimap = minimap;
		}

		/// <summary>
		/// Spawns the MinimapIconPrefab Image from resources, applies the sprite and tracks the
		/// icon; the returned RectTransform is the handle for later removal.
		/// </summary>
		public RectTransform AddIconToMinimap(Sprite icon, WorldPosition worldPosition, float minDistanceFromEdge = 0.05f)
		{
			Image image = Object.Instantiate(ResourceLoader<Image>.GetResource("Prefabs/UI/MinimapIconPrefab"));
			image.sprite = icon;
			RectTransform rectTransform = image.transform as RectTransform;
			AddOrUpdateObjectToMinimap(rectTransform, worldPosition, minDistanceFromEdge);
			return rectTransform;
		}

		/// <summary>
		/// Adding the same RectTransform again overwrites its position and margin instead of
		/// tracking it twice.
		/// </summary>
		public void AddOrUpdateObjectToMinimap(RectTransform objToAdd, WorldPosition worldPosition, float minDistanceFromEdge = 0.05f)
		{
			displayedIcons[objToAdd] = worldPosition;
			minDistances[objToAdd] = minDistanceFromEdge;
			UpdatePosition(objToAdd, worldPosition, minDistanceFromEdge);
		}

		public void UpdatePosition(RectTransform objToAdd, WorldPosition worldPosition, float minDistanceFromEdge)
		{
			minimap.InternalAddObjectToMinimap(objToAdd, worldPosition, minDistanceFromEdge);
		}

		public void UpdateAll()
		{
			// A snapshot allows entries to be removed during the loop.
			KeyValuePair<RectTransform, WorldPosition>[] array = displayedIcons.ToArray();
			for (int i = 0; i < array.Length; i++)
			{
				KeyValuePair<RectTransform, WorldPosition> keyValuePair = array[i];
				// Unity's overloaded null check catches destroyed icons, which are dropped from
				// tracking instead of being positioned.
				if (keyValuePair.Key == null || keyValuePair.Key.gameObject == null)
				{
					displayedIcons.Remove(keyValuePair.Key);
					minDistances.Remove(keyValuePair.Key);
					continue;
				}
				RectTransform key = keyValuePair.Key;
				WorldPosition value = keyValuePair.Value;
				UpdatePosition(key, value, minDistances[keyValuePair.Key]);
			}
		}

		public void RemoveIconFromMinimap(RectTransform objToRemove)
		{
			displayedIcons.Remove(objToRemove);
			minDistances.Remove(objToRemove);
			Object.Destroy(objToRemove.gameObject);
		}
	}
}
