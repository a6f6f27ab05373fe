/*
 * Shows one research entry: its name, unlock icons, progress bar and percentage, adjusted cost,
 * lock state, place in the queue, and a background color for its status. Update calls Refresh
 * every frame, so the display follows ResearchManager state without events. Refresh returns early
 * until Initialize has looked up the research-points item. GameObject toggles compare against
 * activeSelf first, so SetActive is called only when the state changes.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	public class ResearchSlabScript : SlabBaseScript<ResearchType>, ISlab<ResearchType>
	{
		protected void Update()
		{
			Refresh();
		}

		public void Initialize(ResearchType obj, UnityActions actions = null, object[] properties = null)
		{
			Initialize(actions, obj);
			// Refresh does nothing while this is null, so it also works as the initialized flag
			// for the per-frame Update.
			researchItem = TypesManager.Instance.GetByKey<ItemType>("research-points");
			unlocksContainer.Initialize(obj.UnlockIcons);
			// Every unlock icon receives the same one-element properties array holding true.
			unlocksContainer.getProperties = (x) => new object[]
			{
				true
			};
			unlocksContainer.ResetDisplay();
			// Starts with the active marker hidden and wasActiveResearch false, so the first
			// Refresh shows the marker if this is the current research.
			SetActiveResearch(false);
			Refresh();
		}

		public override void Refresh()
		{
			if (researchItem == null)
			{
				return;
			}
			title.text = this.obj.Name;
			bool isUnlocked = ResearchManager.Instance.IsResearchUnlocked(this.obj);
			if (lockedObj.activeSelf != !isUnlocked)
			{
				lockedObj.SetActive(!isUnlocked);
			}
			bool isCurrentResearch = ResearchManager.Instance.CurrentResearch == this.obj;
			// Comparing with the cached flag keeps SetActive off the per-frame path unless the
			// current research changes.
			if (isCurrentResearch != wasActiveResearch)
			{
				SetActiveResearch(isCurrentResearch);
			}
			// Progress is a fraction from 0 to 1. For example, 30 points done against an adjusted
			// cost of 120 gives 0.25, which the next line shows as 25%.
			progress.Value = SystemsManager.Instance.ResearchManager.GetResearchProgress(this.obj) / ResearchManager.Instance.GetAdjustedResearchCosts(this.obj);
			progressText.text = (progress.Value * 100f).ToString("0") + "%";
			if (costsCount != null)
			{
				costsCount.text = ResearchManager.Instance.GetAdjustedResearchCosts(this.obj).ToString();
			}
			int progressValue;
			int adjustedCosts;
			SystemsManager.Instance.ResearchManager.GetResearchProgressExact(this.obj, out progressValue, out adjustedCosts);
			title.text = string.Format("{0}", new object[]
			{
				this.obj.Name,
				progressValue,
				adjustedCosts,
				SystemsManager.Instance.EconomyBalanceSystem.GetBalance(researchItem)
			});
			complete = SystemsManager.Instance.ResearchManager.IsResearchComplete(this.obj);
			// Cleared here, before RefreshBackground reads it.
			selected = false;
			int placeInQueue = ResearchManager.Instance.GetPlaceInQueue(this.obj);
			placeInQueueText.text = placeInQueue.ToString();
			// A negative place means the research is not queued, which hides the queue badge; 0 or
			// more shows it.
			if (placeInQueueObj.activeSelf != placeInQueue >= 0)
			{
				placeInQueueObj.SetActive(placeInQueue >= 0);
			}
			RefreshBackground();
		}

		protected void SetActiveResearch(bool isActive)
		{
			activeObj.SetActive(isActive);
			wasActiveResearch = isActive;
		}

		protected void RefreshBackground()
		{
			// The color is reset to white first, so a sprite chosen below without a tint doesn't
			// keep an earlier status color.
			selectedBackgroundImage.color = Color.white;
			bool showProgress = true;
			// When not selected, the checks go in this order: complete, then current research,
			// then unmet prerequisites, otherwise the regular sprite. Only the unmet-prerequisites
			// case hides the progress bar.
			if (selected)
			{
				selectedBackgroundImage.sprite = selectedBackgroundSprite;
			}
			else
			{
				selectedBackgroundImage.sprite = coloredBackgroundImage;
				if (complete)
				{
					selectedBackgroundImage.color = completeResearchColor;
				}
				else if (ResearchManager.Instance.CurrentResearch == obj)
				{
					selectedBackgroundImage.color = activeResearchColor;
				}
				else if (!ResearchManager.Instance.ArePrereqsMet(obj))
				{
					selectedBackgroundImage.color = unavailableColor;
					showProgress = false;
				}
				else
				{
					selectedBackgroundImage.sprite = regularBackgroundSprite;
				}
			}
			if (progress.gameObject.activeSelf != showProgress)
			{
				progress.gameObject.SetActive(showProgress);
			}
		}

		[SerializeField]
		private TextMeshProUGUI title;

		[SerializeField]
		private TextMeshProUGUI costsCount;

		[SerializeField]
		private WidgetProgressBar progress;

		[SerializeField]
		private TextMeshProUGUI progressText;

		[SerializeField]
		private IconTextAutoListScript unlocksContainer;

		[SerializeField]
		private TextMeshProUGUI placeInQueueText;

		[SerializeField]
		private GameObject placeInQueueObj;

		[SerializeField]
		private Sprite selectedBackgroundSprite;

		[SerializeField]
		private Sprite regularBackgroundSprite;

		[SerializeField]
		private Sprite coloredBackgroundImage;

		[SerializeField]
		private Image selectedBackgroundImage;

		[SerializeField]
		private GameObject activeObj;

		[SerializeField]
		private GameObject lockedObj;

		[SerializeField]
		private Color unavailableColor = Color.white;

		[SerializeField]
		private Color completeResearchColor = Color.white;

		[SerializeField]
		private Color activeResearchColor = Color.white;

		public bool selected;

		public bool complete;

		protected bool wasActiveResearch;

		protected ItemType researchItem;
	}
}
