// Stands in for UnityEngine.EventSystems.IEventSystemHandler, the base of the UI event receivers; nothing left out.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}
}
