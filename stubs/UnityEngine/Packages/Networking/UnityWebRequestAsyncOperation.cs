// Stands in for UnityEngine.Networking.UnityWebRequestAsyncOperation, the wait for a request; done at once, as requests fail at once here.
namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation() : base(true)
		{
		}
	}
}
