/*
 * Plain content object for text slabs that holds a label, hover text and key, plus UnityActions, a
 * set of optional pointer callbacks that SlabBaseScript reads. TextSlabContent implements
 * IUpdating, so a slab showing it subscribes Refresh to onUpdated. Changing the texts and then
 * calling DispatchOnUpdated redraws that slab.
 */
using System;
using Infrastructure;

namespace RalsaNo
{
	public class TextSlabContent : ITextSlabContent, IIdentifiable, IUpdating
	{
		public string TextSlabText { get; set; }
		public string TextSlabHover { get; set; }
		public string Key { get; set; }

		public event System.Action onUpdated;

		public void DispatchOnUpdated()
		{
			// With no subscribers this does nothing.
			if (this.onUpdated != null)
			{
				this.onUpdated.Invoke();
			}
		}

		public TextSlabContent()
		{
		}

		public TextSlabContent(string text, string hover = null, string key = null)
		{
			this.TextSlabText = text;
			this.TextSlabHover = hover;
			this.Key = key;
		}

		public static TextSlabContent CreateFromKey(string textKey, string hoverKey = null)
		{
			// The text key is also used as Key. A null or empty hoverKey gives no hover text, so
			// the slab shows no tooltip.
			return new TextSlabContent(Infrastructure.TextUtils.GetText(textKey), string.IsNullOrEmpty(hoverKey) ? null : Infrastructure.TextUtils.GetText(hoverKey), textKey);
		}
	}

	/// <summary>
	/// The slab handlers skip any field left null.
	/// </summary>
	public class UnityActions
	{
		public UnityEngine.Events.UnityAction onClick;
		public UnityEngine.Events.UnityAction onHover;
		public UnityEngine.Events.UnityAction onUnhover;
		public UnityEngine.Events.UnityAction onRightClick;
		public UnityEngine.Events.UnityAction onDoubleClick;
		public Func<string> getClickSound;

		public static UnityActions CreateLeftClick(UnityEngine.Events.UnityAction onClick)
		{
			return new UnityActions()
			{
				onClick = onClick
			};
		}

		public static UnityActions CreateRightClick(UnityEngine.Events.UnityAction onRightClick)
		{
			return new UnityActions()
			{
				onRightClick = onRightClick
			};
		}

		public static UnityActions CreateLeftRightClick(UnityEngine.Events.UnityAction onClick, UnityEngine.Events.UnityAction onRightClick)
		{
			return new UnityActions()
			{
				onClick = onClick,
				onRightClick = onRightClick
			};
		}
	}
}
