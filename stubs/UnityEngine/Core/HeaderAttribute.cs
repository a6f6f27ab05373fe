// Stands in for UnityEngine.HeaderAttribute, an inspector label with no effect here; nothing left out.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
			this.header = header;
		}

		public string header { get; }
	}
}
