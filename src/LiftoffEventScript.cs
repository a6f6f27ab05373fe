/*
 * Base for objects that react to liftoff. Each instance joins the displayed map's flight and
 * landing lists on Awake, leaves them on destroy, and starts in its landed state.
 */
using UnityEngine;

namespace RalsaNo
{
	public abstract class LiftoffEventScript : MonoBehaviour
	{
		protected virtual void OnDestroy()
		{
			// The null-conditional chain lets teardown run with the map or a display absent,
			// unlike Awake, which needs both.
			MapScript.DisplayedMapInstance?.FlightDisplay?.liftoffScripts?.Remove(this);
			MapScript.DisplayedMapInstance?.LandingDisplay?.liftoffScripts?.Remove(this);
		}
		protected virtual void Awake()
		{
			MapScript.DisplayedMapInstance.FlightDisplay.liftoffScripts.Add(this);
			MapScript.DisplayedMapInstance.LandingDisplay.liftoffScripts.Add(this);
		}

		protected virtual void Start()
		{
			// Every subclass begins landed, using the immediate path with no delayed fade.
			DeactivateLiftoffMode(true);
		}

		public abstract void ActivateLiftoffMode();

		public abstract void DeactivateLiftoffMode(bool immediate = false);
	}
}
