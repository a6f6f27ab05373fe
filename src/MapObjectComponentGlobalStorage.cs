/*
 * Adds the configured item amounts to global storage for a map object. It also builds the
 * selection widget and the description texts that list these amounts. The widget text merges this
 * building's amounts with the global capacity that ModifiersManager reports for the entity.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
  public class MapObjectComponentGlobalStorage : MapObjectComponent, ISelectedWidget
  {
    protected ComponentConfigData configData;
    public IReadOnlyInventory GlobalStorage => configData.globalStorage;
    public float OrderValue => 15;
    private MapObjectComponentGlobalStorageState State => (MapObjectComponentGlobalStorageState) state;

    public MapObjectComponentGlobalStorage(MapObjectComponentGlobalStorageState state, MapObject obj) : base(state, obj)
    {
      configData = new ComponentConfigData(ComponentConfig);
    }

    public UiWidgetBase CreateWidget()
    {
      // GetStatsText is passed as a delegate, so the text is built by the widget when it is
      // needed, not here.
      return UiWidgetStatsDisplay.Create(TextUtils.GetText("widgets.globalstorage.title"),
        TextUtils.GetText("widgets.globalstorage.hover"), GetStatsText,
        true);
    }

    protected string GetStatsText()
    {
      // Starts from a MakeCopy of the manager's capacity for this entity, or from an empty
      // inventory when the manager returns null. This building's configured storage is then added
      // on top.
      var inventory = ModifiersManager.Instance.GetGlobalCapacityForEntity(MapEntity)?.MakeCopy() ?? new Inventory();
      inventory.AddInventory(GlobalStorage);
      var builder = new MyStringBuilder();
      foreach (var item in inventory)
      {
        builder.AddTextNextLine(TextUtils.GetText("widgets.globalstorage.format", item.ItemType.Name, item.Amount));
      }

      return builder.ToString();
    }

    public class ComponentConfigData : ComponentConfigDataBase
    {
      public IReadOnlyInventory globalStorage;

      public ComponentConfigData(ConfigEntity config)
      {
        // The storage entry is read as a dictionary of item keys to integer amounts and turned
        // into an inventory.
        globalStorage = GameUtils.ParseInventory(ConfigUtils.ParseDictionary<int>(config, ConfigConstants.PropertyStorage));
      }

      /// <summary>
      /// Lists each configured item as "name +amount" under a bold heading.
      /// </summary>
      public override string GetDescriptionText()
      {
        MyStringBuilder builder = new MyStringBuilder();
        builder.AddText("<b>" + TextConstants.GlobalStorage + "</b>");
        foreach (var itemInstance in globalStorage)
        {
          builder.AddTextNextLine(itemInstance.ItemType.Name + " +" + itemInstance.Amount);
        }

        return builder.ToString();
      }

      /// <summary>
      /// Produces the same per-item lines as GetDescriptionText, but as a subtitle followed by a
      /// single text block.
      /// </summary>
      public override void AddDisplayBuilderData(List<DisplayBuilderWidgetData> displayData)
      {
        displayData.AddSubtitle(TextConstants.GlobalStorage, false);
        MyStringBuilder builder = new MyStringBuilder();
        foreach (var itemInstance in globalStorage)
        {
          builder.AddTextNextLine(itemInstance.ItemType.Name + " +" + itemInstance.Amount);
        }

        displayData.AddText(builder.ToString());
      }
    }
  }
}
