/*
 * Something with a speed and a set of blocking tags whose world position can be set.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public interface IMoveable
    {
        float Speed { get; }
        HashSet<string> BlockedByTags { get; }
        void SetPosition(WorldPosition pos);
    }
}
