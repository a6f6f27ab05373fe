// Stand-in for the developers' own test scenes (src/Testing/, src/Test*.cs), which the project does not hold: each scene's camera, event system and test script with the designer's values that the script reads; leaves out art and layout.
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNo;
using Testing;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
	public static partial class Program
	{
		/// <summary>The test scenes, each named after the script that it holds at its root.</summary>
		static readonly Dictionary<string, Root[]> testScenes = new Dictionary<string, Root[]>
		{
			["TestExecutionOrder"] = Test<TestExecutionOrder>(),
			["TestSomething"] = Test<TestSomething>(),
			["TestPerfGeneral"] = Test<TestPerfGeneral>(),
			["TestLocalizationMaker"] = Test<TestLocalizationMaker>(),
			["TestTransportNetwork"] = Test<TestTransportNetwork>(s =>
			{
				s.roadTilePrefab.sharedMaterial = Resources.Load<Material>("roadTile");
				s.transportItemPrefab.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("transportItem");
			}),
			["TestPerformanceBuildings"] = Test<TestPerformanceBuildings>(null, CameraControl()),
			["TestTerrainMeshGen"] = Test<TestTerrainMeshGen>(s => s.borderSegmentColors = new[] { Color.red, Color.green, Color.blue }, CameraControl()),
			["TestTerrainMeshBlend2"] = Test<TestTerrainMeshBlend2>(s =>
			{
				s.sizeX = s.sizeY = 64;
				s.terrainTextures = Textures(s.terrainCount);
				s.normalTextures = Textures(s.terrainCount);
			}, CameraControl()),
			["TestBlockerGen"] = Test<TestBlockerGen>(s =>
			{
				s.sizeX = s.sizeY = 64;
				(s.largePrefab, s.mediumPrefab, s.smallPrefab) = (Prefabs("large"), Prefabs("medium"), Prefabs("small"));
			}, CameraControl()),
			["TestBlockerGenUsingInfra"] = Test<TestBlockerGenUsingInfra>(s =>
			{
				s.sizeX = s.sizeY = 64;
				(s.largePrefab, s.mediumPrefab, s.smallPrefab) = (Prefabs("large"), Prefabs("medium"), Prefabs("small"));
			}, CameraControl()),
			["TestMapGen"] = Test<TestMapGen>(s => s.mapName = "terrain-ids", CameraControl()),
			["TestVoronoiIslandMazeGen"] = Test<TestVoronoiIslandMazeGen>(null, CameraControl()),
			["TestSteeringRunner"] = Test<TestSteeringRunner>(s =>
			{
				(s.size, s.prefab.maxVelocity) = (new Vector2(40f, 40f), 5f);
				foreach (var blocking in s.GetComponents<TestSteeringBlockedTiles>())
				{
					(blocking.minDistance, blocking.maxDistance, blocking.maxForce) = (0.5f, 1.5f, 10f);
				}
				foreach (var separation in s.GetComponents<TestSteeringSeparation>())
				{
					(separation.minDistance, separation.maxDistance, separation.maxForce) = (1f, 3f, 10f);
				}
			}, FlatCamera(40f), typeof(TestSteeringBlockedTiles), typeof(TestSteeringFlowField), typeof(TestSteeringMoveToTarget), typeof(TestSteeringSeparation)),
			["TestContinuumCrowds"] = Test<TestContinuumCrowds>(null, FlatCamera(220f), Parent("mapParent"), Parent("unitsParent")),
		};

		/// <summary>A test scene: its camera (a plain one unless given), the event system, other roots, then the script's object with the steering parts beside it.</summary>
		static Root[] Test<T>(Action<T> setup = null, params object[] parts) where T : MonoBehaviour
		{
			var camera = parts.OfType<Root>().FirstOrDefault(r => r.Types.Contains(typeof(Camera))) ?? new Root(typeof(Camera), typeof(AudioListener));
			var script = new Root(parts.OfType<Type>().Prepend(typeof(T)).ToArray()) { Name = typeof(T).Name, Setup = go => setup?.Invoke(go.GetComponent<T>()) };
			return parts.OfType<Root>().Where(r => r != camera).Prepend(new Root(typeof(EventSystem))).Prepend(camera).Append(script).ToArray();
		}

		/// <summary>The game's camera script, looking down on the map, in free mode (as the debug settings of the developers' editor have it): its follow-the-player mode needs a player character that no test scene holds.</summary>
		static Root CameraControl()
		{
			return new Root(typeof(Camera), typeof(AudioListener), typeof(CameraScript))
			{
				Setup = go =>
				{
					go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
					DebugSettings.Instance.freeCamera = true;
				},
			};
		}

		/// <summary>An orthographic camera looking down on the x-y plane of a square map of that size, centred, so that every point of the screen falls on a tile.</summary>
		static Root FlatCamera(float size)
		{
			return new Root(typeof(Camera), typeof(AudioListener))
			{
				Setup = go =>
				{
					go.transform.position = new Vector3(size / 2f, size / 2f, -10f);
					var camera = go.GetComponent<Camera>();
					(camera.orthographic, camera.orthographicSize) = (true, size / 2f / camera.aspect);
				},
			};
		}

		static Root Parent(string name)
		{
			return new Root(typeof(Transform)) { Name = name };
		}

		static GameObject[] Prefabs(string name)
		{
			return new[] { SerializedReferences.Build(name + "Prefab", false, true) };
		}

		static Texture[] Textures(int count)
		{
			return Enumerable.Range(0, count).Select(i => (Texture)new Texture2D(1, 1)).ToArray();
		}
	}
}
