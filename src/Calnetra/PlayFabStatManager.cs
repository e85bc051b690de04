/*
 * Keeps an integer value for every TrackedStat in one dictionary, loaded from PlayerPrefs before
 * the first scene and then merged with PlayFab once logged in. Enum values are split by numeric
 * range: 0–1999 are PlayFab player statistics, 2000–3999 and 4000–4799 are user-data keys, plus
 * twenty numbered slots each for AverageScoreHistorical and AverageScoreHistoricalTimeStamp stored
 * under names such as "AverageScoreHistorical3". Pull methods write each server value into the
 * dictionary and PlayerPrefs, mostly keeping the larger of local and server. PushStats sends
 * everything back when the game enters EndGame. Callers change values through IncrementStat,
 * TrySetMaxStat and SetStat, which persist to PlayerPrefs and raise OnStatsUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Aurora;

namespace Calnetra {
    public static class PlayFabStatManager {
        /// <summary>
        /// Every enum value and every historical slot is added at startup, so lookups by
        /// TrackedStat find an entry for those keys.
        /// </summary>
        static Dictionary<TrackedStat, TrackedValue<int>> statValues = new Dictionary<TrackedStat, TrackedValue<int>>();
        public static event Action OnStatsUpdated;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Initialise() {
            // Local values are loaded first so stats are usable offline and the pull merges
            // against them.
            ReadStatsFromPlayerPrefs();
            if (PlayFabManager.IsLoggedIn) {
                PullStats();
            } else {
                PlayFabManager.OnLoggedIn += PullStats;
            }
            GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;

            if (OnStatsUpdated!=null) OnStatsUpdated();
        }

        #region Update Stats
        
        static void GameManager_OnGameStateChanged(GameManager.GameState oldState) {
            // The new state is read from GameManager, since the handler is only given the old one.
            if (GameManager.CurrentGameState == GameManager.GameState.EndGame) {
                PushStats();
            }
        }

        static void ReadStatsFromPlayerPrefs() {
            TrackedStat[] targetEnums = (TrackedStat[])Enum.GetValues(typeof(TrackedStat));
            foreach (TrackedStat currentStat in targetEnums) {
                // The two historical bases are skipped here because the loop below adds them as
                // slot 0; adding them twice would make Dictionary.Add throw.
                if (currentStat!= TrackedStat.AverageScoreHistorical && currentStat!= TrackedStat.AverageScoreHistoricalTimeStamp) {
                    statValues.Add(currentStat, new TrackedValue<int>(PlayerPrefs.GetInt(currentStat.ToString(), 0)));
                }

            }
            for (int i = 0; i<20; ++i) {
                // Slot i is the enum value i steps past the base, e.g. AverageScoreHistorical + 3,
                // read from the key "AverageScoreHistorical3".
                statValues.Add(TrackedStat.AverageScoreHistorical + i, new TrackedValue<int>(PlayerPrefs.GetInt(TrackedStat.AverageScoreHistorical.ToString() + i.ToString(), 0)));
                statValues.Add(TrackedStat.AverageScoreHistoricalTimeStamp + i, new TrackedValue<int>(PlayerPrefs.GetInt(TrackedStat.AverageScoreHistoricalTimeStamp.ToString()+i.ToString(), 0)));
            }
        }
        static TrackedStat[] GetLeaderboardEnums() {
            TrackedStat[] targetEnums = (TrackedStat[])Enum.GetValues(typeof(TrackedStat));
            targetEnums = targetEnums.Where(x => (int)x >= 0 && (int)x <= 1999).ToArray();
            return targetEnums;
        }
        static TrackedStat[] GetPlayerDataEnums() {
            TrackedStat[] targetEnums = (TrackedStat[])Enum.GetValues(typeof(TrackedStat));
            targetEnums = targetEnums.Where(x => (int)x >= 2000 && (int)x <= 3999).ToArray();
            return targetEnums;
        }

        static List<TrackedStat> GetPlayerValueEnums() {
            List<TrackedStat> targetEnums = ((TrackedStat[])Enum.GetValues(typeof(TrackedStat))).Where(x => (int)x >= 4000 && (int)x <= 4799).ToList();
            // The historical slots are appended in the same order as in GetPlayerValueEnumNames,
            // so the two lists line up index by index.
            for (int i = 0; i<20; ++i) {
                targetEnums.Add(TrackedStat.AverageScoreHistorical + i);
                targetEnums.Add(TrackedStat.AverageScoreHistoricalTimeStamp + i);
            }
            return targetEnums;
        }
        static List<string> GetPlayerValueEnumNames() {
            List<string> targetEnums =  ((TrackedStat[])Enum.GetValues(typeof(TrackedStat))).Where(x => (int)x >= 4000 && (int)x <= 4799).Select(x=>x.ToString()).ToList();
            for (int i = 0; i<20; ++i) {
                targetEnums.Add(TrackedStat.AverageScoreHistorical.ToString()+i.ToString());
                targetEnums.Add(TrackedStat.AverageScoreHistoricalTimeStamp.ToString()+i.ToString());
            }
            return targetEnums;
        }

        /// <summary>
        /// The PlayerPrefs key a stat is read from: its name, or for a historical slot the name
        /// GetPlayerValueEnumNames gives it.
        /// </summary>
        static string GetPrefsKey(TrackedStat stat) {
            // Uses the index in one list to pick the name from the other. Example:
            // AverageScoreHistoricalTimeStamp + 5 is found in the value list and maps to
            // "AverageScoreHistoricalTimeStamp5"; a stat not in that list falls back to its enum
            // name.
            int index = GetPlayerValueEnums().IndexOf(stat);
            return index >= 0 ? GetPlayerValueEnumNames()[index] : stat.ToString();
        }

        static void PullLeaderboardStats() {
            List<string> targetStrings = new List<string>();
            TrackedStat[] targetEnums = GetLeaderboardEnums();
            foreach (TrackedStat currentStat in targetEnums) {
                targetStrings.Add(currentStat.ToString());
            }

            var request = new GetPlayerStatisticsRequest {
                StatisticNames = targetStrings
            };

            PlayFabClientAPI.GetPlayerStatistics(request, (result) => {
                bool retrievedHighscore = false;
                foreach(StatisticValue currentStat in result.Statistics) {
                    // Any name the server returns that is not a TrackedStat aborts the whole
                    // callback with an exception.
                    if (!TrackedStat.TryParse(currentStat.StatisticName, out TrackedStat newStat)) {
                        throw new Exception("StatisticName isn't a TrackedStat enum value!");
                    }
                    if (statValues.ContainsKey(newStat)) {
                        //The highscore is taken from the server as it is, other stats keep the larger value.
                        if (newStat == TrackedStat.Highscore) {
                            retrievedHighscore = true;//a certain highscore stat was sucessfully found!
                            statValues[newStat].Value = currentStat.Value;
                        } else {
                            // Keeping the larger value means neither a stale server copy nor stale
                            // local prefs can lower a stat.
                            statValues[newStat].Value = Mathf.Max(statValues[newStat].Value, currentStat.Value);
                        }
                    } else {
                        statValues.Add(newStat, new TrackedValue<int>(currentStat.Value));
                    }
                    // The statistic name equals the enum name here, so this is the same key
                    // ReadStatsFromPlayerPrefs reads.
                    PlayerPrefs.SetInt(currentStat.StatisticName, statValues[newStat].Value);
                }
                if (OnStatsUpdated!=null) OnStatsUpdated();

                // Runs after OnStatsUpdated, and SetStat raises the event again with the zeroed
                // highscore.
                if (!retrievedHighscore) {
                    //no highscore retrieved... so reset it, saved and told as any change
                    SetStat(TrackedStat.Highscore, 0);
                }
            }, PlayFabManager.UnhandledPlayFabError);
        }

        static void PullPlayerDataStats() {
            List<string> targetStrings = new List<string>();
            TrackedStat[] targetEnums = GetPlayerDataEnums();
            foreach (TrackedStat currentStat in targetEnums) {
                targetStrings.Add(currentStat.ToString());
            }

            var request = new GetUserDataRequest {
                Keys = targetStrings
            };

            PlayFabClientAPI.GetUserData(request, (result) => {
                foreach (KeyValuePair<string, UserDataRecord> currentRecord in result.Data) {
                    if (!TrackedStat.TryParse(currentRecord.Key, out TrackedStat newStat)) {
                        throw new Exception("StatisticName isn't a TrackedStat enum value!");
                    }
                    if (!int.TryParse(currentRecord.Value.Value, out int newValue)) {
                        throw new Exception("UserData isn't formatted as integer!");
                    }

                    if (statValues.ContainsKey(newStat)) {
                        // User-data values arrive as strings and are merged by taking the larger
                        // of local and server.
                        statValues[newStat].Value = Mathf.Max(statValues[newStat].Value, newValue);
                    } else {
                        statValues.Add(newStat, new TrackedValue<int>(newValue));
                    }
                    PlayerPrefs.SetInt(currentRecord.Key, statValues[newStat].Value);
                }
                if (OnStatsUpdated!=null) OnStatsUpdated();
            }, PlayFabManager.UnhandledPlayFabError);
        }

        static void PullPlayerValueStats() {
            var request = new GetUserDataRequest {
                Keys = GetPlayerValueEnumNames()
            };

            PlayFabClientAPI.GetUserData(request, (result) => {
                foreach (KeyValuePair<string, UserDataRecord> currentRecord in result.Data) {
                    TrackedStat newStat;
                    string histAverageName = TrackedStat.AverageScoreHistorical.ToString();
                    string histAverageTimeStampName = TrackedStat.AverageScoreHistoricalTimeStamp.ToString();
                    //We need to handle the historical scores properly as well!
                    if (currentRecord.Key.Contains(histAverageTimeStampName)) {
                        // The slot number is whatever follows the name, e.g.
                        // "AverageScoreHistoricalTimeStamp7" gives 7 and the stat
                        // AverageScoreHistoricalTimeStamp + 7.
                        int valueNo = int.Parse(currentRecord.Key.Substring(histAverageTimeStampName.Length, currentRecord.Key.Length - histAverageTimeStampName.Length));
                        newStat = TrackedStat.AverageScoreHistoricalTimeStamp + valueNo;
                    } else if (currentRecord.Key.Contains(histAverageName)) {
                        int valueNo = int.Parse(currentRecord.Key.Substring(histAverageName.Length, currentRecord.Key.Length - histAverageName.Length));
                        newStat = TrackedStat.AverageScoreHistorical + valueNo;
                    } else if (!TrackedStat.TryParse(currentRecord.Key, out newStat)) {
                        throw new Exception("StatisticName isn't a TrackedStat enum value!");
                    }
                    if (!int.TryParse(currentRecord.Value.Value, out int newValue)) {
                        throw new Exception("UserData isn't formatted as integer!");
                    }
                    if (statValues.ContainsKey(newStat)) {
                        // Unlike the other pulls, these values are overwritten by the server
                        // rather than max-merged.
                        statValues[newStat].Value = newValue;
                    } else {
                        statValues.Add(newStat, new TrackedValue<int>(newValue));
                    }
                    // The server key is already the PlayerPrefs name, including the slot suffix
                    // for historical entries.
                    PlayerPrefs.SetInt(currentRecord.Key, statValues[newStat].Value);
                }
                if (OnStatsUpdated!=null) OnStatsUpdated();
            }, PlayFabManager.UnhandledPlayFabError);
        }
        #endregion

        #region Push Stats
        static void PushLeaderboardStats() {
            var statList = new List<StatisticUpdate>();
            TrackedStat[] targetEnums = GetLeaderboardEnums();
            foreach (TrackedStat currentStat in targetEnums) {
                statList.Add(new StatisticUpdate {
                    StatisticName = currentStat.ToString(),
                    Value = statValues[currentStat].Value,
                    Version = PlayFabManager.GameVersion
                });
            }
            var request = new UpdatePlayerStatisticsRequest {
                Statistics = statList
            };

            PlayFabClientAPI.UpdatePlayerStatistics(request, null, PlayFabManager.UnhandledPlayFabError);
        }

        static void PushPlayerDataStats() {
            TrackedStat[] targetEnums = GetPlayerDataEnums();
            // Data is sent in chunks of at most ten keys per request; for example 23 keys go out
            // as requests of 10, 10 and 3.
            for (int i = 0; i < targetEnums.Length; i += 10) {
                Dictionary<string, string> currentData = new Dictionary<string, string>();
                for (int j = i; j < i + 10 && j < targetEnums.Length; ++j) {
                    currentData.Add(targetEnums[j].ToString(), statValues[targetEnums[j]].Value.ToString());
                }

                var request = new UpdateUserDataRequest {
                    Data = currentData
                };

                PlayFabClientAPI.UpdateUserData(request, null, PlayFabManager.UnhandledPlayFabError);
            }
        }

        static void PushPlayerValueStats() {
            List<TrackedStat> targetEnums = GetPlayerValueEnums();
            List<string> nameList = GetPlayerValueEnumNames();
            for (int i = 0; i < targetEnums.Count; i+=10) {
                Dictionary<string, string> currentData = new Dictionary<string, string>();
                for (int j = i; j < i + 10 && j < targetEnums.Count; ++j) {
                    // nameList[j] and targetEnums[j] refer to the same stat because both lists are
                    // built in the same order.
                    currentData.Add(nameList[j], statValues[targetEnums[j]].Value.ToString());
                }

                var request = new UpdateUserDataRequest {
                    Data = currentData
                };

                PlayFabClientAPI.UpdateUserData(request, null, PlayFabManager.UnhandledPlayFabError);
            }
        }
        #endregion

        /// <summary>
        /// The three pulls run as independent requests, so each may raise OnStatsUpdated on its own
        /// and their callbacks can arrive in any order.
        /// </summary>
        static void PullStats() {
            PullLeaderboardStats();
            PullPlayerDataStats();
            PullPlayerValueStats();
        }

        static void PushStats() {
            PushLeaderboardStats();
            PushPlayerDataStats();
            PushPlayerValueStats();
        }

        #region Query and Write Stats
        public static int GetStatValue(TrackedStat targetStat) {
            return statValues[targetStat].Value;
        }
        public static ReadOnlyTrackedValue<int> GetStat(TrackedStat targetStat) {
            return new ReadOnlyTrackedValue<int>(statValues[targetStat]);
        }
        public static void IncrementStat(TrackedStat targetStat, int increment) {
            if (increment<0) {
                // Negative increments are rejected; SetStat is the way to lower a value.
                throw new ArgumentOutOfRangeException(string.Format("Argument \"{0}\" is less than zero!", nameof(increment)));
            }
            statValues[targetStat].Value += increment;
            PlayerPrefs.SetInt(GetPrefsKey(targetStat), statValues[targetStat].Value);
            if (OnStatsUpdated != null) OnStatsUpdated();
        }
        public static void TrySetMaxStat(TrackedStat targetStat, int value) {
            // Only raises the stat; a smaller value leaves it unchanged but still saves and raises
            // the event.
            statValues[targetStat].Value = Math.Max(value, statValues[targetStat].Value);
            PlayerPrefs.SetInt(GetPrefsKey(targetStat), statValues[targetStat].Value);
            if (OnStatsUpdated != null) OnStatsUpdated();
        }
        public static void SetStat(TrackedStat targetStat, int newValue) {
            statValues[targetStat].Value = newValue;
            PlayerPrefs.SetInt(GetPrefsKey(targetStat), statValues[targetStat].Value);
            if (OnStatsUpdated != null) OnStatsUpdated();
        }
        #endregion
    }
}
