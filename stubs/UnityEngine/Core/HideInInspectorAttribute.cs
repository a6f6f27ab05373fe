// Stands in for UnityEngine.HideInInspectorAttribute, an editor marker with no effect here; nothing left out.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspectorAttribute : Attribute
	{
	}
}
