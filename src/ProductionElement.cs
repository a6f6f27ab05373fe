using System;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Runs a production at its per-cycle rates. Each input is paid one whole unit ahead and used
	/// up as progress runs; each output comes out a whole unit at a time and waits in ProducedReady
	/// until the owner takes it.
	/// </summary>
	public class ProductionElement
	{
		/// <summary>
		/// Saved progress: paid inputs not yet used up, outputs not yet taken, and the fraction of
		/// the current unit of each item, by item id.
		/// </summary>
		[Serializable]
		public class State
		{
			public InventoryState paidInputs = new InventoryState();
			public InventoryState producedReady = new InventoryState();
			public Dictionary<int, float> costProgress = new Dictionary<int, float>();
			public Dictionary<int, float> producedProgress = new Dictionary<int, float>();
		}

		/// <summary>
		/// The stats that scale speed, input amounts and output amounts; a null name means none.
		/// </summary>
		public class ProductionStatNames
		{
			public string speedStat;
			public string inputAmountStat;
			public string outputAmountStat;

			public ProductionStatNames(string speedStat, string inputAmountStat, string outputAmountStat = null)
			{
				this.speedStat = speedStat;
				this.inputAmountStat = inputAmountStat;
				this.outputAmountStat = outputAmountStat;
			}
		}

		/// <summary>
		/// Modified rates of one side, and how far the current unit of each item has got (0 to 1).
		/// </summary>
		public class Values
		{
			public AccurateInventory BaseUnitsPerCycle { get; private set; }
			public AccurateInventory UnitsPerCycle { get; private set; }
			public AccurateInventory unitProgress = new AccurateInventory();

			public Values(AccurateInventory baseUnits)
			{
				BaseUnitsPerCycle = baseUnits ?? new AccurateInventory();
				UnitsPerCycle = BaseUnitsPerCycle.MakeCopy();
			}
		}

		protected State state;
		protected ProductionStatNames statNames;
		protected ProductionModifierParams modifierParams;
		protected Inventory paidInputs;

		public IProductionOwner Owner { get; private set; }
		public Values CostValues { get; private set; }
		public Values ProducedValues { get; private set; }
		/// <summary>
		/// Inputs to pay before production can go on: one unit of each input with nothing paid.
		/// </summary>
		public Inventory NeedConsume { get; private set; }
		public Inventory ProducedReady { get; private set; }
		public bool IsOutputFull => !ProducedReady.IsEmpty;

		public ProductionElement(State state, IProductionOwner owner, AccurateInventory costs, AccurateInventory produced, ProductionStatNames statNames, ProductionModifierParams modifierParams)
		{
			this.state = state ?? new State();
			this.statNames = statNames;
			this.modifierParams = modifierParams;
			Owner = owner;
			CostValues = new Values(costs);
			ProducedValues = new Values(produced);
			paidInputs = new Inventory(this.state.paidInputs);
			ProducedReady = new Inventory(this.state.producedReady);
			NeedConsume = new Inventory();

			LoadProgress(CostValues, this.state.costProgress);
			LoadProgress(ProducedValues, this.state.producedProgress);
			RefreshRates();
		}

		public void CostsConsumed(ItemType item, int amount)
		{
			paidInputs.AddItem(item, amount);
			RefreshNeedConsume();
		}

		public void ProductionRemoved(ItemType item, int amount)
		{
			ProducedReady.RemoveItem(item, amount);
		}

		public void ModifierChanged(StatModifierType stat)
		{
			RefreshRates();
		}

		/// <summary>
		/// Advances by deltaTime in cycles, but never past the paid inputs: the step stops where the
		/// first input runs out.
		/// </summary>
		public void Simulate(float deltaTime, float unscaledTime)
		{
			float advance = deltaTime / GameConfig.CycleTimeInSeconds;
			foreach (var kv in CostValues.UnitsPerCycle.values)
			{
				if (kv.Value > 0)
					advance = Mathf.Min(advance, (paidInputs.GetItemCount(kv.Key) - CostValues.unitProgress.values.GetOrDefault(kv.Key)) / kv.Value);
			}
			if (advance <= 0)
				return;

			foreach (var kv in CostValues.UnitsPerCycle.values)
			{
				if (kv.Value <= 0)
					continue;
				float progress = CostValues.unitProgress.values.GetOrDefault(kv.Key) + advance * kv.Value;
				// The small margin keeps float error from leaving a paid unit just short of used up.
				int used = Mathf.Min(Mathf.FloorToInt(progress + 0.0001f), paidInputs.GetItemCount(kv.Key));
				paidInputs.RemoveItem(kv.Key, used);
				SetProgress(CostValues, state.costProgress, kv.Key, Mathf.Max(0f, progress - used));
			}

			foreach (var kv in ProducedValues.UnitsPerCycle.values)
			{
				if (kv.Value <= 0)
					continue;
				float progress = ProducedValues.unitProgress.values.GetOrDefault(kv.Key) + advance * kv.Value;
				// The same margin as above, so a cycle that used up its inputs also yields its output.
				int done = Mathf.FloorToInt(progress + 0.0001f);
				ProducedReady.AddItem(kv.Key, done);
				SetProgress(ProducedValues, state.producedProgress, kv.Key, Mathf.Max(0f, progress - done));
			}

			RefreshNeedConsume();
		}

		/// <summary>
		/// Rates are the base amounts scaled by the amount stat of their side, times the speed.
		/// </summary>
		protected void RefreshRates()
		{
			float speed = modifierParams.Apply(1f, statNames.speedStat);
			foreach (var kv in CostValues.BaseUnitsPerCycle.values)
				CostValues.UnitsPerCycle.values[kv.Key] = modifierParams.Apply(kv.Value, statNames.inputAmountStat) * speed;
			foreach (var kv in ProducedValues.BaseUnitsPerCycle.values)
				ProducedValues.UnitsPerCycle.values[kv.Key] = modifierParams.Apply(kv.Value, statNames.outputAmountStat) * speed;
			RefreshNeedConsume();
		}

		protected void RefreshNeedConsume()
		{
			foreach (var kv in CostValues.UnitsPerCycle.values)
				NeedConsume.SetItemCount(kv.Key, kv.Value > 0 && paidInputs.GetItemCount(kv.Key) == 0 ? 1 : 0);
		}

		private static void LoadProgress(Values values, Dictionary<int, float> saved)
		{
			foreach (var item in values.BaseUnitsPerCycle.values.Keys)
				values.unitProgress.values[item] = saved.GetOrDefault(item.Id);
		}

		private static void SetProgress(Values values, Dictionary<int, float> saved, ItemType item, float progress)
		{
			values.unitProgress.values[item] = progress;
			saved[item.Id] = progress;
		}
	}
}
