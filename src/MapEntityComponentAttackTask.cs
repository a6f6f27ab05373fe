/*
 * Task component tying an attacker to a target, both resolved from stored references once the map
 * has cached entities. An unresolved target marks the task invalid; a resolved one subscribes to
 * its entity manager so the task removes itself when that entity goes, and unsubscribes when the
 * component is removed.
 */
using Infrastructure;
using UnityEngine;
using RalsaNo.State;
using UnityEngine.Assertions;

namespace RalsaNo
{
	public class MapEntityComponentAttackTask : TypedMapEntityComponent, ITask, IMapEntityComponent
	{
		/// <summary>
		/// These casts throw if the owner is not of that kind.
		/// </summary>
		public Unit Unit => (Unit)entity;
		public MapObject MapObject => (MapObject)entity;
		public MapEntityComponentAttackable Target {get; private set;}
		public MapEntityComponentAttacker Attacker {get; protected set;}
		public bool IsValid {get; set;} = true;
		public float AttackEndtime {get;set;}
		public bool FirstAttack {get; set;} = true;
		protected new MapEntityComponentAttackTaskState State => (MapEntityComponentAttackTaskState)state;

		public MapEntityComponentAttackTask(MapEntityComponentAttackTaskState state, MapEntity entity) : base(state, entity)
		{
		}

		public override void InitAfterCaching()
		{
			base.InitAfterCaching();
			Target = Map.GetComponentFromRef<MapEntityComponentAttackable>(State.targetRef);
			if(Target != null)
			{
				Map.GetEntityManager(Target.MapEntity).onEntityRemoved += EntityRemoved;
			}
			else
			{
				IsValid = false;
			}
			Attacker = Map.GetComponentFromRef<MapEntityComponentAttacker>(State.attackerRef);
		}

		public override void ComponentRemoved()
		{
			if(Target != null)
			{
				Map.GetEntityManager(Target.MapEntity).onEntityRemoved -= EntityRemoved;
			}
			base.ComponentRemoved();
		}

		protected void EntityRemoved(MapEntity entity)
		{
			// Removals of other entities from the same manager are ignored.
			if(entity == Target.MapEntity)
			{
				this.MapEntity.RemoveComponent(this);
			}
		}

		uint IMapEntityComponent.EntityId => EntityId;
	}
}
