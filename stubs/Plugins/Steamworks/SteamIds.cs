// Stand-in for the Steamworks.NET id and handle structs that the game uses; plain values, no Steam behind them.
namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}
	}

	public struct CGameID
	{
		public ulong m_GameID;

		public CGameID(AppId_t appId)
		{
			m_GameID = appId.m_AppId;
		}

		public AppId_t AppID()
		{
			return new AppId_t((uint)(m_GameID & 0xFFFFFF));
		}

		public static explicit operator ulong(CGameID id)
		{
			return id.m_GameID;
		}

		public override string ToString()
		{
			return m_GameID.ToString();
		}
	}

	public struct CSteamID
	{
		public ulong m_SteamID;

		public override string ToString()
		{
			return m_SteamID.ToString();
		}
	}

	public struct PublishedFileId_t
	{
		public ulong m_PublishedFileId;

		public PublishedFileId_t(ulong value)
		{
			m_PublishedFileId = value;
		}
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;

		public SteamAPICall_t(ulong value)
		{
			m_SteamAPICall = value;
		}
	}

	public struct UGCUpdateHandle_t
	{
		public ulong m_UGCUpdateHandle;

		public UGCUpdateHandle_t(ulong value)
		{
			m_UGCUpdateHandle = value;
		}
	}
}
