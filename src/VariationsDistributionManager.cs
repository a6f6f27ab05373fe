/*
 * Chooses, once per map, a set of grid positions marked as variant positions and stores it in the
 * state, so later calls reuse it rather than regenerating it. The set comes from a
 * center-distribution generator configured by the given config, with every map cell as a
 * candidate. The static skip flag makes the set empty instead. Warning 0649, about fields that are
 * never assigned, is suppressed for this file.
 */
#pragma warning disable 0649
using System.Collections.Generic;
using Infrastructure;


namespace RalsaNo
{
    public class VariationsDistributionManager
    {
        [System.Serializable]
        public class State
        {
            public HashSet<GridPosition> variantPositions;
        }

        public static bool skip;

        private State state;
        private MapInstance map;
        private ConfigEntity distributionConfig;

        public VariationsDistributionManager(MapInstance map, State state, ConfigEntity distributionConfig)
        {
            this.map = map;
            this.state = state;
            this.distributionConfig = distributionConfig;
            // Generation runs only when the state has no set yet.
            if (state.variantPositions == null) CalculateVariantPositions();
        }

        public bool IsVariantPosition(GridPosition pos) { return state.variantPositions.Contains(pos); }

        protected void CalculateVariantPositions()
        {
            if (skip)
            {
                state.variantPositions = new HashSet<GridPosition>();
                return;
            }

            var generatorData = new CenterDistributionGenerator.CenterDistributionData(distributionConfig);
            var generator = new CenterDistributionGenerator(map.Size, generatorData);

            HashSet<GridPosition> availableForClaiming = new HashSet<GridPosition>();
            // Every cell from (0, 0) up to the map size, exclusive, starts as claimable.
            for (int i = 0; i < map.Size.x; i++)
            {
                for (int j = 0; j < map.Size.y; j++)
                {
                    availableForClaiming.Add(new GridPosition(i, j));
                }
            }

            HashSet<GridPosition> mapBlockableSpots = new HashSet<GridPosition>(availableForClaiming);
            // The generator receives all cells both as claimable and as blockable spots, plus a
            // callback that does nothing.
            state.variantPositions = generator.Generate(availableForClaiming, mapBlockableSpots, pos => {});
        }
    }
}
