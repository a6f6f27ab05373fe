// Stands in for UnityEngine.Networking.UnityWebRequest: there is no network here, so a sent request ends at once with a network error; leaves out methods other than GET, upload and headers.
using System;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public UnityWebRequest(string url)
		{
			this.url = url;
		}

		public string url { get; set; }

		public bool isNetworkError { get; private set; }

		public string error { get; private set; }

		public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			isNetworkError = true;
			error = "Cannot connect to destination host";
			return new UnityWebRequestAsyncOperation();
		}

		public void Dispose()
		{
		}
	}
}
