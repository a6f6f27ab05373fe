// Stand-in for the engine's Camera: keeps its settings and maps between world, screen and viewport from its transform and the screen size; renders nothing.
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private static Camera mainCache;
		private float? aspectOverride;

		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		/// <summary>
		/// The flags are only stored here, while Unity has the camera render the depth or motion
		/// textures they name.
		/// </summary>
		public DepthTextureMode depthTextureMode { get; set; }
		public RenderTexture targetTexture { get; set; }

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				if (mainCache == null || !mainCache.isActiveAndEnabled || !mainCache.CompareTag("MainCamera"))
				{
					mainCache = EngineLoop.AllObjects().Where(g => g.CompareTag("MainCamera")).SelectMany(g => g.GetComponents<Camera>()).FirstOrDefault(c => c.isActiveAndEnabled);
				}
				return mainCache;
			}
		}

		/// <summary>
		/// The stub camera has no viewport rect, so these sizes are always the whole target texture
		/// or screen, unlike Unity, which scales them by the camera's rect.
		/// </summary>
		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

		public float aspect
		{
			get => aspectOverride ?? (float)pixelWidth / pixelHeight;
			set => aspectOverride = value;
		}

		/// <summary>Draws nothing: the stand-in has no renderer.</summary>
		public void Render()
		{
		}

		private float HalfHeightAt(float depth) => orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float half = HalfHeightAt(local.z);
			return new Vector3((local.x / (half * aspect) + 1f) * 0.5f, (local.y / half + 1f) * 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float half = HalfHeightAt(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * half * aspect, (position.y * 2f - 1f) * half, position.z);
			return transform.position + transform.rotation * local;
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(near, orthographic ? transform.forward : near - transform.position);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
	}
}
