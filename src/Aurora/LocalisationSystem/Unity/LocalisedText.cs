/*
 * Unity component that fills a UI Text with a localised string looked up by key, either in the
 * active language or in a fixed override code. It rewrites the text whenever the active language
 * changes.
 */
using Aurora.LocalisationSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Aurora.LocalisationSystem.Unity
{
    public class LocalisedText : MonoBehaviour
    {
        // Reference to Text UI component
        [SerializeField]
        private Text textField;

        [SerializeField]
        private LocalisedStringKey stringKey;

        [SerializeField]
        private LanguageCode languageCodeOverride;

        [SerializeField]
        private bool useActiveLanguage = true;

        /// <summary>
        /// Subscribes before the first update, so a language change from this point on is not
        /// missed.
        /// </summary>
        private void Awake()
        {
            Localisation.OnActiveLanguageChanged += Localisation_OnActiveLanguageChanged;
            UpdateText();
        }

        private void Localisation_OnActiveLanguageChanged( string languageCode )
        {
            // With an override language, switching the active language leaves the text untouched.
            if ( useActiveLanguage )
            {
                UpdateText();
            }
        }

        private void OnDestroy()
        {
            // The event is static and would keep calling this component after destruction without
            // this unsubscribe.
            Localisation.OnActiveLanguageChanged -= Localisation_OnActiveLanguageChanged;
        }

        private void UpdateText()
        {
            if ( textField == null )
            {
                Debug.LogWarning( $"{nameof( textField )} reference is null!" );
                return;
            }

            if ( useActiveLanguage )
            {
                // LocalisedStringKey and LanguageCode convert implicitly to the plain strings that
                // Localisation expects.
                textField.text = Localisation.GetLanguageString( stringKey );
            }
            else
            {
                textField.text = Localisation.GetLanguageString( stringKey, languageCodeOverride );
            }
        }

        // Editor only code
        // ----------------
        private void OnValidate()
        {
            // Runs when inspector values change, so the shown text follows the chosen key and
            // language.
            UpdateText();
        }

        private void Reset()
        {
            textField = GetComponent<Text>();
        }
    }
}
