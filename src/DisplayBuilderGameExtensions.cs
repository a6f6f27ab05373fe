/*
 * Extension methods add DisplayBuilderWidgetData entries, each a prefab name plus an init object,
 * to a list that DisplayBuilderScript later turns into widgets. The widget classes below each take
 * their own init object in Initialize. Some, such as the item list, build what they need from raw
 * data, while others log and hide when given the wrong type. The production area shows input and
 * output lines around an arrow, and each side is drawn by a production-lines widget.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo
{
	public static class DisplayBuilderGameExtensions
	{
		public static void AddCostsAndCreateCostsContainer(this List<DisplayBuilderWidgetData> hoverData, Inventory costs, IReadOnlyInventory haveInventory = null, bool addIfEmpty = false, string costsPrefabName = "HoverWidgetItemListPrefab")
		{
			// An empty cost list is skipped unless addIfEmpty asks for it.
			if (addIfEmpty || !costs.IsEmpty)
			{
				// Only the raw inventories are stored here. The CostsContainer component is
				// created later by DisplayBuilderWidgetItemList on its own game object.
				hoverData.Add(new DisplayBuilderWidgetData { widgetPrefabName = costsPrefabName, initData = new DisplayBuilderWidgetItemList.CreateContainerInitData { costs = costs, have = haveInventory } });
			}
		}

		public static void AddCosts(this List<DisplayBuilderWidgetData> hoverData, CostsContainer costsContainer, bool addIfEmpty = false)
		{
			if (addIfEmpty || costsContainer.Count > 0)
			{
				// The container is passed as is. The item list widget accepts any IContainer of
				// slab data directly.
				hoverData.Add(new DisplayBuilderWidgetData { widgetPrefabName = "HoverWidgetItemListPrefab", initData = costsContainer });
			}
		}

		public static void AddIconTextSlabList(this List<DisplayBuilderWidgetData> hoverData, IContainer<IIconTextSlabData> items, bool hasText=true)
		{
			// hasText only chooses between two prefabs. The data is the same either way.
			hoverData.Add(new DisplayBuilderWidgetData() { widgetPrefabName = hasText ? "HoverWidgetIconTextSlabListPrefab" : "HoverWidgetIconOnlySlabListPrefab", initData = items });
		}

		public static void AddIconTextSlab(this List<DisplayBuilderWidgetData> hoverData, IIconTextSlabData data, UnityActions actions = null, object[] extras = null)
        {
			hoverData.Add(new DisplayBuilderWidgetData() { widgetPrefabName = "DisplayBuilderIconTextSlabPrefab", initData = new DisplayBuilderWidgetIconTextSlab.CreateContainerInitData() { data = data, actions=actions, extras = extras } });
		}

		public static void AddItemList(this List<DisplayBuilderWidgetData> hoverData, Inventory costs)
		{
			hoverData.Add(new DisplayBuilderWidgetData { widgetPrefabName = "HoverWidgeLargetItemListPrefab", initData = costs });
		}

		public static void AddProductionArea(this List<DisplayBuilderWidgetData> hoverData, AccurateInventory input, AccurateInventory output = null)
		{
			hoverData.Add(new DisplayBuilderWidgetData { widgetPrefabName = "DisplayBuilderWidgetProductionArea", initData = new DisplayBuilderWidgetProductionArea.InitData { productionValues = output, costValues = input } });
		}

		public static void AddSingleProductionArea(this List<DisplayBuilderWidgetData> hoverData, AccurateInventory inv, bool isNegative)
		{
			hoverData.Add(new DisplayBuilderWidgetData { widgetPrefabName = "DisplayBuilderProductionLinesPrefab", initData = new DisplayBuilderWidgetProductionLines.InitData { productionValues = inv, isNegative = isNegative } });
		}
	}

	public class DisplayBuilderWidgetIconTextSlab : DisplayBuilderWidgetBase
    {
		[SerializeField] private IconTextSlabScript slab;

		public override void Initialize(object initData)
		{
			switch (initData)
			{
				// Any other init type is logged and the widget is hidden rather than left blank.
				case CreateContainerInitData data:
					slab.Initialize(data.data, data.actions, data.extras);
					break;
				default:
					Utils.LogException("{0} got wrong initializer of type {1}", GetType().Name, initData.GetType().Name);
					gameObject.SetActive(false);
					break;
			}

		}

		public class CreateContainerInitData
		{
			public IIconTextSlabData data;
			public UnityActions actions;
			public object[] extras;
		}
	}

	public class DisplayBuilderWidgetItemList : DisplayBuilderWidgetBase
    {
		[SerializeField] private IconTextAutoListScript items;

		public override void Initialize(object initData)
		{
			switch(initData)
            {
				case CreateContainerInitData data:
					// The component is added to this widget's object, so it lives and dies with
					// it. Replacing initData lets the check below handle both this path and a
					// CostsContainer given directly.
					CostsContainer costsContainer = gameObject.AddComponent<CostsContainer>();
					costsContainer.Initialize(data.costs, data.have);
					initData = costsContainer;
					break;
            }

			// A null initData with no matching case would fail here on GetType when the message is
			// built.
			if (!(initData is IContainer<IIconTextSlabData>))
			{
				Utils.LogException("{0} got wrong initializer of type {1}", GetType().Name, initData.GetType().Name);
				gameObject.SetActive(false);
				return;
			}

			items.Initialize((IContainer<IIconTextSlabData>)initData);
			items.ResetDisplay();
		}

		public class CreateContainerInitData
        {
			public IContainer<IReadOnlyItemInstance> costs;
			public IReadOnlyInventory have;
		}
	}

	public class DisplayBuilderWidgetProductionArea : DisplayBuilderWidgetBase
	{
		[SerializeField] protected DisplayBuilderWidgetProductionLines production;
		[SerializeField] protected DisplayBuilderWidgetProductionLines costs;

		[SerializeField] protected GameObject inputArea;
		[SerializeField] protected GameObject outputArea;

		[SerializeField] protected UnityEngine.UI.Image arrowIcon;

		[SerializeField] protected TMPro.TextMeshProUGUI title;

		public override void Initialize(object initData)
		{
			// On a wrong type this widget logs and stays active, unlike the item list and icon
			// slab widgets.
			if (!(initData is InitData data))
			{
				Utils.LogException("initData for DisplayBuilderWidgetProductionLines not a DisplayBuilderWidgetProductionLines.InitData but a " + initData.GetType());
				return;
			}

			InitializeDirect(data);
		}

		public void InitializeDirect(InitData initData)
		{
			// A null initData leaves whatever the widget showed before.
			if (initData != null)
			{
				// All areas are reset to visible first, then each side may hide itself. The arrow
				// stays only when both costs and production have values.
				arrowIcon.gameObject.SetActive(true);
				inputArea.SetActive(true);
				outputArea.SetActive(true);

				if (initData.costValues != null && initData.costValues.values.Count > 0)
				{
					// Costs are always drawn negated through the shared lines widget.
					costs.Initialize(new DisplayBuilderWidgetProductionLines.InitData { productionValues = initData.costValues, isNegative = true });
				}
				else
				{
					inputArea.SetActive(false);
					arrowIcon.gameObject.SetActive(false);
				}

				if (initData.productionValues != null && initData.productionValues.values.Count > 0)
				{
					production.Initialize(new DisplayBuilderWidgetProductionLines.InitData { productionValues = initData.productionValues, isNegative = false });
				}
				else
				{
					outputArea.SetActive(false);
					arrowIcon.gameObject.SetActive(false);
				}
				
				// An empty title keeps whatever text the title already has.
				if(title != null && !string.IsNullOrEmpty(initData.title))
                {
					title.text = initData.title;
                }
			}
		}

		public class InitData
		{
			public AccurateInventory productionValues;
			public AccurateInventory costValues;

			public string title;
		}
	}

	public class DisplayBuilderWidgetProductionLines : DisplayBuilderWidgetBase
	{
		[SerializeField] protected Transform ongoingCostsParent;

		public override void Initialize(object initData)
		{
			if (initData != null)
			{

				if (!(initData is InitData gameInitData))
				{
					Utils.LogException("initData for DisplayBuilderWidgetProductionLines not a DisplayBuilderWidgetProductionLines.InitData but a " + initData.GetType());
					return;
				}

				// Old lines are removed first, so a repeated Initialize does not pile up entries.
				ongoingCostsParent.DestroyChildren();
				foreach (var kv in gameInitData.productionValues.values)
				{
					// isNegative flips each amount, for example 3 becomes -3.
					ProductionLineScript.AddLine(ongoingCostsParent, kv.Key, gameInitData.isNegative ? -kv.Value : kv.Value, null, null);
				}
			}
		}

		public class InitData
		{
			public AccurateInventory productionValues;
			public bool isNegative;
		}
	}

}
