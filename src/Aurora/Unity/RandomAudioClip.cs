/*
 * When enabled, assigns a random clip from an AudioClipGroup to the AudioSource and plays it,
 * provided the source is set to play on awake.
 */
using UnityEngine;

namespace Aurora.Unity
{
    public class RandomAudioClip : MonoBehaviour
    {
        [SerializeField]
        private AudioClipGroup audioClips;

        [SerializeField]
        private AudioSource audioSource;

        private void OnEnable()
        {
            if (audioSource == null)
            {
                AudioSourceWarning();
                return;
            }

            if (audioSource.playOnAwake)
            {
                PickNewSound();
                // Play runs even if PickNewSound returned early, in which case the source keeps
                // its previous clip.
                audioSource.Play();
            }
        }

        private void AudioSourceWarning()
        {
            Debug.LogWarning($"{nameof(RandomAudioClip)} doesn't have a reference to an {nameof(AudioSource)}!");
        }

        private void PickNewSound()
        {
            if (audioSource == null)
            {
                AudioSourceWarning();
                return;
            }
            
            
            if (audioClips == null)
            {
                Debug.LogError($"{nameof(RandomAudioClip)} doesn't have a reference to an {nameof(AudioClipGroup)}!");
                return;
            }

            if (audioClips.Assets.Count == 0)
            {
                Debug.LogError($"{nameof(RandomAudioClip)} {nameof(AudioClipGroup)} reference doesn't have any {nameof(AudioClip)}s!");
                return;
            }

            // Random.Range with integers excludes the upper bound, so any index from 0 to Count -
            // 1 can be chosen.
            audioSource.clip = audioClips.Assets[Random.Range(0, audioClips.Assets.Count)];
        }
    }
}
