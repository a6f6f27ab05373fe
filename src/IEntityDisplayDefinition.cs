/*
 * Describes how an entity is shown: a placeholder prefab name, a relative offset, flags for
 * needing a script and for sitting on the floor, and lookups per entity for prefab name, position,
 * rotation, object name and the display definition that is active for it.
 * IEntityRandomTextureDisplay adds a texture name looked up per entity.
 */
using UnityEngine;

namespace RalsaNo
{
    public interface IEntityDisplayDefinition
    {
        string PlaceholderPrefabName { get; }
        Vector3 RelativePrefabPosition { get; }
        bool IsNeedsScript { get; }
        bool IsOnFloor { get; }
        string GetPrefabName(IDisplayedEntity obj);
        Vector3 GetPrefabPosition(IDisplayedEntity obj);
        Vector3 GetEulerAngles(IDisplayedEntity obj);
        string GetObjectName(IDisplayedEntity obj);
        IEntityDisplayDefinition GetActiveDisplay(IDisplayedEntity obj);
    }

    public interface IEntityRandomTextureDisplay : IEntityDisplayDefinition
    {
        string GetTextureName(IDisplayedEntity obj);
    }
}
