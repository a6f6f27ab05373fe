/*
 * Describes a flow-field request as a filter id, an ordered list of target cells and a raid flag.
 * It supplies the equality and hash that let FlowFieldsManager use it as a dictionary key. Equal
 * requests therefore share one field.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
    public class FlowFieldMetadata {
        protected State.FlowFieldMetadataState state;
        /// <summary>
        /// Computed once in the constructor from the state at that time. The state must not change
        /// while the object is used as a key.
        /// </summary>
        protected readonly int hashCode;
        public IEnumerable<GridPosition> Targets {
            get {
                return state.sortedTargets;
            }
        }
        public EntityFilterType Filter { get; private set; }
        public bool IsRaid {
            get {
                return state.isRaid;
            }
        }

        public FlowFieldMetadata(State.FlowFieldMetadataState state) {
            this.state = state;
            // isRaid is not part of the hash, so requests that differ only in that flag land in
            // the same bucket but still compare unequal.
            hashCode = (state.entityFilterId * 19391) + GetHashCode(state.sortedTargets);
            Filter = TypesManager.GetByIdWithNull<EntityFilterType>(state.entityFilterId);
        }

        public bool Equals(FlowFieldMetadata other) {
            if (other == null) {
                return false;
            }
            if (state.entityFilterId != other.state.entityFilterId || state.sortedTargets.Count != other.state.sortedTargets.Count) {
                return false;
            }
            // Targets are compared index by index. The same cells in a different order are
            // unequal.
            for (var i = 0; i < state.sortedTargets.Count; ++i) {
                if (state.sortedTargets[i] != other.state.sortedTargets[i]) {
                    return false;
                }
            }
            return state.isRaid == other.state.isRaid;
        }

        public override bool Equals(object other) {
            var metadata = other as FlowFieldMetadata;
            if (metadata != null) {
                return Equals(metadata);
            }
            return false;
        }

        public override int GetHashCode() {
            return hashCode;
        }

        public State.FlowFieldMetadataState GetState() {
            return state;
        }

        /// <summary>
        /// Starting at 17, each target folds in as hash*19391+targetHash. For example, [a,b] gives
        /// (17*19391+ha)*19391+hb. An empty list gives 17.
        /// </summary>
        protected int GetHashCode(List<GridPosition> targets) {
            var hashCode = 17;
            foreach (var t in targets) {
                hashCode = (hashCode * 19391) + t.GetHashCode();
            }
            return hashCode;
        }
    }
}
