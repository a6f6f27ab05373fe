/*
 * Exposes the icon-and-text entries that describe an object's effects.
 */
using System.Collections.Generic;

namespace RalsaNo
{
    public interface IHasEffectIcons
    {
        IEnumerable<IIconTextSlabData> EffectIcons { get; }
    }
}
