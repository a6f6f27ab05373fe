/*
 * Finds what an item type yields when scrapped, read from its scrappable component, and caches the
 * result per item type for the manager's lifetime. Types without the component yield null, and
 * that null is cached too.
 */
using System.Collections.Generic;

namespace RalsaNo {
  public class ScrapManager {
    public static ScrapManager Instance { get; private set; }

    private readonly Dictionary<ItemType, Inventory> scrapValues = new Dictionary<ItemType, Inventory>();

    public ScrapManager() {
      Instance = this;
    }

    public Inventory GetScrapValue(ItemType item) {
      if (!scrapValues.ContainsKey(item)) {
        scrapValues[item] = CalculateScrapValue(item);
      }

      return scrapValues[item];
    }

    private Inventory CalculateScrapValue(ItemType item) {
      var scrapComp = item.TypeComponents.GetComponentOfType<ItemComponentScrappable>();

      if (scrapComp == null) {
        return null;
      }

      return scrapComp.ScrapValue;
    }
  }
}
