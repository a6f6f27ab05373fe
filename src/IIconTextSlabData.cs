/*
 * Identifiable data with an icon, display text and hover text for a text slab.
 */
using Infrastructure;

namespace RalsaNo
{
    public interface IIconTextSlabData:IIdentifiable, IHasIcon
    {
        string GetDisplayText();
        string Hover { get; }
    }
}
