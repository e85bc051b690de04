/*
 * Completes once a chosen PlayFab-tracked statistic, read through PlayFabStatManager, reaches
 * requiredValue. It reports the raw statistic as progress against requiredValue.
 */
using PlayFab.ClientModels;
using UnityEngine;

namespace Calnetra
{
    public class StatMacroChallenge : MacroChallenge 
    {
        [SerializeField]
        private TrackedStat targetStatistic;

        [SerializeField]
        private int requiredValue;

        public TrackedStat TargetStatistic { get { return targetStatistic; } }
        public int RequiredValue { get { return requiredValue; } }

        public override bool CheckCompletion()
        {
            return GetStat() >= RequiredValue;
        }

        private int GetStat()
        {
            return PlayFabStatManager.GetStatValue(TargetStatistic);
        }

        public override int CheckProgress()
        {
            // The raw value is returned without clamping, so it can exceed MaximumProgress.
            return GetStat();
        }

        public override int MaximumProgress()
        {
            return requiredValue;
        }

        public override bool ReportsProgress()
        {
            return true;
        }
    }
}
