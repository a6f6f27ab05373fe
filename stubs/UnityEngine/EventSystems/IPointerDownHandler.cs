// Stands in for UnityEngine.EventSystems.IPointerDownHandler, the receiver of a pointer press on the object; nothing left out.
namespace UnityEngine.EventSystems
{
	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}
}
