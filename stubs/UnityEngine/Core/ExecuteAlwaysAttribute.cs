// Stands in for UnityEngine.ExecuteAlwaysAttribute, an editor marker with no effect here; nothing left out.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteAlwaysAttribute : Attribute
	{
	}
}
