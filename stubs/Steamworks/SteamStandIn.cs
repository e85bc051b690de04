// Stand-in for the Steam client and Steam's servers behind Steamworks.NET: the signed-in local
// user, the friend list, and the stats and achievements defined for the app (each with a value
// stored on the servers and the value in this session). What the servers hold is kept between
// starts in a file in the game's data folder, written whenever it changes. Not part of the real
// API: the host and the tests load, seed and read Steam through this class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Steamworks
{
	public static class SteamStandIn
	{
		internal sealed class Stat
		{
			public double Stored, Current;
		}

		internal sealed class Achievement
		{
			public bool Stored, Current;
		}

		internal static ulong localSteamId;
		internal static string localPersonaName = "";
		internal static readonly List<(ulong steamId, string personaName)> friends = new List<(ulong, string)>();
		internal static Dictionary<string, Stat> stats = new Dictionary<string, Stat>();
		internal static Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
		internal static bool initialised, statsRequested, statsReceived;
		internal static uint lastTicket;

		/// <summary>What Steam's servers keep between starts: each stat's stored value, and whether
		/// each achievement is stored.</summary>
		sealed class Held
		{
			public Dictionary<string, double> Stats;
			public Dictionary<string, bool> Achievements;
		}

		static readonly JsonSerializerOptions fileFormat = new JsonSerializerOptions { IncludeFields = true };
		static string written;

		static string FilePath => Path.Combine(Application.persistentDataPath, "SteamServers.json");

		/// <summary>Signs a user in to the Steam client; without one, SteamAPI.Init fails.</summary>
		public static void SetLocalUser(ulong steamId, string personaName)
		{
			if (steamId == 0)
				throw new ArgumentException("A Steam id is never 0", nameof(steamId));
			localSteamId = steamId;
			localPersonaName = personaName ?? "";
		}

		/// <summary>Adds an immediate friend of the local user.</summary>
		public static void AddFriend(ulong steamId, string personaName)
		{
			if (steamId == 0)
				throw new ArgumentException("A Steam id is never 0", nameof(steamId));
			friends.Add((steamId, personaName ?? ""));
		}

		/// <summary>Defines an int stat for the app, with its stored value.</summary>
		public static void DefineStat(string name, int value = 0)
		{
			stats[name] = new Stat { Stored = value, Current = value };
			Save();
		}

		/// <summary>Defines an achievement for the app, and whether the user already has it.</summary>
		public static void DefineAchievement(string name, bool achieved = false)
		{
			achievements[name] = new Achievement { Stored = achieved, Current = achieved };
			Save();
		}

		/// <summary>Whether the achievement reached Steam's servers (set, then StoreStats).</summary>
		public static bool IsAchievementStored(string name) => achievements[name].Stored;

		/// <summary>The stat's value on Steam's servers (set, then StoreStats).</summary>
		public static double GetStoredStat(string name) => stats[name].Stored;

		/// <summary>Reads what Steam's servers held for the app when the game last ran with this data
		/// folder; returns false, with no stats or achievements, where they held nothing.</summary>
		public static bool Load()
		{
			Held held = File.Exists(FilePath) ? JsonSerializer.Deserialize<Held>(written = File.ReadAllText(FilePath), fileFormat) : new Held();
			stats = (held.Stats ?? new()).ToDictionary(p => p.Key, p => new Stat { Stored = p.Value, Current = p.Value });
			achievements = (held.Achievements ?? new()).ToDictionary(p => p.Key, p => new Achievement { Stored = p.Value, Current = p.Value });
			return held.Stats != null;
		}

		/// <summary>Writes what Steam's servers hold to the data folder, when it changed.</summary>
		internal static void Save()
		{
			string text = JsonSerializer.Serialize(new Held
			{
				Stats = stats.ToDictionary(p => p.Key, p => p.Value.Stored),
				Achievements = achievements.ToDictionary(p => p.Key, p => p.Value.Stored)
			}, fileFormat);
			if (text == written)
				return;
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, written = text);
		}
	}
}
