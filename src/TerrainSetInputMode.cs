/*
 * Drag mode that paints one terrain type over the rectangle of cells between drag start and drag
 * end. When no type is given, the constructor picks the first registered terrain type. Each
 * CycleTerrain call moves to the next type, wrapping around, and announces it in a message.
 */
namespace RalsaNo
{
    using System.Collections.Generic;
    using Infrastructure;
    using UnityEngine;
    
    public class TerrainSetInputMode : GridDragInputMode
    {
        private TerrainType terrainType;

        public TerrainSetInputMode(InputManager inputManager, TerrainType terrainType) : base(inputManager)
        {
            this.terrainType = terrainType;
            if (terrainType == null)
            {
                CycleTerrain();
            }
        }

        public void CycleTerrain()
        {
            var allObjects = new List<TerrainType>(TypesManager.Instance.GetAllEntities<TerrainType>());

            // A null current type gives index -1, so the first type is chosen; the last type wraps
            // back to index 0.
            var prevIndex = terrainType != null ? allObjects.FindIndex(x=> x == terrainType) : -1;
            var nextIndex = (prevIndex + 1) % allObjects.Count;
            terrainType = allObjects[nextIndex];
            
            SystemsManager.Instance.MessageSystem.ShowMessage("Setting to terrain: " + terrainType.Name, Color.blue);
        }

        protected override void PerformAction(GridPosition startPos, GridPosition endPos)
        {
            // Collects the whole rectangle into a dictionary and applies it with a single
            // SetTerrains call.
            var terrainsToSet = new Dictionary<GridPosition, TerrainType>();
            MapUtils.IterateSquareGrid(map, startPos, endPos, (x, y) =>
            {
                terrainsToSet[new GridPosition(x, y)] = terrainType;
            });
            map.SetTerrains(terrainsToSet);
        }
    }
}
