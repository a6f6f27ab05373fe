/*
 * Plays a click sound on any pointer click and forwards left and right clicks to the callbacks
 * held in a UnityActions object. CreateHandler attaches or reuses a handler and sets its actions.
 * The setters return the handler so calls can be chained.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace RalsaNo
{
	public class WidgetClickHandler : MonoBehaviour, IPointerClickHandler
	{
		#region fields

		private bool clickSound = true;
		private UnityActions actions;

		#endregion

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (clickSound)
			{
				AudioManager.ClickSound();
			}

			if (eventData.button == PointerEventData.InputButton.Left)
			{
				// Unset callbacks are skipped, and other buttons such as the middle one only play
				// the sound.
				if (actions.onClick != null)
				{
					actions.onClick.Invoke();
				}
			}
			else if (eventData.button == PointerEventData.InputButton.Right)
			{
				if (actions.onRightClick != null)
				{
					actions.onRightClick.Invoke();
				}
			}
		}

		public static WidgetClickHandler CreateHandler(GameObject obj, UnityActions actions, bool replaceExisting = false)
		{
			WidgetClickHandler handler = null;
			// Without replaceExisting, a new component is added even if the object already has
			// one.
			if (replaceExisting)
			{
				handler = obj.GetComponent<WidgetClickHandler>();
			}
			if (handler == null)
			{
				handler = obj.AddComponent<WidgetClickHandler>();
			}

			handler.Initialize(actions);
			return handler;
		}

		public WidgetClickHandler SetLeftClick(UnityAction onLeftClick)
		{
			if (actions == null)
			{
				actions = new UnityActions();
			}

			actions.onClick = onLeftClick;
			return this;
		}

		public WidgetClickHandler SetRightClick(UnityAction onRightClick)
		{
			if (actions == null)
			{
				actions = new UnityActions();
			}

			actions.onRightClick = onRightClick;
			return this;
		}

		public WidgetClickHandler SetClickSound(bool val)
		{
			clickSound = val;
			return this;
		}

		public WidgetClickHandler Initialize(UnityActions actions)
		{
			this.actions = actions;
			return this;
		}
	}
}
