/*
 * Four animation modes; None comes first, so default(LightningBoltAnimationMode) is None.
 */
using UnityEngine;

namespace RalsaNo
{

    public enum LightningBoltAnimationMode
    {
        None,
        Random,
        Loop,
        PingPong
    }
}
