/*
 * Keeps a lookup from displayed entities to their scripts and forwards stat-modifier changes to
 * the matching script. Create builds the GameObject and calls Initialize, which subscribes to the
 * global StatModifiersManager; OnDestroy unsubscribes again. Scripts are registered and
 * unregistered through EntityScriptAdded and EntityScriptRemoved, and removal also raises
 * onEntityRemoved.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
   /// <summary>
   /// Stores mapEntity scripts for easier access
   /// </summary>
   public class MapEntityScriptManager : MonoBehaviour
   {
      public System.Action<IDisplayedEntity> onEntityRemoved;

      protected Dictionary<IDisplayedEntity, IMapEntityScript> mapEntities = new Dictionary<IDisplayedEntity, IMapEntityScript>();
      protected MapInstance map;

      public IEnumerable<KeyValuePair<IDisplayedEntity, IMapEntityScript>> AllScripts { get { return mapEntities; } }

      #region MonoBehaviour

      private void OnDestroy()
      {
         // The singleton is checked for null before unsubscribing, since it may not exist when
         // this component is destroyed.
         if (StatModifiersManager.Instance != null)
         {
            StatModifiersManager.Instance.onModifierChanged -= OnModifierChanged;
         }
      }

      #endregion

      #region Create

      public static MapEntityScriptManager Create(Transform parent, MapInstance map)
      {
         MapEntityScriptManager component = new GameObject("MapEntityScriptManager").AddComponent<MapEntityScriptManager>();
         component.transform.SetParent(parent);
         component.Initialize(map);

         return component;
      }

      public void Initialize(MapInstance map)
      {
         this.map = map;
         StatModifiersManager.Instance.onModifierChanged += OnModifierChanged; ;
      }

      #endregion

      public void EntityScriptAdded(IDisplayedEntity entity, IMapEntityScript script)
      {
         // Indexer assignment replaces an earlier script for the same entity instead of throwing
         // on a duplicate key.
         mapEntities[entity] = script;
      }

      public void EntityScriptRemoved(IDisplayedEntity entity)
      {
         // onEntityRemoved is raised even when the entity had no registered script.
         mapEntities.Remove(entity);

         if (onEntityRemoved != null)
         {
            onEntityRemoved(entity);
         } 
      }

      public IMapEntityScript GetMapEntityScript(IDisplayedEntity entity)
      {
         return mapEntities.GetOrDefault(entity);
      }

      /// <summary>
      /// Notify only entity script
      /// </summary>
      protected void OnModifierChanged(StatModifierType stat, MapEntity changedEntity)
      {
         // Changes that name no entity are dropped here.
         if(changedEntity == null)
         {
            return;
         }
         // Entities without a registered script are ignored.
         IMapEntityScript script = mapEntities.GetOrDefault(changedEntity);
         if (script != null)
         {
            script.OnModifierChanged(stat);
         }
      }
   }
}
