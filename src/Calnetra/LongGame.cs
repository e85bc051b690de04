/*
 * Completes while GameManager's game timer is above requiredTime, and reports whole seconds of
 * that timer against it.
 */
using UnityEngine;

namespace Calnetra
{
    public class LongGame : MacroChallenge 
    {
        [SerializeField, Range(0, 600)]
        private int requiredTime;

        public override bool CheckCompletion()
        {
            CheckProgress();
            // The comparison is strict and nothing is stored, so the result follows the timer at
            // the moment of each call.
            return GameManager.GameTimer > requiredTime;
        }

        public override int CheckProgress()
        {
            return (int)GameManager.GameTimer;
        }

        public override int MaximumProgress()
        {
            return requiredTime;
        }

        public override bool ReportsProgress()
        {
            return true;
        }
    }
}
