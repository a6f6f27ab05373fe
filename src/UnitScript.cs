/*
 * Displays a unit. Initialize gives it a random size within its type's range and starts tracking
 * its ground position. HideIfInFog shows or hides it by fog visibility, and Simulate drives the
 * Moving animation from horizontal position changes while copying the unit's rotation each tick.
 */
using UnityEngine;
using Infrastructure;

namespace RalsaNo {
	public class UnitScript : MapEntityScript, IClickableMapScript {

		[SerializeField] protected Animator unitAnimator;

		protected IUnitDisplayInstance unitDisplay;
		protected UnitDisplayManager unitDisplayManager;
		protected Vector3 lastPos;
		protected bool wasMoving;

		public Unit Unit { get { return (Unit)entity; } }

		public virtual void Initialize(IUnitDisplayInstance unitDisplay, Unit unit, UnitDisplayManager unitDisplayManager) {
			base.Initialize(unitDisplay, unit);
			this.unitDisplay = unitDisplay;
			this.unitDisplayManager = unitDisplayManager;

			// Multiplies the prefab's existing scale rather than replacing it.
			float scale = Random.Range(unit.Type.SizeRandom.x, unit.Type.SizeRandom.y);
			transform.localScale *= scale;


			lastPos = unitDisplay.PrefabPosition;
			// Height is ignored so only horizontal motion counts as moving.
			lastPos.y = 0f;

			Register();
		}

		//IClickableMapScript
		public void HideIfInFog() {
			if (CameraScript.Instance.RemoveFogOfWar) {
				gameObject.SetActive(true);
				return;
			}

			bool lastState = gameObject.activeSelf;
			bool isVisible = unitDisplayManager.IsUnitVisible(entity.WorldPosition);
			gameObject.SetActive(isVisible);

			// The event is sent only when visibility actually changes.
			if (lastState != isVisible) {
				PubsubManager.Instance.DispatchUnitVisibleStatusChanged(Unit, isVisible);
			}
		}

		//IClickableMapScript
		public virtual void Simulate(float deltaTime, float unscaledTime) {
			if (unitDisplay == null || Unit == null) {
				return;
			}


			// Inactive units skip the whole update, including rotation.
			if (!gameObject.activeSelf) {
				return;
			}

			Vector3 curPos = transform.position;
			curPos.y = 0f;

			if (gameObject.activeInHierarchy) {
				bool curMoving = lastPos != curPos;
				if (unitAnimator != null) {
					// The animator is set only on start and stop transitions, not every tick.
					if (!wasMoving && curMoving) {
						unitAnimator.SetBool("Moving", true);
					} else if (wasMoving && !curMoving) {
						unitAnimator.SetBool("Moving", false);
					}
				}

				transform.eulerAngles = Unit.EulerAngles;
				lastPos = curPos;
				wasMoving = curMoving;
			}
		}
	}
}
