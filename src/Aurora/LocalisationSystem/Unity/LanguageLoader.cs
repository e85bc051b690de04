using Aurora.Diagnostics;
using UnityEngine;

namespace Aurora.LocalisationSystem.Unity
{
    public static class LanguageLoader
    {
        /// <summary>
        /// Runs once when the runtime starts, before the first scene's Awake. It loads every
        /// TextAsset under Resources/Language in turn. A later file with the same code replaces an
        /// earlier one.
        /// </summary>
        [ RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.BeforeSceneLoad ) ]
        private static void LoadLanguages()
        {
            TextAsset[] languageFiles = Resources.LoadAll<TextAsset>( "Language/" );
            
            for(int i = 0; i < languageFiles.Length; i++)
            {
                Localisation.LoadLanguage( languageFiles[i].text );
            }
            
        }
    }
}
