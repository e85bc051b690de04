/*
 * Tracks when the live ball count (Ball.allBalls.Count) began to meet the chosen comparison with
 * ballsToJuggle. Achieves once that condition has held, as sampled at each recorded event, for
 * longer than timeToJuggle seconds. Any event where the test fails resets the start to infinity.
 */
using System.Text;
using UnityEngine;

namespace Calnetra.Challenges
{
    [CreateAssetMenu(menuName = "Calnetra/Single Game Challenges/Juggle Balls")]
    public class JuggleBalls : SingleGameChallenge
    {
        [SerializeField]
        private int ballsToJuggle, timeToJuggle;
        [SerializeField]
        private ValueComparison valueComparison;
        /// <summary>
        /// PositiveInfinity means no run is in progress; Mathf.Min keeps the earliest time of the
        /// current run.
        /// </summary>
        private float timeRequiredBallsAchieved;

        public override float CalculateProgress()
        {
            // Example: run started at 20, Time.time 23, timeToJuggle 10 gives 0.3. With no run,
            // the infinite start yields negative infinity.
            return (Time.time - timeRequiredBallsAchieved) / timeToJuggle;
        }

        public override string GetChallengeRequirement()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Have ");
            // Example texts: "Have exactly 1 ball active for 5 seconds." and "Have 3 or more balls
            // active for 10 seconds."
            if(valueComparison == ValueComparison.Equal)
            {
                sb.Append("exactly ");
            }
            sb.Append(ballsToJuggle);
            if (valueComparison == ValueComparison.GreaterThanOrEqualTo)
            {
                sb.Append(" or more");
            }
            else if (valueComparison == ValueComparison.LessThenOrEqualTo)
            {
                sb.Append(" or less");
            }

            sb.Append(" ball");
            if (ballsToJuggle != 1) sb.Append('s');

            sb.Append(" active for ");
            sb.Append(timeToJuggle);
            sb.Append(" seconds.");

            return sb.ToString();
        }

        public override void OnEventRecorded(RecordedEvent newEvent)
        {
            if (valueComparison == ValueComparison.GreaterThanOrEqualTo && Ball.allBalls.Count >= ballsToJuggle)
            {
                timeRequiredBallsAchieved = Mathf.Min(timeRequiredBallsAchieved, newEvent.TimeOccured);
            }else if(valueComparison == ValueComparison.LessThenOrEqualTo && Ball.allBalls.Count <= ballsToJuggle)
            {
                timeRequiredBallsAchieved = Mathf.Min(timeRequiredBallsAchieved, newEvent.TimeOccured);
            }
            else if (valueComparison == ValueComparison.Equal && Ball.allBalls.Count == ballsToJuggle)
            {
                timeRequiredBallsAchieved = Mathf.Min(timeRequiredBallsAchieved, newEvent.TimeOccured);
            }
            else
            {
                // Reached when the test fails or the comparison is none of the three handled.
                timeRequiredBallsAchieved = float.PositiveInfinity;
            }

            // Strict: a start of 20 with timeToJuggle 10 does not achieve at 30, but does at 30.1.
            if (newEvent.TimeOccured - timeRequiredBallsAchieved > timeToJuggle)
            {
                MarkAsAcheived();
            }
        }

        protected override void ResetState()
        {
            timeRequiredBallsAchieved = float.PositiveInfinity;
        }
    }
}
