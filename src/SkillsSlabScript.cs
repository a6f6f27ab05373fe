/*
 * Shows one player stat in the skills window: its name and icon button, a bar and number for the
 * current points, and a row of buttons for the perks tied to that stat. Spending a point on the
 * stat or a perk goes through the skills window's RemoveUpgradePoint, which must succeed before
 * the change is applied. Update calls RefreshPerks every frame, which marks owned perks and works
 * out which buttons can be clicked from the current upgrade points. Initialize must run before the
 * first Update, because RefreshPerks loops over the dictionary that InstantiatePerks creates.
 */
using Infrastructure;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaNo
{
	public class SkillsSlabScript : MonoBehaviour
	{
		protected void Update()
		{
			RefreshPerks();
		}

		public void Initialize(PlayerStatType stat, SkillsWindowScript skillsWindow)
		{
			this.stat = stat;
			this.skillsWindow = skillsWindow;
			title.text = stat.Name;
			statButton.Initialize(new HudButtonData
			{
				sprite = stat.Icon,
				onClick = AddStatClicked,
			});
			// The hover component is added at runtime, so calling Initialize more than once adds
			// another HoverFromKey to the same object.
			HoverFromKey hoverFromKey = this.statArea.gameObject.AddComponent<HoverFromKey>();
			hoverFromKey.textTitle = stat.Name;
			hoverFromKey.textBody = stat.Description;
			hoverFromKey.SetTexts();
			// The bar goes up to the stat's MaxValue and starts at 0 until SetPointsDisplay sets
			// the real value.
			bars.Initialize(stat.MaxValue, 0);
			SetPointsDisplay(PlayerCharacter.Instance.SkillsManager.GetStat(stat));
			InstantiatePerks();
			RefreshPerks();
		}

		public void RefreshDisplay()
		{
			int stat = PlayerCharacter.Instance.SkillsManager.GetStat(this.stat);
			SetPointsDisplay(stat);
		}

		protected void AddStatClicked()
		{
			int statValue = PlayerCharacter.Instance.SkillsManager.GetStat(this.stat);
			// The cap is checked before a point is spent, so a maxed stat doesn't use one up.
			if (statValue >= this.stat.MaxValue)
			{
				return;
			}
			if (!this.skillsWindow.RemoveUpgradePoint())
			{
				return;
			}
			statValue++;
			PlayerCharacter.Instance.SkillsManager.SetStat(this.stat, statValue);
			AudioManager.PlayClipAtCamera("infra_upgrade", null);
			SetPointsDisplay(statValue);
		}

		protected void SetPointsDisplay(int count)
		{
			bars.Value = count;
			pointsText.text = count.ToString();
		}

		protected void InstantiatePerks()
		{
			// Clears the perk buttons and maps made earlier, so initializing again doesn't
			// duplicate them.
			perksContainer.DestroyChildren();
			perkScripts = new Dictionary<PlayerPerkType, HudButtonScript>();
			perkData = new Dictionary<PlayerPerkType, HudButtonData>();
			hoverActions = new Dictionary<PlayerPerkType, HoverActionScript>();
			foreach (PlayerPerkType perk in stat.GetRelatedPerks())
			{
				// Each iteration's closures capture this local, which ties each button's click and
				// hover to its own perk.
				PlayerPerkType perkCopy = perk;
				HudButtonData hudButtonData = new HudButtonData
				{
					sprite = perk.Icon,
					onClick = () => PerkClicked(perkCopy),
					onTopSprite = perk.LevelIcon,
					complexHoverGetter = () => GerPerkHover(perkCopy)
				};
				HudButtonScript hudButtonScript = Utils.InstantiateChild<HudButtonScript>(perkPrefab, perksContainer);
				hudButtonScript.Initialize(hudButtonData);
				perkData[perk] = hudButtonData;
				perkScripts[perk] = hudButtonScript;
			}
		}

		protected IEnumerable<DisplayBuilderWidgetData> GerPerkHover(PlayerPerkType perk)
        {
			var rval = new List<DisplayBuilderWidgetData>();
			rval.AddTitle(perk.Name);
			rval.AddText(perk.Description);
			rval.AddSeparator();
			rval.AddSubtitle(TextUtils.GetText("windows.skills.requirements"));
			rval.AddText(perk.GetRequirementsText());
			return rval;
		}

		protected void PerkHovered(PlayerPerkType perk)
		{
			skillsWindow.PerkHovered(perk);
		}

		protected void PerkUnhovered(PlayerPerkType perk)
		{
			skillsWindow.PerkUnhovered(perk);
		}

		protected UnityActions GetPerkActions(PlayerPerkType perk)
		{
			return new UnityActions
			{
				onClick = delegate
				{
					PerkClicked(perk);
				}
			};
		}

		protected void PerkClicked(PlayerPerkType perk)
		{
			// The order matters: locked or already owned perks are turned away before
			// RemoveUpgradePoint, so no point is spent on them.
			if (!perk.IsUnlocked)
			{
				return;
			}
			if (PlayerCharacter.Instance.SkillsManager.IsPerkOwned(perk))
			{
				return;
			}
			if (!skillsWindow.RemoveUpgradePoint())
			{
				return;
			}
			PlayerCharacter.Instance.SkillsManager.AddPerk(perk);
			AudioManager.PlayClipAtCamera("infra_upgrade", null);
		}

		protected void RefreshPerks()
		{
			foreach (KeyValuePair<PlayerPerkType, HudButtonScript> keyValuePair in perkScripts)
			{
				HudButtonScript perkButton = keyValuePair.Value;
				PlayerPerkType perk = keyValuePair.Key;
				bool isOwned = PlayerCharacter.Instance.SkillsManager.IsPerkOwned(perk);
				perkButton.MarkSelected(isOwned);
				// Owned perks stay interactable; other perks need to be available and need at
				// least one unspent upgrade point.
				perkButton.SetInteractible(isOwned || (PlayerCharacter.Instance.SkillsManager.IsAvailable(perk) && PlayerCharacter.Instance.SkillsManager.UpgradePoints > 0));
			}
			RefreshInteractable();
		}

		protected void RefreshInteractable()
		{
			int stat = PlayerCharacter.Instance.SkillsManager.GetStat(this.stat);
			// The stat button is enabled only below the cap and with at least one upgrade point.
			// For example, 3 of a maximum 5 with 1 point is clickable.
			statButton.SetInteractible(stat < this.stat.MaxValue && PlayerCharacter.Instance.SkillsManager.UpgradePoints > 0);
		}

		[SerializeField]
		private TextMeshProUGUI title;

		[SerializeField]
		private HudButtonScript statButton;

		[SerializeField]
		private GameObject statArea;

		[SerializeField]
		private TextMeshProUGUI pointsText;

		[SerializeField]
		private WidgetDiscreteProgressBar bars;

		[SerializeField]
		private Transform perksContainer;

		[SerializeField]
		private HudButtonScript perkPrefab;

		protected PlayerStatType stat;

		protected Dictionary<PlayerPerkType, HudButtonData> perkData;

		protected Dictionary<PlayerPerkType, HudButtonScript> perkScripts;

		protected SkillsWindowScript skillsWindow;

		protected Dictionary<PlayerPerkType, HoverActionScript> hoverActions;
	}
}
