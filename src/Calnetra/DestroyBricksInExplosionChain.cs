/*
 * Groups explosion-destroyed brick events by their exact TimeOccured, treating events with the
 * same timestamp as one chain. Achieves when a group reaches bricksToDestroy. Progress is the
 * largest group's size over the target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calnetra
{
    [CreateAssetMenu(menuName = "Calnetra/Single Game Challenges/Destroy Bricks in Explosion Chain")]
    public class DestroyBricksInExplosionChain : SingleGameChallenge
    {
        private static readonly RecordedEvent.EventFlags brickExplodeEvent = RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Explosion | RecordedEvent.EventFlags.Destroyed;
        [SerializeField]
        private int bricksToDestroy;
        /// <summary>
        /// Float keys are compared exactly, so events even slightly apart in time form separate
        /// groups.
        /// </summary>
        private Dictionary<float, List<RecordedEvent>> explosionDestructions = new Dictionary<float, List<RecordedEvent>>();

        public override float CalculateProgress()
        {
            int max = 0;
            // With no groups the result is 0; groups of 3 and 4 with a target of 8 give 0.5.
            foreach (List<RecordedEvent> list in explosionDestructions.Values)
            {
                if (list.Count > max)
                {
                    max = list.Count;
                }
            }
            return max / (float)bricksToDestroy;
        }

        public override string GetChallengeRequirement()
        {
            return "Destroy " + bricksToDestroy + " bricks in any explosion chain.";
        }

        public override void OnEventRecorded(RecordedEvent newEvent)
        {
            // Events carrying extra flags also match.
            if ((newEvent.EventType & brickExplodeEvent) == brickExplodeEvent)
            {
                if (!explosionDestructions.ContainsKey(newEvent.TimeOccured))
                {
                    explosionDestructions.Add(newEvent.TimeOccured, new List<RecordedEvent>());
                }

                List<RecordedEvent> list = explosionDestructions[newEvent.TimeOccured];
                list.Add(newEvent);
                // Example: with bricksToDestroy 4, the fourth event at one timestamp achieves.
                if (list.Count >= bricksToDestroy)
                {
                    MarkAsAcheived();
                }
            }
        }

        protected override void ResetState()
        {
            explosionDestructions.Clear();
        }
    }
}
