/*
 * Mirrors the player's quickbar into a fixed row of slabs, redrawn every frame from Update.
 * Initialize must run first: it creates one data object per slab and binds each slab's click to
 * onClick with its index. Until then RefreshDisplay returns early because playerCharacter is null.
 * When showCooldownAndState is false, every slab stays enabled and shows no cooldown.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class QuickbarPanelScript : PanelBaseScript
	{
		[SerializeField] protected QuickbarSlabScript[] quickbarSlabs;

		protected PlayerCharacter playerCharacter;
		protected IconTextSlabData[] quickbarData;
		protected Sprite emptyQuickbarSprite;
		protected Action<int> onClick;
		private bool showCooldownAndState;

		private void Update()
		{
			RefreshDisplay();
		}

		public void Initialize(PlayerCharacter playerCharacter, Action<int> onClick, bool showCooldownAndState)
		{
			this.playerCharacter = playerCharacter;
			this.onClick = onClick;
			this.showCooldownAndState = showCooldownAndState;
			quickbarData = new IconTextSlabData[quickbarSlabs.Length];
			for (int i = 0; i < quickbarSlabs.Length; i++)
			{
				// Labels are 1-based, so slab 0 shows "1" and has the key "quickbar0".
				quickbarData[i] = new IconTextSlabData(null, "quickbar" + i, (i + 1).ToString());
				quickbarSlabs[i].Initialize(quickbarData[i], GetQuickbarActions(i));
			}

			emptyQuickbarSprite = Utils.GetSprite("Sprites/Ui", "transparent");
			RefreshDisplay();
		}

		protected override void RefreshDisplay()
		{
			base.RefreshDisplay();
			if (playerCharacter == null)
			{
				return;
			}
			for (int i = 0; i < quickbarSlabs.Length; i++)
			{
				QuickbarEntry entry = playerCharacter.Quickbar.GetItem(i);
				// Empty slots, and entries without icons, get a transparent sprite.
				quickbarData[i].SetIcon(entry?.Icon ?? emptyQuickbarSprite);
				quickbarData[i].SetLevelIcon(entry?.LevelIcon ?? emptyQuickbarSprite);
				if (entry == null)
				{
					quickbarData[i].SetText(null);
					quickbarData[i].SetHover(null);
					quickbarSlabs[i].Refresh();
					quickbarSlabs[i].SetCooldown(0);
					// An empty slot is disabled only when cooldown and state are shown.
					quickbarSlabs[i].Enabled = !showCooldownAndState;
					continue;
				}

				int count = entry.Count;
				float cooldown = 0;
				if (showCooldownAndState)
				{
					playerCharacter.GetQuickbarCooldown(i, out var fullcooldown, out cooldown);
				}
				// A negative count shows blank text, e.g. -1 gives "" while 0 gives "0".
				quickbarData[i].SetText(entry == null ? null : count < 0 ? "" : count.ToString());
				quickbarData[i].SetHover(entry?.Hover);
				quickbarSlabs[i].SetCooldown(cooldown);
				// With state shown, a slot is enabled only when it is off cooldown and its count
				// is nonzero: cooldown 0.5 disables it, while count -1 with no cooldown leaves it
				// enabled.
				quickbarSlabs[i].Enabled = !showCooldownAndState || (cooldown <= 0 && count != 0);
				quickbarSlabs[i].Refresh();
			}
		}

		protected UnityActions GetQuickbarActions(int index)
		{
			return new UnityActions
			{
				onClick = () =>
				{
					// Each lambda captures its own index parameter, so every slab reports its own
					// position.
					onClick(index);
				}
			};
		}
	}
}
