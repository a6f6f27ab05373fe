// Stands in for UnityEngine.EventSystems.EventSystem: the current system, the selected object and a plain raycast over the UI graphics' rects (canvas groups may block it); leaves out input modules and navigation.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		public GameObject currentSelectedGameObject { get; private set; }

		public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

		/// <summary>Lists the active graphics whose rect holds the pointer's screen position, front-most (last drawn) first.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (var go in EngineLoop.AllObjects())
			{
				if (go.transform.parent is null)
				{
					Collect(go.transform, eventData.position, raycastResults, false);
				}
			}
			raycastResults.Reverse();
		}

		/// <summary>Collects hits in drawing order; below a canvas group that does not block raycasts, graphics are skipped.</summary>
		static void Collect(Transform t, Vector2 position, List<RaycastResult> results, bool skipped)
		{
			if (!t.gameObject.activeInHierarchy)
			{
				return;
			}
			skipped |= t.GetComponents<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts);
			foreach (var graphic in t.GetComponents<Graphic>())
			{
				if (!skipped && graphic.isActiveAndEnabled && t is RectTransform rt && RectTransformUtility.RectangleContainsScreenPoint(rt, position, null))
				{
					results.Add(new RaycastResult { gameObject = t.gameObject });
					break;
				}
			}
			for (int i = 0; i < t.childCount; i++)
			{
				Collect(t.GetChild(i), position, results, skipped);
			}
		}

		protected override void OnEnable()
		{
			current ??= this;
		}

		protected override void OnDisable()
		{
			if (current == this)
			{
				current = null;
			}
		}
	}
}
