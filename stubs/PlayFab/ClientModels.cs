// Stand-in for the PlayFab client SDK's request and result models (PlayFab.ClientModels): only
// the calls and fields the game uses.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public abstract class PlayFabResultCommon
	{
		/// <summary>The customData the call was made with.</summary>
		public object CustomData;
	}

	// --- Sign-in and linked identities ---
	public class LoginWithCustomIDRequest
	{
		public string CustomId;
		public string TitleId;
		/// <summary>Create an account when none has this custom id; otherwise such a login fails.</summary>
		public bool? CreateAccount;
	}

	public class LoginWithSteamRequest
	{
		/// <summary>Hex of the bytes SteamUser.GetAuthSessionTicket wrote.</summary>
		public string SteamTicket;
		public string TitleId;
		public bool? CreateAccount;
	}

	public class LoginResult : PlayFabResultCommon
	{
		public string PlayFabId;
	}

	public class LinkSteamAccountRequest
	{
		public string SteamTicket;
		/// <summary>Take the Steam account from the player who holds it.</summary>
		public bool? ForceLink;
	}

	public class LinkSteamAccountResult : PlayFabResultCommon { }

	public class LinkCustomIDRequest
	{
		public string CustomId;
		/// <summary>Take the custom id from the player who holds it.</summary>
		public bool? ForceLink;
	}

	public class LinkCustomIDResult : PlayFabResultCommon { }

	// --- Display name ---
	public class UpdateUserTitleDisplayNameRequest
	{
		public string DisplayName;
	}

	public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon { }

	public class GetPlayerProfileRequest
	{
		/// <summary>The player whose profile is wanted; the signed-in player when null.</summary>
		public string PlayFabId;
	}

	public class PlayerProfileModel
	{
		/// <summary>Null while the player has none.</summary>
		public string DisplayName;
	}

	public class GetPlayerProfileResult : PlayFabResultCommon
	{
		public PlayerProfileModel PlayerProfile;
	}

	// --- User data ---
	public class GetUserDataRequest
	{
		/// <summary>The keys wanted; null for all.</summary>
		public List<string> Keys;
	}

	public class UserDataRecord
	{
		public string Value;
	}

	public class GetUserDataResult : PlayFabResultCommon
	{
		public Dictionary<string, UserDataRecord> Data;
	}

	public class UpdateUserDataRequest
	{
		/// <summary>At most 10 keys; a null value removes its key.</summary>
		public Dictionary<string, string> Data;
	}

	public class UpdateUserDataResult : PlayFabResultCommon { }

	// --- Statistics and leaderboards ---
	public class GetPlayerStatisticsRequest
	{
		/// <summary>The statistics wanted; null or empty for all.</summary>
		public List<string> StatisticNames;
	}

	public class StatisticValue
	{
		public string StatisticName;
		public int Value;
	}

	public class GetPlayerStatisticsResult : PlayFabResultCommon
	{
		public List<StatisticValue> Statistics;
	}

	public class StatisticUpdate
	{
		public string StatisticName;
		public int Value;
		/// <summary>Accepted as sent: the stand-in keeps one version of each statistic.</summary>
		public uint? Version;
	}

	public class UpdatePlayerStatisticsRequest
	{
		public List<StatisticUpdate> Statistics;
	}

	public class UpdatePlayerStatisticsResult : PlayFabResultCommon { }

	public class GetLeaderboardAroundPlayerRequest
	{
		public string StatisticName;
		/// <summary>How many entries around the player; 10 when null.</summary>
		public int? MaxResultsCount;
	}

	public class PlayerLeaderboardEntry
	{
		public string PlayFabId;
		public string DisplayName;
		public int StatValue;
		/// <summary>0-based, best first.</summary>
		public int Position;
	}

	public class GetLeaderboardAroundPlayerResult : PlayFabResultCommon
	{
		public List<PlayerLeaderboardEntry> Leaderboard;
	}

	// --- Steam friends ---
	public class GetPlayFabIDsFromSteamIDsRequest
	{
		/// <summary>Steam ids as decimal strings.</summary>
		public List<string> SteamStringIDs;
	}

	public class SteamPlayFabIdPair
	{
		public string SteamStringId;
		/// <summary>Null when no player has this Steam account linked.</summary>
		public string PlayFabId;
	}

	public class GetPlayFabIDsFromSteamIDsResult : PlayFabResultCommon
	{
		public List<SteamPlayFabIdPair> Data;
	}

	// --- Title data ---
	public class GetTitleDataRequest { }

	public class GetTitleDataResult : PlayFabResultCommon
	{
		public Dictionary<string, string> Data;
	}
}
