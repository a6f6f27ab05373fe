/*
 * Exposes an event raised for position changes.
 */
using System;

namespace RalsaNo
{
    public interface IPositionChangeDispatcher
    {
        event System.Action onPositionChanged;
    }
}
