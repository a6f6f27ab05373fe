/*
 * A map entity whose type is a UnitType. It keeps a facing direction and yaw that follow each
 * position change unless manuallyUpdateFacing is set. Speed and vision range pass through
 * StatModifiersManager. The constructor gives each unit a random initial facing.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class Unit : TypedMapEntity, IMoveable
    {
        /// <summary>
        /// When true, SetPosition leaves the facing unchanged, so other code must call SetFacing
        /// itself.
        /// </summary>
        public bool manuallyUpdateFacing;

        protected Vector3 euler;

        public override Vector3 EulerAngles => euler;

        public UnitType Type => (UnitType)MapEntityType;

        public float Speed => GetModifiedSpeed(Type.Speed);

        public HashSet<string> BlockedByTags => Type.BlockedByTags;

        public override float VisionRange => StatModifiersManager.Instance.ApplyModifiers(Type.VisionRange, this,
            "vision-range", Type.ModifierSpecifiers);

        public bool IsPlayerCharacter { get; protected set; }

        public override bool IsEnemy => Type.IsEnemy;

        protected new UnitState State
        {
            get { return (UnitState)state; }
        }

        public Vector2 CurrentVelocity { get; set; }

        public WorldPosition FacingDirection { get; protected set; }

        public bool isInactive = true;

        public Unit(UnitState state, MapInstance map) : base(state, map)
        {
            // Rotating forward by a random angle about the up axis gives a random horizontal
            // direction.
            FacingDirection = WorldPosition.FromVector3(Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) * Vector3.forward);
            SetFacing(FacingDirection);

            // The player character is recognised only by its type key.
            IsPlayerCharacter = Type.Key == "player-character";
        }

        public override void SetPosition(WorldPosition pos)
        {
            if (!manuallyUpdateFacing)
            {
                // Facing is taken from the movement delta before base.SetPosition runs, while
                // State.worldPosition still holds the old position.
                SetFacing(pos - State.worldPosition);
            }

            base.SetPosition(pos);
        }

        public void SetFacing(WorldPosition wantedFacing, float maxRotation = 180)
        {
            var origFacing = FacingDirection;

            // Signed angle in degrees, from -180 to 180, needed to turn the wanted direction back
            // to the current facing.
            var rotateBy = Vector3.SignedAngle(wantedFacing.ToVector3(), origFacing.ToVector3(), Vector3.up);

            // Any turn beyond maxRotation is undone by rotating the wanted direction back toward
            // the old facing. For example, a wanted turn of 100 with maxRotation 30 has an excess
            // of 70, leaving a net turn of 30. With the default of 180 the excess is 0, so the
            // unit snaps straight to the wanted direction.
            var dir = Quaternion.AngleAxis(Mathf.Clamp(Mathf.Abs(rotateBy) - maxRotation, 0, 180) * Mathf.Sign(rotateBy), Vector3.up) * wantedFacing.ToVector3();

            var newFacing = WorldPosition.FromVector3(dir);
            FacingDirection = newFacing;

            // Only the yaw is set, so the unit stays upright.
            euler = new Vector3(0, Utils.AngleFromVector(FacingDirection.ToVector3()), 0);
        }

        public float GetModifiedSpeed(float origSpeed)
        {
            // The "speed" modifiers are applied first, and their result is fed into the
            // "speed-percent" modifiers.
            return StatModifiersManager.Instance.ApplyModifiers(
                StatModifiersManager.Instance.ApplyModifiers(
                    origSpeed,
                    this,
                    "speed"),
                this,
                "speed-percent");
        }

        protected override MapEntityType GetType(int typeId)
        {
            return TypesManager.Instance.GetById<UnitType>(typeId);
        }
    }
}
