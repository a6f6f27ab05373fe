/*
 * Reads wall display settings from a map object's config on top of the connected display base.
 * These are pole prefab names, whether poles rotate at corners (true by default), and an optional
 * wallextras block.
 */
using Infrastructure;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
	public class MapObjectWallDisplay : MapObjectConnectedDisplay
	{
		public string[] PolePrefabs { get; protected set; }
		public bool PoleRotateCorners { get; protected set; }

		public Vector2 ExtraSheetHeightRange { get; protected set; }
		public GameObject[] ExtraSheetPrefabs { get; protected set; }
		public RangeValue[] ExtrasRotation { get; protected set; }

		public MapObjectWallDisplay(MapObjectType type, ConfigEntity config) : base(type, config)
		{
			PolePrefabs = ConfigUtils.ParseSet(config, "poles").ToArray();
			PoleRotateCorners = config.GetValueOrDefault("pole-rotate-corners", true);

			// With a wallextras block, the extra sheet prefabs are loaded as GameObjects from
			// Prefabs/MapObjects/Walls, and the height and rotation ranges are read. Without it,
			// ExtraSheetPrefabs is an empty array, ExtrasRotation stays null and the height range
			// stays zero.
			if (config.HasChild("wallextras"))
			{
				var ec = config.GetChild("wallextras");
				ExtraSheetPrefabs = ConfigUtils.ParseSet(ec, ConfigConstants.PropertyPrefabs).Select(x => ResourceLoader<GameObject>.GetResource("Prefabs/MapObjects/Walls", x)).ToArray();
				// Read as a Vector3 and converted implicitly to Vector2, which keeps x and y.
				ExtraSheetHeightRange = ec.GetValue<Vector3>(ConfigConstants.PropertyHeight);
				ExtrasRotation = ConfigUtils.ParseSetType<RangeValue>(ec, "angles", false).ToArray();
			}
			else
			{
				ExtraSheetPrefabs = new GameObject[0];
			}
		}
	}
}
