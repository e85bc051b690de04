/*
 * Completes when, after a game start, the first counted event is the configured kind. For
 * Explosive that is a brick impact with an explosion; for Multiball it is a ball spawn. Paddle and
 * score events are ignored. Any other event ends the chance until the next GameStart event. The
 * handler is subscribed to EventRecorder on the first CheckCompletion call, so events before that
 * are never seen. Completion stays set for this instance once reached.
 */
using Calnetra;
using UnityEngine;

namespace Calnetra
{
    public class FirstVolley : MacroChallenge 
    {
        [SerializeField]
        private BrickType brickHitType;

        private enum BrickType
        {
            Explosive,
            Multiball
        }

        private bool complete;
        private bool hookedin;
        private bool validGame;

        public override bool CheckCompletion()
        {
            CheckProgress();

            if (!hookedin)
            {
                EventRecorder.Instance.OnEventRecorded += Instance_OnEventRecorded;
                hookedin = true;
                // Subscribing counts as a fresh start, so the first event after it is judged even
                // without a GameStart.
                validGame = true;
            }

            return complete;
        }

        private void Instance_OnEventRecorded(RecordedEvent newEvent)
        {
            if (complete)
            {
                return;
            }

            // Paddle and score events are skipped before the checks below, so they never end the
            // current chance.
            if((newEvent.EventType & RecordedEvent.EventFlags.Paddle) != 0)
            {
                return;
            }

            if ((newEvent.EventType & RecordedEvent.EventFlags.ScoreIncreased) != 0)
            {
                return;
            }

            if ((newEvent.EventType & RecordedEvent.EventFlags.GameStart) != 0)
            {
                validGame = true;
            }
            else if(validGame)
            {
                if (brickHitType == BrickType.Explosive)
                {
                    var flags = RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Explosion | RecordedEvent.EventFlags.Impacted;

                    // All three flags must be present on the same event.
                    if ((newEvent.EventType & flags) == flags)
                    {
                        complete = true;
                    }
                    else
                    {
                        validGame = false;
                    }
                }

                if (brickHitType == BrickType.Multiball)
                {
                    var flags = RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Spawned;

                    if ((newEvent.EventType & flags) == flags)
                    {
                        complete = true;
                    }
                    else
                    {
                        validGame = false;
                    }
                }
            }
        }

        /// <summary>
        /// There is no measurable progress, and ReportsProgress returns false.
        /// </summary>
        public override int CheckProgress()
        {
            return 0;
        }

        public override int MaximumProgress()
        {
            return 1;
        }

        public override bool ReportsProgress()
        {
            return false;
        }
    }
}
