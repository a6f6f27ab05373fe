/*
 * An identifiable entry for the gamepedia window with a name, icon and numeric id, flags for being
 * shown and for being shown as new, and a call that draws its content through a display builder.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public interface IGamepediaEntry:IIdentifiable
    {
        string Name { get; }
        Sprite Icon { get; }
        int Id { get; }
        bool ShowInGamepedia { get; }
        bool ShowAsNewInGamepedia { get; }
        void DoDisplay(DisplayBuilderScript displayBuilder);
    }
}
