/*
 * Groups explosion-destroyed brick events by their Data value, used as the key of one explosion.
 * Achieves when any group reaches bricksToDestroy. Progress is the largest group's size over the
 * target, and groups persist until ResetState.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calnetra
{
    [CreateAssetMenu(menuName = "Calnetra/Single Game Challenges/Destroy Bricks in Explosion")]
    public class DestroyBricksInExplosion : SingleGameChallenge
    {
        private static readonly RecordedEvent.EventFlags brickExplodeEvent = RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Explosion | RecordedEvent.EventFlags.Destroyed;
        [SerializeField]
        private int bricksToDestroy;
        /// <summary>
        /// Maps the raw Data of an event to every matching event that shared it.
        /// </summary>
        private Dictionary<int, List<RecordedEvent>> explosionDestructions = new Dictionary<int, List<RecordedEvent>>();

        public override float CalculateProgress()
        {
            // An empty dictionary gives 0. Example: groups of 2 and 5 with bricksToDestroy 10 give
            // 0.5.
            int max = 0;
            foreach(List<RecordedEvent> list in explosionDestructions.Values)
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
            return "Destroy " + bricksToDestroy + " bricks in a single explosion.";
        }

        public override void OnEventRecorded(RecordedEvent newEvent)
        {
            // Containment test, so events with extra flags also count.
            if ((newEvent.EventType & brickExplodeEvent) == brickExplodeEvent)
            {
                // The first event with a new key creates its list.
                if (!explosionDestructions.ContainsKey(newEvent.Data))
                {
                    explosionDestructions.Add(newEvent.Data, new List<RecordedEvent>());
                }

                List<RecordedEvent> list = explosionDestructions[newEvent.Data];
                list.Add(newEvent);
                // A target of 5 is met on the fifth brick.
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
