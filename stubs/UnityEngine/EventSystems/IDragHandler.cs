// Stands in for UnityEngine.EventSystems.IDragHandler, the receiver of each pointer move of a drag that began on the object; nothing left out.
namespace UnityEngine.EventSystems
{
	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}
}
