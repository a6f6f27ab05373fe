/*
 * Completes a mission step once the player unit comes within a configured range of any map object
 * whose type is in a configured set. While the step runs it follows the city map: CityMapSet
 * rebuilds the candidate set from the map's existing objects and then tracks that map's add and
 * remove events, and it runs again whenever a new city map is set. A completion check may place
 * one minimap icon at the candidate nearest the player, and that icon is removed on success or
 * when the step ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MissionObjectiveFindObject : MissionObjectiveBase
	{
		public MissionObjectiveFindObject(ConfigEntity objectiveConfig) : base(objectiveConfig)
		{
			// The range defaults to 7 and minimap marking defaults to off.
			this.distance = objectiveConfig.GetValueOrDefault("range", 7f);
			this.showOnMinimap = objectiveConfig.GetValueOrDefault("show-on-minimap", false);
			this.objectsToFind = new HashSet<MapObjectType>();
			// The map-object setting may be a single type name or a collection; a string is read
			// as one type, anything else is parsed as a set.
			if (objectiveConfig.GetValue<object>(ConfigConstants.PropertyMapObject) is string)
			{
				this.objectsToFind = Utils.MakeHashset(new MapObjectType[]
				{
					objectiveConfig.GetValue<MapObjectType>(ConfigConstants.PropertyMapObject)
				});
			}
			else
			{
				this.objectsToFind = ConfigUtils.ParseSetType<MapObjectType>(objectiveConfig, ConfigConstants.PropertyMapObject, false);
			}
			// The objective text names only the first type in the set.
			base.SetTexts(new object[]
			{
				this.objectsToFind.First<MapObjectType>().Name
			});
		}

		public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
		{
			IHasDistanceCalc playerUnit = PlayerCharacter.Instance.PlayerUnit;
			// The icon is placed once, at the candidate nearest the player at that moment, and it
			// stays there even if another candidate later gets closer.
			if (this.showOnMinimap && this.minimapDisplay == null)
			{
				MapObject mapObject = (from x in this.objects
				orderby x.GetDistanceSquared(playerUnit)
				select x).FirstOrDefault<MapObject>();
				if (mapObject != null)
				{
					this.minimapDisplay = MinimapPanelScript.Instance.IconManager.AddIconToMinimap(Utils.GetSprite("Sprites/Minimap", "minimap_objective", false), mapObject.CenterPosition, 0.05f);
				}
			}
			// Squared distances are compared, which avoids a square root: with range 7, any object
			// within squared distance 49 counts.
			float rangeSquared = this.distance * this.distance;
			using (HashSet<MapObject>.Enumerator enumerator = this.objects.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.GetDistanceSquared(playerUnit) <= rangeSquared)
					{
						this.RemoveMinimap();
						return true;
					}
				}
			}
			return false;
		}

		public override void StepStarted()
		{
			MapInstance cityMap = SystemsManager.Instance.MapManager?.CityMap;
			if (cityMap != null)
			{
				this.CityMapSet(cityMap);
			}
			// The map that already exists is handled first and the event is subscribed after, so
			// both a city map present at step start and one set later are covered.
			SystemsManager.Instance.PubsubManager.cityMapSet += new Action<MapInstance>(this.CityMapSet);
			base.StepStarted();
		}

		public override void StepEnded()
		{
			base.StepEnded();
			if (this.map != null)
			{
				this.Unregister();
			}
			SystemsManager.Instance.PubsubManager.cityMapSet -= new Action<MapInstance>(this.CityMapSet);
			this.RemoveMinimap();
		}

		private void RemoveMinimap()
		{
			if (this.minimapDisplay != null)
			{
				MinimapPanelScript.Instance.IconManager.RemoveIconFromMinimap(this.minimapDisplay);
				this.minimapDisplay = null;
			}
		}

		protected void CityMapSet(MapInstance map)
		{
			// Detaches from the previous map's events before switching, so objects from the old
			// map no longer reach the set.
			if (this.map != null)
			{
				this.Unregister();
			}
			this.map = map;
			this.objects = new HashSet<MapObject>();
			foreach (MapObject obj in map.ObjectsManager.MapObjects)
			{
				this.ObjectAdded(obj);
			}
			map.ObjectsManager.onObjectAdded += new Action<MapObject>(this.ObjectAdded);
			map.ObjectsManager.onObjectRemoved += new Action<MapObject>(this.ObjectRemoved);
		}

		protected void Unregister()
		{
			this.map.ObjectsManager.onObjectAdded -= new Action<MapObject>(this.ObjectAdded);
			this.map.ObjectsManager.onObjectRemoved -= new Action<MapObject>(this.ObjectRemoved);
		}

		protected void ObjectAdded(MapObject obj)
		{
			if (this.objectsToFind.Contains(obj.Type))
			{
				this.objects.Add(obj);
			}
		}

		protected void ObjectRemoved(MapObject obj)
		{
			this.objects.Remove(obj);
		}

		protected HashSet<MapObjectType> objectsToFind;

		protected bool showOnMinimap;

		protected MapInstance map;

		protected HashSet<MapObject> objects = new HashSet<MapObject>();

		protected float distance;

		protected RectTransform minimapDisplay;
	}
}
