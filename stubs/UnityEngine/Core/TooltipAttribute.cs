// Stands in for UnityEngine.TooltipAttribute, an inspector hint with no effect here; nothing left out.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string tooltip)
		{
			this.tooltip = tooltip;
		}

		public string tooltip { get; }
	}
}
