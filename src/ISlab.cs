/*
 * A UI slab bound to an identifiable object and set up with actions and extra properties; it can
 * be enabled, refreshed and have all its tooltips disabled.
 */
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public interface ISlab<T> where T : IIdentifiable
    {
        bool Enabled { get; set; }
        void Refresh();
        void Initialize(T obj, UnityActions actions, object[] properties);
        bool DisableAllTooltips { get; set; }
    }
}
