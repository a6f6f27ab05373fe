using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// A small level marker drawn over the icon; null when there is none.
	/// </summary>
	public interface IHasLevelIcon
	{
		Sprite LevelIcon { get; }
	}
}
