/*
 * A MonoBehaviour that holds steering tuning numbers as public fields. The inline values are
 * defaults. Awake replaces each of them with the matching entry under config.ai.steering in
 * GameConfig.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo {
    public class GroupMoveNumbers : MonoBehaviour {
        /// <summary>
        /// Unlike the other fields, this one has no inline default, so it reads 0 until Awake runs.
        /// </summary>
        public float blockMinDistance;
        public float steeringForceMul = 2;
        public float maxSteeringForce = 12;
        public float roundToZeroVelocity = 0.2f;
        public float neighborMaxDistance = 2;
        public float wantedDirectionMaxForce = 20;
        public float blockMaxDistance = 0.3f;
        public float blockMaxForce = 40;
        /// <summary>
        /// The separation and sep2 groups each have a max distance, a min distance and a force. The
        /// sep2 defaults sit at or inside the separation minimum.
        /// </summary>
        public float separationMaxDistance = 1.2f;
        public float separationMinDistance = 0.85f;
        public float separationMaxForce = 20;
        public float sep2MaxDistance = 0.85f;
        public float sep2MinDistance = 0.75f;
        public float sep2MaxForce = 20;
        public float minFacingChangeVelocity = 0.05f;
        public float maxFacingChangeRotationSpeed = 360;

        /// <summary>
        /// Each field is read by its own key. Values set in the inspector are therefore replaced
        /// once Awake runs, and only config values stay in effect.
        /// </summary>
        private void Awake() {
            var steering = GameConfig.Config.GetChild("config.ai.steering");
            steeringForceMul = steering.GetValue<float>("force-mul");
            maxSteeringForce = steering.GetValue<float>("max-total-force");
            roundToZeroVelocity = steering.GetValue<float>("round-to-zero-velocity");
            neighborMaxDistance = steering.GetValue<float>("neighbors-distance");
            wantedDirectionMaxForce = steering.GetValue<float>("wanted-max-force");
            blockMaxDistance = steering.GetValue<float>("block-max-dist");
            blockMinDistance = steering.GetValue<float>("block-min-dist");
            blockMaxForce = steering.GetValue<float>("block-force");
            separationMaxDistance = steering.GetValue<float>("sep-max-dist");
            separationMinDistance = steering.GetValue<float>("sep-min-dist");
            separationMaxForce = steering.GetValue<float>("sep-force");
            sep2MaxDistance = steering.GetValue<float>("sep2-max-dist");
            sep2MinDistance = steering.GetValue<float>("sep2-min-dist");
            sep2MaxForce = steering.GetValue<float>("sep2-force");
            minFacingChangeVelocity = steering.GetValue<float>("min-face-change-vel");
            maxFacingChangeRotationSpeed = steering.GetValue<float>("max-face-change-rotation-speed");
        }
    }
}
