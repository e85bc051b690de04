/*
 * Serializable holder for a language code string set in the inspector, which converts implicitly
 * to a plain string.
 */
using UnityEngine;

namespace Aurora.LocalisationSystem.Unity
{
    [System.Serializable]
    public struct LanguageCode
    {
        [SerializeField]
        private string languageCode;

        public static implicit operator string( LanguageCode key )
        {
            return key.languageCode;
        }
    }
}
