/*
 * Measures points gained since the last lost ball by keeping a baseline of
 * GameManager.CurrentScore. The baseline is set at reset and at each ball-destroyed event, and the
 * challenge achieves once the gain reaches requiredScore.
 */
using System;
using UnityEngine;

namespace Calnetra
{
    [CreateAssetMenu(menuName = "Calnetra/Single Game Challenges/Score Without Losing Ball")]
    public class ScoreWithoutLosingBall : SingleGameChallenge
    {
        [SerializeField]
        private int requiredScore;
        private int scoreAtStart;

        public override float CalculateProgress()
        {
            // Example: baseline 120, current score 150, requiredScore 60 gives 0.5.
            return (GameManager.CurrentScore - scoreAtStart) / (float)requiredScore;
        }

        public override string GetChallengeRequirement()
        {
            return "Gain " + requiredScore + " points without losing a ball.";
        }

        public override void OnEventRecorded(RecordedEvent newEvent)
        {
            if(newEvent.EventType == (RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Destroyed))
            {
                // Moves the baseline, so points earned before the loss no longer count.
                scoreAtStart = GameManager.CurrentScore;
            }
            // Checked on every event, not only score events.
            if(GameManager.CurrentScore - scoreAtStart >= requiredScore)
            {
                MarkAsAcheived();
            }
        }

        protected override void ResetState()
        {
            scoreAtStart = GameManager.CurrentScore;
        }
    }
}
