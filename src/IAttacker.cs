/*
 * Describes an attacker by its world position, its hit sound effect name, and the attack effects
 * it applies to a given target.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public interface IAttacker
    {
        WorldPosition AttackerPosition { get; }

        string HitSoundEffect { get; }

        IEnumerable<AttackEffectBase> GetAttackEffects(MapEntityComponentAttackable target);
    }
}
