/*
 * Attaches an archeologist window to a map object and gives its selection-panel widget. Its config
 * data type reads nothing from config.
 */
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
  public class MapObjectComponentArcheologist : MapObjectComponentWithWindow, ISelectedWidget
  {
    protected ComponentConfigData configData;
    public float OrderValue => 1;
    protected MapObjectComponentArcheologistState State => (MapObjectComponentArcheologistState) state;

    public MapObjectComponentArcheologist(MapObjectComponentArcheologistState state, MapObject obj) : base(state, obj)
    {
      // The config is wrapped even though ComponentConfigData takes no values from it.
      configData = new ComponentConfigData(ComponentConfig);
    }

    public UiWidgetBase CreateWidget()
    {
      return UiWidgetArcheologistScript.Create(this);
    }

    public class ComponentConfigData : ComponentConfigDataBase
    {
      public ComponentConfigData(ConfigEntity config)
      {
      }
    }
  }
}
