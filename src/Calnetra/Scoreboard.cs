/*
 * Keeps one static list of friend scores, shared by every Scoreboard, and rebuilds it from a
 * single leaderboard request. A new request is sent only when none is in flight and the player is
 * logged in. A successful reply replaces the list and raises OnFriendScoresUpdated. Each enabled
 * component listens to that event and redraws its own rows and messages. A component asks for new
 * scores each time it is enabled, then draws at once from whatever the list already holds.
 */
namespace Calnetra
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using PlayFab;
    using PlayFab.ClientModels;
    using UnityEngine;

    /// <summary>
    /// The friend scoreboard: the player and those Steam friends who have an account, by Highscore,
    /// best first. The scores are fetched when the friends are known, when a game ends (right after
    /// its stats are pushed) and when a scoreboard is shown; the component shows them as rows, with
    /// the message for the current mode.
    /// </summary>
    public class Scoreboard : MonoBehaviour
    {
        /// <summary>
        /// Refresh tests these in the order written, and the first match wins; each
        /// ScoreboardMessage is active only while its ActiveMode equals that mode.
        /// </summary>
        public enum Mode
        {
            Offline,
            Loading,
            NoFriends,
            Scores
        }

        /// <summary>
        /// The list is cleared and refilled in place rather than replaced, so the FriendScores view
        /// over it stays valid.
        /// </summary>
        private static readonly List<PlayerLeaderboardEntry> friendScores = new List<PlayerLeaderboardEntry>();
        public static ReadOnlyCollection<PlayerLeaderboardEntry> FriendScores { get; } = friendScores.AsReadOnly();
        public static event Action OnFriendScoresUpdated;

        /// <summary>
        /// While this is true, further calls to RefreshFriendScores return at once and are not
        /// queued.
        /// </summary>
        private static bool requesting;
        /// <summary>
        /// Once any fetch has succeeded, this stays true; it is what separates Loading from
        /// NoFriends.
        /// </summary>
        private static bool retrieved;

        [RuntimeInitializeOnLoadMethod]
        private static void Initialise()
        {
            PlayFabFriendsManager.OnFriendsRetrived += RefreshFriendScores;
            GameManager.OnGameStateChanged += oldState =>
            {
                if (GameManager.CurrentGameState == GameManager.GameState.EndGame && PlayFabFriendsManager.FriendsRetrived)
                    RefreshFriendScores();
            };
            // Covers friends that were already known before this ran, whose OnFriendsRetrived
            // event has therefore been missed.
            if (PlayFabFriendsManager.FriendsRetrived)
                RefreshFriendScores();
        }

        private static void RefreshFriendScores()
        {
            if (requesting || !PlayFabManager.IsLoggedIn)
                return;
            requesting = true;
            // The leaderboard around the player, at the service's largest page, filtered to the
            // player and the friends.
            var request = new GetLeaderboardAroundPlayerRequest() { StatisticName = TrackedStat.Highscore.ToString(), MaxResultsCount = 100 };
            PlayFabClientAPI.GetLeaderboardAroundPlayer(request, result =>
            {
                // Reset in both callbacks, so a failed request does not block later ones.
                requesting = false;
                friendScores.Clear();
                // Only entries within the 100 returned around the player can appear. Their order
                // and Position values are kept as the leaderboard gives them, best first.
                friendScores.AddRange(result.Leaderboard.Where(entry => entry.PlayFabId == PlayFabManager.PlayFabID
                    || PlayFabFriendsManager.FriendPlayfabIDs.Any(friend => friend.PlayFabId == entry.PlayFabId)));
                retrieved = true;
                OnFriendScoresUpdated?.Invoke();
            }, error =>
            {
                requesting = false;
                // On error the previous scores, retrieved and the event are all left untouched.
                PlayFabManager.UnhandledPlayFabError(error);
            });
        }

        [SerializeField]
        private ScoreboardEntry entryTemplate;
        [SerializeField]
        private List<ScoreboardMessage> messages;

        private readonly List<ScoreboardEntry> entries = new List<ScoreboardEntry>();

        private void OnEnable()
        {
            OnFriendScoresUpdated += Refresh;
            if (PlayFabFriendsManager.FriendsRetrived)
                RefreshFriendScores();
            Refresh();
        }

        private void OnDisable()
        {
            OnFriendScoresUpdated -= Refresh;
        }

        private void Refresh()
        {
            // For example, logged in with scores retrieved but only the player's own entry in the
            // list, Count is 1, so the mode is NoFriends.
            Mode mode = !PlayFabManager.IsLoggedIn ? Mode.Offline
                : !retrieved ? Mode.Loading
                : friendScores.Count <= 1 ? Mode.NoFriends
                : Mode.Scores;
            foreach (var message in messages)
                message.gameObject.SetActive(message.ActiveMode == mode);

            // Rows are only ever added, never destroyed; the later loop hides rows beyond the
            // current count.
            while (entries.Count < friendScores.Count)
                entries.Add(Instantiate(entryTemplate, entryTemplate.transform.parent));
            for (int i = 0; i < entries.Count; i++)
            {
                bool shown = i < friendScores.Count;
                entries[i].gameObject.SetActive(shown);
                if (!shown)
                    continue;
                var score = friendScores[i];
                var style = score.PlayFabId == PlayFabManager.PlayFabID ? ScoreboardEntry.Style.Self : ScoreboardEntry.Style.Other;
                // i is the row index, while Position is the global rank, so the two differ.
                // Friends at positions 3 and 40 get rows 0 and 1.
                entries[i].SetValues(i, score.Position, score.DisplayName, score.StatValue, style);
            }
        }
    }
}
