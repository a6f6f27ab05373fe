/*
 * Something carrying a set of string tags that it can be checked for.
 */
using System.Collections.Generic;

namespace Infrastructure
{
	public interface IHasTags
	{
		HashSet<string> Tags { get; }

		bool HasTag(string tag);
	}
}
