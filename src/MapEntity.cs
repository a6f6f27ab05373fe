/*
 * Base class for entities placed on a map, deriving grid position, debug name and distances from
 * the world position held in its MapEntityState. SetPosition records moves: it writes the state,
 * then raises change events. Components added before InitAfterCaching wait for that pass, which
 * also picks out the attackable component and drops components marked IRemoveAfterInit; components
 * added later are initialized at once by AddComponent.
 */
using System.Linq;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using RalsaNo.State;

namespace RalsaNo
{
	public abstract class MapEntity : GameEntity, IMapEntity, IDisplayedEntity, IPositionChangeDispatcher
	{
		protected new RalsaNo.State.MapEntityState State => (RalsaNo.State.MapEntityState)state;
		protected MapInstance map;
		public abstract string Name { get; }
		public abstract string PrefabName {get;}
		public abstract Vector3 PrefabPosition { get; }
		public abstract Vector3 EulerAngles {get;}
		public abstract bool IsEnemy {get;}
		public MapEntity ThisMapEntity => this;

		/// <summary>
		/// Example: Name "Crate" and EntityId 12 give "Crate-12-" followed by the grid position's
		/// string form.
		/// </summary>
		public virtual string DebugName => Name + "-" + EntityId+"-"+(string)GridPosition;
		public virtual WorldPosition CenterPosition => State.worldPosition;
		public virtual WorldPosition WorldPosition => CenterPosition;
		public virtual GridPosition GridPosition => CenterPosition.ToGridPosition();
		public virtual MapInstance MapInstance => map;
		public virtual float VisionRange => 0;
		public virtual bool IsFloor => false;
		/// <summary>
		/// Floor entities are not on a floor; every other entity is by default.
		/// </summary>
		public virtual bool IsOnFloor => !IsFloor;
		public virtual HashSet<string> Tags => null;
		public virtual IEntityDisplayDefinition Display => null;
		public string GameObjectName => DebugName;
		public MapEntityComponentAttackable Attackable { get; protected set; }
		public bool IsFinishedCaching {get; protected set;}
		public event System.Action onPositionChanged;
		public event System.Action<MapEntity> onGridChanged;
		

		public MapEntity(RalsaNo.State.MapEntityState state, MapInstance map) : base(state)
		{
			this.map = map;
		}

		/// <summary>
		/// Events fire after the state is written, so handlers see the new position. The unit
		/// dispatch sits inside the onGridChanged check, so it happens only on a cell change when
		/// onGridChanged has a subscriber.
		/// </summary>
		public virtual void SetPosition(WorldPosition pos)
		{
			var previous = State.worldPosition;
			var previousGrid = previous.ToGridPosition();
			State.worldPosition = pos;
			var newGrid = pos.ToGridPosition();

			if(onPositionChanged != null && pos != previous)
			{
				onPositionChanged();
			}
			if(onGridChanged != null && previousGrid != newGrid)
			{
				onGridChanged(this);
				if(this is Unit)
				{
					PubsubManager.Instance.DispatchUnitGridChanged((Unit)this, previousGrid, newGrid);
				}
			}
		}

		public virtual void InitAfterCaching()
		{
			foreach(var comp in components.Values)
			{
				if(comp is MapEntityComponent)
				{
					(comp as MapEntityComponent).InitAfterCaching();

					if(comp is MapEntityComponentAttackable)
					{
						// If several attackable components exist, the last one enumerated wins.
						Attackable = (MapEntityComponentAttackable)comp;
					}
				}
			}
			// Set before the removal loop; ToArray takes a snapshot of the matches before any is
			// removed.
			IsFinishedCaching = true;
			foreach(var comp in GetComponentsOfType<IRemoveAfterInit>().ToArray())
			{
				RemoveComponent(comp as GameComponent);
			}
		}

		public override GameComponent AddComponent(GameComponentState componentState)
		{
			GameComponent component = base.AddComponent(componentState);
			if (IsFinishedCaching && component is MapEntityComponent)
			{
				(component as MapEntityComponent).InitAfterCaching();
			}
			return component;
		}

		public virtual float GetDistanceSquared(WorldPosition pos)
		{
			return pos.GetDistanceSquared(CenterPosition);
		}

		public virtual float GetDistanceSquared(IHasDistanceCalc other)
		{
			// Measures from the other entity's point nearest this center back to this center.
			return GetDistanceSquared(other.GetClosestWorldPoint(CenterPosition));
		}

		/// <summary>
		/// A single point by default, so the center is always the closest point unless overridden.
		/// </summary>
		public virtual WorldPosition GetClosestWorldPoint(WorldPosition pos)
		{
			return CenterPosition;
		}

		public virtual MapEntityComponentRefState GetObjectRef()
		{
			return new MapEntityComponentRefState(0, EntityId, GameUtils.GetMapEntityClassFromObj(this));
		}

		public override string ToString()
		{
			return DebugName;
		}

		public virtual IEnumerable<GridPosition> GetPositions()
		{
			return new GridPosition[]{GridPosition};
		}

		/// <summary>
		/// Returns null when the status effects system gives no list, otherwise a possibly empty
		/// list of effects whose specifiers match.
		/// </summary>
		public virtual IEnumerable<AttackEffectBase> GetAttackStatusEffects(MapEntityComponentAttackable target, HashSet<string> specifiers = null)
		{
			var statusEffectTypes = SystemsManager.Instance.StatusEffectsSystem.GetActiveEffectsForEntity(this);
			if(statusEffectTypes == null)
				return null;
			List<AttackEffectBase> ret = new List<AttackEffectBase>();
			foreach(StatusEffectType seType in statusEffectTypes)
			{
				if(seType.AtackEffects != null)
				{
					foreach(AttackEffectBase eff in seType.AtackEffects)
					{
						if(eff.IsSpecifiersMatch(specifiers))
						{
							ret.Add(eff);
						}
					}
				}
			}
			return ret;
		}
	}
}
