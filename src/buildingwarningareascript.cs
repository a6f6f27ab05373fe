/*
 * Shows the warning list for one map object. Initialize binds the object and subscribes to its
 * map's warning manager. The add and remove events arrive for every object on the map and are
 * filtered to this one, showing the list when warnings appear and hiding it once the list is
 * empty.
 */
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    public class BuildingWarningAreaScript : MonoBehaviour
    {
        public MapObject MapObject { get; private set; }

        [SerializeField]
        protected IconTextAutoListScript warningList;

        private void OnDestroy()
        {
            // Only an initialized area has a map to unsubscribe from.
            if (MapObject != null)
            {
                Unregister(MapObject.MapInstance);
            }
        }

        private void Register(MapInstance map)
        {
            // Removing first keeps a single subscription if Register runs more than once.
            Unregister(map);
            map.WarningManager.onWarningAdded += OnWarningAdded;
            map.WarningManager.onWarningRemoved += OnWarningRemoved;
        }

        private void Unregister(MapInstance map)
        {
            map.WarningManager.onWarningAdded -= OnWarningAdded;
            map.WarningManager.onWarningRemoved -= OnWarningRemoved;
        }

        public void Initialize(MapObject obj)
        {
            MapObject = obj;
            Register(obj.MapInstance);
            warningList.gameObject.SetActive(false);
            // A null container means the object has no warnings yet, so the list stays hidden;
            // warningData is passed as null because the handler does not read it.
            if (obj.MapInstance.WarningManager.GetObjectWarnings(obj) != null)
            {
                OnWarningAdded(obj, null);
            }
            if (obj == MapObject && warningList.gameObject.activeSelf && warningList.Count == 0)
            {
                warningList.gameObject.SetActive(false);
            }
        }

        protected void OnWarningAdded(MapObject obj, MapObjectWarningData warningData)
        {
            // An active list is left as it is; it is only bound to the container and reset when it
            // goes from hidden to shown.
            if (warningList.gameObject.activeSelf)
            {
                return;
            }
            if (obj == MapObject)
            {
                var container = obj.MapInstance.WarningManager.GetObjectWarnings(obj);
                warningList.Initialize(container);
                warningList.ResetDisplay();
                warningList.gameObject.SetActive(true);
            }
        }

        protected void OnWarningRemoved(MapObject obj, MapObjectWarningData warningData)
        {
            if (obj == MapObject && warningList.gameObject.activeSelf && warningList.Count == 0)
            {
                warningList.gameObject.SetActive(false);
            }
        }
    }
}
