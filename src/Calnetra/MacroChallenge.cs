/*
 * Base asset for challenges. It holds the inspector-set display name, API name, description and
 * account score reward, and leaves completion and progress to subclasses.
 */
using UnityEngine;

namespace Calnetra
{
    public abstract class MacroChallenge : ScriptableObject
    {
        [SerializeField]
        private string challengeDisplayName;

        [SerializeField]
        private string challengeAPIName;

        [SerializeField]
        private string challengeDescription;

        [SerializeField]
        private int accountScoreReward;

        public string ChallengeDisplayName { get { return challengeDisplayName; } }

        public string ChallengeAPIName { get { return challengeAPIName; } }

        public string ChallengeDescription { get { return challengeDescription; } }

        public int AccountScoreReward { get { return accountScoreReward; } }

        /// <summary>
        /// ChallengeItemDisplay shows CheckProgress divided by MaximumProgress as a percentage, or
        /// the text "Incomplete" when ReportsProgress is false.
        /// </summary>
        public abstract bool CheckCompletion();
        public abstract int CheckProgress();

        public abstract int MaximumProgress();
        public abstract bool ReportsProgress();
    }
}
