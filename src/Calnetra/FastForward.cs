/*
 * Completes once GameManager's fast-forward time for this round reaches requiredTotalTime, and
 * reports whole seconds of that time against that requirement. Once reached, completion stays set
 * for this instance.
 */
using Calnetra;
using System;
using UnityEngine;

namespace Calnetra
{
    public class FastForward : MacroChallenge 
    {
        [SerializeField, Range(0, 600)]
        private int requiredTotalTime;

        /// <summary>
        /// Set by CheckProgress and never cleared in this class.
        /// </summary>
        private bool complete;

        public override bool CheckCompletion()
        {
            // This call is made for its side effect of setting complete.
            CheckProgress();
            return complete;
        }

        public override int CheckProgress()
        {
            if(GameManager.TotalFastFowardTimeThisRound >= requiredTotalTime)
            {
                complete = true;
            }

            return (int)GameManager.TotalFastFowardTimeThisRound;
        }

        public override int MaximumProgress()
        {
            return requiredTotalTime;
        }

        public override bool ReportsProgress()
        {
            return true;
        }
    }
}
