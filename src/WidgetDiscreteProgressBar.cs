/*
 * Progress bar built from separate step objects, where Value turns on the first Value steps.
 * Initialize rebuilds the steps under the container and then applies the value. Start falls back
 * to defaultBarsCount and zero if nothing has initialized the bar first.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class WidgetDiscreteProgressBar : MonoBehaviour
	{
		public int Value
		{
			get => _value;
			set
			{
				_value = value;
				RefreshValue();
			}
		}

		public int BarsCount { get; protected set; }

		#region fields

		[SerializeField]
		protected Transform barsContainer;

		[SerializeField]
		protected DiscreteProgressBarStep barPrefab;

		[SerializeField]
		protected int defaultBarsCount = 10;

		protected bool initialized;

		protected int _value;

		/// <summary>
		/// Color.clear means no color has been chosen, so new steps keep the prefab's color.
		/// </summary>
		protected Color fillColor = Color.clear;

		protected List<DiscreteProgressBarStep> barScripts;

		#endregion fields

		protected void Start()
		{
			if (!initialized)
			{
				Initialize(defaultBarsCount, 0);
			}
		}

		public void Initialize(int barsCount, int value)
		{
			BarsCount = barsCount;

			InstantiateBars();
			Value = value;

			initialized = true;
		}

		public void SetColor(Color color)
		{
			fillColor = color;
			if (barScripts == null)
			{
				return;
			}

			foreach (var bar in barScripts)
			{
				bar.SetColor(color);
			}
		}

		protected void InstantiateBars()
		{
			barsContainer.DestroyChildren();
			barScripts = new List<DiscreteProgressBarStep>();

			for (int i = 0; i < BarsCount; ++i)
			{
				var bar = Utils.InstantiateChild(barPrefab, barsContainer);
				if (fillColor != Color.clear)
				{
					bar.SetColor(fillColor);
				}
				bar.Value = false;
				barScripts.Add(bar);
			}
		}

		protected void RefreshValue()
		{
			for (int i = 0; i < BarsCount; ++i)
			{
				// Example: with 10 bars and value 3, steps 0 to 2 are on. Values above BarsCount
				// light every bar, and negative values light none.
				barScripts[i].Value = i < _value;
			}
		}
	}
}
