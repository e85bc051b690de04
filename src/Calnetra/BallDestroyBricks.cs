/*
 * Turns ball-on-brick destruction events into progress toward destroying bricksToDestroy bricks
 * without a paddle hit. OnEventRecorded sorts each event. A brick destruction replaces the stored
 * event for its ball through AddBallEvent and RemoveBallEvents. A paddle hit drops that ball's
 * record under AnySingular, or clears everything under AllCombined, and a lost ball drops its
 * record under AnySingular. Every change to allEvents is followed by FindNewBestEvent, so
 * bestEvent always names the highest-count entry.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System;

namespace Calnetra
{
    [CreateAssetMenu(menuName = "Calnetra/Single Game Challenges/Ball Destroy Bricks")]
    public class BallDestroyBricks : SingleGameChallenge
    {
        /// <summary>
        /// Matched by containment in OnEventRecorded, so an event carrying these flags plus others
        /// still counts as a brick destruction.
        /// </summary>
        private static readonly RecordedEvent.EventFlags brickDestroyEvent = RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Destroyed;
        private static readonly RecordedEvent.EventFlags paddleHitEvent = RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Paddle | RecordedEvent.EventFlags.Impacted;
        [SerializeField]
        private int bricksToDestroy;
        [SerializeField]
        private LogicComparison combinationLogic;
        /// <summary>
        /// Entry of allEvents with the largest low-16-bit count, or null when the list is empty.
        /// </summary>
        private RecordedEvent bestEvent = null;
        /// <summary>
        /// Holds at most one event per ball ID, because AddBallEvent removes the ball's earlier
        /// entry before adding.
        /// </summary>
        private List<RecordedEvent> allEvents = new List<RecordedEvent>();

        public override float CalculateProgress()
        {
            // Returning 0 here also keeps GetDestroyedBrickCount from reading a null bestEvent.
            // Example: a count of 3 with bricksToDestroy 10 gives 0.3.
            if (bestEvent == null) return 0;
            return GetDestroyedBrickCount() / (float)bricksToDestroy;
        }

        /// <summary>
        /// The low 16 bits of Data hold the count. AnySingular returns the best single ball and
        /// needs bestEvent to be non-null. AllCombined sums the count over every stored ball.
        /// </summary>
        private int GetDestroyedBrickCount()
        {
            if (combinationLogic == LogicComparison.AnySingular)
            {
                return bestEvent.Data & 0b1111111111111111;
            }
            else if (combinationLogic == LogicComparison.AllCombined)
            {
                int sum = 0;
                foreach (RecordedEvent e in allEvents)
                {
                    // Only entries whose type equals the flag set exactly are summed, although
                    // entries with extra flags are stored.
                    if (e.EventType == brickDestroyEvent)
                    {
                        // Example: ball A stored with count 3 and ball B with count 4 sum to 7.
                        sum += e.Data & 0b1111111111111111;
                    }
                }
                return sum;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        public override void OnEventRecorded(RecordedEvent newEvent)
        {
            if ((newEvent.EventType & brickDestroyEvent) == brickDestroyEvent)
            {
                AddBallEvent(newEvent);
                // Reaching bricksToDestroy marks it achieved, as progress then reads 1.
                if (GetDestroyedBrickCount() >= bricksToDestroy) MarkAsAcheived();
            }
            if ((newEvent.EventType & paddleHitEvent) == paddleHitEvent)
            {
                if (combinationLogic == LogicComparison.AnySingular)
                {
                    // Masking and then shifting right by 16 leaves Data bits 16 to 27 as the ball
                    // ID, dropping the low count bits.
                    int ballID = (newEvent.Data & 0b1111111111111111000000000000 /* the max mask */) >> 16;
                    RemoveBallEvents(ballID);
                }
                else if (combinationLogic == LogicComparison.AllCombined)
                {
                    ResetState();
                }
            }
            if (newEvent.EventType == (RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Destroyed))
            {
                // Under AllCombined a lost ball keeps its stored count.
                if (combinationLogic == LogicComparison.AnySingular)
                {
                    int ballID = (newEvent.Data & 0b1111111111111111000000000000 /* the max mask */) >> 16;
                    RemoveBallEvents(ballID);
                }
            }
        }

        protected override void ResetState()
        {
            bestEvent = null;
            allEvents.Clear();
        }

        private void RemoveBallEvents(int ballID)
        {
            for (int i = 0; i < allEvents.Count; i++)
            {
                if (((allEvents[i].Data & 0b1111111111111111000000000000 /* the max mask */) >> 16) == ballID)
                {
                    // Stepping i back after RemoveAt makes the next pass read the element that
                    // slid into slot i.
                    allEvents.RemoveAt(i--);
                }
            }
            // The removed entry may have been bestEvent, so it is recomputed.
            FindNewBestEvent();
        }

        private void AddBallEvent(RecordedEvent newEvent)
        {
            int ballID = (newEvent.Data & 0b1111111111111111000000000000 /* the max mask */) >> 16;
            // Dropping the ball's older entry first means its count comes from its newest event,
            // not a sum over its events.
            RemoveBallEvents(ballID);
            allEvents.Add(newEvent);
            FindNewBestEvent();
        }

        private void FindNewBestEvent()
        {
            bestEvent = null;
            for (int i = 0; i < allEvents.Count; i++)
            {
                // Strict greater-than keeps the earliest entry among equal counts.
                if (bestEvent == null || (allEvents[i].Data & 0b1111111111111111) > (bestEvent.Data & 0b1111111111111111))
                {
                    bestEvent = allEvents[i];
                }
            }
        }

        public override string GetChallengeRequirement()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Destroy ");
            sb.Append(bricksToDestroy);
            sb.Append(" bricks using ");
            // Example text: "Destroy 10 bricks using any single ball, without it hitting the
            // paddle."
            if (combinationLogic == LogicComparison.AllCombined)
            {
                sb.Append("balls, without any of them");
            }
            else if (combinationLogic == LogicComparison.AnySingular)
            {
                sb.Append("any single ball, without it");
            }
            else
            {
                throw new NotImplementedException();
            }
            sb.Append(" hitting the paddle.");
            return sb.ToString();
        }
    }
}
