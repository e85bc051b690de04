/*
 * Turns ball-on-brick impact events into progress toward touching bricksToTouch bricks before a
 * paddle hit. Each brick impact replaces the stored event for its ball. A paddle hit forgets that
 * ball (AnySingular) or everything (AllCombined). A destroyed ball is forgotten under AnySingular.
 * allEvents and bestEvent change together: RemoveBallEvents and AddBallEvent both end in
 * FindNewBestEvent. The hit count sits in the low 16 bits of Data and the ball ID in the bits
 * above.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System;

namespace Calnetra
{
    [CreateAssetMenu(menuName = "Calnetra/Single Game Challenges/Ball Touch Bricks")]
    public class BallTouchBricks : SingleGameChallenge
    {
        /// <summary>
        /// Compared by containment, so impacts that also carry other flags still register as brick
        /// touches.
        /// </summary>
        private static readonly RecordedEvent.EventFlags brickTouchEvent = RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Impacted;
        private static readonly RecordedEvent.EventFlags paddleHitEvent = RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Paddle | RecordedEvent.EventFlags.Impacted;
        [SerializeField]
        private int bricksToTouch;
        [SerializeField]
        private LogicComparison combinationLogic;
        /// <summary>
        /// Highest-count entry in allEvents, or null while nothing is stored.
        /// </summary>
        private RecordedEvent bestEvent = null;
        /// <summary>
        /// One entry per ball ID at most, since AddBallEvent first removes the ball's previous
        /// entry.
        /// </summary>
        private List<RecordedEvent> allEvents = new List<RecordedEvent>();

        public override float CalculateProgress()
        {
            // Also guards GetTouchedBrickCount, which dereferences bestEvent under AnySingular.
            // Example: 6 hits against bricksToTouch 8 gives 0.75.
            if (bestEvent == null) return 0;
            return GetTouchedBrickCount() / (float)bricksToTouch;
        }

        /// <summary>
        /// The low 16 bits of Data are taken as a hit count. AnySingular needs bestEvent to be
        /// non-null.
        /// </summary>
        private int GetTouchedBrickCount()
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
                    // The sum takes only entries whose type equals brickTouchEvent exactly, though
                    // entries with extra flags are also stored.
                    if (e.EventType == brickTouchEvent)
                    {
                        // Example: balls stored with 2 and 5 hits give 7.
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
            if ((newEvent.EventType & brickTouchEvent) == brickTouchEvent)
            {
                AddBallEvent(newEvent);
                // Reaching bricksToTouch marks it achieved, as progress then reads 1.
                if (GetTouchedBrickCount() >= bricksToTouch) MarkAsAcheived();
            }
            if ((newEvent.EventType & paddleHitEvent) == paddleHitEvent)
            {
                if (combinationLogic == LogicComparison.AnySingular)
                {
                    // The mask and shift by 16 keep Data bits 16 to 27 as the ball ID.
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
                // Under AllCombined a lost ball's hits stay in the total.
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
                    // i is decremented so the element shifted into slot i is not skipped.
                    allEvents.RemoveAt(i--);
                }
            }
            // Recomputed because the removed entry may have been the best one.
            FindNewBestEvent();
        }

        private void AddBallEvent(RecordedEvent newEvent)
        {
            int ballID = (newEvent.Data & 0b1111111111111111000000000000 /* the max mask */) >> 16;
            // Replacing rather than adding means a ball's count is the one in its latest event.
            RemoveBallEvents(ballID);
            allEvents.Add(newEvent);
            FindNewBestEvent();
        }

        private void FindNewBestEvent()
        {
            bestEvent = null;
            for (int i = 0; i < allEvents.Count; i++)
            {
                // With strict greater-than, the first of several equal counts wins.
                if (bestEvent == null || (allEvents[i].Data & 0b1111111111111111) > (bestEvent.Data & 0b1111111111111111))
                {
                    bestEvent = allEvents[i];
                }
            }
        }

        public override string GetChallengeRequirement()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Hit ");
            sb.Append(bricksToTouch);
            sb.Append(" bricks using ");
            // Example text: "Hit 5 bricks using balls, without any of them hitting the paddle."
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
