// Stands in for UnityEngine.MonoBehaviour: coroutines run by EngineLoop; leaves out Invoke, string-named coroutines and print.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

		public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutines(this, c => c == routine);

		public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, c => c.routine == routine);

		public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, c => true);
	}
}
