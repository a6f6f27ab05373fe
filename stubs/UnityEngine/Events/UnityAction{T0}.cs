// Stands in for UnityEngine.Events.UnityAction<T0>, the one-argument callback of UI events.
namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);
}
