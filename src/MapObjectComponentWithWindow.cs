/*
 * Makes a map object interactable with no perform time. The action text shows the interact key and
 * the object's name, and performing the action opens the object's GUI.
 */
using Infrastructure;

using GridPosition = Infrastructure.GridPosition;

namespace RalsaNo
{
	public class MapObjectComponentWithWindow : MapObjectComponent, IInteractableComponent
	{
		public float PerformTime => 0.0f;
		public string ActionText => string.Format("'{0}' - {1}", KeyBindingUtils.GetKeyDisplayStr(KeyId.Interact), this.MapObject.Name);
		public string PerformingText => "";

		public MapObjectComponentWithWindow(State.MapObjectComponentState state, MapObject obj) : base(state, obj)
		{
		}

		public void PerformAction(MapEntity mapEntity, PlayerCharacter player)
		{
			SystemsManager.Instance.SelectionManager.OpenObjectGui(this.MapObject);
		}

		/// <summary>
		/// Available unless a subclass overrides it.
		/// </summary>
		public virtual bool HasInteractionAvailable()
		{
			return true;
		}
	}
}
