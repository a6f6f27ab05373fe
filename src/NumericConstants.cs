/*
 * Groups shared numeric settings for the game in one static class: heights, steering and movement
 * tuning, spawner ranges, blend texture settings and mesh limits. Plain numbers are const and are
 * built into every caller at compile time, so changing one needs those callers rebuilt. Struct
 * values such as Vector2, Vector3 and GridPosition cannot be const, so they are static readonly
 * instead.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public static class NumericConstants
	{
		/// <summary>
		/// Vector2 is not a compile-time constant type, hence static readonly rather than const.
		/// </summary>
		public static readonly Vector2 BlendTextureFalloutValues = new Vector2(1.1f, 1.5f);

		public const float TempTeslaRayDefaultWidth = 15f;

		public const float TempRoadDirectionMarkerHeight = 0.06f;
		public const float TempGridHighlightHeight = 0.01f;
		public const float TempAudioHeight = 0f;
		public const float TempBulletSpeed = 20f;
		public const float TempTargetHeight = 0.6f;
		public const float TempInputOutputMarkerHeight = 0f;
		/// <summary>
		/// Static readonly for the same reason: Vector3 values cannot be const.
		/// </summary>
		public static readonly Vector3 TempDisableMarkerPosition = Vector3.zero;
		public static readonly Vector3 TempSelectedUnitMarkerPosition = new Vector3(0, 3, 0);
		public const float TempExpandButtonHeight = 0.01f;

		public const int TempWeaponSlotCount = 2;

		public const int TempTravelMapOptionsCount = 6;

		public const float TempSteeringFlowFieldStrength = 6;
		public const float TempSteeringSeparationStrength = 1.2f;
		public const float TempSteeringSeparationMaxStrength = 30;
		public const float TempSteeringSpeedMultiplier = 1.75f;
		public const float TempSteeringNeighborDistance = 2;
		public const float TempSteeringBlockerSeparationStrength = 2f;
		public const float TempSteeringBlockerSeparationMaxStrength = 100f;
		public const float TempSteeringAcceleration = 10f;
		public const float WeaponAimingHeightOffset = 0.5f;
		public const float TempSteeringSeperationStartDistance = 1.2f;
		public const float TempSteeringSeperationMaxStrengthDistance = 0.3f;
		public const float TempMoveBlockDistance = 0.3f;
		public const float TempMoveArrivedDistance = 0.3f;

		/// <summary>
		/// The lower bound of a pair with TempSpawnerSpawnRangeMax.
		/// </summary>
		public const int TempSpawnerSpawnRangeMin = 5;
		public const int TempSpawnerSpawnRangeMax = 12;

		/// <summary>
		/// An int size, kept next to the noise frequency used for the same blend texture.
		/// </summary>
		public const int BlendTextureSize = 128;
		public const float BlendTextureNoiseFrequency = 1f;

		/// <summary>
		/// GridPosition is a struct, so it is set once at type initialisation instead of being a
		/// const.
		/// </summary>
		public static readonly GridPosition CityCenterQuad = GridPosition.Zero;

		/// <summary>
		/// How many ticks does a trend remain displayed for.
		/// </summary>
		public const int TrendDisplayTicks = 3;

		/// <summary>
		/// 65000 stays below the 65,535 vertices that Unity meshes can address with 16-bit indices.
		/// </summary>
		public const int MaxVerticesPerMesh = 65000;

		public const int MapGenHomeIslandNumber = 1;

		public const float YPositionTerrain = -.0005f;
		public const float QuadRandomMaxBias = 0.14f;
		public const float QuadRandomPerlinFreq = 9;
		public const float TempUnitRotationRate = 25f;

		public const int ExtremeThreatLevel = 999;
	}
}
