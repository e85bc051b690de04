// Stand-in for the PlayFab service itself, for one title: the accounts (with the custom ids and
// the Steam account that sign in to them), display names, user data, statistics, the title data,
// and the session of the player signed in from this game. Not part of the real SDK: the host and
// the tests seed and read the service through this class.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlayFab
{
	public static class PlayFabStandIn
	{
		internal sealed class Account
		{
			public string PlayFabId;
			/// <summary>An account may hold several custom ids (the game links two to one player).</summary>
			public readonly HashSet<string> CustomIds = new HashSet<string>();
			/// <summary>0 when no Steam account is linked.</summary>
			public ulong SteamId;
			public string DisplayName;
			public readonly Dictionary<string, string> UserData = new Dictionary<string, string>();
			public readonly Dictionary<string, Statistic> Statistics = new Dictionary<string, Statistic>();
		}

		internal sealed class Statistic
		{
			public int Value;
			/// <summary>When the value was last changed; equal values rank by who reached them first.</summary>
			public long Stamp;
		}

		internal static readonly List<Account> accounts = new List<Account>();
		internal static readonly Dictionary<string, string> titleData = new Dictionary<string, string>();
		internal static Account session;
		static int lastId;
		static long lastStamp;

		/// <summary>While false, every call is answered with ServiceUnavailable.</summary>
		public static bool Online { get; set; } = true;

		/// <summary>The player signed in from this game, or null.</summary>
		public static string LoggedInPlayFabId => session?.PlayFabId;

		/// <summary>Adds a player who may sign in with the custom id or the Steam account given (either
		/// may be left out), and returns the new PlayFabId.</summary>
		public static string AddPlayer(string customId = null, ulong steamId = 0, string displayName = null, IDictionary<string, int> statistics = null)
		{
			if (customId != null && FindByCustomId(customId) != null)
				throw new ArgumentException("Custom id " + customId + " already belongs to a player", nameof(customId));
			if (steamId != 0 && FindBySteamId(steamId) != null)
				throw new ArgumentException("Steam id " + steamId + " already belongs to a player", nameof(steamId));
			Account account = NewAccount();
			if (customId != null)
				account.CustomIds.Add(customId);
			account.SteamId = steamId;
			account.DisplayName = displayName;
			if (statistics != null)
				foreach (var pair in statistics)
					SetStatistic(account, pair.Key, pair.Value);
			return account.PlayFabId;
		}

		/// <summary>Sets a title data key; null removes it.</summary>
		public static void SetTitleData(string key, string value)
		{
			if (value == null)
				titleData.Remove(key);
			else
				titleData[key] = value;
		}

		public static void SetStatistic(string playFabId, string statisticName, int value) => SetStatistic(Find(playFabId), statisticName, value);

		/// <summary>Sets a user data key; null removes it.</summary>
		public static void SetUserData(string playFabId, string key, string value)
		{
			Account account = Find(playFabId);
			if (value == null)
				account.UserData.Remove(key);
			else
				account.UserData[key] = value;
		}

		/// <summary>The PlayFabId of the player holding this custom id, or null.</summary>
		public static string FindByCustomId(string customId) => accounts.FirstOrDefault(a => a.CustomIds.Contains(customId))?.PlayFabId;

		/// <summary>The PlayFabId of the player with this Steam account linked, or null.</summary>
		public static string FindBySteamId(ulong steamId) => steamId == 0 ? null : accounts.FirstOrDefault(a => a.SteamId == steamId)?.PlayFabId;

		public static string GetDisplayName(string playFabId) => Find(playFabId).DisplayName;

		public static IReadOnlyDictionary<string, int> GetStatistics(string playFabId) =>
			Find(playFabId).Statistics.ToDictionary(p => p.Key, p => p.Value.Value);

		public static IReadOnlyDictionary<string, string> GetUserData(string playFabId) =>
			new Dictionary<string, string>(Find(playFabId).UserData);

		/// <summary>Ends this game's session (as a new start of the game would) and drops the answers
		/// not yet delivered; the service keeps its players.</summary>
		public static void EndSession()
		{
			session = null;
			PlayFabClientAPI.DropPending();
		}

		/// <summary>Empties the service: no players, no title data, no session, online.</summary>
		public static void Reset()
		{
			EndSession();
			accounts.Clear();
			titleData.Clear();
			lastId = 0;
			lastStamp = 0;
			Online = true;
		}

		internal static Account Find(string playFabId) =>
			accounts.FirstOrDefault(a => a.PlayFabId == playFabId) ?? throw new KeyNotFoundException("No player " + playFabId);

		internal static Account NewAccount()
		{
			var account = new Account { PlayFabId = (++lastId).ToString("X16") };
			accounts.Add(account);
			return account;
		}

		internal static void SetStatistic(Account account, string statisticName, int value)
		{
			if (account.Statistics.TryGetValue(statisticName, out Statistic statistic) && statistic.Value == value)
				return;
			account.Statistics[statisticName] = new Statistic { Value = value, Stamp = ++lastStamp };
		}
	}
}
