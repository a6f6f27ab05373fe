// Stands in for UnityEngine.Input: key, mouse and axis state that the player sets through SetKey/SetMouseButton/SetAxis; leaves out touch, joystick and IME.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; }

		public static Vector2 mouseScrollDelta { get; set; }

		public static bool anyKeyDown => down.Count > 0;

		public static bool GetKey(KeyCode key) => held.Contains(key);

		public static bool GetKeyDown(KeyCode key) => down.Contains(key);

		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

		public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);

		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;

		/// <summary>Stand-in only: presses or releases a key for the coming frame.</summary>
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed && held.Add(key))
			{
				down.Add(key);
			}
			else if (!pressed && held.Remove(key))
			{
				up.Add(key);
			}
		}

		/// <summary>Stand-in only: presses or releases a mouse button (0 left, 1 right, 2 middle).</summary>
		public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);

		/// <summary>Stand-in only: sets an axis value (such as "Mouse X") for the coming frame.</summary>
		public static void SetAxis(string axisName, float value) => axes[axisName] = value;

		/// <summary>Clears the per-frame flags, deltas and axes after a frame.</summary>
		internal static void EndFrame()
		{
			down.Clear();
			up.Clear();
			axes.Clear();
			mouseScrollDelta = default;
		}

		internal static void Reset()
		{
			EndFrame();
			held.Clear();
			mousePosition = default;
		}
	}
}
