/*
 * Lets an attack effect script be set up with its attacker, target, spawn point and a callback
 * that receives the target it hits.
 */
using UnityEngine;

namespace RalsaNo
{
    public interface IAttackEffectScript
    {
        void Initialize(MapEntityComponentAttacker attacker, MapEntityComponentAttackable target, Vector3 spawnPos, System.Action<MapEntityComponentAttackable> onHit);
    }
}
