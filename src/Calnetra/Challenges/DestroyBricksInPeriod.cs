/*
 * Keeps a sliding window of brick-destroyed events and achieves once bricksToDestroy of them lie
 * within timePeriod seconds of Time.time. The window is trimmed from the front, oldest added
 * first, both on each new destruction and whenever progress is read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calnetra.Challenges
{
    [CreateAssetMenu(menuName = "Calnetra/Single Game Challenges/Destroy Bricks In Period")]
    public class DestroyBricksInPeriod : SingleGameChallenge
    {
        /// <summary>
        /// Any event carrying both Brick and Destroyed matches, whatever caused the destruction.
        /// </summary>
        private static RecordedEvent.EventFlags brickDestroyEvent = RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Destroyed;
        [SerializeField]
        private int bricksToDestroy;
        [SerializeField]
        private int timePeriod;
        List<RecordedEvent> events = new List<RecordedEvent>();

        public override void OnEventRecorded(RecordedEvent newEvent)
        {
            if ((newEvent.EventType & brickDestroyEvent) == brickDestroyEvent)
            {
                events.Add(newEvent);
                // Trimming happens only once enough events are stored to possibly meet the target.
                if (events.Count >= bricksToDestroy)
                {
                    // Example: timePeriod 5 and Time.time 12: an event at 6 is dropped, one at 7.5
                    // stays.
                    while (Time.time - events[0].TimeOccured > timePeriod)
                    {
                        events.RemoveAt(0);
                    }
                }
                if(events.Count >= bricksToDestroy)
                {
                    MarkAsAcheived();
                }
            }
        }

        public override float CalculateProgress()
        {
            if (events.Count == 0) return 0;
            // Pruning here makes progress fall as older destructions expire.
            while(events.Count > 0 && Time.time - events[0].TimeOccured > timePeriod)
            {
                events.RemoveAt(0);
            }
            return events.Count / (float)bricksToDestroy;
        }

        protected override void ResetState()
        {
            events.Clear();
        }

        public override string GetChallengeRequirement()
        {
            return "Destroy " + bricksToDestroy + " bricks within " + timePeriod + " seconds.";
        }
    }
}
