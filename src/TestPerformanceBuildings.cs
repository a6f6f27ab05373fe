/*
 * Fills a grid of building copies centred on the origin to load the renderer, and lets the keypad
 * plus and minus keys double or halve MSAA between 1 and 8, logging each change. A frustum test
 * routine switches each building on or off by whether its position lies inside all camera planes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
	public class TestPerformanceBuildings : MonoBehaviour
	{
		public GameObject buildingPrefab;
		public CameraScript cameraScript;

		InputManager inputManager;
		public Vector2 size = new Vector2(100f, 100f);
		public Vector2 step = new Vector2(2f, 2f);
		HashSet<Transform> objects = new HashSet<Transform>();
		private void Start()
		{
			Debug.LogFormat("Quality Level: " + QualitySettings.GetQualityLevel());
			Debug.LogFormat("AA level: " + QualitySettings.antiAliasing);

			int sizeX = Mathf.RoundToInt(size.x);
			int sizeY = Mathf.RoundToInt(size.y);

			// With size 100 and step 2 the corner is at -100, so buildings run from -100 to 98 on
			// both axes.
			Vector3 downLeftCorner = new Vector3(sizeX * step.x / -2f, 0f, sizeY * step.y / -2f);
			for (int i = 0; i < sizeX; i++)
			{
				for(int j = 0; j < sizeY; j++)
				{
					Transform newBuilding = Instantiate(buildingPrefab).transform;
					newBuilding.position = new Vector3(downLeftCorner.x + i * step.x, 0f, downLeftCorner.z + j * step.y);
					newBuilding.localScale = buildingPrefab.transform.localScale;
					newBuilding.localEulerAngles = buildingPrefab.transform.localEulerAngles;
					objects.Add(newBuilding);
				}
			}

			if (cameraScript != null)
			{
				inputManager = InputManager.CreateInstance();
				cameraScript.Initialize(inputManager);

				Vector3 gridCenter = new Vector3(sizeX * step.x / 2f, 0f, sizeY * step.y / 2f);
				cameraScript.PositionCamera(Vector3.zero, false);
			}
		}

		private void Update()
		{
			// Runs only when cameraScript was assigned, because inputManager is only created together
			// with it in Start.
			if (inputManager != null)
			{
				inputManager.Simulate();
				cameraScript.Simulate(Time.deltaTime, TimeManager.UnscaledDeltaTime);
			}

			int aaLevel = QualitySettings.antiAliasing;
			// Clamped so an antiAliasing of 0 counts as 1; plus then goes to 2, and each step
			// doubles or halves.
			aaLevel = Mathf.Clamp(aaLevel, 1, 8);
			if (Input.GetKeyDown(KeyCode.KeypadPlus) && aaLevel < 8)
			{
				aaLevel *= 2;
				QualitySettings.antiAliasing = aaLevel;
				Debug.Log("Setting aa to "+ aaLevel);
			}
			if (Input.GetKeyDown(KeyCode.KeypadMinus) && aaLevel > 1)
			{
				aaLevel /= 2;
				QualitySettings.antiAliasing = aaLevel;
				Debug.Log("Setting aa to " + aaLevel);
			}
		}

		void CullFrustrum()
		{
			// Only each building's pivot position is tested, not its bounds.
			Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);

			//just to be sure, optional
			for (int i = 0; i < planes.Length; i++)
				planes[i] = Plane.Translate(planes[i], planes[i].normal * 5f);

			foreach(Transform transform in objects)
			{
				bool insideAllPlanes = true;
				foreach(Plane plane in planes)
				{
					// A building is disabled as soon as one plane has it on the wrong side, and
					// enabled only when it passes every plane.
					if(!plane.GetSide(transform.position))
					{
						transform.gameObject.SetActive(false);
						insideAllPlanes = false;
						break;
					}
				}

				if (insideAllPlanes)
					transform.gameObject.SetActive(true);
			}
		}
	}
}
