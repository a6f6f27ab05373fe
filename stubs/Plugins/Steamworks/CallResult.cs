// Stand-in for Steamworks.NET's CallResult<T>: Set answers the call at once with the result that the stand-in API recorded for it.
namespace Steamworks
{
	public class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private readonly APIDispatchDelegate func;

		private CallResult(APIDispatchDelegate func)
		{
			this.func = func;
		}

		public static CallResult<T> Create(APIDispatchDelegate func)
		{
			return new CallResult<T>(func);
		}

		public void Set(SteamAPICall_t handle)
		{
			object result;
			if (SteamUGC.TakeResult(handle, out result) && result is T)
			{
				func((T)result, false);
			}
			else
			{
				func(default(T), true);
			}
		}
	}
}
