/*
 * Shared base for ability actions built from config. It reads the optional sound, effect prefab
 * and target settings, then runs the subclass action either for the player through PerformAction
 * or for a trap through PerformActionTrap, adding the sound and visual effect around it.
 * Subclasses supply the action itself and its description texts.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
    public abstract class PlayerActionBase
    {
        protected ConfigEntity config;
        protected ActiveAbilityType ability;
        public string Key { get; protected set; }
        public string FullDescription { get; protected set; }
        public string ActivateSound { get; protected set; }
        public string EffectPrefab { get; protected set; }
        public bool StaticEffect { get; protected set; }
        public ActionTarget Target { get; protected set; }

        /// <summary>
        /// FullDescription is not set here; it stays null until AfterConstructor is called.
        /// </summary>
        public PlayerActionBase(ConfigEntity config, ActiveAbilityType ability)
        {
            this.config = config;
            this.ability = ability;
            this.Key = config.Key;
            this.ActivateSound = config.GetValueOrDefault<string>("activate-sound");
            this.EffectPrefab = config.GetValueOrDefault<string>("effect-prefab");
            this.StaticEffect = config.GetValueOrDefault("static-effect", false);

            this.Target = new ActionTarget(config.GetValueOrDefault<ConfigEntity>("target"));
        }

        /// <summary>
        /// Must be called once the subclass constructor has finished, because GetFullDescription is
        /// virtual and reads fields that subclass constructors set after this base constructor has
        /// already run.
        /// </summary>
        public void AfterConstructor()
        {
            this.FullDescription = this.GetFullDescription();
        }

        /// <summary>
        /// For traps the sound and effect are placed at the trap's centre on the floor height of
        /// its grid tile, and both are started before the subclass action runs.
        /// </summary>
        public virtual void PerformActionTrap(MapObjectComponentTrap trap, Unit activatingUnit)
        {
            WorldPosition pos = trap.MapObject.CenterPosition;
            GridPosition posGrid = pos.ToGridPosition();
            float height = activatingUnit.MapInstance.FloorHeightManager.GetHeight(posGrid);

            Vector3 position = pos.ToVector3(height);

            if(!string.IsNullOrEmpty(this.ActivateSound))
            {
                AudioManager.PlayClipAtPoint(this.ActivateSound, position);
            }

            if(!string.IsNullOrEmpty(this.EffectPrefab))
            {
                GameObject effect = Utils.InstantiateChild(ResourceLoader<GameObject>.GetResource("Prefabs/Effects", this.EffectPrefab, false));
                effect.transform.position = position;
            }

            this.PerformActionTrapInternal(trap, activatingUnit);
        }

        /// <summary>
        /// For the player the action runs first, then the sound plays at the player unit's
        /// transform and the effect is spawned as a child of it, so by default it follows the unit.
        /// </summary>
        public virtual void PerformAction(PlayerCharacter player, PlayerActionInfo actionInfo)
        {
            this.PerformActionInternal(player, actionInfo);

            if(!string.IsNullOrEmpty(this.ActivateSound))
            {
                AudioManager.PlayClipAtPoint(this.ActivateSound, GameUtils.GetMapEntityScript(player.PlayerUnit).MonoBehaviour.transform.position);
            }

            if(!string.IsNullOrEmpty(this.EffectPrefab))
            {
                GameObject effect = Utils.InstantiateChild(ResourceLoader<GameObject>.GetResource("Prefabs/Effects", this.EffectPrefab, false), GameUtils.GetMapEntityScript(player.PlayerUnit).MonoBehaviour.transform);

                // Static effects and position-targeted actions are detached from the player and
                // left on the ground, at the activation cursor position for position targets or at
                // the player's position otherwise.
                if(this.StaticEffect || Target.type == "Position")
                {
                    effect.transform.SetParent(null);
                    WorldPosition pos = Target.type == "Position" ? actionInfo.mousePositionWhenActivated : player.Position;
                    GridPosition posGrid = pos.ToGridPosition();
                    float height = player.PlayerUnit.MapInstance.FloorHeightManager.GetHeight(posGrid);
                    effect.transform.position = pos.ToVector3(height);
                }
            }
        }

        public abstract void PerformActionInternal(PlayerCharacter player, PlayerActionInfo actionInfo);

        /// <summary>
        /// Default is usable at any time; subclasses override this to block use, as the heal does
        /// at full health.
        /// </summary>
        public virtual bool CanUseNow()
        {
            return true;
        }

        /// <summary>
        /// Actions without trap support only log an exception when a trap triggers them.
        /// </summary>
        public virtual void PerformActionTrapInternal(MapObjectComponentTrap trap, Unit activatingUnit)
        {
            Utils.LogException("Ability action of class {0} does not support traps", this.GetType().Name);
        }

        /// <summary>
        /// Position-targeted actions use the cursor position stored when the action was activated;
        /// every other target type uses the player's position.
        /// </summary>
        protected virtual WorldPosition GetTargetPosition(PlayerCharacter player, PlayerActionInfo actionInfo)
        {
            if(this.Target.type == "Position")
                return actionInfo.mousePositionWhenActivated;

            return player.Position;
        }

        protected abstract string GetFullDescription();

        public abstract string GetDesctiprionText(PlayerCharacter player);

        /// <summary>
        /// Type falls back to "Self" when there is no target config or it has no type, and range is
        /// always 99, whatever the config holds.
        /// </summary>
        public class ActionTarget : ICreateFromConfig
        {
            public string type;
            public float range;

            public ActionTarget(ConfigEntity config)
            {
                this.type = config?.GetValueOrDefault<string>("type") ?? "Self";
                this.range = 99f;
            }
        }
    }
}
