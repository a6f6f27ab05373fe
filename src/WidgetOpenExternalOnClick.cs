/*
 * Opens the configured URL through Application.OpenURL when the pointer is pressed on the object;
 * an empty url does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
	public class WidgetOpenExternalOnClick : MonoBehaviour, IPointerDownHandler
	{
		#region fields

		[SerializeField]
		public string url;

		#endregion fields

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (!string.IsNullOrEmpty(url))
			{
				Application.OpenURL(url);
			}
		}
	}
}
