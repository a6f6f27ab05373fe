/*
 * Tracks the warnings shown on map objects. Warning components are reported through the objects
 * manager's add and remove handlers. The manager keeps each object's current warning data in a
 * container and raises an event after each change. Warning data carries a key, an icon and a
 * getter for its hover text.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectWarningData : IIdentifiable, IIconTextSlabData, IHasIcon
    {
        public Func<string> hoverMsgGetter;

        public string Key { get; set; }
        public Sprite Icon { get; set; }

        /// <summary>
        /// Looks up the icon sprite by name under Sprites/UI, then passes it to the sprite
        /// constructor.
        /// </summary>
        public MapObjectWarningData(string key, string iconName, Func<string> hoverMsgGetter) : this(key,
            Utils.GetSprite("Sprites/UI", iconName), hoverMsgGetter)
        {
        }

        public MapObjectWarningData(string key, Sprite icon, Func<string> hoverMsgGetter)
        {
            Key = key;
            Icon = icon;
            this.hoverMsgGetter = hoverMsgGetter;
        }

        /// <summary>
        /// Evaluated on each read, so the hover text can change while the warning is shown.
        /// </summary>
        public string Hover => hoverMsgGetter.Invoke();

        public string GetDisplayText()
        {
            return "";
        }
    }

    public class MapObjectWarningManager
    {
        protected Dictionary<MapObject, MyContainer<MapObjectWarningData>> activeWarnings;
        public event Action<MapObject, MapObjectWarningData> onWarningRemoved; 
        public event Action<MapObject, MapObjectWarningData> onWarningAdded; 

        public MapObjectWarningManager(MapInstance map)
        {
            activeWarnings = new Dictionary<MapObject, MyContainer<MapObjectWarningData>>();
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentWarning>(WarningAdded, WarningRemoved);
        }

        public void WarningAdded(MapObjectComponentWarning component)
        {
            activeWarnings.GetOrAddNew(component.MapObject).Add(component.WarningData);
            onWarningAdded?.Invoke(component.MapObject, component.WarningData);
        }

        public void WarningRemoved(MapObjectComponentWarning component)
        {
            // If the object has no container, nothing is removed, but the removed event still
            // fires.
            activeWarnings.GetOrDefault(component.MapObject)?.Remove(component.WarningData);
            onWarningRemoved?.Invoke(component.MapObject, component.WarningData);
        }
        
        public IContainer<MapObjectWarningData> GetObjectWarnings(MapObject obj)
        {
            // May give no container for an object that never had a warning.
            return activeWarnings.GetOrDefault(obj);
        }
    }
}
