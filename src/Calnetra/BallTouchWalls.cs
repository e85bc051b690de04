/*
 * Turns ball-on-wall impact events into progress toward wallsToTouch wall hits without the paddle
 * being touched. OnEventRecorded stores each wall impact as the single entry for its ball. It
 * forgets a ball on a paddle hit or ball loss under AnySingular, and clears all state on a paddle
 * hit under AllCombined. FindNewBestEvent runs after every list change, so bestEvent tracks the
 * entry with the highest count. Counts come from the low 16 bits of Data and ball IDs from the
 * bits above them.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System;

namespace Calnetra
{
    [CreateAssetMenu(menuName = "Calnetra/Single Game Challenges/Ball Touch Walls")]
    public class BallTouchWalls : SingleGameChallenge
    {
        /// <summary>
        /// Containment test in OnEventRecorded lets wall impacts with additional flags match too.
        /// </summary>
        private static readonly RecordedEvent.EventFlags wallTouchEvent = RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Wall | RecordedEvent.EventFlags.Impacted;
        private static readonly RecordedEvent.EventFlags paddleHitEvent = RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Paddle | RecordedEvent.EventFlags.Impacted;
        [SerializeField]
        private int wallsToTouch;
        [SerializeField]
        private LogicComparison combinationLogic;
        /// <summary>
        /// Largest-count entry of allEvents, null when empty.
        /// </summary>
        private RecordedEvent bestEvent = null;
        /// <summary>
        /// Keyed in effect by ball ID: AddBallEvent removes a ball's old entry before adding its
        /// new one.
        /// </summary>
        private List<RecordedEvent> allEvents = new List<RecordedEvent>();

        public override float CalculateProgress()
        {
            // Returning 0 while bestEvent is null also avoids the null read in
            // GetTouchedWallCount. Example: 4 touches with wallsToTouch 12 gives about 0.33.
            if (bestEvent == null) return 0;
            return GetTouchedWallCount() / (float)wallsToTouch;
        }

        /// <summary>
        /// Counts wall touches from the low 16 bits of Data. AnySingular requires bestEvent to be
        /// non-null.
        /// </summary>
        private int GetTouchedWallCount()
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
                    // Only entries whose type is exactly wallTouchEvent are summed, even though
                    // entries with extra flags are kept.
                    if (e.EventType == wallTouchEvent)
                    {
                        // Example: entries with 3 and 3 touches sum to 6.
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
            if ((newEvent.EventType & wallTouchEvent) == wallTouchEvent)
            {
                AddBallEvent(newEvent);
                // Reaching wallsToTouch marks it achieved, as progress then reads 1.
                if (GetTouchedWallCount() >= wallsToTouch) MarkAsAcheived();
            }
            if ((newEvent.EventType & paddleHitEvent) == paddleHitEvent)
            {
                if (combinationLogic == LogicComparison.AnySingular)
                {
                    // Ball ID is Data bits 16 to 27, via the mask and a right shift of 16.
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
                // AllCombined keeps a lost ball's touches.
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
                    // The decrement re-examines slot i, which now holds the next element.
                    allEvents.RemoveAt(i--);
                }
            }
            // bestEvent may have been removed, so it is found again.
            FindNewBestEvent();
        }

        private void AddBallEvent(RecordedEvent newEvent)
        {
            int ballID = (newEvent.Data & 0b1111111111111111000000000000 /* the max mask */) >> 16;
            // The newest event for a ball replaces its old one, so counts are not added up per
            // ball.
            RemoveBallEvents(ballID);
            allEvents.Add(newEvent);
            FindNewBestEvent();
        }

        private void FindNewBestEvent()
        {
            bestEvent = null;
            for (int i = 0; i < allEvents.Count; i++)
            {
                // Ties keep the earlier entry because the test is strictly greater.
                if (bestEvent == null || (allEvents[i].Data & 0b1111111111111111) > (bestEvent.Data & 0b1111111111111111))
                {
                    bestEvent = allEvents[i];
                }
            }
        }

        public override string GetChallengeRequirement()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Hit walls ");
            sb.Append(wallsToTouch);
            sb.Append(" times using ");
            // Example text: "Hit walls 20 times using balls, without any of them hitting the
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
