using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Steamworks;

namespace Calnetra
{
	/// <summary>
	/// Finds and caches friends from the current logged in user.
	/// </summary>
	public static class SteamFriendsManager
	{
		/// <summary>
		/// Steam user ids for all friends of logged in user.
		/// </summary>
		public static ReadOnlyCollection<ulong> FriendSteamIDs { get => friendSteamIDsReadOnly; }

		public static bool FriendsRetrived { get => friendsRetrived; }

		private static List<ulong> friendSteamIDs = new List<ulong>();

		/// <summary>
		/// Invokes on the main thread when the friends are retrieved.
		/// </summary>
		public static event Action OnFriendsRetrived;

		private static ReadOnlyCollection<ulong> friendSteamIDsReadOnly;

		private static bool friendsRetrived = false;

		[RuntimeInitializeOnLoadMethod]
		private static void Initialise()
		{
			// The read-only view wraps the same list, so later additions show through it.
			friendSteamIDsReadOnly = friendSteamIDs.AsReadOnly();

			if (SteamManager.Initialized)
			{
				GetFriends();
			}
			else
			{
				// Waits for Steam to start before asking for friends.
				SteamManager.OnInitialised += GetFriends;
			}
		}

		private static void GetFriends()
		{
			// Only immediate friends are counted.
			int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);

			for (int i = 0; i < friendCount; i++)
			{
				var friendSteamId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
				friendSteamIDs.Add(friendSteamId.m_SteamID);
			}

			// Set before raising the event so listeners see the list as complete.
			friendsRetrived = true;

			OnFriendsRetrived?.Invoke();
		}
	}
}
