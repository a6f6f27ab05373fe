// Stand-in for the Google Analytics V4 plug-in: a component that logs each event it is given to the console and sends nothing.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	private static GoogleAnalyticsV4 instance;
	private string appVersion;

	public static GoogleAnalyticsV4 getInstance()
	{
		return instance;
	}

	public void InitInsteadOfAwake(string appVersion)
	{
		this.appVersion = appVersion;
		instance = this;
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Debug.Log($"GoogleAnalytics (not sent, {appVersion}): {eventCategory}/{eventAction}/{eventLabel} = {value}");
	}
}
