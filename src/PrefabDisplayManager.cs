/*
 * Instantiates prefabs for display instances, either as a single prefab or as a container holding
 * a grid of prefabs. It records the GameObject for each instance so the object can be destroyed
 * later. Instances with a position-change dispatcher get a callback that re-applies their position
 * and rotation. These callbacks are kept so removal and OnDestroy can unsubscribe them. Positions
 * and rotations are always set in the parent's local space.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class PrefabDisplayManager : MonoBehaviour
    {
        protected Dictionary<IDisplayInstance, GameObject> objects = new Dictionary<IDisplayInstance, GameObject>();
        protected Dictionary<IDisplayInstance, Action> positionChangeCallbacks = new Dictionary<IDisplayInstance, Action>();

        /// <summary>
        /// Unsubscribes the remaining callbacks so dispatchers that outlive this component no
        /// longer call into it.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var pair in positionChangeCallbacks)
            {
                pair.Key.PositionChangeDispatcher.onPositionChanged -= pair.Value;
            }
            positionChangeCallbacks.Clear();
        }

        public static PrefabDisplayManager Create(Transform parent)
        {
            var obj = new GameObject("PrefabDisplayManager");
            var comp = obj.AddComponent<PrefabDisplayManager>();
            comp.transform.SetParent(parent);
            return comp;
        }

        /// <summary>
        /// A null parent puts the object under this manager's transform.
        /// </summary>
        public GameObject AddDisplay(IDisplayInstance obj, Transform parent = null)
        {
            return CreateObject(obj, parent ?? this.transform);
        }

        public void RemoveDisplay(IDisplayInstance obj)
        {
            HideObject(obj);
        }

        public GameObject GetDisplayObj(IDisplayInstance display)
        {
            return objects.GetOrDefault(display);
        }

        /// <summary>
        /// Unsupported instance types are logged and produce null, and nothing is recorded for
        /// them.
        /// </summary>
        protected virtual GameObject CreateObject(IDisplayInstance obj, Transform parent)
        {
            if (obj is IPrefabDisplayInstance display)
            {
                return CreatePrefabObject(display, parent);
            }
            else if (obj is FillPrefabDisplayContainer fillDisplay)
            {
                return CreateFillObject(fillDisplay, parent);
            }
            Infrastructure.Utils.LogException("CreateObject received a display instance of unsupported type: " + obj.GetType().Name);
            return null;
        }

        protected GameObject CreatePrefabObject(IPrefabDisplayInstance obj, Transform parent)
        {
            var prefab = ResourceLoader<GameObject>.GetResource("Prefabs", obj.PrefabName);
            GameObject instance = CreateSinglePrefab(obj.PrefabName, obj.ObjectName, obj.PrefabPosition, obj.EulerAngles, parent);
            // The callback captures the instance and, on each change event, reads the container's
            // current position and rotation through the virtual SetPosition.
            if (obj.PositionChangeDispatcher != null)
            {
                Action del = () =>
                {
                    SetPosition(instance, obj);
                };
                obj.PositionChangeDispatcher.onPositionChanged += del;
                positionChangeCallbacks[obj] = del;
            }
            objects[obj] = instance;
            return instance;
        }

        protected GameObject CreateFillObject(FillPrefabDisplayContainer fillDisplay, Transform parent)
        {
            GameObject containerInstance = CreateSinglePrefab(fillDisplay.ContainerPrefabName, fillDisplay.ObjectName, fillDisplay.PrefabPosition, fillDisplay.EulerAngles, parent);
            var size = fillDisplay.Size;
            // Cells are one unit apart and centred on the container: a Size of (3, 2) starts at
            // (-1, 0, -0.5), giving x positions -1, 0, 1 and z positions -0.5, 0.5.
            var start = new Vector3(-size.x / 2f + 0.5f, 0f, -size.y / 2f + 0.5f);
            for (int i = 0; i < size.x; ++i)
            {
                for (int j = 0; j < size.y; ++j)
                {
                    // Each child's name carries its cell index, for example "(2,1)".
                    CreateSinglePrefab(fillDisplay.PrefabNames[i, j], fillDisplay.ObjectName + "(" + i + "," + j + ")", start + new Vector3(i, 0, j), 
                        fillDisplay.EulerAngles, containerInstance.transform);
                }
            }
            
            // Only the container is tracked; destroying it also destroys the cell children.
            objects[fillDisplay] = containerInstance;
            return containerInstance;
        }

        protected GameObject CreateSinglePrefab(string prefabName, string objName, Vector3 pos,Vector3 euler, Transform parent)
        {
            var prefab = ResourceLoader<GameObject>.GetResource("Prefabs", prefabName);
            var instance = UnityEngine.Object.Instantiate(prefab);
            instance.name = objName;
            instance.transform.SetParent(parent);
            // Scale is set after parenting because SetParent keeps the world transform and would
            // otherwise change the local scale under a scaled parent.
            instance.transform.localScale = prefab.transform.localScale;
            SetPosition(instance, pos, euler);
            return instance;
        }

        /// <summary>
        /// Instances not tracked here are ignored.
        /// </summary>
        protected virtual void HideObject(IDisplayInstance obj)
        {
            if (objects.ContainsKey(obj))
            {
                Destroy(objects[obj].gameObject);
                objects.Remove(obj);
                if (positionChangeCallbacks.ContainsKey(obj))
                {
                    obj.PositionChangeDispatcher.onPositionChanged -= positionChangeCallbacks[obj];
                }
            }
        }

        protected virtual void SetPosition(GameObject instance, IDisplayInstance obj)
        {
            SetPosition(instance, obj.PrefabPosition, obj.EulerAngles);
        }

        protected void SetPosition(GameObject obj, Vector3 pos, Vector3 euler)
        {
            obj.transform.localPosition = pos;
            obj.transform.localEulerAngles = euler;
        }
    }
}
