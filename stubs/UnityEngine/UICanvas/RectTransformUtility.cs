// Stands in for UnityEngine.RectTransformUtility: screen points projected onto a rect's plane; leaves out the pixel-adjust and world-point helpers.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		/// <summary>Projects the screen point onto the rect's plane, through the camera or, with none, straight along z as an overlay canvas does.</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			var ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
			if (!new Plane(rect.rotation * Vector3.back, rect.position).Raycast(ray, out float enter))
			{
				return false;
			}
			localPoint = rect.InverseTransformPoint(ray.GetPoint(enter));
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p) && rect.rect.Contains(p);
	}
}
