/*
 * Sets the shadow distance in QualitySettings, and the light's per-layer shadow cull distances
 * when a light is given, on every LateUpdate. In manual mode it applies distance only when that
 * value changes. In auto mode, whenever the camera moves or turns, it casts rays through the
 * bottom, middle and top of the screen's centre column onto a horizontal floor plane and uses the
 * furthest hit plus a margin. An optional text shows the distance from the camera to the floor
 * under the mouse.
 */
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Do ustawiania distancy shadow z kamery dla kierunkowego światła! Biblioteczne nie działa!
	/// </summary>
	public class WidgetLightShadowDistance : MonoBehaviour
	{
		public Light myLight;
		
		public float distance;
		
		public Camera autoCamera;
		public bool auto;
		/// <summary>
		/// The plane is rebuilt at autoFloorHeight before any raycast uses it.
		/// </summary>
		private Plane floorPlane = new Plane(Vector3.up, float.NaN);
		public float autoFloorHeight;
		public TextMeshProUGUI floorDist;

		private Vector3 lastCameraPos = Vector3.zero;
		private Vector3 lastCameraEuler = Vector3.zero;
		private bool planeSet;

		#region fields

		private float lastDistance;

		#endregion fields

		public void LateUpdate()
		{
			if (auto)
			{
				DoAuto();
			}
			else
			{
				DoNormal();
			}

			if (floorDist != null)
			{
				floorPlane = new Plane(Vector3.up, new Vector3(0f, autoFloorHeight, 0f));
				Ray ray = autoCamera.ScreenPointToRay(Input.mousePosition);
				floorPlane.Raycast(ray, out var hitDistance);
				floorDist.text = hitDistance.ToString("0.00");
			}
		}

		private void DoNormal()
		{
			if (lastDistance != distance)
			{
				lastDistance = distance;
				Set(distance);
			}
		}

		private void DoAuto()
		{
			if (lastCameraPos == autoCamera.transform.position && lastCameraEuler == autoCamera.transform.eulerAngles)
			{
				return;
			}
			lastCameraPos = autoCamera.transform.position;
			lastCameraEuler = autoCamera.transform.eulerAngles;

			if (!planeSet)
			{
				planeSet = true;
				floorPlane = new Plane(Vector3.up, new Vector3(0f, autoFloorHeight, 0f));
			}

			float furthestFloor = 0f;
			float x = 0.5f;
			for (float y = 0f; y <= 1f; y += 0.5f)
			{
				Ray ray = autoCamera.ViewportPointToRay(new Vector2(x, y));
				if (!floorPlane.Raycast(ray, out var hitDistance))
				{
					// Rays that miss the plane, such as those pointing above the horizon, count as
					// reaching the far clip plane.
					hitDistance = autoCamera.farClipPlane;
				}
				furthestFloor = Mathf.Max(hitDistance, furthestFloor);
			}
			Set(furthestFloor + 4f); // + 4 na wszelki wypadek
		}


		private void Set(float distanceToSet)
		{
			// The light's per-layer array gets 32 entries, one per Unity layer, all set to the
			// same distance.
			var dists = new float[32];
			for (int i = 0; i < dists.Length; ++i)
			{
				dists[i] = distanceToSet;
			}

			if (myLight != null)
			{
				myLight.layerShadowCullDistances = dists;
			}
			QualitySettings.shadowDistance = distanceToSet;
		}
	}
}
