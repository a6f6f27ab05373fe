namespace RalsaNo
{
	/// <summary>
	/// Mouse button numbers as the input manager takes them.
	/// </summary>
	public static class MouseId
	{
		public const int Left = InputManager.LeftMouseButton;
		public const int Right = InputManager.RightMouseButton;
	}
}
