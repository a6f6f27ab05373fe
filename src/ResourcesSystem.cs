/*
 * Tracks resource components on map objects and the subset whose objects are enabled. It raises
 * onResourceAdded and onResourceRemoved as resources enter or leave that subset, driven by
 * component registration and by the disable system's enable and disable events. It also places one
 * minimap icon on each resource once it is depleted, and destroys the icon when the component is
 * removed.
 */
namespace RalsaNo
{
	using System.Collections.Generic;
	using Infrastructure;
	using UnityEngine;

	public class ResourcesSystem
	{
		public event System.Action<MapObjectComponentResource> onResourceAdded;
		public event System.Action<MapObjectComponentResource> onResourceRemoved;

		protected DisabledObjectsSystem disableSystem;
		protected HashSet<MapObjectComponentResource> resourceComponents = new HashSet<MapObjectComponentResource>();
		/// <summary>
		/// Subset of resourceComponents whose object is enabled; the add and remove events fire
		/// only on changes to this set.
		/// </summary>
		protected HashSet<MapObjectComponentResource> enabledResources = new HashSet<MapObjectComponentResource>();

		protected Dictionary<MapObject, RectTransform> minimapDepletedIcons = new Dictionary<MapObject, RectTransform>();

		public ResourcesSystem(MapInstance map)
		{
			this.disableSystem = map.DisableSystem;

			map.ObjectsManager.RegisterComponentHandler<MapObjectComponentResource>(this.AddResource, this.RemoveResource);
			this.disableSystem.onObjectEnabled += this.ObjectEnabled;
			this.disableSystem.onObjectDisabled += this.ObjectDisabled;
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			// Zero-length ticks do no icon work.
			if (deltaTime == 0)
			{
				return;
			}

			foreach (MapObjectComponentResource resource in this.resourceComponents)
			{
				// Keyed by map object, so each depleted object gets one icon, and only once
				// Remaining is exactly 0.
				if (!this.minimapDepletedIcons.ContainsKey(resource.MapObject) && resource.Remaining == 0)
				{
					string iconName = resource.DepletedIcon;
					RectTransform icon = MinimapPanelScript.Instance.IconManager.AddIconToMinimap(
						Utils.GetSprite("Sprites/Minimap", iconName),
						resource.MapObject.CenterPosition,
						-100);
					this.minimapDepletedIcons[resource.MapObject] = icon;
				}
			}
		}

		protected void AddResource(MapObjectComponentResource component)
		{
			this.resourceComponents.Add(component);
			if (this.disableSystem.IsObjectEnabled(component.MapObject))
			{
				this.ResourceEnabled(component);
			}
		}

		protected void RemoveResource(MapObjectComponentResource component)
		{
			this.resourceComponents.Remove(component);
			// The removal event fires only for a resource that was enabled, so listeners see each
			// add matched by one remove.
			if (this.enabledResources.Contains(component))
			{
				this.ResourceDisabled(component);
			}
			if (this.minimapDepletedIcons.ContainsKey(component.MapObject))
			{
				Object.Destroy(this.minimapDepletedIcons[component.MapObject].gameObject);
				this.minimapDepletedIcons.Remove(component.MapObject);
			}
		}

		protected void ResourceEnabled(MapObjectComponentResource component)
		{
			this.enabledResources.Add(component);
			this.onResourceAdded?.Invoke(component);
		}

		protected void ResourceDisabled(MapObjectComponentResource component)
		{
			this.enabledResources.Remove(component);
			this.onResourceRemoved?.Invoke(component);
		}

		protected void ObjectEnabled(MapObject obj)
		{
			foreach (MapObjectComponentResource resource in obj.GetComponentsOfType<MapObjectComponentResource>())
			{
				// The membership checks here and in ObjectDisabled keep repeated enable or disable
				// events from firing duplicates.
				if (!this.enabledResources.Contains(resource))
				{
					this.ResourceEnabled(resource);
				}
			}
		}

		protected void ObjectDisabled(MapObject obj)
		{
			foreach (MapObjectComponentResource resource in obj.GetComponentsOfType<MapObjectComponentResource>())
			{
				if (this.enabledResources.Contains(resource))
				{
					this.ResourceDisabled(resource);
				}
			}
		}
	}
}
