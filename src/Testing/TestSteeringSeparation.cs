/*
 * Separation steering that pushes a unit away from nearby neighbors. Each neighbor closer than
 * maxDistance adds a push along the direction from that neighbor to the unit. The push is full
 * maxForce at or inside minDistance and falls linearly to zero at maxDistance. The summed vector
 * is clamped to numbers.separationMaxForce.
 */
using Infrastructure;
using RalsaNo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Testing {
    public class TestSteeringSeparation : TestSteeringBase {
        public Vector2 target;
        public float maxDistance;
        public float minDistance;
        public float maxForce;

        public override Vector2 GetSteering(TestSteeringUnit unit, GroupMoveNumbers numbers, IEnumerable<TestSteeringUnit> neighbors, TestSteeringManager steeringManager, float deltaTime) {
            var steering = Vector2.zero;
            var avgCount = 0f;
            var maxDistanceSqr = maxDistance * maxDistance;

            foreach (var neighbor in neighbors) {
                var distanceSqr = unit.WorldPosition.GetDistanceSquared(neighbor.WorldPosition);
                if (distanceSqr < maxDistanceSqr) {
                    // Example: minDistance 0.5, maxDistance 2 and a neighbor at 1.25 give
                    // InverseLerp 0.5, so the push is half of maxForce; distances below
                    // minDistance clamp to 0 and give full force.
                    var distNum = Mathf.InverseLerp(minDistance, maxDistance, Mathf.Sqrt(distanceSqr));
                    var forceMul = (1 - distNum) * maxForce;
                    // A neighbor at exactly the same position gives a zero direction, so it adds
                    // nothing; this includes the unit itself if it appears in neighbors.
                    var dir = (unit.WorldPosition - neighbor.WorldPosition).ToVector2().normalized;
                    steering += dir * forceMul;

                    avgCount++;
                }
            }

            // With no neighbor in range the sum is still zero and is returned without clamping.
            if (avgCount == 0) {
                return steering;
            }

            return Vector2.ClampMagnitude(steering, numbers.separationMaxForce);
        }
    }
}
