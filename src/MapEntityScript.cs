/*
 * Base scene script for a displayed map entity. Initialize accepts only a MapEntity, then runs
 * SetDisplay, builds the vision indicator, and calls Register, which subscribes to health changes;
 * OnDestroy removes that subscription. A health bar appears once health drops below full, either
 * at registration or on a later change, and at most one bar is created. The vision object is
 * rebuilt whenever the entity's vision range changes, including through the vision-range stat
 * modifier.
 */
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MapEntityScript : MonoBehaviour, IClickableMapScript, IMapEntityScript
	{
		protected MapEntity entity;
		public IMapEntity MapEntity
		{
			get { return entity; }
		}

		public MonoBehaviour MonoBehaviour
		{
			get { return this; }
		}

		protected IDisplayInstance displayInstance;
		protected MapEntityComponentHealth healthComp;
		protected HealthBarScript healthBar;
		protected float visionRange;
		protected Transform visionObj;

		protected virtual void OnDestroy()
		{
			Unregister();
		}

		public virtual void Initialize(IDisplayInstance displayInstance, IDisplayedEntity displayedEntity)
		{
			if (!(displayedEntity is MapEntity))
			{
				Utils.LogException("Error, MapEntityScript received an entity that is not a MapEntity but a " + displayedEntity);
				// Destroy removes only this component, not its GameObject.
				Destroy(this);
				return;
			}
			name = displayedEntity.GameObjectName;
			entity = displayedEntity as MapEntity;
			this.displayInstance = displayInstance;
			SetDisplay();
			VisionChanged();
			Register();
		}

		public void OnModifierChanged(StatModifierType stat)
		{
			if (stat.Key == "vision-range")
			{
				VisionChanged();
			}
		}

		protected virtual void SetDisplay()
		{ }

		protected virtual void Register()
		{
			if (MapEntity != null)
			{
				healthComp = MapEntity.ThisEntity.GetComponentsOfType<MapEntityComponentHealth>().FirstOrDefault();
				if (healthComp != null)
				{
					if (healthComp.HealthPercent < 1f)
					{
						TypedMapEntity typedMapEntity;
						// The bar sits above the entity at its type's Height, or at 3 units for
						// entities without a type.
						healthBar = HealthBarScript.CreateObject(healthComp, transform, Vector3.up * ((typedMapEntity = entity as TypedMapEntity) != null ? typedMapEntity.MapEntityType.Height : 3));
					}
					healthComp.onHealthChanged += HealthChanged;
				}
			}
		}

		protected virtual void Unregister()
		{
			if (healthComp != null)
			{
				healthComp.onHealthChanged -= HealthChanged;
			}
		}

		protected virtual void HealthChanged()
		{
			// Unity's overloaded equality is true for a destroyed component, so a health event
			// that arrives after destruction stops here.
			if (this == null)
			{
				return;
			}
			if (healthBar != null)
			{
				return;
			}
			if (healthComp.HealthPercent < 1f)
			{
				TypedMapEntity typedMapEntity;
				healthBar = HealthBarScript.CreateObject(healthComp, transform, Vector3.up * ((typedMapEntity = entity as TypedMapEntity) != null ? typedMapEntity.MapEntityType.Height : 3));
			}
		}

		protected virtual void VisionChanged()
		{
			// visionRange starts at 0, so an entity whose range stays 0 never creates a vision
			// object.
			if (entity.VisionRange != visionRange)
			{
				visionRange = entity.VisionRange;
				if (visionObj != null)
				{
					Destroy(visionObj.gameObject);
				}
				if (entity.VisionRange > 0)
				{
					Transform prefab = ResourceLoader<Transform>.GetResource("Prefabs/Other", "VisionPrefab");
					visionObj = Instantiate(prefab);
					visionObj.transform.SetParent(null);
					// The x and z scale of the prefab are multiplied by the range; for example,
					// prefab scale 1 with range 8 gives 8, with the height unchanged. Because the
					// scale is set while unparented, it is in world units, and SetParent keeps it
					// when the object is attached at the entity's origin.
					visionObj.transform.localScale = new Vector3(
						prefab.transform.localScale.x * entity.VisionRange,
						prefab.transform.localScale.y,
						prefab.transform.localScale.z * entity.VisionRange);
					visionObj.transform.SetParent(transform);
					visionObj.transform.localPosition = Vector3.zero;
				}
			}
		}
	}
}
