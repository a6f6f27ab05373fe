using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Lists the mods found, each with its on/off toggle; the language mod tools open from here.
	/// </summary>
	public class ModsWindowScript : WindowPanelBaseScript
	{
		[SerializeField]
		private ModsAutoListScript modsList;
		[SerializeField]
		private TextButtonSlabScript langModsButton;

		public void Initialize(List<MyModInfo> mods, LangModToolsWindowScript langModsWindow)
		{
			Initialize(TextUtils.GetText("windows.mods.title"));
			modsList.Initialize(mods);
			modsList.ResetDisplay();
			if (langModsWindow != null)
			{
				langModsButton.Initialize(TextSlabContent.CreateFromKey("windows.mods.lang-tools"), new UnityActions { onClick = () => { langModsWindow.Initialize(); langModsWindow.Open(); } }, null);
			}
			langModsButton.gameObject.SetActive(langModsWindow != null);
		}
	}
}
