/*
 * Tracks long-term challenges across sessions, keeping a completion flag and a capped progress
 * count per challenge in static dictionaries keyed by API name. Saved values are fetched from
 * PlayFab user data once logged in, merged so that a completed flag stays completed, and written
 * back; until that fetch succeeds no challenge is judged. After that, recorded events, the Ingame
 * to EndGame change and friend score updates each re-check every challenge, which can grant the
 * score reward, set the Steam achievement and raise OnChallengeComplete. Pushing data also mirrors
 * progress into Steam stats.
 */
using System;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System.Linq;

namespace Calnetra
{
    public class MacroChallengeManager : MonoBehaviour
    {
        private static MacroChallengeManager instance;

        /// <summary>
        /// Serialized challenge assets. Awake works on copies made with Instantiate, so lookups
        /// elsewhere must use the copies returned by GetChallenge.
        /// </summary>
        [SerializeField]
        private MacroChallenge[] challenges;

        /// <summary>
        /// ChallengeCount and GetChallenge read the scene instance, so Awake must have run first.
        /// </summary>
        public static int ChallengeCount
        {
            get
            {
                return instance.challengeInstances.Count;
            }
        }

        public static MacroChallenge GetChallenge(int index)
        {
            return instance.challengeInstances[index];
        }

        private List<MacroChallenge> challengeInstances = new List<MacroChallenge>();
        private static bool challengesRetrived = false;

        /// <summary>
        /// Keyed by ChallengeAPIName, with progress keys adding the _PROGRESS suffix. Being static,
        /// they outlive the component.
        /// </summary>
        private static Dictionary<string, bool> macroChallengeFlags = new Dictionary<string, bool>();
        private static Dictionary<string, int> macroChallengeProgress = new Dictionary<string, int>();

        public static event Action<MacroChallenge> OnChallengeComplete;

        private void Awake()
        {
            instance = this;

            for (int i = 0; i < challenges.Length; i++)
            {
                challengeInstances.Add(Instantiate(challenges[i]));
            }

            // Every copy starts with a false flag; two challenges with the same API name make Add
            // throw.
            foreach (MacroChallenge macroChallenge in challengeInstances)
            {
                macroChallengeFlags.Add(macroChallenge.ChallengeAPIName, false);
            }

            // Fetching immediately covers a login that finished before this Awake, and the
            // subscription covers a later one; Steam stats are handled the same way.
            if (PlayFabManager.IsLoggedIn)
            {
                GetUserData();
            }
            PlayFabManager.OnLoggedIn += GetUserData;

            if (SteamManager.Initialized)
            {
                GetSteamData();
            }
            SteamManager.OnInitialised += GetSteamData;

            GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;

            EventRecorder.Instance.OnEventRecorded += Instance_OnEventRecorded;

            // The friend scores come back after the round has ended; they are judged when they do.
            Scoreboard.OnFriendScoresUpdated += CheckChallenges;
        }

        private void Instance_OnEventRecorded(RecordedEvent obj)
        {
            CheckChallenges();
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState oldState)
        {
            // Only the Ingame to EndGame change counts, and only once saved data has arrived; the
            // results are then pushed.
            if (oldState == GameManager.GameState.Ingame && GameManager.CurrentGameState == GameManager.GameState.EndGame && challengesRetrived)
            {
                CheckChallenges();
                PushUserData();
            }
        }

        private void OnDestroy()
        {
            PlayFabManager.OnLoggedIn -= GetUserData;
            SteamManager.OnInitialised -= GetSteamData;
            Scoreboard.OnFriendScoresUpdated -= CheckChallenges;
            GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
            EventRecorder.Instance.OnEventRecorded -= Instance_OnEventRecorded;
        }

        private void GetSteamData()
        {
            Steamworks.SteamUserStats.RequestCurrentStats();
        }

        private void GetUserData()
        {
            GetUserDataRequest request = new GetUserDataRequest();
            // The flag stops Update from sending a second request while one is pending. A failed
            // request clears it, so Update retries.
            retreivingUserData = true;
            PlayFabClientAPI.GetUserData(request, UserDataRetreived, error => { retreivingUserData = false; PlayFabManager.UnhandledPlayFabError(error); });
        }

