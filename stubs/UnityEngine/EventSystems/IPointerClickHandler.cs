// Stands in for UnityEngine.EventSystems.IPointerClickHandler, the receiver of a click (press and release on the same object); nothing left out.
namespace UnityEngine.EventSystems
{
	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
