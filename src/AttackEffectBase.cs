/*
 * Base for config-built attack effects: CreateFromConfig reads the class name and instantiates
 * that subclass with the config, and the base constructor reads an optional required specifier and
 * hit effect prefab. Subclasses supply the effect and its description, which gets wrapped with the
 * specifier when not empty.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	public abstract class AttackEffectBase
	{
		public string ReqSpecifier;
		public string HitEffectPrefab;

		public abstract int DoAttackEffect(IAttacker attacker, MapEntityComponentAttackable target, float dmg);

		public static AttackEffectBase CreateFromConfig(ConfigEntity config)
		{
			var attackClass = config.GetValue<string>(InfraConfigConstants.PropertyClass);
			var result = Utils.InstantiateByClass<AttackEffectBase>(attackClass, typeof(AttackEffectBase), new object[] { config });
			return result;
		}

		public AttackEffectBase(ConfigEntity config)
		{
			ReqSpecifier = config.GetValueOrDefault<string>("~spec");
			HitEffectPrefab = config.GetValueOrDefault<string>("effect-prefab");
		}

		public virtual string GetDescriptionText()
		{
			var text = GetDescriptionTextInternal();
			if (!string.IsNullOrEmpty(text))
			{
				return GameUtils.GetTextWithSpecifier(this.ReqSpecifier, text);
			}
			return text;
		}

		protected virtual string GetDescriptionTextInternal()
		{
			return "";
		}

		public bool IsSpecifiersMatch(HashSet<string> haveSpec)
		{
			// With no specifier the effect matches any set, even null; a required specifier needs
			// a non-null set containing it.
			if (string.IsNullOrEmpty(this.ReqSpecifier))
			{
				return true;
			}
			if (haveSpec == null)
			{
				return false;
			}
			return haveSpec.Contains(this.ReqSpecifier);
		}
	}
}
