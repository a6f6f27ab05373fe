/*
 * Caches one JumpPointPathCalculator per entity filter, each built over the blocker map
 * BlockedTilesManager returns for that filter. Searches for the same filter reuse that calculator,
 * its arrays and the per-search state it keeps in fields.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class JumpPointSearchManager
    {
        protected Dictionary<EntityFilterType, JumpPointPathCalculator> calculators;
        protected MapInstance map;
        protected BlockedTilesManager blockedTilesManager;

        public JumpPointSearchManager(MapInstance map, BlockedTilesManager blockedTilesManager)
        {
            calculators = new Dictionary<EntityFilterType, JumpPointPathCalculator>();
            this.map = map;
            this.blockedTilesManager = blockedTilesManager;
        }

        public JumpPointPathCalculator GetOrCreateCalculator(EntityFilterType filter)
        {
            if (!calculators.ContainsKey(filter))
            {
                calculators[filter] = new JumpPointPathCalculator(map, blockedTilesManager.GetOrCreateBlockerMap(filter));
            }

            return calculators[filter];
        }
    }
}
