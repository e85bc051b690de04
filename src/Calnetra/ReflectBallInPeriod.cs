/*
 * Keeps paddle-hit events from the last periodToReflectIn seconds and achieves when at least
 * requiredReflects of them fall in that window. Expired hits are pruned both on each new hit and
 * whenever progress is read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calnetra
{
    [CreateAssetMenu(menuName = "Calnetra/Single Game Challenges/Reflect Ball In Period")]
    public class ReflectBallInPeriod : SingleGameChallenge
    {
        [SerializeField]
        private int periodToReflectIn;
        [SerializeField]
        private int requiredReflects;
        private List<RecordedEvent> reflects = new List<RecordedEvent>();

        public override float CalculateProgress()
        {
            // Pruning first makes progress drop as hits age out.
            CleanList();
            return reflects.Count / (float)requiredReflects;
        }

        public override void OnEventRecorded(RecordedEvent newEvent)
        {
            // Exact match, so paddle impacts carrying any extra flag are ignored.
            if (newEvent.EventType == (RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Paddle | RecordedEvent.EventFlags.Impacted))
            {
                reflects.Add(newEvent);
                // Pruning after adding means the count reflects the window ending at Time.time.
                CleanList();
                if (reflects.Count >= requiredReflects)
                {
                    MarkAsAcheived();
                }
            }
        }

        public override string GetChallengeRequirement()
        {
            return "Hit balls with the paddle " + requiredReflects + " times within " + periodToReflectIn + " seconds.";
        }

        protected override void ResetState()
        {
            reflects.Clear();
        }

        private void CleanList()
        {
            for (int i = 0; i < reflects.Count; i++)
            {
                // Example: periodToReflectIn 3 and Time.time 10: a hit at 6.5 is removed, one at
                // 7.5 kept. Decrementing i rechecks the shifted element.
                if (Time.time - reflects[i].TimeOccured > periodToReflectIn) reflects.RemoveAt(i--);
            }
        }
    }
}
