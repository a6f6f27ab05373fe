using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Infrastructure
{
	/// <summary>
	/// A button of a display that runs its action when clicked.
	/// </summary>
	public class DisplayBuilderWidgetButton : DisplayBuilderWidgetBase
	{
		[SerializeField]
		private Button button;
		[SerializeField]
		private TextMeshProUGUI text;
		[SerializeField]
		private Image icon;

		public override void Initialize(object initData)
		{
			var data = (DisplayBuilderExtentions.ButtonData)initData;
			text.text = data.text;
			icon.sprite = data.icon;
			icon.gameObject.SetActive(data.icon != null);
			button.SetOnClick(() => data.onClick());
		}
	}
}
