/*
 * Drives an Animator float parameter from one point of an audio spectrum. Awake fetches a shared
 * AudioSpectrumListener for the configured source, sample count and FFT window. Each frame Update
 * reads the sample at sampleLocation, scales it, and eases a stored value toward it using separate
 * rules for rising and falling input. That stored value is what reaches the Animator, and OnGUI
 * can also draw it over the raw spectrum.
 */
using UnityEngine;

namespace Torvalia.Audio
{
    public class AnimateFromAudio : MonoBehaviour
    {
        [SerializeField] Animator targetAnimator;
        /// <summary>
        /// A fraction of the spectrum from 0 to 1, which the listener clamps and maps to the
        /// nearest bin index.
        /// </summary>
        [Range(0f, 1f)] [SerializeField] private float sampleLocation;

        [SerializeField] AudioSpectrumInfo spectrumInfo;

        [SerializeField] AudioSpectrumSmoothingInfo smoothingInfo;

        [SerializeField] private bool showDebugSpectrum;

        AudioSpectrumListener spectrumListener;

        [SerializeField] string floatParameterName = "audioInput";
        
        [SerializeField] private float valueMultiplier = 1f;

        [SerializeField] private float debugValueMultiplier = 1f;

        /// <summary>
        /// Fractions of the spectrum shown by the debug view, so 0 to 1 shows every bin.
        /// </summary>
        [SerializeField] private Aurora.FloatRange debugBarRange = new Aurora.FloatRange(0, 1f);
        
        void Awake()
        {
            // GetListener hands back an existing listener if one matches spectrumInfo, so several
            // components on the same source share one spectrum read per frame.
            spectrumListener = AudioSpectrumListener.GetListener(spectrumInfo);
        }

        /// <summary>
        /// The smoothed value carried between frames; it starts at 0 and is what the Animator and
        /// the cyan debug line receive.
        /// </summary>
        private float processedSample;

        void Update()
        {
            // Sampling also runs when only the debug view is on, so the cyan line has a value to
            // show without an Animator.
            if (targetAnimator != null || showDebugSpectrum)
            {
                float sample = spectrumListener.Sample(sampleLocation) * valueMultiplier;

                if (sample > processedSample)
                    switch (smoothingInfo.IncreaseValueType)
                    {
                        case AudioSpectrumValueType.Forced:
                            processedSample = sample;
                            break;
                        case AudioSpectrumValueType.LinearCorrection:
                            // MoveTowards limits each step to speed times deltaTime, so the speed
                            // is in units per second: from 0.2 toward 0.8 at speed 2 with
                            // deltaTime 0.016 it reaches 0.232 this frame.
                            processedSample = Mathf.MoveTowards(processedSample, sample,
                                smoothingInfo.IncreaseLinearCorrectionSpeed * Time.deltaTime);
                            break;
                    }
                else if (sample < processedSample)
                    switch (smoothingInfo.DecreaseValueType)
                    {
                        case AudioSpectrumValueType.Forced:
                            processedSample = sample;
                            break;
                        case AudioSpectrumValueType.LinearCorrection:
                            processedSample = Mathf.MoveTowards(processedSample, sample,
                                smoothingInfo.DecreaseLinearCorrectionSpeed * Time.deltaTime);
                            break;
                    }

                if (targetAnimator != null)
                    targetAnimator.SetFloat(floatParameterName, processedSample);
            }
        }

        private void OnGUI()
        {
            if (showDebugSpectrum)
                AudioSpectrumDebugVisualiser.DrawDebugGUI(spectrumListener, debugBarRange, sampleLocation, debugValueMultiplier, processedSample);
        }

        void OnValidate()
        {
            // Inspector edits made during play take effect by fetching the listener again for the
            // edited spectrumInfo.
            if (Application.isPlaying)
                spectrumListener = AudioSpectrumListener.GetListener(spectrumInfo);
        }
    }
}
