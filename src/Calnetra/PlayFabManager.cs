/*
 * Logs the player into PlayFab through Steam and keeps the resulting id and display name. Once
 * Steam is initialized, Update builds a hex auth ticket once, and each frame UpdateLogin starts a
 * login if none is running or done. The chain tries a custom id built from the device id and a
 * hash of the user name, then a GUID kept in PlayerPrefs. Last comes a Steam login that creates
 * the account and force-links both ids, while custom id logins link the Steam account. LoggedIn
 * records success, raises OnLoggedIn and fetches the display name.
 */
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Steamworks;

using CB = Steamworks.Callback<Steamworks.GameRichPresenceJoinRequested_t>;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Calnetra
{
    public class PlayFabManager : MonoBehaviour
    {
        /// <summary>
        /// Last known display name, set when a change is requested or a profile is read; empty
        /// before either.
        /// </summary>
        private static string displayName = string.Empty;
        private const string TitleID = "YOUR_PLAYFAB_TITLE_ID";
        public static uint GameVersion { get; } = 0;
        /// <summary>
        /// loggingIn blocks a second attempt while one is running; loggedIn blocks further attempts
        /// after success.
        /// </summary>
        private static bool loggingIn = false;
        private static bool loggedIn = false;
        public static string PlayFabID { get; private set; }
        private static PlayFabManager instance;
        private bool showBasicDebug;

        /// <summary>
        /// Hex form of the Steam auth ticket; null until Update builds it, and no login starts
        /// before then.
        /// </summary>
        private static string steamTicket = null;

        /// <summary>
        /// Calls are dropped unless the DEBUG symbol is defined; when kept, output is gated by the
        /// instance's flag, so Awake must have set the instance first.
        /// </summary>
        [Conditional("DEBUG")]
        public static void LogBasicDebug(object log)
        {
            if (!instance.showBasicDebug)
                return;

            Debug.Log(log);
        }

        public static event Action OnLoggedIn;
        public static event Action<string> DisplayNameDownloaded;

        public static bool IsLoggedIn => loggedIn;

        public static void ChangeDisplayName(string newName)
        {
            // Null and empty names are ignored. The local name changes before the request is sent,
            // and the empty success callback means DisplayNameDownloaded is not raised for this
            // change.
            if (newName == null)
                return;

            if (newName == string.Empty)
                return;

            displayName = newName;

            UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest()
            {
                DisplayName = displayName
            };

            PlayFabClientAPI.UpdateUserTitleDisplayName(request, result => { }, UnhandledPlayFabError);
        }

        public static void UnhandledPlayFabError(PlayFabError error)
        {
            // Service unavailable clears both flags so UpdateLogin tries again next frame. Other
            // codes are only logged, with detail values listed under each key, and leave the flags
            // as they are.
            if (error.Error == PlayFabErrorCode.ServiceUnavailable)
            {
                Debug.LogWarning("No connection to PlayFab server");
                Debug.LogWarning(error.Error);
                Debug.LogWarning(error.ErrorMessage);

                loggedIn = false;
                loggingIn = false;

                return;
            }

            Debug.LogError(error.Error);
            Debug.LogError(error.ErrorMessage);

            if (error.ErrorDetails != null)
            {
                foreach (var errorDetail in error.ErrorDetails)
                {
                    Debug.LogError("Key: " + errorDetail.Key);

                    if (errorDetail.Value.Count > 0)
                    {
                        Debug.LogError("Values: ");

                        foreach (string value in errorDetail.Value)
                        {
                            Debug.LogError(value);
                        }
                    }
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            // The null check makes the ticket get built only once.
            if (SteamManager.Initialized && steamTicket == null)
            {
                // Steam fills up to 1024 bytes and reports how many it used; each used byte
                // becomes two uppercase hex digits, so a 200-byte ticket gives 400 characters.
                byte[] ticketBlob = new byte[1024];

                uint ticketSize;
                SteamUser.GetAuthSessionTicket(ticketBlob, 1024, out ticketSize);

                System.Text.StringBuilder ticket = new System.Text.StringBuilder();
                for (int i = 0; i < ticketSize; i++)
                {
                    ticket.Append(ticketBlob[i].ToString("X2"));
                }

                steamTicket = ticket.ToString();
            }

            UpdateLogin();
        }

        private static void LoggedIn(string playfabID)
        {
            // Reached from every successful login path: clears loggingIn, sets loggedIn, stores
            // the id and notifies listeners before the profile request returns.
            loggingIn = false;
            loggedIn = true;

            PlayFabID = playfabID;

            OnLoggedIn?.Invoke();

            // The stored name is read back; only a player without one is given the Steam persona name.
            PlayFabClientAPI.GetPlayerProfile(new GetPlayerProfileRequest() { PlayFabId = playfabID }, result =>
            {
                if (string.IsNullOrEmpty(result.PlayerProfile.DisplayName))
                {
                    ChangeDisplayName(SteamFriends.GetPersonaName());
                    return;
                }

                displayName = result.PlayerProfile.DisplayName;
                DisplayNameDownloaded?.Invoke(displayName);
            }, UnhandledPlayFabError);
        }

        private static void ForceSteamLoginAndLink()
        {
            // The GUID is read from PlayerPrefs, or generated and saved if absent, so the same
            // value is reused on later launches.
            string customGUID = PlayerPrefs.GetString("Custom Device GUID", Guid.NewGuid().ToString());
            PlayerPrefs.SetString("Custom Device GUID", customGUID);
            string machineUID = $"{SystemInfo.deviceUniqueIdentifier}-{Environment.UserName.GetHashCode()}";

            // CreateAccount lets this last step create a new account when none is tied to the
            // ticket.
            LoginWithSteamRequest steamRequest = new LoginWithSteamRequest()
            {
                CreateAccount = true,
                SteamTicket = steamTicket,
                TitleId = TitleID
            };

            PlayFabClientAPI.LoginWithSteam(steamRequest, loginSteamResult =>
            {
                LoggedIn(loginSteamResult.PlayFabId);

                // ForceLink moves both custom ids onto this account even if they belonged to
                // another, so a custom id attempt on a later launch finds this account.
                LinkCustomIDRequest machineLinkRequest = new LinkCustomIDRequest()
                {
                    CustomId = machineUID,
                    ForceLink = true
                };

                PlayFabClientAPI.LinkCustomID(machineLinkRequest, null, linkCustomError => UnhandledPlayFabError(linkCustomError));

                LinkCustomIDRequest guidLinkRequest = new LinkCustomIDRequest()
                {
                    CustomId = customGUID,
                    ForceLink = true
                };

                PlayFabClientAPI.LinkCustomID(guidLinkRequest, null, linkCustomError => UnhandledPlayFabError(linkCustomError));

            }, loginSteamError =>
            {
                loggingIn = false;
                loggedIn = false;
                UnhandledPlayFabError(loginSteamError);
            });
        }

        private static void AttemptCustomIDLogin(string customID, Action backupMethod)
        {
            LoginWithCustomIDRequest customRequest = new LoginWithCustomIDRequest()
            {
                CustomId = customID,
                TitleId = TitleID,
                CreateAccount = false
            };

            // CreateAccount is false, so an unknown id fails, and any login error hands control to
            // backupMethod.
            PlayFabClientAPI.LoginWithCustomID(customRequest, loginResult =>
            {
                LinkSteamAccountRequest linkSteamRequest = new LinkSteamAccountRequest()
                {
                    SteamTicket = steamTicket,
                    ForceLink = false
                };

                // ForceLink is false, so a Steam account already tied to another player is
                // reported as an error instead of being moved.
                PlayFabClientAPI.LinkSteamAccount(linkSteamRequest, linkSteamResult =>
                {
                    LoggedIn(loginResult.PlayFabId);
                }, linkSteamError =>
                {
                    if (linkSteamError.Error == PlayFabErrorCode.AccountAlreadyLinked || linkSteamError.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
                    {
                        // This machine id has already been linked to a different PlayFab account.  Assume that we want to reassign the machine id to this currently signed-in player.
                        ForceSteamLoginAndLink();
                    }
                    else
                    {
                        UnhandledPlayFabError(linkSteamError);
                    }

                });
            }, loginError =>
            {
                backupMethod.Invoke();
            });
        }

        private static void UpdateLogin()
        {
            // Starts at most one login chain at a time, and only after the ticket exists.
            if (!loggingIn && !loggedIn && steamTicket != null)
            {
                loggingIn = true;

                string customGUID = PlayerPrefs.GetString("Custom Device GUID", Guid.NewGuid().ToString());
                PlayerPrefs.SetString("Custom Device GUID", customGUID);
                string machineUID = $"{SystemInfo.deviceUniqueIdentifier}-{Environment.UserName.GetHashCode()}";

                // Fallback order is the device-based id, then the saved GUID, then the Steam
                // login.
                AttemptCustomIDLogin(machineUID, () =>
                {
                    AttemptCustomIDLogin(customGUID, () =>
                    {
                        ForceSteamLoginAndLink();
                    });
                });
            }
        }

        private void Awake()
        {
            instance = this;
        }

        public static string GetDisplayName()
        {
            return displayName;
        }
    }
}
