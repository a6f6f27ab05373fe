// Stand-in for Steamworks.NET's SteamUGC (the workshop): with no Steam client, creating and submitting an item fail with k_EResultNoConnection.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUGC
	{
		private static readonly Dictionary<ulong, object> results = new Dictionary<ulong, object>();
		private static ulong lastCall;
		private static ulong lastUpdate;

		public static SteamAPICall_t CreateItem(AppId_t appId, EWorkshopFileType fileType)
		{
			return Record(new CreateItemResult_t { m_eResult = EResult.k_EResultNoConnection });
		}

		public static UGCUpdateHandle_t StartItemUpdate(AppId_t appId, PublishedFileId_t fileId)
		{
			return new UGCUpdateHandle_t(++lastUpdate);
		}

		/// <summary>
		/// Each item setter returns false for any handle in this stub, unlike Steam, which returns
		/// true when the value is accepted for a valid update handle.
		/// </summary>
		public static bool SetItemTitle(UGCUpdateHandle_t handle, string title)
		{
			return false;
		}

		public static bool SetItemDescription(UGCUpdateHandle_t handle, string description)
		{
			return false;
		}

		public static bool SetItemVisibility(UGCUpdateHandle_t handle, System.Enum visibility)
		{
			return false;
		}

		public static bool SetItemContent(UGCUpdateHandle_t handle, string contentFolder)
		{
			return false;
		}

		public static bool SetItemTags(UGCUpdateHandle_t handle, IList<string> tags)
		{
			return false;
		}

		public static bool SetItemPreview(UGCUpdateHandle_t handle, string previewFile)
		{
			return false;
		}

		public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string changeNote)
		{
			return Record(new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultNoConnection });
		}

		public static EItemUpdateStatus GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong bytesProcessed, out ulong bytesTotal)
		{
			bytesProcessed = 0;
			bytesTotal = 0;
			return EItemUpdateStatus.k_EItemUpdateStatusInvalid;
		}

		internal static bool TakeResult(SteamAPICall_t handle, out object result)
		{
			return results.Remove(handle.m_SteamAPICall, out result);
		}

		private static SteamAPICall_t Record(object result)
		{
			results[++lastCall] = result;
			return new SteamAPICall_t(lastCall);
		}
	}
}
