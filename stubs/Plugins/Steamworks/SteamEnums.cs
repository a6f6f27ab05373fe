// Stand-in for the Steamworks.NET enums that the game uses: only the members it names, plus the failure it is answered with.
namespace Steamworks
{
	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultFail = 2,
		k_EResultNoConnection = 3,
		k_EResultInvalidParam = 8,
	}

	public enum EWorkshopFileType
	{
		k_EWorkshopFileTypeCommunity = 0,
	}

	public enum EItemUpdateStatus
	{
		k_EItemUpdateStatusInvalid = 0,
	}
}
