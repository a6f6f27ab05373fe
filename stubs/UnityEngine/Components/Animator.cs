// Stand-in for the engine's Animator: keeps its speed and the bool and trigger parameters set on it; plays no animation and runs no state machine.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		private readonly HashSet<string> triggers = new HashSet<string>();

		public float speed { get; set; } = 1f;

		public void SetBool(string name, bool value) => bools[name] = value;
		public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
		public void SetTrigger(string name) => triggers.Add(name);
	}
}
