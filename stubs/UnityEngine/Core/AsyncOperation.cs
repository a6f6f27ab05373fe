// Stands in for UnityEngine.AsyncOperation: an operation that is done at once or when its owner completes it; leaves out priority, scene activation and the completed event.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public AsyncOperation()
		{
		}

		internal AsyncOperation(bool done)
		{
			isDone = done;
		}

		public bool isDone { get; protected set; }

		public float progress => isDone ? 1f : 0f;
	}
}
