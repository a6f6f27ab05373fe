// Stands in for UnityEngine.UI.InputField, the legacy text box: focus follows the event system's selection; leaves out text editing.
namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		public bool isFocused => IsSelected;
	}
}
