// Stands in for UnityEngine.EventSystems.IPointerUpHandler, the receiver of the release of a press that began on the object; nothing left out.
namespace UnityEngine.EventSystems
{
	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}
}
