using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// The mode the game falls back to: a left click selects what is under the cursor and a left
	/// drag selects player units. It never ends itself, so Esc and right clicks are left to others.
	/// </summary>
	public class DefaultInputMode : InputModeSystem
	{
		protected SelectionManager selectionManager;

		public DefaultInputMode(InputManager inputManager, SelectionManager selectionManager) : base(inputManager)
		{
			this.selectionManager = selectionManager;
			// The strategic view stays as it is while nothing special is being done.
			HideStrategicMode = false;
		}

		public override void EscClicked()
		{
			// Esc stays unhandled, so SystemsManager opens the game menu.
		}

		protected override void RightMouseClicked(WorldPosition position)
		{
		}

		protected override void Register()
		{
			inputManager.RegisterMouseClick(InputManager.LeftMouseButton, MouseClicked);
			base.Register();
		}

		protected override void Unregister()
		{
			inputManager.UnregisterMouseClick(InputManager.LeftMouseButton, MouseClicked);
			base.Unregister();
		}

		protected void MouseClicked(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position)
		{
			selectionManager.MouseClicked(clickableObjects, position);
		}

		protected override void DragEnded()
		{
			// A press released on the same tile is a click, handled above.
			if (lastMousePosition != null && dragStartWorldPosition.ToGridPosition() != lastMousePosition.ToGridPosition())
			{
				selectionManager.MouseDragSelected(Camera.main.WorldToScreenPoint(dragStartWorldPosition.ToVector3()), Camera.main.WorldToScreenPoint(lastMousePosition.ToVector3()));
			}
			base.DragEnded();
		}
	}
}
