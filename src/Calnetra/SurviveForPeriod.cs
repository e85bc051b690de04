/*
 * Times survival from the first event recorded after reset, restarting at each GameStart event.
 * Achieves when a recorded event lands more than timeToSurvive seconds after that start.
 */
using System;
using UnityEngine;

namespace Calnetra
{
    [CreateAssetMenu(menuName = "Calnetra/Single Game Challenges/Survive For Period")]
    public class SurviveForPeriod : SingleGameChallenge
    {
        [SerializeField]
        private float timeToSurvive;
        RecordedEvent firstEvent;

        public override float CalculateProgress()
        {
            if(firstEvent == null) return 0;
            return (Time.time - firstEvent.TimeOccured) / timeToSurvive;
        }

        public override string GetChallengeRequirement()
        {
            return "Stay alive for " + timeToSurvive + " seconds.";
        }

        public override void OnEventRecorded(RecordedEvent newEvent)
        {
            // Any event starts the clock when none is set; a GameStart event always restarts it.
            if (firstEvent == null || newEvent.EventType == RecordedEvent.EventFlags.GameStart)
            {
                firstEvent = newEvent;
            }
            // Example: start at 5 and timeToSurvive 30: an event at 35 does not achieve, one at
            // 35.2 does.
            if (firstEvent != null && newEvent.TimeOccured - firstEvent.TimeOccured > timeToSurvive)
            {
                MarkAsAcheived();
            }
        }

        protected override void ResetState()
        {
            firstEvent = null;
        }
    }
}
