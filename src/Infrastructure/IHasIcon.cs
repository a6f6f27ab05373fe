/*
 * Something with a sprite to show as its icon.
 */
using UnityEngine;

namespace Infrastructure
{
	public interface IHasIcon
	{
		Sprite Icon { get; }
	}
}
