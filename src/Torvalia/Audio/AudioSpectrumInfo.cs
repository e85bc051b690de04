/*
 * Serializable value that names which spectrum to read: an AudioSource, a sample count and an FFT
 * window. Matches reports whether two such descriptions are the same in all three, and listeners
 * are shared on that basis.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Torvalia.Audio
{
    [Serializable]
    public struct AudioSpectrumInfo
    {
        public AudioSpectrumInfo(AudioSource source, AudioSpectrumSampleCount sampleCount, FFTWindow fftWindow)
        {
            audioSource = source;
            this.sampleCount = sampleCount;
            this.fftWindow = fftWindow;
        }
        
        
        public AudioSpectrumSampleCount SampleCount { get { return sampleCount; } }
        public FFTWindow FFTWindow { get { return fftWindow; } }
        public AudioSource AudioSource { get { return audioSource; } }

        [SerializeField] AudioSource audioSource;
        [SerializeField] AudioSpectrumSampleCount sampleCount;
        [SerializeField] FFTWindow fftWindow;

        public bool Matches(AudioSpectrumInfo otherInfo)
        {
            // The source is compared by reference, so two sources with identical settings still
            // count as different spectra.
            if (otherInfo.AudioSource != AudioSource)
                return false;

            if (otherInfo.FFTWindow != FFTWindow)
                return false;

            if (otherInfo.SampleCount != SampleCount)
                return false;

            return true;
        }
    }
}
