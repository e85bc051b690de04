/*
 * Measures how long it has been since balls touched the paddle, using spawn and paddle-hit events
 * kept in lastBallHits, and achieves once that time exceeds timePeriod. AllCombined reads the
 * newest stored event, or timeStarted when none is stored. AnySingular takes the largest age over
 * all stored entries. Paddle hits replace a ball's earlier entries, and lost balls are removed
 * under AnySingular. The achievement check runs on every event, after a spawn is stored but before
 * a new paddle hit is.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calnetra.Challenges
{
    [CreateAssetMenu(menuName = "Calnetra/Single Game Challenges/Dont Touch Ball In Period")]
    public class DontTouchBallInPeriod : SingleGameChallenge
    {
        private static RecordedEvent.EventFlags ballReflectEvent = RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Paddle | RecordedEvent.EventFlags.Impacted;
        private static RecordedEvent.EventFlags ballDestroyEvent = RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Destroyed;
        private static RecordedEvent.EventFlags ballCreateEvent = RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Spawned;
        [SerializeField]
        private int timePeriod;
        [SerializeField]
        private LogicComparison logicComparison;
        /// <summary>
        /// Set by ResetState; the start point for AllCombined while no event is stored.
        /// </summary>
        private float timeStarted;
        /// <summary>
        /// Spawns are appended without removing anything; paddle hits replace entries with the same
        /// ball ID.
        /// </summary>
        private List<RecordedEvent> lastBallHits = new List<RecordedEvent>();

        public override void OnEventRecorded(RecordedEvent newEvent)
        {
            if ((newEvent.EventType & ballCreateEvent) == ballCreateEvent)
            {
                AddBallCreate(newEvent);
            }
            // Checked before the new paddle hit is stored, so the gap ending at this hit can still
            // complete. Example: last hit at 10, timePeriod 5, Time.time 16 gives 6 > 5.
            if (GetTimeSinceReflect() > timePeriod)
            {
                MarkAsAcheived();
            }
            if (newEvent.EventType == ballReflectEvent)
            {
                AddBallReflect(newEvent);
            }
            // Removing a lost ball's entries stops it from supplying the largest age.
            if (newEvent.EventType == ballDestroyEvent && logicComparison == LogicComparison.AnySingular)
            {
                // Ball ID is Data bits 16 to 27, after the mask and a shift of 16.
                RemoveBallReflects((newEvent.Data & 0b1111111111111111000000000000) >> 16);
            }
        }

        public override float CalculateProgress()
        {
            // Example: 3 seconds since the last hit with timePeriod 6 gives 0.5; the result is not
            // clamped.
            return GetTimeSinceReflect() / timePeriod;
        }

        public override string GetChallengeRequirement()
        {
            if(logicComparison == LogicComparison.AllCombined)
            {
                return "Do not hit any balls with the paddle for " + timePeriod + " seconds.";
            }
            else if (logicComparison == LogicComparison.AnySingular)
            {
                return "Have a ball not hit the paddle for " + timePeriod + " seconds.";
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        protected override void ResetState()
        {
            lastBallHits.Clear();
            timeStarted = Time.time;
        }

        private void RemoveBallReflects(int ballID)
        {
            for(int i = 0; i < lastBallHits.Count; i++)
            {
                if (((lastBallHits[i].Data & 0b1111111111111111000000000000) >> 16) == ballID)
                {
                    // Decrementing i rechecks the element that moved into slot i.
                    lastBallHits.RemoveAt(i--);
                }
            }
        }

        private void AddBallReflect(RecordedEvent targetEvent)
        {
            int ballID = (targetEvent.Data & 0b1111111111111111000000000000) >> 16;
            // Any earlier entry carrying the same ID is dropped, so each ball keeps only its
            // latest hit.
            RemoveBallReflects(ballID);
            lastBallHits.Add(targetEvent);
        }

        private void AddBallCreate(RecordedEvent targetEvent)
        {
            lastBallHits.Add(targetEvent);
        }

        private float GetTimeSinceReflect()
        {
            if (logicComparison == LogicComparison.AllCombined)
            {
                if (lastBallHits.Count == 0) return Time.time - timeStarted;
                // The last element is the most recently added event.
                return Time.time - lastBallHits[lastBallHits.Count - 1].TimeOccured;
            }else if(logicComparison == LogicComparison.AnySingular)
            {
                // Starting at 0 makes an empty list report 0 seconds.
                float max = 0;
                foreach(RecordedEvent rEvent in lastBallHits)
                {
                    max = Mathf.Max(Time.time - rEvent.TimeOccured, max);
                }
                return max;
            }
            else
            {
                throw new NotImplementedException();
            }
        }
    }
}
