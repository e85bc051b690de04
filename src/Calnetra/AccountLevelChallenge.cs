/*
 * Completes once the player's stored TotalScore stat is above the total score that
 * AccountLevelController requires for the configured account level, and reports progress toward
 * that score as a percentage.
 */
using PlayFab.ClientModels;
using UnityEngine;

namespace Calnetra
{
    public class AccountLevelChallenge : MacroChallenge 
    {
        [SerializeField, Range(0, 9)]
        private int requiredAccountLevel;

        public override bool CheckCompletion()
        {
            // The comparison is strict, so a score exactly equal to the requirement does not
            // complete.
            return PlayFabStatManager.GetStatValue(TrackedStat.TotalScore) > AccountLevelController.GetRequiredTotalScore(requiredAccountLevel);
        }

        public override int CheckProgress()
        {
            // 1500 of 2000 gives 75, and a score past the requirement 100.
            return (int)(Mathf.Clamp01((float)PlayFabStatManager.GetStatValue(TrackedStat.TotalScore) / AccountLevelController.GetRequiredTotalScore(requiredAccountLevel)) * 100);
        }

        public override int MaximumProgress()
        {
            // Progress is reported as a percentage, so the ceiling is 100 rather than the score
            // requirement.
            return 100;
        }

        public override bool ReportsProgress()
        {
            return true;
        }
    }
}
