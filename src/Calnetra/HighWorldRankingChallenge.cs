/*
 * Completes once the current world rank level reaches rankTarget. Progress is the level plus its
 * in-level progress, divided by rankTarget, clamped to 0–1 and scaled to a percentage.
 */
using Calnetra;
using PlayFab.ClientModels;
using UnityEngine;

namespace Calnetra
{
    public class HighWorldRankingChallenge : MacroChallenge 
    {
        [SerializeField, Range(0, 6)]
        private int rankTarget;

        public override bool CheckCompletion()
        {
            return WorldLevelController.CurrentRankData.Level >= rankTarget;
        }

        public override int CheckProgress()
        {
            // Adding Progress to Level lets the percentage move within a level instead of jumping
            // a whole level at a time.
            return (int)(100 * (Mathf.Clamp01((WorldLevelController.CurrentRankData.Level + WorldLevelController.CurrentRankData.Progress) / rankTarget)));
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
