using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Defines what game actions can be mapped to keys in configs. We use enums instead of strings in code for safety.
	/// </summary>
	public enum KeyId {
		/// <summary>
		/// Values are explicit and not in source order, so new actions take the next unused number
		/// rather than a slot between others. NA = 0 is the default for an unset key.
		/// </summary>
		NA = 0,
		// Camera movement
		Right = 1,
		Left = 2,
		Up = 3,
		Down = 4,

		Sprint = 5,
		ZoomIn = 6,
		ZoomOut= 7,
		DefaultView = 8,

		TopDownView=9,		

		// UI
		Back=10,
		Cancel=11,
		Pause = 12,
		Help = 13,
		RotateRight = 14,
		RotateLeft = 15,
		Inventory = 16,
		QuickSave = 17,
		QuickLoad = 18,

		// Mapped mouse actions:
		TransferAll = 19,
		Transfer10 = 20,

		// build mode
		Build=21,
		BuildPrevCat=22,
		BuildNextCat=23,
		/// <summary>
		/// Numbered 39 although listed here with build actions, so existing bindings stored as
		/// numbers keep their meaning.
		/// </summary>
		EnableDisableBuilding = 39,
		Bulldoze=24,
		Repair=25,

		// Actions
		Research=26,
		AddToQueue=27,
		ForceMove=28,
		Move=29,
		CancelCommands=30,
		Journal=31,
		Crafting=32,
		UsableStorage =33,
		Interact =34,
		Skills=35,
		Gamepedia=36,
		StrategicView=37,
		CameraControlMode = 38,
		PickCarts = 40,
		CopyBuilding = 41,
		BuildRails = 42,
		RotateCamera = 43,
		RemoveAccessPoint =44,
		FreeCamera=45,
		IncreaseGameSpeed=46,
		SwitchWeapons = 47,

		/// <summary>
		/// Highest value in use is 48, so the next action added should take 49.
		/// </summary>
		GotoCore = 48
	};

}
