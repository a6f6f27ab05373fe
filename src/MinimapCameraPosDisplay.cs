/*
 * Draws the camera's view on the minimap as four lines each frame. The screen's corners are cast
 * to ground points, converted to normalized minimap points and joined in the order bottom-left,
 * top-left, top-right, bottom-right. Nothing updates without a camera or a current map, and the
 * outline is hidden unless the camera is free and the city is on the ground.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MinimapCameraPosDisplay : MonoBehaviour
	{
		[SerializeField]
		private MinimapPanelScript minimapPanel;

		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private UiLineRenderer leftLine;

		[SerializeField]
		private UiLineRenderer topLine;

		[SerializeField]
		private UiLineRenderer rightLine;

		[SerializeField]
		private UiLineRenderer botLine;

		public void Update()
		{
			if (!(CameraScript.Instance == null) && MapInstance.CurrentMap != null)
			{
				int bottomLeft = 0;
				int topLeft = 1;
				int topRight = 2;
				int bottomRight = 3;
				Vector2[] screenCorners = new Vector2[4]
				{
					Vector2.zero,
					new Vector2(0f, 1f),
					new Vector2(1f, 1f),
					new Vector2(1f, 0f)
				};
				WorldPosition[] worldCorners = new WorldPosition[4];
				for (int i = 0; i < 4; i++)
				{
					// Normalized corners are scaled to pixels; on a 1920x1080 screen, top-right
					// becomes (1920, 1080).
					Vector2 screenPoint = new Vector2(screenCorners[i].x * (float)Screen.width, screenCorners[i].y * (float)Screen.height);
					worldCorners[i] = WorldPosition.FromVector3(CameraScript.Instance.GetGroundPointFromScreen(screenPoint));
				}
				Vector2[] minimapCorners = new Vector2[4];
				for (int j = 0; j < 4; j++)
				{
					Vector2 minimapPoint = minimapPanel.WorldToMinimapPointNormalized(worldCorners[j]);
					minimapCorners[j] = minimapPoint;
				}
				leftLine.StartPoint = minimapCorners[bottomLeft];
				leftLine.EndPoint = minimapCorners[topLeft];
				topLine.StartPoint = minimapCorners[topLeft];
				topLine.EndPoint = minimapCorners[topRight];
				rightLine.StartPoint = minimapCorners[topRight];
				rightLine.EndPoint = minimapCorners[bottomRight];
				botLine.StartPoint = minimapCorners[bottomRight];
				botLine.EndPoint = minimapCorners[bottomLeft];
				// Alpha is 1 only with a free camera while the city is not airborne; the
				// CanvasGroup returned by SetAlpha is stored back into the field.
				canvasGroup = gameObject.SetAlpha((!CameraScript.Instance.CurrentlyFreeCamera || TakeoffManager.IsCityInAir) ? 0 : 1, canvasGroup);
			}
		}
	}
}
