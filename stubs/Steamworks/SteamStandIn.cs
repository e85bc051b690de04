// Stand-in for the Steam client and Steam's servers behind Steamworks.NET: the signed-in local
// user, the friend list, and the stats and achievements defined for the app (each with a value
// stored on the servers and the value in this session). Not part of the real API: the host and
// the tests seed and read Steam through this class.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamStandIn
	{
		internal sealed class Stat
		{
			public bool IsFloat;
			public double Stored, Current;
		}

		internal sealed class Achievement
		{
			public bool Stored, Current;
		}

		internal static ulong localSteamId;
		internal static string localPersonaName = "";
		internal static readonly List<(ulong steamId, string personaName)> friends = new List<(ulong, string)>();
		internal static readonly Dictionary<string, Stat> stats = new Dictionary<string, Stat>();
		internal static readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
		internal static bool initialised, statsRequested, statsReceived;
		internal static uint lastTicket;

		/// <summary>True between a successful SteamAPI.Init and SteamAPI.Shutdown.</summary>
		public static bool Initialized => initialised;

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
		public static void DefineStat(string name, int value = 0) => stats[name] = new Stat { Stored = value, Current = value };

		/// <summary>Defines a float stat for the app, with its stored value.</summary>
		public static void DefineStat(string name, float value) => stats[name] = new Stat { IsFloat = true, Stored = value, Current = value };

		/// <summary>Defines an achievement for the app, and whether the user already has it.</summary>
		public static void DefineAchievement(string name, bool achieved = false) =>
			achievements[name] = new Achievement { Stored = achieved, Current = achieved };

		/// <summary>Whether the achievement reached Steam's servers (set, then StoreStats).</summary>
		public static bool IsAchievementStored(string name) => achievements[name].Stored;

		/// <summary>The stat's value on Steam's servers (set, then StoreStats).</summary>
		public static double GetStoredStat(string name) => stats[name].Stored;

		/// <summary>No user, no friends, no stats or achievements, not initialised.</summary>
		public static void Reset()
		{
			localSteamId = 0;
			localPersonaName = "";
			friends.Clear();
			stats.Clear();
			achievements.Clear();
			initialised = statsRequested = statsReceived = false;
			lastTicket = 0;
		}
	}
}
