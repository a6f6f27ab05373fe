// Stand-in for the engine's GeometryUtility: the camera's six frustum planes, normals pointing inward; leaves out the other helpers.
namespace UnityEngine
{
	public static class GeometryUtility
	{
		/// <summary>Left, right, bottom, top, near and far planes of the camera's view volume.</summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			float n = camera.nearClipPlane, f = camera.farClipPlane;
			Vector3 P(float x, float y, float z) => camera.ViewportToWorldPoint(new Vector3(x, y, z));
			Vector3 inside = P(0.5f, 0.5f, (n + f) * 0.5f);
			return new[]
			{
				Inward(P(0, 0, n), P(0, 1, n), P(0, 0, f), inside),
				Inward(P(1, 0, n), P(1, 1, n), P(1, 0, f), inside),
				Inward(P(0, 0, n), P(1, 0, n), P(0, 0, f), inside),
				Inward(P(0, 1, n), P(1, 1, n), P(0, 1, f), inside),
				new Plane(camera.transform.forward, P(0.5f, 0.5f, n)),
				new Plane(-camera.transform.forward, P(0.5f, 0.5f, f))
			};
		}

		private static Plane Inward(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
		{
			Plane plane = new Plane(a, b, c);
			return plane.GetSide(inside) ? plane : new Plane(-plane.normal, a);
		}
	}
}
