/*
 * Describes a crafting category from "crafting-categories". Its sort Order defaults to 1000, and
 * it has an "is-manual" flag read with GetValue. GetAllOptions returns the CraftingType entries
 * whose Category is this category.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class CraftingCategoryType : TypeBase, ITextSlabContent, IIdentifiable
    {
        public float Order { get; private set; }
        public bool IsManual { get; private set; }
        public override string TextSlabHover => Hover;

        protected override string TypeConfigKey => "crafting-categories";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            Order = configEntity.GetValueOrDefault(ConfigConstants.PropertyOrder, 1000f);
            IsManual = configEntity.GetValue<bool>("is-manual");
        }

        public IEnumerable<CraftingType> GetAllOptions()
        {
            // The query is lazy, so each enumeration scans all crafting types again.
            return TypesManager.Instance.GetAllEntities<CraftingType>().Where(x => x.Category == this);
        }
    }
}
