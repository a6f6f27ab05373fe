// Stands in for UnityEngine.EventSystems.PointerEventData: the button, screen position, click count and camera of a pointer event; leaves out raycast and drag bookkeeping.
namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left,
			Right,
			Middle
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }

		public Vector2 position { get; set; }

		public int clickCount { get; set; }

		/// <summary>The camera of the canvas that was pressed; null for screen-space overlay canvases, the only kind the stand-in has.</summary>
		public Camera pressEventCamera { get; set; }
	}
}
