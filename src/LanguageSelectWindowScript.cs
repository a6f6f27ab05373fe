using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Lists the languages of the loaded config (Data and enabled mods), one button each; picking one hands its
	/// code to the callback and closes the window.
	/// </summary>
	public class LanguageSelectWindowScript : WindowPanelBaseScript
	{
		[SerializeField]
		private Transform buttonsParent;
		[SerializeField]
		private TextButtonSlabScript buttonPrefab;

		private Action<string> onSelected;

		public static string GetLanguageText(string lc)
		{
			return GameConfig.Config.GetValueOrDefault("languages.entities." + lc + ".name", lc);
		}

		public void Initialize(Action<string> onSelected)
		{
			Initialize(TextUtils.GetText("windows.langselect.title"));
			this.onSelected = onSelected;
			buttonsParent.DestroyChildren();
			foreach (ConfigEntity language in GameConfig.Config.GetChild("languages.entities").GetChildEntities())
			{
				string lc = language.Key;
				var button = Utils.InstantiateChild(buttonPrefab, buttonsParent);
				button.name = lc;
				button.Initialize(new TextSlabContent(language.GetValueOrDefault("name", lc), "", lc), new UnityActions { onClick = () => Select(lc) }, null);
			}
		}

		private void Select(string lc)
		{
			Close();
			onSelected?.Invoke(lc);
		}
	}
}
