/*
 * Holds flow fields in a list, where a field's id is its index, and maps each request metadata to
 * its id. A field is created the first time its metadata is asked for. When the blocker map a
 * field uses changes, the field is only marked as changed. It is recalculated the next time it is
 * fetched by id or by metadata.
 */
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo {
    public class FlowFieldsManager {
        /// <summary>
        /// Removed fields leave a null slot rather than shifting, so the ids of the other fields
        /// stay valid.
        /// </summary>
        protected List<FlowField> flowFields;
        protected Dictionary<FlowFieldMetadata, int> metadataToId;
        protected MapInstance map;
        protected BlockedTilesManager blockedTilesManager;
        protected HashSet<int> changedFlowFields = new HashSet<int>();

        public FlowFieldsManager(MapInstance map, BlockedTilesManager blockedTilesManager) {
            flowFields = new List<FlowField>(10); // For performance
            metadataToId = new Dictionary<FlowFieldMetadata, int>();
            this.map = map;
			this.blockedTilesManager = blockedTilesManager;
            // This only records dirty ids. The cost of a recalc is paid lazily in GetFlowField or
            // GetOrCreateFlowField.
            PubsubManager.Instance.onBlockerMapChanged += (blockerMapId) => {
                for(var i = 0; i < flowFields.Count; ++i) {
                    if (flowFields[i] != null && flowFields[i].BlockedMapId == blockerMapId) {
                        changedFlowFields.Add(i);
                    }
                }
            };
        }

        /// <summary>
        /// The id must be a live index from GetOrCreateFlowField. An index past the list end
        /// throws, and a removed id returns null.
        /// </summary>
        public FlowField GetFlowField(int id) {
            var flowField = flowFields[id];
            if (changedFlowFields.Contains(id)) { // We update flow field only if we need it. We do not need recalc until we ask for it
                flowField.Recalc();
                changedFlowFields.Remove(id);
            }
            return flowField;
        }
        
        public FlowField GetOrCreateFlowField(FlowFieldMetadata metadata, out int id) {
            // The lookup, the add and the recalc happen under one lock on this manager; the other
            // methods take no lock.
            lock (this) {
                id = GetFlowFieldId(metadata);
                if (id < 0) {
                    id = AddNewFlowField(metadata);
                    Debug.Log("Added new flow field. Count: " + flowFields.Count);
                }
                var flowField = flowFields[id];
                if (changedFlowFields.Contains(id)) { // We update flow field only if we need it. We do not need recalc until we ask for it
                    flowField.Recalc();
                    changedFlowFields.Remove(id);
                }
                return flowField;
            }
        }

        public int GetFlowFieldId(FlowFieldMetadata metadata) {
            // Relies on FlowFieldMetadata equality, so equal requests resolve to the same id.
            // Returns -1 when the metadata is unknown.
            return metadataToId.GetOrDefault(metadata, -1);
        }

        public void RemoveFlowField(FlowFieldMetadata metadata) {
            var id = GetFlowFieldId(metadata);
            if (id < 0) {
                return;
            }
            flowFields[id] = null;
            metadataToId.Remove(metadata);
        }

        /// <summary>
        /// The field is built and fully calculated before it is stored. It takes the first null
        /// slot, so after removing id 2 of [0,1,2,3], the next add reuses 2.
        /// </summary>
        protected int AddNewFlowField(FlowFieldMetadata metadata) {
            var blockedMap = blockedTilesManager.GetOrCreateBlockerMap(metadata.Filter);
            var flowField = FlowField.CreateFlowField(map, blockedMap.id, metadata.Targets);
            for (var i = 0; i < flowFields.Count; ++i) {
                if (flowFields[i] == null) {
                    flowFields[i] = flowField;
                    metadataToId[metadata] = i;
                    return i;
                }
            }
            var id = flowFields.Count;
            flowFields.Add(flowField);
            metadataToId[metadata] = id;
            return id;
        }
    }
}
