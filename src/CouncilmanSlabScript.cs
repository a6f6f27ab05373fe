/*
 * Shows one council member with their name and portrait, their faction's name and icon, and the
 * description of their type.
 */
using System;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{

	public class CouncilmanSlabScript : SlabBaseScript<CouncilmanInstance>, ISlab<CouncilmanInstance>
	{
		[SerializeField]
		private TextMeshProUGUI councilmanName;
		[SerializeField]
		private Image icon;
		[SerializeField]
		private TextMeshProUGUI factionName;
		[SerializeField]
		private Image factionIcon;
		[SerializeField]
		private TextMeshProUGUI bonusesText;
		public void Initialize(CouncilmanInstance obj, UnityActions actions = null, object[] properties = null)
		{
			this.Initialize(actions, obj);
			this.Refresh();
		}

		/// <summary>
		/// All fields are read again from the member on each call, so a change of faction or type
		/// shows up after a refresh.
		/// </summary>
		public override void Refresh()
		{
			councilmanName.text = obj.Name;
			icon.sprite = obj.Sprite;
			factionName.text = obj.Faction.Name;
			factionIcon.sprite = obj.Faction.Icon;
			bonusesText.text = obj.Type.Description;
		}
	}
}
