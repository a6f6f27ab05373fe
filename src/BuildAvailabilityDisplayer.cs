using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Marks the tiles around the cursor as available or blocked for one construction. The marks
	/// are rebuilt when the cursor enters another tile, or after SetDirty once the map changed.
	/// </summary>
	public class BuildAvailabilityDisplayer
	{
		/// <summary>
		/// Tiles up to this many steps from the cursor tile, in both axes, are marked.
		/// </summary>
		protected const int DisplayRadius = 5;

		protected BuildManager buildManager;
		protected ConstructionType construction;
		protected MapInstance map;

		protected List<GameObject> highlights = new List<GameObject>();
		protected bool shown;
		protected GridPosition shownCenter;
		protected bool dirty = true;

		public BuildAvailabilityDisplayer(BuildManager buildManager, ConstructionType construction, MapInstance map)
		{
			this.buildManager = buildManager;
			this.construction = construction;
			this.map = map;
		}

		public void SetDirty()
		{
			dirty = true;
		}

		/// <summary>
		/// A construction without build limits can go anywhere, so nothing is marked for it.
		/// </summary>
		public void CreateOrUpdateDisplay(GridPosition center, bool force = false)
		{
			if (!force && !dirty && shown && center == shownCenter)
			{
				return;
			}

			RemoveDisplay();
			dirty = false;
			shown = true;
			shownCenter = center;
			if (!buildManager.HasBuildLimits(construction))
			{
				return;
			}

			var available = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", TextConstants.PrefabTileHighlightAvailable, false);
			var blocked = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", TextConstants.PrefabTileHighlightBlocked, false);
			for (int x = center.x - DisplayRadius; x <= center.x + DisplayRadius; x++)
			{
				for (int y = center.y - DisplayRadius; y <= center.y + DisplayRadius; y++)
				{
					var pos = new GridPosition(x, y);
					if (!MapUtils.IsInBounds(pos, map.Size))
					{
						continue;
					}
					var prefab = buildManager.IsValidBuildTileForDisplay(construction, map, pos) ? available : blocked;
					if (prefab == null)
					{
						continue;
					}
					// Lifted 0.01 above the floor so the mark does not flicker against it.
					highlights.Add(Object.Instantiate(prefab, pos.ToWorldCenter().ToVector3(0.01f + map.FloorHeightManager.GetHeight(pos)), prefab.transform.rotation));
				}
			}
		}

		public void RemoveDisplay()
		{
			foreach (var highlight in highlights)
			{
				Object.Destroy(highlight);
			}
			highlights.Clear();
			shown = false;
		}
	}
}
