/*
 * Supplies one fixed display definition for citizens: each citizen uses the same prefab path, sits
 * on the floor and needs no script, while position, rotation and object name come from the
 * displayed entity itself. GetActiveDisplay returns this definition unchanged.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
   public class CitizenDisplayDef : IEntityDisplayDefinition
   {
      #region Properties

      public string PlaceholderPrefabName { get { return null; } }
      public Vector3 RelativePrefabPosition { get { return Vector3.zero; } }
      public virtual bool IsNeedsScript { get { return false; } }
      public bool IsOnFloor { get { return true; } }

      #endregion


      public string GetPrefabName(IDisplayedEntity obj)
      {
         return "Citizens/CitizenPrefab";
      }

      public Vector3 GetPrefabPosition(IDisplayedEntity obj)
      {
         // Only CitizenDisplayInstance carries the floor-height-adjusted PrefabPosition that this
         // reads.
         return (obj as CitizenDisplayInstance).PrefabPosition;
      }

      public Vector3 GetEulerAngles(IDisplayedEntity obj)
      {
         return obj.EulerAngles;
      }

      public string GetObjectName(IDisplayedEntity obj)
      {
         return obj.GameObjectName;
      }

      public virtual IEntityDisplayDefinition GetActiveDisplay(IDisplayedEntity obj)
      {
         return this;
      }
   }
}
