/*
 * Data for a warning or notification: icon and text, background color, blinking and splash flags,
 * a sound, a priority, an active check and a mission it can launch.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public interface IWarningData : IIconTextSlabData, IIdentifiable, IHasIcon
    {
        MissionType MissionToLaunch { get; }
        Color BgColor { get; }
        bool IsWarningActive();
        bool IsBlinking { get; }
        bool ShowSplash { get; }
        
        string WarningSound { get; }
        bool IsNotification { get;  }
        int Priority { get; }
    }
}
