// Stand-in for the engine's Resolution: a display mode's size and refresh rate; nothing left out that the game uses.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}
}
