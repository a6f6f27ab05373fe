/*
 * Config type from the "loot-sets" section that builds a LootSetBase from its "loot-set" child
 * after the base load.
 */
using Infrastructure;

namespace RalsaNo
{
	[System.Serializable]
	public class LootSetType : TypeBase
	{
		protected override string TypeConfigKey { get { return "loot-sets"; } }

		public LootSetBase LootSet { get; protected set; }

		public override void LoadFromConfig()
		{
			base.LoadFromConfig();
			this.LootSet = LootSetBase.Create(this.configEntity.GetChild("loot-set"));
		}
	}
}
