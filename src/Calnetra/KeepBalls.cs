/*
 * Tracks the longest stretch of time during which at least ballsRequired balls were in play. With
 * dontLoseAny set, any drop in the ball count also restarts the stretch. The best stretch is kept,
 * and the challenge completes once it exceeds timeToKeep. The state advances only when
 * CheckProgress or CheckCompletion is called, so it depends on being polled regularly.
 */
using System;
using UnityEngine;

namespace Calnetra
{
    public class KeepBalls : MacroChallenge
    {
        [SerializeField, Range(0, 10)]
        private int ballsRequired = 5;

        [SerializeField, Range(0, 300)]
        private int timeToKeep = 60;

        [SerializeField]
        private bool dontLoseAny = false;

        /// <summary>
        /// int.MaxValue means no stretch is being timed, because it is always greater than
        /// Time.time.
        /// </summary>
        private float startTime = int.MaxValue;
        private int lastCount;
        private bool complete;
        private float maximumProgress;

        public override bool CheckCompletion()
        {
            CheckProgress();
            return complete;
        }

        public override int CheckProgress()
        {
            int ballCount = Ball.allBalls.Count;

            // && binds tighter than ||, so the stretch resets on a drop with dontLoseAny set, or
            // whenever the count is below the requirement. A drop is only seen relative to the
            // previous call.
            if(ballCount < lastCount && dontLoseAny || ballCount < ballsRequired)
            {
                startTime = int.MaxValue;
            }

            if (startTime > Time.time && ballCount >= ballsRequired)
            {
                startTime = Time.time;
            }

            lastCount = ballCount;

            // For example, a start at 10 s checked at 25 s gives 15. While nothing is being timed,
            // Min returns Time.time and the result is 0.
            var currentProgress = Time.time - Math.Min(startTime, Time.time);

            maximumProgress = Math.Max(maximumProgress, currentProgress);

            if(maximumProgress > timeToKeep)
            {
                complete = true;
            }

            return (int)maximumProgress;
        }

        public override int MaximumProgress()
        {
            return timeToKeep;
        }

        public override bool ReportsProgress()
        {
            return true;
        }
    }
}
