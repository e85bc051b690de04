// Stand-in for the PlayFab service itself, for one title: the accounts (with the custom ids and
// the Steam account that sign in to them), display names, user data, statistics, the title data,
// and the session of the player signed in from this game. What the service holds is kept between
// starts in a file in the game's data folder, written whenever it changes. Not part of the real
// SDK: the host and the tests load, seed and read the service through this class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace PlayFab
{
	public static class PlayFabStandIn
	{
		internal sealed class Account
		{
			public string PlayFabId;
			/// <summary>An account may hold several custom ids (the game links two to one player).</summary>
			public HashSet<string> CustomIds = new HashSet<string>();
			/// <summary>0 when no Steam account is linked.</summary>
			public ulong SteamId;
			public string DisplayName;
			public Dictionary<string, string> UserData = new Dictionary<string, string>();
			public Dictionary<string, Statistic> Statistics = new Dictionary<string, Statistic>();
		}

		internal sealed class Statistic
		{
			public int Value;
			/// <summary>When the value was last changed; equal values rank by who reached them first.</summary>
			public long Stamp;
		}

		/// <summary>What the service keeps between starts.</summary>
		sealed class Held
		{
			public List<Account> Accounts;
			public Dictionary<string, string> TitleData;
		}

		internal static List<Account> accounts = new List<Account>();
		internal static Dictionary<string, string> titleData = new Dictionary<string, string>();
		internal static Account session;
		static int lastId;
		static long lastStamp;
		static readonly JsonSerializerOptions fileFormat = new JsonSerializerOptions { IncludeFields = true };
		static string written;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayFabService.json");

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
			Save();
			return account.PlayFabId;
		}

		/// <summary>Sets a title data key; null removes it.</summary>
		public static void SetTitleData(string key, string value)
		{
			if (value == null)
				titleData.Remove(key);
			else
				titleData[key] = value;
			Save();
		}

		public static void SetStatistic(string playFabId, string statisticName, int value)
		{
			SetStatistic(Find(playFabId), statisticName, value);
			Save();
		}

		/// <summary>Sets a user data key; null removes it.</summary>
		public static void SetUserData(string playFabId, string key, string value)
		{
			Account account = Find(playFabId);
			if (value == null)
				account.UserData.Remove(key);
			else
				account.UserData[key] = value;
			Save();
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

		/// <summary>Empties the service: no players, no title data, no session.</summary>
		public static void Reset()
		{
			EndSession();
			accounts.Clear();
			titleData.Clear();
			lastId = 0;
			lastStamp = 0;
			Save();
		}

		/// <summary>Reads what the service held when the game last ran with this data folder;
		/// returns false, with the service empty, where it held nothing.</summary>
		public static bool Load()
		{
			EndSession();
			Held held = File.Exists(FilePath) ? JsonSerializer.Deserialize<Held>(written = File.ReadAllText(FilePath), fileFormat) : new Held();
			accounts = held.Accounts ?? new List<Account>();
			titleData = held.TitleData ?? new Dictionary<string, string>();
			lastId = accounts.Select(a => Convert.ToInt32(a.PlayFabId, 16)).DefaultIfEmpty().Max();
			lastStamp = accounts.SelectMany(a => a.Statistics.Values).Select(s => s.Stamp).DefaultIfEmpty().Max();
			return held.Accounts != null;
		}

		/// <summary>Writes what the service holds to the data folder, when it changed.</summary>
		internal static void Save()
		{
			string text = JsonSerializer.Serialize(new Held { Accounts = accounts, TitleData = titleData }, fileFormat);
			if (text == written)
				return;
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, written = text);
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
