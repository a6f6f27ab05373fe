/*
 * Spawns a floating damage number that flies out from a hit point and falls back to the floor,
 * then destroys itself. CreateObject instantiates the prefab and calls Initialize. Initialize sets
 * the text, a random horizontal launch direction with an upward speed, and the floor height, then
 * starts the coroutine that moves the number each frame.
 */
using System.Collections;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	public class DamageDisplayNumberScript : MonoBehaviour
	{
		#region fields

		[SerializeField]
		private TextMeshProUGUI number;

		#endregion fields

		protected Vector3 velocity;
		protected float floorHeight;
		protected float gravity;

		public static DamageDisplayNumberScript CreateObject(WorldPosition pos, int damage)
		{
			var prefab = ResourceLoader<DamageDisplayNumberScript>.GetResource("Prefabs/Markers", "DamageNumberPrefab", false);
			var obj = Instantiate(prefab);
			obj.name = "damage-number";
			obj.transform.localScale = prefab.transform.localScale;
			obj.Initialize(pos, damage);
			return obj;
		}

		public void Initialize(WorldPosition pos, int damage)
		{
			// The damage is negated for display; with format "#", a value of zero prints as an
			// empty string.
			number.text = (-damage).ToString("#");

			velocity = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.up) * Vector3.forward * GameConfig.DamageNumberSpeedX;
			velocity += Vector3.up * GameConfig.DamageNumberStartSpeedY;
			floorHeight = SystemsManager.Instance.MapManager.DisplayedMap.FloorHeightManager.GetHeight(pos.ToGridPosition());
			gravity = GameConfig.DamageNumberGravity;

			transform.position = pos.ToVector3(floorHeight + GameConfig.DamageNumberHeight);
			StartCoroutine(DamageCoroutine());
		}

		protected IEnumerator DamageCoroutine()
		{
			// The number starts DamageNumberHeight above the floor, and the loop runs until
			// gravity carries it below floorHeight.
			while (transform.position.y > floorHeight)
			{
				transform.position += velocity * TimeManager.SimulationFrameTime;
				// Gravity changes only the vertical component, so horizontal speed stays constant
				// for the whole flight.
				velocity = new Vector3(velocity.x, velocity.y - gravity * TimeManager.SimulationFrameTime, velocity.z);
				yield return null;
			}
			Destroy(gameObject);
		}
	}
}