        private void UserDataRetreived(GetUserDataResult results)
        {
            retreivingUserData = false;
            challengesRetrived = true;

            foreach (MacroChallenge macroChallenge in challengeInstances)
            {
                if (results.Data.ContainsKey(macroChallenge.ChallengeAPIName))
                {
                    if (macroChallengeFlags.ContainsKey(macroChallenge.ChallengeAPIName))
                    {
                        // Merged with OR, so a challenge already completed locally stays completed
                        // whatever the server holds. The value is compared to bool.TrueString,
                        // which matches the bool.ToString text written by PushUserData.
                        macroChallengeFlags[macroChallenge.ChallengeAPIName] |= results.Data[macroChallenge.ChallengeAPIName].Value == bool.TrueString;
                    }
                    else
                    {
                        macroChallengeFlags.Add(macroChallenge.ChallengeAPIName, results.Data[macroChallenge.ChallengeAPIName].Value == bool.TrueString);
                    }
                }

                string progressAPIName = macroChallenge.ChallengeAPIName + "_PROGRESS";
                if (results.Data.ContainsKey(progressAPIName))
                {
                    // int.Parse throws on a stored progress value that is not numeric.
                    int value = int.Parse(results.Data[progressAPIName].Value);

                    if (macroChallengeProgress.ContainsKey(progressAPIName))
                    {
                        macroChallengeProgress[progressAPIName] = value;
                    }
                    else
                    {
                        macroChallengeProgress.Add(progressAPIName, value);
                    }

                    // A completed challenge's progress is forced to its maximum, whatever was
                    // stored.
                    if (macroChallengeFlags[macroChallenge.ChallengeAPIName])
                    {
                        macroChallengeProgress[progressAPIName] = macroChallenge.MaximumProgress();
                    }
                }
            }

            // Pushes straight back so the merged values reach the server.
            PushUserData();
        }

        /// <summary>
        /// Matches with ==, so the argument must be one of the copies from GetChallenge; anything
        /// else returns false. A stored true flag wins over the live check.
        /// </summary>
        public static bool IsChallengeComplete(MacroChallenge targetChallenge)
        {
            int index = 0;
            foreach (MacroChallenge challenge in instance.challengeInstances)
            {
                if (targetChallenge == challenge)
                {
                    if (macroChallengeFlags[challenge.ChallengeAPIName])
                    {
                        return true;
                    }
                    return challenge.CheckCompletion();
                }

                index++;
            }
            return false;
        }

        private static void CheckChallenge(int index, MacroChallenge challenge)
        {
            if (!challengesRetrived)
            {
                return;
            }

            // Completed challenges set the Steam achievement again on every check.
            if (macroChallengeFlags.ContainsKey(challenge.ChallengeAPIName) && macroChallengeFlags[challenge.ChallengeAPIName])
            {
                Steamworks.SteamUserStats.SetAchievement(challenge.ChallengeAPIName);
                Steamworks.SteamUserStats.StoreStats();
            }

            string progressAPIName = challenge.ChallengeAPIName + "_PROGRESS";
            if (macroChallengeProgress.ContainsKey(progressAPIName))
            {
                // Progress never drops and never passes the maximum: stored 3, live 5 and maximum
                // 4 give min(4, max(3, 5)) = 4.
                macroChallengeProgress[progressAPIName] = Mathf.Min(challenge.MaximumProgress(), Mathf.Max(macroChallengeProgress[progressAPIName], challenge.CheckProgress()));
            }
            else
            {
                macroChallengeProgress.Add(progressAPIName, Mathf.Min(challenge.MaximumProgress(), challenge.CheckProgress()));
            }

            // Completed challenges stop here, so the reward and the event fire once per challenge.
            if (macroChallengeFlags[challenge.ChallengeAPIName])
            {
                return;
            }

            if (challenge.CheckCompletion())
            {
                // On the first successful completion, the reward, flag, achievement, event and
                // push happen in this order.
                PlayFabStatManager.IncrementStat(TrackedStat.TotalScore, challenge.AccountScoreReward);
                if (macroChallengeFlags.ContainsKey(challenge.ChallengeAPIName))
                {
                    macroChallengeFlags[challenge.ChallengeAPIName] = true;
                }
                else
                {
                    macroChallengeFlags.Add(challenge.ChallengeAPIName, true);
                }
                Steamworks.SteamUserStats.SetAchievement(challenge.ChallengeAPIName);
                Steamworks.SteamUserStats.StoreStats();
                if (OnChallengeComplete != null)
                {
                    OnChallengeComplete(challenge);
                }

                PushUserData();
            }
        }

