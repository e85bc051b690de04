using UnityEngine;

namespace Aurora.LocalisationSystem.Unity
{
    /**
     * Do not use this to store any information at runtime as it
     * will not be saved when entering play mode
     */
    [System.Serializable]
    public struct LocalisedStringKey
    {
        [SerializeField]
        private string stringKey;

        /// <summary>
        /// Yields the stored key unchanged, for passing directly to Localisation lookups.
        /// </summary>
        public static implicit operator string( LocalisedStringKey key )
        {
            return key.stringKey;
        }
    }
}
