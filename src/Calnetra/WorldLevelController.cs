using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Calnetra
{
    /// <summary>
    /// All rank state is static and shared by every instance. Each instance only pushes it to its
    /// own animator and label, and any live instance keeps StaticUpdate polling every frame.
    /// </summary>
    public class WorldLevelController : MonoBehaviour
    {
        /// <summary>
        /// Level indexes positionThresholds, and 0 also stands for no rank. Progress runs from 0 to
        /// 1 inside that tier and is always 1 in the last tier.
        /// </summary>
        public struct RankData
        {
            public int Level { get; private set; }
            public float Progress { get; private set; }
            public RankData(int level, float progress)
            {
                Level = level;
                Progress = progress;
            }
        }

        /// <summary>
        /// Raised only when the level changes; a change in progress alone raises nothing.
        /// </summary>
        public static event Action OnUpdated;

        /// <summary>
        /// Zero-based, so 0 is the top of the leaderboard.
        /// </summary>
        private static int scorePosition; 
        private static List<float> positionThresholds = new List<float>();
        private static int totalPlayers = 0;
        private static bool thresholdsReceived = false;
        private static bool scorePositionRetrived = false;
        /// <summary>
        /// Keeps at most one leaderboard request in flight.
        /// </summary>
        private static bool gettingScorePosition = false;
        private static RankData currentRankData;

        public static RankData CurrentRankData { get { return currentRankData; } }

        private static PlayFab.ClientModels.GetTitleDataResult titleData; 

        [RuntimeInitializeOnLoadMethod]
        static void Initialise()
        {
            // TRACK SCOREBOARD PLACEMENT

            // initialise PlayFab events
            PlayFabManager.OnLoggedIn += PlayFab_OnLoggedIn;
        }

        /// <summary>
        /// On the first login titleData is still null, so this GetPositionThresholds call does
        /// nothing and TitleDataRetrived repeats it. StaticUpdate sends no second request while
        /// this one is pending.
        /// </summary>
        private static void PlayFab_OnLoggedIn()
        {
            GetTitleData(); 
            GetPositionThresholds(); 
            GetScoreboardPosition(); 
            StaticUpdate(); 
        }

        public static RankData GetRankData(int scoreboardPosition, int score)
        {
            // if the score is greater than 0 we will update the total player amount
            // this alllows us to correct the total amount if we cant retrieve this
            // from Playfab data
            if (score > 0)
            {
                // A zero-based position p means at least p + 1 players. The count only ever grows
                // here and in GetPositionThresholds.
                totalPlayers = Mathf.Max(totalPlayers, 1, scoreboardPosition + 1);
            }

            // check that we have the requester prerequests
            if (titleData != null && thresholdsReceived)
            {
                scoreboardPosition = Mathf.Min(scoreboardPosition, totalPlayers);

                // The top position maps to 1 and the last to 0. With 101 players, position 10
                // gives 1 - 10/100 = 0.9.
                float percentage = 0;

                // if its the very first player then it must be 'top of the world'
                if (totalPlayers == 0)
                {
                    return new RankData(6, 1);
                }
                // in the rare case that we are the only player on the scoreboard
                // its a little complicated to calculate this becuase the formula will 
                // devide by zero, so we just return the percentage based on wether we
                // scored or not
                if (totalPlayers == 1)
                {
                    if (scoreboardPosition == 0)
                    {
                        // we are the first, therefore top of the world
                        return new RankData(6, 1);
                    }
                    else
                    {
                        // we are not there yet do you have no rank
                        return new RankData(0, 0);
                    }
                }

                // calulating the percenatge becuase we are told off scoreboard positions
                percentage = 1f - ((float)scoreboardPosition / (totalPlayers - 1));
                
                // no rank if we are not on the scoreboard
                if (percentage <= 0)
                {
                    // Reached at the last position or past it, e.g. position 100 of 101.
                    return new RankData(0, 0);
                }
                
                // step through each rank and see if
                // we fall within the range for it
                for (int i = 0; i < positionThresholds.Count; i++)
                {
                    // Thresholds must be ascending. A percentage below the first one matches no
                    // tier and falls through to no rank.
                    bool isLastTier = i == positionThresholds.Count - 1;
                    bool passedRankThreshold = false;

                    if (isLastTier)
                    {
                        // if this is the last tier of rank 
                        // then we can only pass it if we are greater then the floor
                        passedRankThreshold = percentage >= positionThresholds[i];
                    }
                    else
                    {
                        // if we are not at the last tier then we must be between the
                        // floor and roof of this rank
                        passedRankThreshold = percentage >= positionThresholds[i] && percentage < positionThresholds[i + 1];
                    }

                    // if we passed the rank requirement
                    // then we want to 
                    if (passedRankThreshold)
                    {
                        float rankPercentage = 1; 

                        // if we have not reached top of the tier then we must interpolate
                        if (!isLastTier)
                        {
                            float floor = positionThresholds[i];
                            float roof = positionThresholds[i + 1];

                            // Equal neighbouring thresholds can never pass the check above, so
                            // roof - floor is not zero here. Floor 0.8, roof 1.0 and percentage
                            // 0.9 give 0.5.
                            rankPercentage = (percentage - floor) / (roof - floor);
                        }
                        
                        // i counts only the parsed thresholds, so a skipped GlobalLevel key shifts
                        // every later tier down by one.
                        return new RankData(i, rankPercentage); 
                    }
                }
            }

            return new RankData(0, 0); 
        }

        private static void GetScoreboardPosition()
        {
            gettingScorePosition = true;

            PlayFab.ClientModels.GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest();
            // A single result around the player is the player's own entry, read back as
            // Leaderboard[0].
            request.MaxResultsCount = 1;
            request.StatisticName = "Highscore";

            // A failed request is over too, so the next update asks again.
            PlayFab.PlayFabClientAPI.GetLeaderboardAroundPlayer(request, ScorePositionRetrived, error => { gettingScorePosition = false; PlayFabManager.UnhandledPlayFabError(error); });
        }

        private static void ScorePositionRetrived(PlayFab.ClientModels.GetLeaderboardAroundPlayerResult results)
        {
            scorePosition = results.Leaderboard[0].Position;
            
            scorePositionRetrived = true;
            gettingScorePosition = false;

            StaticUpdate(); 
        }

        private static void GetTitleData()
        {
            GetTitleDataRequest request = new PlayFab.ClientModels.GetTitleDataRequest(); 

            PlayFab.PlayFabClientAPI.GetTitleData(request, TitleDataRetrived, PlayFabManager.UnhandledPlayFabError);
        }

        private static void TitleDataRetrived(GetTitleDataResult results)
        {
            titleData = results; 
            GetPositionThresholds(); 
        }

        private static void StaticUpdate()
        {
            // retrive to score if were not already retriving it
            if (PlayFabManager.IsLoggedIn && !gettingScorePosition)
            {
                // Update calls this every frame, so a new position request starts as soon as the
                // previous one returns.
                GetScoreboardPosition(); 
            }

            // track throttling data
            if (scorePositionRetrived && thresholdsReceived)
            {
                // potentially correcting our total player count to increase accuracy
                scorePosition = Mathf.Min(scorePosition, totalPlayers);

                // work out what the players current rank should be
                RankData newRankData = GetRankData(scorePosition, PlayFabStatManager.GetStatValue(TrackedStat.Highscore));

                // progress inside the same tier is kept too, without an event
                int oldLevel = currentRankData.Level;
                currentRankData = newRankData;

                // if the rank level is different to the current level
                if (oldLevel != newRankData.Level)
                {
                    // send an event with the new rank
                    // currentRankData starts at level 0, so a first result of level 0 raises
                    // nothing.
                    if (OnUpdated != null)
                    {
                        OnUpdated(); 
                    }
                }
            }
        }

        void Update()
        {
            StaticUpdate(); 

            if (scorePositionRetrived && thresholdsReceived)
            {
                // trigger animators if required
                if (targetAnimator != null && targetAnimator.isActiveAndEnabled)
                {
                    // The animator's levels are shifted by one, so tier 0 is sent as 1.
                    targetAnimator.SetInteger("Level", currentRankData.Level + 1);
                    targetAnimator.SetFloat("Progress", currentRankData.Progress);
                }

                if (percentText != null)
                {
                    // this is basically a placeholder solution for preventing a nan percentage.
                    // this would happen if there are not enough plays to correctly pull
                    // thratling data
                    if (PlayFabStatManager.GetStatValue(TrackedStat.Highscore) == 0)
                    {
                        percentText.text = "You are in the top 100.0% of all players!";
                    }
                    else
                    {
                        if (totalPlayers == 1)
                        {
                            percentText.text = "You are in the top 0.0% of all players!";
                        }
                        else
                        {
                            // Zero-based position over total - 1, e.g. position 10 of 101 gives
                            // 10.0. N1 uses the current culture's number format.
                            percentText.text = string.Format("You are in the top {0}% of all players!", (((double)scorePosition / (totalPlayers - 1)) * 100d).ToString("N1")); 
                        }
                        
                    }
                    
                }
            }
        }

        /// <summary>
        /// Runs on login and again when title data arrives, so the list is cleared first to avoid
        /// adding values twice.
        /// </summary>
        private static void GetPositionThresholds()
        {
            // check that we have retrived the needed title data first
            if (titleData != null)
            {
                // clear all out the old thresholds
                positionThresholds.Clear();

                // retrive the global score count
                int globalScoreCount = 0;
                // The Data indexer throws if the key is absent. A non-numeric value leaves 0, and
                // the count is then floored at 1.
                int.TryParse(titleData.Data["GlobalScoreCount"], out globalScoreCount);

                totalPlayers = Mathf.Max(totalPlayers, 1, globalScoreCount);

                string levelString = "GlobalLevel-";
                // Reads GlobalLevel-0 to GlobalLevel-6. When all seven parse, the last index is 6,
                // the same level GetRankData returns for the top.
                for (int i = 0; i < 7; i++)
                {
                    int value = 0;
                    string key = levelString + i.ToString(); 

                    if (int.TryParse(titleData.Data[key], out value))
                    {
                        // Stored as whole percentages, so 75 becomes 0.75.
                        positionThresholds.Add(value / 100f);
                    }
                }

                thresholdsReceived = true; 

                // make sure to update so the thresholds take effect
                StaticUpdate();
            }
        }

        /// <summary>
        /// Both targets are optional, and Update checks each one for null.
        /// </summary>
        [SerializeField]
        Animator targetAnimator = null; 
        [SerializeField]
        TextMeshProUGUI percentText = null; 
    }
}
