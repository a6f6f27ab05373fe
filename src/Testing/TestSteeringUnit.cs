/*
 * Drives a unit through its Rigidbody2D and caches its world and grid positions for the steering
 * code. Update refreshes both positions from the transform each frame. It turns the unit to face
 * its velocity only when speed exceeds minSpeedForRotate, and otherwise keeps the current facing.
 * Create and SetPosition set the cached positions together with the transform, so they are valid
 * before the first Update.
 */
using Infrastructure;
using RalsaNo;
using UnityEngine;

namespace Testing {
    public class TestSteeringUnit : MonoBehaviour, IHasGridPosition, IHasWorldPosition {
        public float maxVelocity;
        public Rigidbody2D rb;
        public Collider2D cl;

        public WorldPosition WorldPosition { get; protected set; }
        public GridPosition GridPosition { get; protected set; }
        /// <summary>
        /// Speed threshold for turning; compared as a squared value, e.g. 0.075 becomes 0.005625
        /// against the squared velocity.
        /// </summary>
        public float minSpeedForRotate = 0.075f;

        public Vector2 Velocity => rb.velocity;

        public static TestSteeringUnit Create(Transform parent, TestSteeringUnit prefab, WorldPosition pos) {
            var unit = prefab.InstantiateChild<TestSteeringUnit>(parent);
            unit.SetPosition(pos);
            return unit;
        }

        public void Update() {
            // The cached positions follow the physics-driven transform, so steering code reads
            // where the body actually is.
            WorldPosition = WorldPosition.FromVector2(transform.position);
            GridPosition = WorldPosition.ToGridPosition();
            if (rb.velocity.sqrMagnitude > minSpeedForRotate * minSpeedForRotate) {
                transform.up = rb.velocity;
            }
        }

        public void ApplyForce(Vector2 force) {
            // Impulse mode applies the force as an immediate change in momentum, not scaled by the
            // physics timestep.
            rb.AddForce(force, ForceMode2D.Impulse);
        }

        /// <summary>
        /// Sets the cached world and grid positions and the transform together, so all three agree.
        /// </summary>
        public void SetPosition(WorldPosition pos) {
            WorldPosition = pos;
            GridPosition = WorldPosition.ToGridPosition();
            transform.position = pos.ToVector2();
        }
    }
}
