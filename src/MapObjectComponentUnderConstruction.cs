/*
 * Tracks a construction's build progress in saved state against its construction type's build
 * time, in the units of the deltaTime passed to AdvanceConstruction.
 */
using System;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
	public class MapObjectComponentUnderConstruction : MapObjectComponent
    {
	    private	float constructionTime;

	    /// <summary>
	    /// For example, build time 10 and progress 2.5 give 0.25; with build time 0 this reports 0
	    /// while Complete is already true.
	    /// </summary>
	    public float ProgressPercent => constructionTime != 0 ? State.progress / constructionTime : 0;
	    public bool Complete => State.progress >= constructionTime;

        public MapObject ConstructionObject => MapObject;

        public ConstructionType ConstructionType { get; private set; }

		public event Action onProgressChanged;
		
		private State.MapObjectComponentUnderConstructionState State => (State.MapObjectComponentUnderConstructionState)this.state;

		public MapObjectComponentUnderConstruction(State.MapObjectComponentUnderConstructionState state, MapObject obj) : base(state, obj) {
			ConstructionType = TypesManager.Instance.GetById<ConstructionType>(State.constructionTypeId);
			constructionTime = ConstructionType.BuildTime;
		}

		public void AdvanceConstruction(float deltaTime) {
			// The first advance zeroes progress before adding, and the started flag stops later
			// calls from resetting it; progress is not capped, so ProgressPercent can exceed 1.
			if (!State.started) {
				State.started = true;
				State.progress = 0;
			}
			State.progress += deltaTime;
            onProgressChanged?.Invoke();
		}
	}
}
