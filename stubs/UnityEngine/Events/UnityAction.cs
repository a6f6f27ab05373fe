// Stands in for UnityEngine.Events.UnityAction, the argument-less callback of UI events.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
