/*
 * Defines a construction category from the "constructioncategories" config, with an icon, a sort
 * order and an optional default construction key, and lists the construction types assigned to it.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class ConstructionCategoryType : TypeBase, ITextSlabContent
    {
        public Sprite Icon { get; private set; }
        public float Order { get; private set; }
        public string DefaultConstructionKey { get; private set; }
        
        public override string TextSlabHover => Hover;
        
        protected override string TypeConfigKey => "constructioncategories";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();
            
            Icon = Utils.GetSprite(
                    "Sprites/Construction",
                    configEntity.GetValueOrDefault<string>(ConfigConstants.PropertySprite, $"buildcat_{Key}"));
            // Categories without an order value get 1000.
            Order = configEntity.GetValueOrDefault<float>(ConfigConstants.PropertyOrder, 1000);
            DefaultConstructionKey = configEntity.GetValueOrDefault<string>(ConfigConstants.PropertyDefault, null);
        }

        public IEnumerable<ConstructionType> GetAllOptions()
        {
            // Filters every construction type by reference equality of Category, and the filter
            // runs again each time the result is enumerated.
            return TypesManager.Instance.GetAllEntities<ConstructionType>().Where(x => x.Category == this);
        }
    }
}
