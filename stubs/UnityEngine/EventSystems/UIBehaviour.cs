// Stands in for UnityEngine.EventSystems.UIBehaviour, the base of the UI components; leaves out the layout and canvas callbacks.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}
	}
}
