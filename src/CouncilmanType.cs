/*
 * Describes a councilman from "councilmen", whose modifier set is read under the id
 * "councilman-<Key>". After loading, the description is rebuilt with the modifier text appended.
 */
using Infrastructure;

namespace RalsaNo
{
    public class CouncilmanType : TypeBase
    {
        public ModifierSet Modifiers { get; protected set; }

        protected override string TypeConfigKey => "councilmen";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            Modifiers = ModifierSet.CreateFromParentConfig(configEntity, "councilman-" + Key);

            // This has to follow both base.LoadFromConfig and the Modifiers assignment, because
            // GetCouncilmanDesc reads both.
            Description = GetCouncilmanDesc();
        }

        protected string GetCouncilmanDesc()
        {
            MyStringBuilder sb = new MyStringBuilder();
            sb.AddTextNextParagraph(Description);
            // With no modifier set configured, only the original description text remains.
            if (Modifiers != null)
            {
                sb.AddTextNextParagraph(Modifiers.GetDesc(true, true));
            }

            return sb.ToString();
        }
    }
}
