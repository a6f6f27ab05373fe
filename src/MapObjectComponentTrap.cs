/*
 * Links a trap map object to an active ability read from its config; that ability's trap
 * description becomes the component's description text and display data.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo {
	public class MapObjectComponentTrap : MapObjectComponent {

		protected ComponentConfigData configData;

		public ActiveAbilityType Ability => this.configData.ability;

		private State.MapObjectComponentTrapState State {
			get { return (State.MapObjectComponentTrapState)state; }
		}


		public MapObjectComponentTrap(State.MapObjectComponentTrapState state, MapObject obj) : base(state, obj) {
			this.configData = new ComponentConfigData(ComponentConfig);
		}

		public class ComponentConfigData : ComponentConfigDataBase {
			public ActiveAbilityType ability;

			public ComponentConfigData(ConfigEntity config) : base() {
				this.ability = config.GetValue<ActiveAbilityType>("ability");
			}

			public override string GetDescriptionText() {
				var text = new MyStringBuilder ();
				// The description is the ability's trap description placed as its own paragraph.
				text.AddTextNextParagraph (ability.GetTrapDescription ());
				return text.ToString ();
			}

			public override void AddDisplayBuilderData (List<DisplayBuilderWidgetData> displayData)
			{
				// Display data is the same description, rebuilt on each call.
				displayData.AddText (GetDescriptionText ());
			}
		}
	}
}
