using System.Collections.Generic;
using System.Linq;

namespace RalsaNo
{
	/// <summary>
	/// The entity and specifiers that a production's stat modifiers are looked up with.
	/// </summary>
	public class ProductionModifierParams
	{
		public MapEntity Entity { get; private set; }
		public HashSet<string> Specifiers { get; private set; }

		public ProductionModifierParams(MapEntity entity, IEnumerable<string> specifiers)
		{
			Entity = entity;
			Specifiers = specifiers == null ? new HashSet<string>() : new HashSet<string>(specifiers);
		}

		/// <summary>
		/// A null stat, or no modifiers manager, leaves the value as it is.
		/// </summary>
		public float Apply(float value, string stat)
		{
			if (stat == null || StatModifiersManager.Instance == null)
				return value;
			return StatModifiersManager.Instance.ApplyModifiers(value, Entity, stat, Specifiers);
		}
	}
}
