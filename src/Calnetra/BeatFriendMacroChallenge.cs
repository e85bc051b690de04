/*
 * Completes when the player's own entry in Scoreboard.FriendScores has a nonzero score and another
 * entry follows it. The name of the entry that follows is then stored in FriendName. Progress is
 * the player's score as a percentage of the lowest nonzero friend score, capped at 100. It reaches
 * 100 as soon as the completion condition holds.
 */
using Calnetra;
using PlayFab;
using PlayFab.ClientModels;

using UnityEngine;

namespace Calnetra
{
    public class BeatFriendMacroChallenge : MacroChallenge 
    {
        /// <summary>
        /// Written only by a successful CheckCompletion, so it keeps its default until then.
        /// </summary>
        public string FriendName { get; private set; }

        public override bool CheckCompletion()
        {
            var friendScores = Scoreboard.FriendScores;

            for (int i = 0; i < friendScores.Count; i++)
            {
                var isPlayer = friendScores[i].PlayFabId == PlayFabManager.PlayFabID;
                var notLastPlace = i != friendScores.Count - 1;
                // A zero StatValue counts as no score, so a player on zero is never treated as
                // ahead of anyone.
                var haveRealScore = friendScores[i].StatValue != 0;

                if (notLastPlace && isPlayer && haveRealScore)
                {
                    // The friend just below the player is the one beaten.
                    FriendName = friendScores[i + 1].DisplayName;
                    return true;
                }
            }

            return false;
        }

        public override int CheckProgress()
        {
            // The starting value is larger than any score it is compared with. If it is still
            // unchanged after the loop, no friend had a nonzero score and progress is 0.
            var lowestFriendScore = 1000000000;
            var playerScore = 0;

            var friendScores = Scoreboard.FriendScores;

            for (int i = 0; i < friendScores.Count; i++)
            {
                var reportedPlayer = friendScores[i];

                var isPlayer = friendScores[i].PlayFabId == PlayFabManager.PlayFabID;
                var notLastPlace = i != friendScores.Count - 1;
                var haveRealScore = friendScores[i].StatValue != 0;

                if (notLastPlace && isPlayer && haveRealScore)
                {
                    // This is the same condition that CheckCompletion tests, so progress shows
                    // full exactly when completion would succeed.
                    return MaximumProgress();
                }

                if (!isPlayer && haveRealScore)
                {
                    lowestFriendScore = Mathf.Min(lowestFriendScore, reportedPlayer.StatValue);
                }

                if (isPlayer)
                {
                    playerScore = reportedPlayer.StatValue;
                }
            }

            if (lowestFriendScore == 1000000000)
            {
                return 0;
            }
            
            // For example, a player score of 300 against a lowest friend score of 400 gives 0.75,
            // which becomes 75. The cast truncates, and a player already past that score is
            // clamped to 100.
            return (int)(Mathf.Clamp01(((float)playerScore / lowestFriendScore)) * 100f);
        }

        public override int MaximumProgress()
        {
            return 100;
        }

        public override bool ReportsProgress()
        {
            return true;
        }
    }
}