        private void CheckChallenges()
        {
            if (challengesRetrived)
            {
                int index = 0;
                foreach (MacroChallenge challenge in challengeInstances)
                {
                    CheckChallenge(index++, challenge);
                }
            }
        }

        private static void PushUserData()
        {
            // i only advances inside the inner loop, so each outer pass sends one request for the
            // next batch of challenges.
            for (int i = 0; i < instance.challengeInstances.Count;)
            {
                //Maximum 10 entries per request
                UpdateUserDataRequest setRequest = new UpdateUserDataRequest();
                setRequest.Data = new Dictionary<string, string>();

                // j counts request entries; a progress entry uses a second slot, so a challenge
                // with one waits for the next batch when a single slot is left, and a batch holds
                // at most 10 values.
                for (int j = 0; j < 10 && i < instance.challengeInstances.Count && (j < 9 || !instance.challengeInstances[i].ReportsProgress()); j++, i++)
                {
                    // With 12 challenges that all report progress, each takes two slots, so the
                    // first request holds 5 challenges (j at 0, 2, 4, 6, 8) and the rest go in
                    // later requests. The flag is written as True or False.
                    setRequest.Data.Add(instance.challengeInstances[i].ChallengeAPIName, macroChallengeFlags[instance.challengeInstances[i].ChallengeAPIName].ToString());
                    if (instance.challengeInstances[i].ReportsProgress())
                    {
                        string progressAPIName = String.Format("{0}_PROGRESS", instance.challengeInstances[i].ChallengeAPIName);
                        if (macroChallengeProgress.ContainsKey(progressAPIName))
                        {
                            setRequest.Data.Add(progressAPIName, macroChallengeProgress[progressAPIName].ToString());
                        }
                        else
                        {
                            // A challenge that has never been checked is saved with progress 0.
                            setRequest.Data.Add(progressAPIName, 0.ToString());
                        }

                        int currentValue = 0;
                        Steamworks.SteamUserStats.GetStat(progressAPIName, out currentValue);

                        // The Steam stat takes the larger of the live CheckProgress value and
                        // Steam's current value, capped at the maximum, so it never goes down; it
                        // does not use the stored dictionary value.
                        int toSet = Math.Min(instance.challengeInstances[i].MaximumProgress(),
                            Math.Max(instance.challengeInstances[i].CheckProgress(), currentValue));


                        if (!Steamworks.SteamUserStats.SetStat(progressAPIName, toSet))
                        {
                            Debug.LogError("Settings Steam stat \"" + progressAPIName + "\" failed, perhaps stat is not defined in Steamworks?");
                        }
                        // Counts the second slot taken by the progress entry; the loop header adds
                        // the first.
                        j++;
                    }
                }

                // Has no success callback; errors go to PlayFabManager's handler.
                PlayFabClientAPI.UpdateUserData(setRequest, null, PlayFabManager.UnhandledPlayFabError);
            }
        }

        private static bool retreivingUserData = false;

        /// <summary>
        /// Retries the fetch on each frame while logged in until data arrives; the pending flag
        /// prevents overlapping requests.
        /// </summary>
        private void Update()
        {
            if (!retreivingUserData && !challengesRetrived)
            {
                if (PlayFabManager.IsLoggedIn)
                {
                    GetUserData();
                }
            }
        }
    }
}
