// Stands in for UnityEngine.Behaviour: the enabled flag, with OnEnable/OnDisable when it changes; nothing left out.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool enabledSelf = true;

		public bool enabled
		{
			get => enabledSelf;
			set
			{
				enabledSelf = value;
				if (this is MonoBehaviour mb)
				{
					EngineLoop.Refresh(mb);
				}
			}
		}

		public bool isActiveAndEnabled => enabledSelf && owner is not null && owner.activeInHierarchy && !destroyed;
	}
}
