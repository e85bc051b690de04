/*
 * Raises or lowers an AudioSource's pitch by one step each time the source is enabled in play mode
 * with play on awake set. The step falls back when the sound has not played for a while. Step
 * counts and last play times live in a static dictionary keyed by guid, so every instance sharing
 * a guid shares one progression. Outside play mode, Awake gives the component a fresh guid. In
 * play mode the serialized guid is kept, so runtime copies of one object count together.
 */
using Aurora.TimeSystem.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Aurora.Unity
{
    [ExecuteInEditMode]
    public class PitchShiftOnRepeat : TimeBehaviour
    {
        [SerializeField]
        private AudioSource audioSource;

        [SerializeField]
        private PitchDirection pitchDirection;

        [SerializeField]
        private string guid;

        private struct PitchStepInfo
        {
            public PitchStepInfo(int pitchStepsTaken, float timeLastPlayed)
            {
                TimeLastPlayed = timeLastPlayed;
                PitchStepsTaken = pitchStepsTaken;
            }

            public int PitchStepsTaken { get; private set; }

            public float TimeLastPlayed { get; private set; }
        }

        /// <summary>
        /// Shared across all instances for the lifetime of the static field. Entries are added or
        /// overwritten here but never removed.
        /// </summary>
        private static Dictionary<string, PitchStepInfo> allPitchStepInfo =
            new Dictionary<string, PitchStepInfo>();

        private enum PitchDirection
        {
            PitchUp,
            PitchDown
        }

        [SerializeField]
        private FloatRange pitchRange = new FloatRange(1f, 2f);

        [SerializeField]
        private int totalPitchSteps = 10;

        [SerializeField]
        private float firstRevertDelay = 1f;

        [SerializeField]
        private float revertDelay = .5f;
        
        private void Reset()
        {
            GetNewGUID();
        }

        private void GetNewGUID()
        {
            guid = Guid.NewGuid().ToString();
        }

        private void Awake()
        {
            if (!Application.isPlaying)
            {
                // We do not update the GUID in PlayMode, or it will break the system
                GetNewGUID();
            }
        }

        private void AudioSourceWarning()
        {
            Debug.LogWarning($"{nameof(PitchShiftOnRepeat)} doesn't have an {nameof(AudioSource)} reference!");
        }

        private void UpdatePitch()
        {
            if (audioSource == null)
            {
                AudioSourceWarning();
                return;
            }

            // With no entry yet, the step count is zero and the last time is negative infinity, so
            // no decay applies.
            var pitchStepInfo = new PitchStepInfo(0, float.NegativeInfinity);

            if (allPitchStepInfo.ContainsKey(guid))
            {
                pitchStepInfo = allPitchStepInfo[guid];
            }

            float timeSinceLast = (float)Time - pitchStepInfo.TimeLastPlayed;
            int pitchStepsTaken = pitchStepInfo.PitchStepsTaken;

            // One step decays after firstRevertDelay, then one more per revertDelay. Example: 4
            // steps, delays of 1 and 0.5, and 2.2 s elapsed give 1.2 s left and 3 steps, then 0.7
            // s and 2 steps, then 0.2 s and 1 step; the play below raises it to 2.
            if (pitchStepsTaken > 0 && timeSinceLast > firstRevertDelay)
            {
		        timeSinceLast -= firstRevertDelay;
                pitchStepsTaken--;

		        while (pitchStepsTaken > 0 && timeSinceLast > revertDelay)
                {
			        timeSinceLast -= revertDelay;
			        pitchStepsTaken--;
		        }
            }

            // Calculate what this sound's pitch step is.
            pitchStepsTaken = Mathf.Clamp(pitchStepsTaken + 1, 0, totalPitchSteps);

            // Pitch grows geometrically with the step: minimum × (max/min)^(steps/total). Example:
            // with range 1..2 and 10 steps, step 1 gives about 1.07 and step 10 gives 2. Each play
            // adds a step, so the minimum itself is never set.
            if (pitchDirection == PitchDirection.PitchUp)
            {
                double stepRatio = Math.Pow(pitchRange.Maximum / pitchRange.Minimum, 
                    1f / totalPitchSteps);

                audioSource.pitch = pitchRange.Minimum * (float)Math.Pow(stepRatio, pitchStepsTaken);
            }
            else if (pitchDirection == PitchDirection.PitchDown)
            {
                double stepRatio = Math.Pow(pitchRange.Minimum / pitchRange.Maximum,
                    1f / totalPitchSteps);

                audioSource.pitch = pitchRange.Maximum * (float)Math.Pow(stepRatio, pitchStepsTaken);
            }
            else
            {
                throw new NotImplementedException();
            }

            // The stored time lets the next play work out how much decay has passed.
            allPitchStepInfo[guid] = new PitchStepInfo(pitchStepsTaken, (float)Time);
        }

        private void OnEnable()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (audioSource == null)
            {
                AudioSourceWarning();
                return;
            }

            // Pitch is only set for sources that play on awake; this component does not start
            // playback itself.
            if (audioSource.playOnAwake)
            {
                UpdatePitch();
            }
        }
    }
}
