/*
 * A Unity behaviour set up from a display instance and a displayed entity, exposing its
 * MonoBehaviour and map entity and told when a stat modifier changes.
 */
using UnityEngine;

namespace RalsaNo
{
    public interface IMapEntityScript
    {
        void Initialize(IDisplayInstance displayInstance, IDisplayedEntity entity);
        MonoBehaviour MonoBehaviour { get; }
        IMapEntity MapEntity { get; }
        void OnModifierChanged(StatModifierType stat);
    }
}
