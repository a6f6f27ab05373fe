/*
 * Picks map traits for a difficulty from a config tree. Each node either groups child choosers
 * under "categories" or is a leaf that holds trait chances and how many traits to draw.
 * GenerateChoices recurses through the groups in ascending order and, at each leaf, draws several
 * traits weighted by chance.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class MapTraitChooser : ICreateFromConfig
    {
        public List<MapTraitChooser> Categories { get; protected set; }
        public Dictionary<MapTraitType, float> TraitChances { get; protected set; }
        public RangeValue ChooseAmount { get; protected set; }
        public Dictionary<int, float> ChooseAmountChances { get; protected set; }

        protected string path;
        protected float order;
            
        //if categories is specified, ignore the rest of the fields
        public MapTraitChooser(ConfigEntity config)
        {
            // Nodes without an "order" sort at 10 among their siblings.
            order = config.GetValueOrDefault("order", 10f);
            path = config.ConfigPath;
            // A grouping node leaves ChooseAmount, ChooseAmountChances and TraitChances null, so
            // only the Categories branch of GenerateChoices is valid for it.
            if (config.HasChild("categories"))
            {
                Categories = new List<MapTraitChooser>();
                foreach (var child in config.GetChild("categories", false).GetChildEntities())
                {
                    Categories.Add(new MapTraitChooser(child));
                }
            }
            else
            {
                // Without an "amount" entry, a leaf draws a single trait.
                ChooseAmount = config.GetValueOrDefault("amount", new RangeValue(1));
                ChooseAmountChances = config.ParseDictionarySpecificKey<int, float>("amount-chances");
                TraitChances = config.ParseDictionarySpecificKey<MapTraitType, float>("trait-chances");
            }
            
            
        }

        public List<MapTraitType> GenerateChoices(int difficulty)
        {
            if (Categories != null)
            {
                var ret = new List<MapTraitType>();
                
                // Results from the children are concatenated, so the same trait can appear twice;
                // the caller removes duplicates.
                foreach (var chooser in Categories.OrderBy(x => x.order))
                {
                    ret.AddRange(chooser.GenerateChoices(difficulty));
                }

                return ret;
            }
            else
            {
                // An explicit chance table for the amount takes precedence over the range.
                var amount = ChooseAmountChances.Count == 0 ? ChooseAmount.GetRandomInt() : Utils.GetRandomByChances(ChooseAmountChances);
                // Traits without a LevelRange are always eligible; the rest need the difficulty
                // inside their range.
                var itemChances = TraitChances.Where(x => x.Key.LevelRange == null || x.Key.LevelRange.IsInRange(difficulty)).ToDictionary();
                // Each trait's CancelsTraits is passed to the weighted draw along with the
                // filtered chances.
                return Utils.GetMultiNonRecurringByChances(itemChances, amount, x => x.CancelsTraits);
            }
        }
    }
}
