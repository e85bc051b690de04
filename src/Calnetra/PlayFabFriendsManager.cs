/*
 * Maps the player's Steam friends to their PlayFab IDs once both PlayFab login and the Steam
 * friend list are ready, and keeps the result as a shared static list. Initialise either fetches
 * at once or hooks both readiness events, and AttemptValidateFriends only fetches when both hold
 * and no request is in flight or finished. GetFriends sends one batched lookup and raises
 * OnFriendsRetrived on success. Other code reads the pairs through a read-only view, resolves a
 * PlayFab ID back to a Steam ID, or drops a pair with InvalidateFriend.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace Calnetra {
    public static class PlayFabFriendsManager {
        public static event Action OnFriendsRetrived;

        static List<SteamPlayFabIdPair> friendPlayfabIDs = new List<SteamPlayFabIdPair>();
        static ReadOnlyCollection<SteamPlayFabIdPair> friendPlayfabIDsReadOnly;

        public static bool FriendsRetrived { get { return friendsRetrived; } }
        static bool friendsRetrived = false;
        static bool attemptingRetrieval = false;

        [RuntimeInitializeOnLoadMethod]
        static void Initialise() {
            // AsReadOnly wraps the list rather than copying it, so adds in GetFriends and removals
            // in InvalidateFriend show through FriendPlayfabIDs without rebuilding the view.
            friendPlayfabIDsReadOnly = friendPlayfabIDs.AsReadOnly();
            if (PlayFabManager.IsLoggedIn && SteamManager.Initialized) {
                GetFriends();
            } else {
                // Both events route to the same check, so whichever readiness arrives last
                // triggers the one fetch.
                PlayFabManager.OnLoggedIn += AttemptValidateFriends;
                SteamFriendsManager.OnFriendsRetrived += AttemptValidateFriends;
            }
        }


        static void AttemptValidateFriends() {
            // attemptingRetrieval stops a second request while one is pending; friendsRetrived
            // stops refetching after success. After an error only the first flag is cleared, so a
            // later event can retry.
            if (!attemptingRetrieval && !friendsRetrived && PlayFabManager.IsLoggedIn && SteamFriendsManager.FriendsRetrived)
                GetFriends();
        }

        public static void InvalidateFriend(string playfabID) {
            for (int i = 0; i < friendPlayfabIDs.Count; i++)
            {
                // Only the first matching pair is removed; the loop stops after it.
                if (friendPlayfabIDs[i].PlayFabId == playfabID)
                {
                    friendPlayfabIDs.RemoveAt(i);
                    break;
                }
            }
            
        }

        public static ReadOnlyCollection<SteamPlayFabIdPair> FriendPlayfabIDs { get { return friendPlayfabIDsReadOnly; } }

        public static string GetSteamIDFromPlayfabId(string playfabID) {
            // The local player's own PlayFab ID is answered from the Steam user, since the player
            // is not in their own friend list.
            if (PlayFabManager.PlayFabID == playfabID)
                return Steamworks.SteamUser.GetSteamID().ToString();

            for (int i = 0; i < friendPlayfabIDs.Count; i++)
                if (friendPlayfabIDs[i].PlayFabId == playfabID)
                    return friendPlayfabIDs[i].SteamStringId;

            // Null means the PlayFab ID is neither the local player nor a retrieved friend.
            return null;
        }
        static void GetFriends() {
            var friendSteamIDs = SteamFriendsManager.FriendSteamIDs;
            List<string> targetStrings = new List<string>(friendSteamIDs.Count);
            for (int i = 0; i<friendSteamIDs.Count; ++i) {
                targetStrings.Add(friendSteamIDs[i].ToString());
            }
            attemptingRetrieval = true;
            PlayFabClientAPI.GetPlayFabIDsFromSteamIDs(new GetPlayFabIDsFromSteamIDsRequest() { SteamStringIDs = targetStrings }, (results) => {
                for (int i = 0; i < results.Data.Count; i++) {
                    // Steam friends with no linked PlayFab account come back with a null PlayFabId
                    // and are left out of the list.
                    if (results.Data[i].PlayFabId != null) {
                        friendPlayfabIDs.Add(results.Data[i]);
                    }
                }

                attemptingRetrieval = false;
                friendsRetrived = true;
                if (OnFriendsRetrived != null) OnFriendsRetrived();
            }, (error) => { attemptingRetrieval = false; PlayFabManager.UnhandledPlayFabError(error); }, null);
        }
    }

}
