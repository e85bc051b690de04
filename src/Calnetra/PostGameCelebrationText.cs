/*
 * Collects candidate celebration messages during a game and shows the one with the highest
 * priority on a text label. Each message is stored in a sorted list under a key built from its
 * TextType's position in priorityOrder times 100, so the smallest key wins when a string is
 * picked. At the GameStart event the list is cleared, a random generic line is added, and
 * baselines are captured for world rank, friend position and account level. After that, Update,
 * the world-level event and the stat change handlers add messages as those values improve. The top
 * message is shown on entering PostGame, or at once when world rank rises.
 */
using Aurora;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Calnetra
{
    public class PostGameCelebrationText : MonoBehaviour
    {

        public enum TextType
        {
            NewHighScoreAndBeatAFriend,
            MovedUpWorldRankTier,
            NewHighScore,
            MovedUpAccountLevel,
            NewRecordStat,
            RandomGeneric,
        }

        [SerializeField] private TextMeshProUGUI text = null;
        /// <summary>
        /// A type's index here sets its key as index * 100, and SortedList orders keys ascending,
        /// so earlier entries win; e.g. NewHighScore at index 2 gets key 200 and beats anything at
        /// index 3 or later.
        /// </summary>
        [SerializeField] private List<TextType> priorityOrder = new List<TextType>();
        /// <summary>
        /// A stat's index here is added to the NewRecordStat key, so several record messages can
        /// coexist and earlier stats rank higher; stats not listed never produce a message.
        /// </summary>
        [SerializeField] private List<TrackedStat> recordStatPriorityOrder = null;
        [SerializeField] private string[] genericPositiveStrings = null;

        [SerializeField] private StatDisplayDataManifest statDisplayData = null;

        /// <summary>
        /// Holds at most one message per key, because every writer removes an existing key before
        /// adding and SortedList.Add throws on a duplicate.
        /// </summary>
        SortedList<int, string> potentialOptions = new SortedList<int, string>();

        int startingAccountLevel;
        /// <summary>
        /// -1 means no world-rank baseline has been taken yet.
        /// </summary>
        int startingWorldRank = -1;
        /// <summary>
        /// -1 means no baseline, or the player was not found in the friend scores; Update does
        /// nothing while it stays -1.
        /// </summary>
        int startingFriendPosition = -1;

        /// <summary>
        /// Removes the stat handlers that Awake added, as the stats outlive this component.
        /// </summary>
        Action removeStatHandlers;

        void Awake()
        {
            EventRecorder.Instance.OnEventRecorded += Instance_OnEventRecorded;
            GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;

            WorldLevelController.OnUpdated += WorldLevelController_OnUpdated;

            // The foreach variable is fresh on each iteration, so every lambda captures its own
            // stat.
            foreach (TrackedStat stat in Enum.GetValues(typeof(TrackedStat)))
            {
                // Stat values from 3000 to 3999 are treated as record stats.
                if ((int)stat >= 3000 && (int)stat <= 3999)
                {
                    Action<TrackedValue<int>.ChangeInfo> changed = (x) => RecordStatWasChanged(stat, x);
                    PlayFabStatManager.GetStat(stat).OnChanged += changed;
                    removeStatHandlers += () => PlayFabStatManager.GetStat(stat).OnChanged -= changed;
                }
                else
                {
                    if (stat == TrackedStat.Highscore)
                    {
                        Action<TrackedValue<int>.ChangeInfo> changed = (x) => NewHighScore();
                        PlayFabStatManager.GetStat(stat).OnChanged += changed;
                        removeStatHandlers += () => PlayFabStatManager.GetStat(stat).OnChanged -= changed;
                    }
                }
            }
        }

        void OnDestroy()
        {
            EventRecorder.Instance.OnEventRecorded -= Instance_OnEventRecorded;
            GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
            WorldLevelController.OnUpdated -= WorldLevelController_OnUpdated;
            removeStatHandlers?.Invoke();
        }

        void Update()
        {
            if (!PlayFabManager.IsLoggedIn)
            {
                return;
            }

            if (startingFriendPosition == -1)
            {
                return;
            }

            // Gives the player's current index in the friend scores, or -1 if the player is not
            // listed.
            int newFriendPosition = Scoreboard.FriendScores.IndexOf(Scoreboard.FriendScores.FirstOrDefault(x => x.PlayFabId == PlayFabManager.PlayFabID));

            if (newFriendPosition == -1)
            {
                return;
            }

            // A smaller index is a higher place; e.g. moving from index 3 to 1 counts as beating a
            // friend. The baseline moves with it, so the message is rewritten only on further
            // gains.
            if (startingFriendPosition > newFriendPosition)
            {
                startingFriendPosition = newFriendPosition;

                int ID = priorityOrder.IndexOf(TextType.NewHighScoreAndBeatAFriend) * 100;

                if (potentialOptions.ContainsKey(ID))
                {
                    potentialOptions.Remove(ID);
                }

                potentialOptions.Add(ID, "You got a new high score, and beat a friend's high score too!");
            }

            // The baseline is raised here too, so each level gained rewrites the message once
            // instead of every frame.
            if (startingAccountLevel < AccountLevelController.CurrentLevel)
            {
                startingAccountLevel = AccountLevelController.CurrentLevel;

                int ID = priorityOrder.IndexOf(TextType.MovedUpAccountLevel) * 100;

                if (potentialOptions.ContainsKey(ID))
                {
                    potentialOptions.Remove(ID);
                }

                potentialOptions.Add(ID, "Account Level Increased!");
            }
        }

        private void WorldLevelController_OnUpdated()
        {
            // The first notification only sets the baseline, so it never counts as a rank
            // increase.
            if (startingWorldRank == -1)
            {
                startingWorldRank = WorldLevelController.CurrentRankData.Level;
            }

            if (startingWorldRank < WorldLevelController.CurrentRankData.Level)
            {
                int ID = priorityOrder.IndexOf(TextType.MovedUpWorldRankTier) * 100;

                if (potentialOptions.ContainsKey(ID))
                {
                    potentialOptions.Remove(ID);
                }

                potentialOptions.Add(ID, "World Rank Increased!");
                // Shown at once instead of waiting for PostGame.
                SelectNewString();
            }
        }

        private void SelectNewString()
        {
            // Values[0] is the entry with the smallest key. After a GameStart the generic entry
            // means the list is not empty.
            text.text = potentialOptions.Values[0];
        }

        private void NewHighScore()
        {
            int ID = priorityOrder.IndexOf(TextType.NewHighScore) * 100;

            if (potentialOptions.ContainsKey(ID))
            {
                potentialOptions.Remove(ID);
            }

            // "N0" adds group separators with no decimals; e.g. 1234567 becomes "1,234,567" in an
            // English culture.
            potentialOptions.Add(ID, "New High Score!" + Environment.NewLine + PlayFabStatManager.GetStatValue(TrackedStat.Highscore).ToString("N0"));
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState obj)
        {
            if (GameManager.CurrentGameState == GameManager.GameState.PostGame)
            {
                SelectNewString();
            }
        }

        void RecordStatWasChanged(TrackedStat stat, TrackedValue<int>.ChangeInfo changeInfo)
        {
            // If NewRecordStat is absent from priorityOrder, IndexOf gives -1, so ID is -100 and
            // the record is skipped.
            int ID = priorityOrder.IndexOf(TextType.NewRecordStat) * 100;

            if (ID < 0)
            {
                return;
            }

            int statIndex = recordStatPriorityOrder.IndexOf(stat);

            if (statIndex == -1)
            {
                return;
            }

            // E.g. NewRecordStat at index 4 and the stat at index 2 give key 402. Keys stay inside
            // this type's block while fewer than 100 stats are listed.
            int finalID = statIndex + ID;

            if (potentialOptions.ContainsKey(finalID))
            {
                potentialOptions.Remove(finalID);
            }

            StatDisplayData displayData = statDisplayData.GetStatDisplayData(stat);

            string newValue = changeInfo.NewState.ToString("N0");

            if(displayData.AsTime)
            {
                // The stat value is read as milliseconds.
                TimeSpan timePassed = new TimeSpan(0, 0, 0, 0, changeInfo.NewState);

                if (timePassed.TotalHours >= 1)
                {
                    // TotalHours is used because Hours wraps at 24; e.g. 3,725,000 ms gives "1h 2m
                    // 5s".
                    newValue = string.Format("{0}h {1}m {2}s", (int)timePassed.TotalHours, timePassed.Minutes, timePassed.Seconds);
                }
                else if (timePassed.Minutes > 0)
                {
                    newValue = string.Format("{0}m {1}s", timePassed.Minutes, timePassed.Seconds);
                }
                else
                {
                    // Under a minute only whole seconds show; e.g. 45,900 ms gives "45s".
                    newValue = string.Format("{0}s", timePassed.Seconds);
                }
            }

            potentialOptions.Add(finalID, string.Format("New Record!{0}{1}:{2}{3}",Environment.NewLine, displayData.DescriptiveName, Environment.NewLine, newValue));
        }

        private void Instance_OnEventRecorded(RecordedEvent newEvent)
        {
            if (newEvent.EventType == RecordedEvent.EventFlags.GameStart)
            {
                // Drops last game's messages so only this game's achievements compete.
                potentialOptions.Clear();
                // Integer Random.Range excludes the upper bound, so any index of the array can be
                // picked.
                potentialOptions.Add(priorityOrder.IndexOf(TextType.RandomGeneric) * 100, genericPositiveStrings[UnityEngine.Random.Range(0, genericPositiveStrings.Length)]);

                // Refreshed only once the world-level event has set a first baseline.
                if (startingWorldRank != -1)
                {
                    startingWorldRank = WorldLevelController.CurrentRankData.Level;
                }

                startingFriendPosition = Scoreboard.FriendScores.IndexOf(Scoreboard.FriendScores.FirstOrDefault(x => x.PlayFabId == PlayFabManager.PlayFabID));

                startingAccountLevel = AccountLevelController.CurrentLevel;
            }
        }

        private void OnValidate()
        {
        }
    }
}
