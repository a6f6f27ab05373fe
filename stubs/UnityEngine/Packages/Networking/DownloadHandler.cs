// Stands in for UnityEngine.Networking.DownloadHandler, the received body of a request; with no network it stays empty.
namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public string text { get; internal set; } = "";
	}
}
