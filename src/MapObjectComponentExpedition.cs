/*
 * Attaches an expedition window to a map object and gives its selection-panel widget. Its config
 * data type reads nothing from config.
 */
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
  public class MapObjectComponentExpedition : MapObjectComponentWithWindow, ISelectedWidget
  {
    protected ComponentConfigData configData;
    public float OrderValue => 1;
    protected MapObjectComponentExpeditionState State => (MapObjectComponentExpeditionState) state;

    public MapObjectComponentExpedition(MapObjectComponentExpeditionState state, MapObject obj) : base(state, obj)
    {
      // The config wrapper is created, but its constructor stores nothing.
      configData = new ComponentConfigData(ComponentConfig);
    }

    public UiWidgetBase CreateWidget()
    {
      return UiWidgetExpeditionScript.Create(this);
    }

    public class ComponentConfigData : ComponentConfigDataBase
    {
      public ComponentConfigData(ConfigEntity config)
      {
      }
    }
  }
}
