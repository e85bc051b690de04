/*
 * Keeps one spectrum buffer per distinct AudioSpectrumInfo and reads it from the AudioSource at
 * most once per frame. GetListener returns a live listener that matches, or else constructs one
 * that adds itself to the static list. Each construction also passes that list's removal to the
 * Scheduler along with a timer. Every Sample call refreshes the buffer if this frame has not read
 * it yet and sets that timer back to 10.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

namespace Torvalia.Audio
{
    public class AudioSpectrumListener
    {
        private AudioSpectrumListener(AudioSpectrumInfo audioSpectrumInfo)
        {
            this.audioSpectrumInfo = audioSpectrumInfo;
            // The sample-count value cast to int is the buffer length, which Unity's
            // GetSpectrumData fills in full.
            spectrumData = new float[(int)audioSpectrumInfo.SampleCount];

            expiratonTimer = new Hourglass(10, true);
            allSnapshots.Add(this);
            Scheduler.ScheduleTask(() => allSnapshots.Remove(this), expiratonTimer);
        }

        private AudioSpectrumListener() { }


        public static AudioSpectrumListener GetListener(AudioSpectrumInfo audioSpectrumInfo)
        {
            // A linear search that returns the first listener whose source, window and count all
            // match.
            foreach (var snapshot in allSnapshots)
            {
                if (snapshot.SpectrumInfo.Matches(audioSpectrumInfo))
                {
                    return snapshot;
                }
            }
            
            return new AudioSpectrumListener(audioSpectrumInfo);
        }

        public AudioSpectrumInfo SpectrumInfo
        {
            get { return audioSpectrumInfo; }
        }
        
        
        public float Sample(float fraction)
        {
            VerifyUpdatedSnapshot();
            
            fraction = Mathf.Clamp(fraction, 0, 1f);
            // Maps the clamped fraction to the nearest bin: with 512 bins, 0.25 gives 127.75,
            // which rounds to bin 128.
            int idx = Mathf.RoundToInt(fraction * ((int) audioSpectrumInfo.SampleCount - 1));

            return spectrumData[idx];
        }

        private void VerifyUpdatedSnapshot()
        {
            // Only the first call each frame reads new data; later calls in the same frame reuse
            // the buffer.
            if (lastUpdatedFrame < Time.frameCount)
            {
                expiratonTimer.TimeRemaining = 10;
                lastUpdatedFrame = Time.frameCount;
                audioSpectrumInfo.AudioSource.GetSpectrumData(spectrumData, 0, audioSpectrumInfo.FFTWindow);
            }
        }
        
        private AudioSpectrumInfo audioSpectrumInfo;

        private float[] spectrumData;

        private int lastUpdatedFrame;

        Hourglass expiratonTimer;

        private static List<AudioSpectrumListener> allSnapshots = new List<AudioSpectrumListener>();
    }
}
