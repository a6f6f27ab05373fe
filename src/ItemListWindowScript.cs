/*
 * Builds a window from a mixed list of elements: titles, item grids, integer sliders and
 * production entries. Initialize destroys the holder's old children except those in objectsToKeep.
 * It then dispatches each element by its runtime subtype to a Create method that instantiates a
 * prefab under the holder. Item grids are kept in autoLists so that RefreshDisplay can reset them
 * and SetLarge can loosen their grid constraint. Clicks on item slabs and production buttons get
 * their actions from the actionGetter passed to Initialize.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	public class ItemListWindowScript : WindowPanelBaseScript
	{
		public void Initialize(string title, IEnumerable<ItemListWindowScript.Element> elements, Func<IIconTextSlabData, UnityActions> actionGetter)
		{
			base.Initialize(title);
			this.actionGetter = actionGetter;
			HashSet<Transform> keep = new HashSet<Transform>(this.objectsToKeep);
			// Walks the children backwards by index. Children listed in objectsToKeep survive, so
			// fixed parts of the layout stay across calls.
			for (int i = this.holder.childCount - 1; i >= 0; i--)
			{
				Transform child = this.holder.GetChild(i);
				if (!keep.Contains(child))
				{
					UnityEngine.Object.Destroy(child.gameObject);
				}
			}
			// A fresh list, because the grids from an earlier call were destroyed above.
			this.autoLists = new List<IconTextAutoListScript>();
			using (IEnumerator<ItemListWindowScript.Element> enumerator = elements.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ItemListWindowScript.Element element = enumerator.Current;
					ItemListWindowScript.TitleElement titleElement;
					// An element of any other subtype, including a bare Element, falls through
					// every branch and is skipped.
					if ((titleElement = (element as ItemListWindowScript.TitleElement)) != null)
					{
						this.CreateTitleElement(titleElement);
					}
					else
					{
						ItemListWindowScript.ItemsElement itemsElement;
						if ((itemsElement = (element as ItemListWindowScript.ItemsElement)) != null)
						{
							this.CreateItemsElement(itemsElement);
						}
						else
						{
							ItemListWindowScript.SliderElement sliderElement;
							if ((sliderElement = (element as ItemListWindowScript.SliderElement)) != null)
							{
								this.CreateSliderElement(sliderElement);
							}
							else
							{
								ItemListWindowScript.ProductionElement productionElement;
								if ((productionElement = (element as ItemListWindowScript.ProductionElement)) != null)
								{
									this.CreateProductionElement(productionElement);
								}
							}
						}
					}
				}
			}
			// The outside close button is wired only on the first Initialize call; later calls
			// leave it as it is.
			if (this.firstInit)
			{
				Button button = this.outsideButtonToClose;
				if (button != null)
				{
					button.SetOnClick(new UnityEngine.Events.UnityAction(this.Close));
				}
				this.firstInit = false;
			}
		}

		/// <summary>
		/// Resizes the window to 1400 by 1000 and gives each current item grid a flexible
		/// constraint. Grids created by a later Initialize keep their original constraint, so call
		/// this after Initialize.
		/// </summary>
		public void SetLarge()
		{
			(base.transform as RectTransform).sizeDelta = new Vector2(1400f, 1000f);
			foreach (IconTextAutoListScript iconTextAutoListScript in this.autoLists)
			{
				iconTextAutoListScript.gameObject.GetComponent<GridLayoutGroup>().constraint = GridLayoutGroup.Constraint.Flexible;
			}
		}

		protected override void RefreshDisplay()
		{
			base.RefreshDisplay();
			this.autoLists.ForEach(delegate(IconTextAutoListScript x)
			{
				x.ResetDisplay();
			});
		}

		protected void CreateTitleElement(ItemListWindowScript.TitleElement element)
		{
			TextMeshProUGUI textMeshProUGUI = this.titleElementPrefab.InstantiateChild(this.holder);
			textMeshProUGUI.text = element.text;
			if (element.hover != null)
			{
				GameExtensionUtils.SetHover(textMeshProUGUI.gameObject, "", element.hover, null);
			}
		}

		protected void CreateItemsElement(ItemListWindowScript.ItemsElement items)
		{
			IconTextAutoListScript iconTextAutoListScript = this.itemsElementPrefab.InstantiateChild(this.holder);
			iconTextAutoListScript.getActions = this.actionGetter;
			iconTextAutoListScript.Initialize(items.contents);
			if (items.highlighted != null)
			{
				// Highlights a slab when its Key is in the highlighted set. Only slabs initialized
				// after this callback is assigned are checked.
				iconTextAutoListScript.slabInitialized = delegate(IconTextSlabBase slab, IIconTextSlabData slabInfo, int index)
				{
					if (items.highlighted.Contains(slabInfo.Key))
					{
						slab.gameObject.SetItemSlabHighlight(true);
					}
				};
			}
			this.autoLists.Add(iconTextAutoListScript);
		}

		protected void CreateSliderElement(ItemListWindowScript.SliderElement element)
		{
			// Each slider change is written back into element.selectedAmount, so the caller reads
			// the chosen value from the same element object it passed in.
			this.sliderPrefab.InstantiateChild(this.holder).Initialize(element.min, element.max, element.selectedAmount, delegate(int x)
			{
				element.selectedAmount = x;
			});
		}

		protected void CreateProductionElement(ItemListWindowScript.ProductionElement element)
		{
			Button button = this.productionElementPrefab.InstantiateChild(this.holder);
			DisplayBuilderWidgetProductionArea productionArea = button.GetComponentInChildren<DisplayBuilderWidgetProductionArea>();
			DisplayBuilderWidgetProductionArea.InitData initData = new DisplayBuilderWidgetProductionArea.InitData
			{
				costValues = element.production.Costs,
				productionValues = element.production.ProducedItems,
				title = element.production.Name
			};
			productionArea.Initialize(initData);
			// The production's Key is wrapped in a slab data object so the same actionGetter
			// serves both item slabs and production buttons.
			button.SetOnClick(this.actionGetter(new IconTextSlabData(null, element.production.Key, null, null)).onClick);
			// Requires a direct child named MissingUpgradeNotification on the prefab. With a
			// missing upgrade, the notice shows and the button is disabled.
			button.transform.Find("MissingUpgradeNotification").gameObject.SetActive(element.missingUpgrade);
			button.interactable = !element.missingUpgrade;
		}

		[SerializeField]
		private Transform holder;

		/// <summary>
		/// Children of holder that Initialize leaves in place.
		/// </summary>
		[SerializeField]
		private Transform[] objectsToKeep;

		[SerializeField]
		private IconTextAutoListScript itemsElementPrefab;

		[SerializeField]
		private WidgetIntSliderScript sliderPrefab;

		[SerializeField]
		private TextMeshProUGUI titleElementPrefab;

		[SerializeField]
		private Button productionElementPrefab;

		[SerializeField]
		private Button outsideButtonToClose;

		private List<IconTextAutoListScript> autoLists;

		private Func<IIconTextSlabData, UnityActions> actionGetter;

		private bool closeOnCancel = true;

		private bool firstInit = true;

		public class Element
		{
		}

		public class TitleElement : ItemListWindowScript.Element
		{
			public string text;

			public string hover;
		}

		public class ItemsElement : ItemListWindowScript.Element
		{
			public IContainer<IIconTextSlabData> contents;

			public HashSet<string> highlighted;
		}

		public class SliderElement : ItemListWindowScript.Element
		{
			public int min;

			public int max;

			public int selectedAmount;
		}

		public class ProductionElement : ItemListWindowScript.Element
		{
			public ProductionType production;

			public bool missingUpgrade;
		}
	}
}
