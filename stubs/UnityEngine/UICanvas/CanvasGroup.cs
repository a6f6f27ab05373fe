// Stands in for UnityEngine.CanvasGroup: keeps alpha, interactable and blocksRaycasts, which the controls and the event system's raycast below it heed; leaves out ignoreParentGroups.
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;

		public bool interactable { get; set; } = true;

		public bool blocksRaycasts { get; set; } = true;
	}
}
