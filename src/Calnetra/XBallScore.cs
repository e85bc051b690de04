/*
 * Adds up score gains recorded while the live ball count (Ball.allBalls.Count) meets the chosen
 * comparison with ballCount. Achieves once the sum reaches requiredScore. Gains made while the
 * condition fails are skipped, but the sum is only zeroed by ResetState.
 */
using System.Text;
using UnityEngine;

namespace Calnetra
{
    [CreateAssetMenu(menuName = "Calnetra/Single Game Challenges/X Ball Score")]
    public class XBallScore : SingleGameChallenge
    {
        [SerializeField]
        private int requiredScore, ballCount;
        [SerializeField]
        private ValueComparison compareType;
        /// <summary>
        /// Sum of qualifying score events since the last reset.
        /// </summary>
        private int accumulatedScore;

        public override float CalculateProgress()
        {
            return accumulatedScore/(float)requiredScore;
        }

        public override string GetChallengeRequirement()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Gain ");
            sb.Append(requiredScore);
            sb.Append(" points while having ");
            sb.Append(ballCount);
            if (compareType == ValueComparison.Equal)
            {
                sb.Append(" ball");
            }
            else if (compareType == ValueComparison.GreaterThanOrEqualTo)
            {
                sb.Append(" or more ball");
            }
            else if (compareType == ValueComparison.LessThenOrEqualTo)
            {
                sb.Append(" or less ball");
            }

            // Only Equal with a ballCount of 1 stays singular. Example: "Gain 500 points while
            // having 2 or more balls."
            if (ballCount != 1 || compareType != ValueComparison.Equal)
            {
                sb.Append('s');
            }
            sb.Append('.');

            return sb.ToString();
        }

        public override void OnEventRecorded(RecordedEvent newEvent)
        {
            // An unhandled comparison leaves this false, so nothing is added.
            bool challengeActive = false;
            if (compareType == ValueComparison.Equal)
            {
                // The ball count is sampled when the event arrives.
                challengeActive = Ball.allBalls.Count == ballCount;
            }else if(compareType == ValueComparison.GreaterThanOrEqualTo)
            {
                challengeActive = Ball.allBalls.Count >= ballCount;
            }
            else if(compareType == ValueComparison.LessThenOrEqualTo)
            {
                challengeActive = Ball.allBalls.Count <= ballCount;
            }

            if (challengeActive)
            {
                // Data of these two exact event types is taken as the points gained.
                if(newEvent.EventType == RecordedEvent.EventFlags.ScoreIncreased || newEvent.EventType == RecordedEvent.EventFlags.ScoreComboBonus)
                {
                    accumulatedScore += newEvent.Data;
                }
            }
          
            // Checked on every event, including ones that added nothing.
            if (accumulatedScore >= requiredScore)
            {
                MarkAsAcheived();
            }
        }

        protected override void ResetState()
        {
            accumulatedScore = 0;
        }
    }
}
