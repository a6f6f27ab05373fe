// Stands in for UnityEngine.EventSystems.IPointerEnterHandler, the receiver of the pointer entering the object; nothing left out.
namespace UnityEngine.EventSystems
{
	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}
}
