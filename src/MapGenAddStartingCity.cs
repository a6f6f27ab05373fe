/*
 * Lays out the starting city as a map-generation step. It marks the quads around the fixed city
 * centre quad as city quadrants. Then it places each configured object at the centre of that quad,
 * shifted by its configured offset and given a random rotation.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
    public class MapGenAddStartingCity : TileMapGenStep
    {
        protected RandomGenerator random;
        protected string mapName;
        protected int distance;
        protected int steps;
        protected List<Pair<MapObjectType, GridPosition>> objectSpawns;

        public MapGenAddStartingCity(TileBasedMapGenerator gen, ConfigEntity config)
            : base(gen, config)
        {
            mapName = config.GetValue<string>("mapname");
            distance = config.GetValue<int>("distance");
            steps = config.GetValue<int>("steps");
            objectSpawns = new List<Pair<MapObjectType, GridPosition>>();
            // Object types are resolved from their keys once, when the step is built, and each is
            // paired with a grid offset from the centre.
            foreach (var objectConfig in config.GetChild("objects", false).GetChildEntities())
            {
                var type = this.TypesManager.GetByKey<MapObjectType>(objectConfig.GetValue<string>("object"));
                var pos = ConfigUtils.ParseConfigValue<GridPosition>(objectConfig, "position");
                this.objectSpawns.Add(new Pair<MapObjectType, GridPosition>(type, pos));
            }
        }

        public override void PerformStep()
        {
            var map = gen.GetData<MapInstance>(mapName);
            var quadManager = map.QuadManager;
            var mapCenterQuad = NumericConstants.CityCenterQuad;

            // The quads chosen by distance and steps around the centre quad all become city
            // quadrants before any object is placed.
            foreach (var quad in quadManager.GetQuadsWithDistance(mapCenterQuad.x, mapCenterQuad.y, distance, steps))
            {
                quadManager.AddCityQuadrant(map, quad, false, false);
            }

            var center = quadManager.GetQuadCenter(mapCenterQuad.x, mapCenterQuad.y);

            foreach (var obj in objectSpawns)
            {
                var type = obj.first;
                // The rotation is drawn per object, so identical configured objects can face
                // different ways.
                int rot = Infrastructure.RandomGenerator.StaticInt(0, 4);
                // The position calculation accounts for the object's size and rotation, and its
                // centre gives the final world position.
                var calc = new MapObjectPositionCalc(center + obj.second.ToWorldPosition(), type.Size, rot, true);
                map.AddMapObject(type.CreateObjectState(calc.center, rot));
            }
        }
    }
}
