/*
 * Base for list-row widgets that show one object of type T and turn Unity pointer events into the
 * callbacks held in UnityActions, plus hover tooltips. Subclasses call Initialize with their
 * object. It stores the object, subscribes Refresh to onUpdated when the object implements
 * IUpdating, and then draws once; OnDestroy removes that subscription. The Enabled setter goes
 * through OnSetEnabled, which subclasses extend to change their look. On pointer enter, the
 * tooltip comes from a generic widget getter, then a string getter, then plain HoverText, in that
 * order; it closes on exit or when the slab is disabled.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace RalsaNo
{
	public abstract class SlabBaseScript<T> : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
	{
		public abstract void Refresh();

		public bool Enabled
		{
			get
			{
				return this._enabled;
			}
			set
			{
				this._enabled = value;
				OnSetEnabled(value);
			}
		}

		public virtual bool DisableAllTooltips
		{
			get;
			set;
		}

		protected virtual string HoverText
		{
			get
			{
				return null;
			}
		}

		protected virtual Func<string> HoverTextGetter
		{
			get
			{
				return null;
			}
		}

		protected virtual Func<IEnumerable<DisplayBuilderWidgetData>> HoverGenericGetter
		{
			get
			{
				// An override set through SetHoverOverride takes priority over the object's own
				// complex hover, if it has one.
				return this.hoverGetterOverride ?? (this.obj as IHasComplexHover)?.HoverGenericGetter;
			}
		}

		protected virtual void Awake()
		{
		}

		private void OnDestroy()
		{
			if (this.obj == null)
			{
				return;
			}
			IUpdating updating = this.obj as IUpdating;
			if (updating != null)
			{
				updating.onUpdated -= new Action(Refresh);
			}
		}

		protected virtual void OnEnable()
		{
			// Unregister runs before Register, so a subclass's registration isn't doubled when the
			// slab is enabled more than once.
			this.Unregister();
			this.Register();
		}

		protected virtual void OnDisable()
		{
			// Closes any open tooltip and sends the pending onUnhover, so a row disabled under the
			// pointer doesn't leave them open.
			if (this.hoverActive)
			{
				PanelManagerScript.CloseHover();
				this.hoverActive = false;
			}
			if (this.onHoverLaunched && this.actions.onUnhover != null)
			{
				this.actions.onUnhover.Invoke();
				this.onHoverLaunched = false;
			}
			this.Unregister();
		}

		protected void Initialize(UnityActions actions, T obj)
		{
			// This makes actions non-null, so the pointer handlers can read its fields; before
			// Initialize it is null.
			this.actions = ((actions == null) ? new UnityActions() : actions);
			this.DisableAllTooltips = false;
			this.obj = obj;
			if (obj != null)
			{
				IUpdating updating = this.obj as IUpdating;
				if (updating != null)
				{
					updating.onUpdated += new Action(Refresh);
				}
			}
			Refresh();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (this.actions.onClick == null)
			{
				return;
			}
			// A non-empty custom sound replaces the default click sound; otherwise the default
			// plays when playClickSound is set. No sound plays when onClick is null.
			if (this.actions.getClickSound != null && !string.IsNullOrEmpty(this.actions.getClickSound()))
			{
				AudioManager.PlayClipAtCamera(this.actions.getClickSound(), null);
				return;
			}
			if (this.playClickSound)
			{
				AudioManager.ClickSound();
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if ((this.Enabled || this.allowClickWhenDisabled) && eventData.button == PointerEventData.InputButton.Left)
			{
				// The second click of a double-click runs onDoubleClick instead of onClick when
				// that is set; without it, both clicks run onClick.
				if (this.actions.onDoubleClick != null && eventData.clickCount == 2)
				{
					this.actions.onDoubleClick();
				}
				else if (this.actions.onClick != null)
				{
					this.actions.onClick();
				}
			}
			if (eventData.button == PointerEventData.InputButton.Middle)
			{
				Debug.Log("Middle click");
			}
			// Right click has its own disabled override, separate from the left-click one.
			if ((this.Enabled || this.allowRightClickWhenDisabled) && eventData.button == PointerEventData.InputButton.Right && this.actions.onRightClick != null)
			{
				this.actions.onRightClick();
			}
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			// onHover callbacks run even when tooltips are turned off.
			if (this.actions != null && this.actions.onHover != null)
			{
				this.actions.onHover.Invoke();
				this.onHoverLaunched = true;
			}
			if (this.DisableAllTooltips)
			{
				return;
			}
			Func<IEnumerable<DisplayBuilderWidgetData>> hoverGenericGetter = this.HoverGenericGetter;
			Func<string> hoverTextGetter = this.HoverTextGetter;
			string hoverText = this.HoverText;
			if (hoverGenericGetter != null)
			{
				var data = hoverGenericGetter();
				// If the getter returns a null widget list, nothing is shown, and the text
				// branches are skipped, so there is no fallback tooltip.
				if (data != null)
				{
					PanelManagerScript.ShowHover(data);
					this.hoverActive = true;
				}
			}
			else if (hoverTextGetter != null)
			{
				PanelManagerScript.ShowHover(hoverTextGetter);
				this.hoverActive = true;
			}
			else if (!string.IsNullOrEmpty(hoverText))
			{
				PanelManagerScript.ShowHover(hoverText);
				this.hoverActive = true;
			}
			if (this.hoverActive)
			{
				// For objects that implement IHasHoverWidth, the tooltip panel is resized after it
				// opens.
				var data = this.obj as IHasHoverWidth;
				if (data != null)
				{
					PanelManagerScript.HoverPanel?.ResizeWidth(data.HoverWidth);
				}
			}
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			if (this.actions != null && this.actions.onUnhover != null)
			{
				this.actions.onUnhover.Invoke();
				this.onHoverLaunched = false;
			}
			if (this.DisableAllTooltips)
			{
				return;
			}
			PanelManagerScript.CloseHover();
			this.hoverActive = false;
		}

		protected virtual void Register()
		{
		}

		protected virtual void Unregister()
		{
		}

		public virtual void SetHoverOverride(Func<IEnumerable<DisplayBuilderWidgetData>> hgetter)
		{
			this.hoverGetterOverride = hgetter;
		}

		protected virtual void OnSetEnabled(bool value)
		{
			Refresh();
		}

		public bool playClickSound = true;

		protected UnityActions actions;

		protected T obj;

		protected bool _enabled = true;

		protected bool hoverActive;

		protected bool onHoverLaunched;

		protected bool allowClickWhenDisabled;

		protected bool allowRightClickWhenDisabled;

		protected Func<IEnumerable<DisplayBuilderWidgetData>> hoverGetterOverride;
	}
}
