// Stands in for UnityEngine.SerializeFieldAttribute, an editor marker with no effect here; nothing left out.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeFieldAttribute : Attribute
	{
	}
}
