/*
 * Randomises an AudioSource's volume and pitch once in Awake by scaling each with a random factor
 * around 1.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Telnerex
{
    public class AudioVariation : MonoBehaviour
    {
        [SerializeField]
        private AudioSource audioSource;
        [SerializeField]
        private VarianceType varianceType;
        [SerializeField]
        public float volumeVariance;
        [SerializeField]
        public float pitchVariance;

        /// <summary>
        /// Both modes give the same range: a Percentage variance of 10 and a Fraction variance of
        /// 0.1 each scale by 0.9 to 1.1.
        /// </summary>
        private enum VarianceType
        {
            Percentage,
            Fraction,
        }

        private void Awake()
        {
            if (varianceType == VarianceType.Percentage)
            {
                audioSource.volume *= 0.01f * (100f + Random.Range(-volumeVariance, volumeVariance));
                audioSource.pitch *= 0.01f * (100f + Random.Range(-pitchVariance, pitchVariance));
            }
            else if (varianceType == VarianceType.Fraction)
            {
                audioSource.volume *= 1f + Random.Range(-volumeVariance, volumeVariance);
                audioSource.pitch *= 1f + Random.Range(-pitchVariance, pitchVariance);
            }
        }
    }
}
