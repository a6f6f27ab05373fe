// Stands in for UnityEngine.EventSystems.IPointerExitHandler, the receiver of the pointer leaving the object; nothing left out.
namespace UnityEngine.EventSystems
{
	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}
}
