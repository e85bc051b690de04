// Stand-in for Steamworks.NET's SteamUser, SteamFriends and SteamUserStats: the calls the game
// makes, answered from what SteamStandIn holds. While Steam is not initialised they fail quietly
// (empty name, no friends, id 0, false).
using System;
using System.Buffers.Binary;
using System.Linq;

namespace Steamworks
{
	public static class SteamUser
	{
		public static CSteamID GetSteamID() => new CSteamID(SteamStandIn.initialised ? SteamStandIn.localSteamId : 0);

		/// <summary>Writes a ticket of 12 bytes: the Steam id, then the ticket's handle, both
		/// little-endian. The PlayFab stand-in reads the Steam id back from it.</summary>
		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			const int size = 12;
			pcbTicket = 0;
			if (!SteamStandIn.initialised || pTicket == null || cbMaxTicket < size || pTicket.Length < size)
				return HAuthTicket.Invalid;
			uint handle = ++SteamStandIn.lastTicket;
			BinaryPrimitives.WriteUInt64LittleEndian(pTicket, SteamStandIn.localSteamId);
			BinaryPrimitives.WriteUInt32LittleEndian(pTicket.AsSpan(8), handle);
			pcbTicket = size;
			return new HAuthTicket(handle);
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() => SteamStandIn.initialised ? SteamStandIn.localPersonaName : "";

		public static int GetFriendCount(EFriendFlags iFriendFlags) =>
			SteamStandIn.initialised && (iFriendFlags & EFriendFlags.k_EFriendFlagImmediate) != 0 ? SteamStandIn.friends.Count : 0;

		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) =>
			new CSteamID(iFriend >= 0 && iFriend < GetFriendCount(iFriendFlags) ? SteamStandIn.friends[iFriend].steamId : 0);
	}

	/// <summary>Stats and achievements work once RequestCurrentStats has been answered (by
	/// SteamAPI.RunCallbacks); stats are ints.</summary>
	public static class SteamUserStats
	{
		public static bool RequestCurrentStats()
		{
			if (!SteamStandIn.initialised)
				return false;
			SteamStandIn.statsRequested = true;
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			if (!Ready() || pchName == null || !SteamStandIn.achievements.TryGetValue(pchName, out var achievement))
				return false;
			achievement.Current = true;
			return true;
		}

		public static bool StoreStats()
		{
			if (!Ready())
				return false;
			// Steam's servers are written only when something set since the last store differs.
			bool changed = SteamStandIn.stats.Values.Any(s => s.Stored != s.Current) || SteamStandIn.achievements.Values.Any(a => a.Stored != a.Current);
			foreach (SteamStandIn.Stat stat in SteamStandIn.stats.Values)
				stat.Stored = stat.Current;
			foreach (SteamStandIn.Achievement achievement in SteamStandIn.achievements.Values)
				achievement.Stored = achievement.Current;
			if (changed)
				SteamStandIn.Save();
			return true;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			SteamStandIn.Stat stat = Find(pchName);
			pData = stat == null ? 0 : (int)stat.Current;
			return stat != null;
		}

		public static bool SetStat(string pchName, int nData)
		{
			SteamStandIn.Stat stat = Find(pchName);
			if (stat != null)
				stat.Current = nData;
			return stat != null;
		}

		static bool Ready() => SteamStandIn.initialised && SteamStandIn.statsReceived;

		static SteamStandIn.Stat Find(string name) =>
			Ready() && name != null && SteamStandIn.stats.TryGetValue(name, out var stat) ? stat : null;
	}
}
