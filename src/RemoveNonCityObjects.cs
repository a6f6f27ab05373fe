/*
 * Strips a city map down to its city area. It removes display-only objects and objects centered
 * outside city tiles, every unit except the player's, and carts that are not both on a city tile
 * and heading to one.
 */
using System.Linq;
using Infrastructure;

namespace RalsaNo {
  public class RemoveNonCityObjects : TileMapGenStep {
    protected string mapName;

    public RemoveNonCityObjects(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config) {
      mapName = config.GetValue<string>("mapname");
    }

    public override void PerformStep() {
      var map = gen.GetData<MapInstance>(mapName);

      // ToArray snapshots each collection, so removing entries does not change the one being
      // enumerated.
      foreach (var o in map.ObjectsManager.Objects.ToArray()) {
        if (o.Type.IsDisplayOnly || !map.CityAreaManager.IsCityTile(o.CenterPosition.ToGridPosition())) {
          map.ObjectsManager.RemoveObject(o);
        }
      }

      foreach (var u in map.UnitsManager.Objects.ToArray()) {
        if (u != PlayerCharacter.Instance.PlayerUnit) {
          map.UnitsManager.RemoveObject(u);
        }
      }

      foreach (var c in map.TransportSystem.Carts.ToArray()) {
        var next = c.NextGrid;
        // A null NextGrid also removes the cart.
        if (!map.CityAreaManager.IsCityTile(c.GridPosition) || next == null || !map.CityAreaManager.IsCityTile(next)) {
          map.TransportSystem.RemoveCart(c);
        }
      }
    }
  }
}
