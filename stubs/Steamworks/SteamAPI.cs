// Stand-in for Steamworks.NET's SteamAPI and its small types: starting and stopping Steam,
// running its callbacks, Steam ids and auth ticket handles.
namespace Steamworks
{
	public static class SteamAPI
	{
		/// <summary>Succeeds when a user is signed in to Steam (SteamStandIn.SetLocalUser).</summary>
		public static bool Init()
		{
			SteamStandIn.initialised = SteamStandIn.localSteamId != 0;
			return SteamStandIn.initialised;
		}

		/// <summary>Delivers what Steam answered since the last call: the user's stats and
		/// achievements after RequestCurrentStats.</summary>
		public static void RunCallbacks()
		{
			if (!SteamStandIn.initialised || !SteamStandIn.statsRequested)
				return;
			SteamStandIn.statsRequested = false;
			SteamStandIn.statsReceived = true;
			foreach (SteamStandIn.Stat stat in SteamStandIn.stats.Values)
				stat.Current = stat.Stored;
			foreach (SteamStandIn.Achievement achievement in SteamStandIn.achievements.Values)
				achievement.Current = achievement.Stored;
		}

		/// <summary>Stops Steam; stats set but not stored are lost.</summary>
		public static void Shutdown()
		{
			SteamStandIn.initialised = SteamStandIn.statsRequested = SteamStandIn.statsReceived = false;
		}
	}

	public struct CSteamID
	{
		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }

		public override string ToString() => m_SteamID.ToString();
	}

	public struct HAuthTicket
	{
		public static readonly HAuthTicket Invalid = new HAuthTicket(0);

		public uint m_HAuthTicket;

		public HAuthTicket(uint value) { m_HAuthTicket = value; }
	}

	[System.Flags]
	public enum EFriendFlags
	{
		k_EFriendFlagNone = 0,
		k_EFriendFlagImmediate = 1 << 2
	}

	// Only named by a using alias in the game (PlayFabManager.cs); no Steam callback is registered.
	public sealed class Callback<T> { }

	public struct GameRichPresenceJoinRequested_t { }
}
