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
				// Corners go bottom-left, top-left, top-right, bottom-right, so the four lines
				// join into a closed loop.
				int num = 0;
				int num2 = 1;
				int num3 = 2;
				int num4 = 3;
				Vector2[] array = new Vector2[4]
				{
					Vector2.zero,
					new Vector2(0f, 1f),
					new Vector2(1f, 1f),
					new Vector2(1f, 0f)
				};
				WorldPosition[] array2 = new WorldPosition[4];
				for (int i = 0; i < 4; i++)
				{
					// Corners are mapped from screen pixels; on a 1920x1080 screen the third
					// corner is (1920, 1080).
					Vector2 vector = new Vector2(array[i].x * (float)Screen.width, array[i].y * (float)Screen.height);
					array2[i] = WorldPosition.FromVector3(CameraScript.Instance.GetGroundPointFromScreen(vector));
				}
				Vector2[] array3 = new Vector2[4];
				for (int j = 0; j < 4; j++)
				{
					Vector2 vector2 = minimapPanel.WorldToMinimapPointNormalized(array2[j]);
					array3[j] = vector2;
				}
				leftLine.StartPoint = array3[num];
				leftLine.EndPoint = array3[num2];
				topLine.StartPoint = array3[num2];
				topLine.EndPoint = array3[num3];
				rightLine.StartPoint = array3[num3];
				rightLine.EndPoint = array3[num4];
				botLine.StartPoint = array3[num4];
				botLine.EndPoint = array3[num];
				// The frame is hidden unless the camera is free and the city is on the ground.
				canvasGroup = gameObject.SetAlpha((!CameraScript.Instance.CurrentlyFreeCamera || TakeoffManager.IsCityInAir) ? 0 : 1, canvasGroup);
			}
		}
	}
}
