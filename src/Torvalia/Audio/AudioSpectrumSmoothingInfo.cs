/*
 * Serializable settings for how a sampled value is eased. Rising and falling input each get a
 * value type, either forced to the target or moved linearly, and each gets its own speed.
 * AnimateFromAudio reads these through the getters every frame.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Torvalia.Audio
{
    [Serializable]
    public struct AudioSpectrumSmoothingInfo
    {
        [SerializeField] AudioSpectrumValueType increaseValueType;
        [SerializeField] [FormerlySerializedAs("linearCorrectSpeed")] float increaseLinearCorrectionSpeed;
        [SerializeField] AudioSpectrumValueType decreaseValueType;
        [SerializeField] [FormerlySerializedAs("linearCorrectSpeed")] float decreaseLinearCorrectionSpeed;
        
        public AudioSpectrumSmoothingInfo(AudioSpectrumValueType increaseValueType, AudioSpectrumValueType decreaseValueType,
            float increaseLinearCorrectionSpeed, float decreaseLinearCorrectionSpeed)
        {
            this.decreaseValueType = decreaseValueType;
            this.increaseValueType = increaseValueType;
            // The constructor clamps both speeds to zero or above. Values set in the Inspector are
            // deserialized into the fields directly and do not pass through this check.
            this.increaseLinearCorrectionSpeed = Math.Max(increaseLinearCorrectionSpeed, 0);
            this.decreaseLinearCorrectionSpeed = Math.Max(decreaseLinearCorrectionSpeed, 0);
        }

        public AudioSpectrumValueType IncreaseValueType { get { return increaseValueType; } }
        public AudioSpectrumValueType DecreaseValueType { get { return decreaseValueType; } }

        /// <summary>
        /// A speed of 0 with LinearCorrection keeps the value fixed in that direction.
        /// </summary>
        public float IncreaseLinearCorrectionSpeed { get { return increaseLinearCorrectionSpeed; } }
        public float DecreaseLinearCorrectionSpeed { get { return decreaseLinearCorrectionSpeed; } }
    }
}
