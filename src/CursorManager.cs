using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Sets the mouse cursor by name from the cursor textures in Sprites/Cursors; a name that is
	/// already shown is not loaded again.
	/// </summary>
	public class CursorManager
	{
		public string CurrentCursor { get; private set; }

		public void SetCursor(string cursorName)
		{
			if (cursorName == CurrentCursor)
				return;

			CurrentCursor = cursorName;
			Texture2D texture = string.IsNullOrEmpty(cursorName) ? null : ResourceLoader<Texture2D>.GetResource("Sprites/Cursors", cursorName, false);
			Cursor.SetCursor(texture, Vector2.zero, CursorMode.Auto);
		}

		/// <summary>
		/// Puts the system cursor back, e.g. on the title screen where no manager exists.
		/// </summary>
		public static void ResetCursorStatic()
		{
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		}
	}
}
