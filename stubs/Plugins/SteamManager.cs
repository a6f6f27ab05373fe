// Stand-in for the Steamworks.NET SteamManager script: the Steam client is not running here, so it never initializes.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	/// <summary>False: there is no Steam client on this machine.</summary>
	public static bool Initialized
	{
		get { return false; }
	}
}
