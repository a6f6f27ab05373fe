// Stand-in for Steamworks.NET's Callback<T>: keeps the handler; with no Steam client running nothing is ever posted to it.
namespace Steamworks
{
	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		private readonly DispatchDelegate func;

		private Callback(DispatchDelegate func)
		{
			this.func = func;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			return new Callback<T>(func);
		}
	}
}
