/**
 * Assumptions:
 * 
 * No language string key doesn't exist in all languages
 * or doesn't exist at all
 *
 * No language code key isn't in all language objects
 * 
 * All language string keys start off as valid C# variables
 * and are case sensitve
 */

using System;
using System.Collections.Generic;
using System.Linq;
using Aurora.Unity;
using UnityEngine;
using Debug = Aurora.Diagnostics.Debug;

namespace Aurora.LocalisationSystem
{
    /// <summary>
    /// Static store of every loaded language, shared process-wide. LoadLanguage parses one file
    /// into a key-to-text table for its language code. GetLanguageString looks text up; when a
    /// language or key is missing it logs an error and returns a fixed marker string instead of
    /// throwing.
    /// </summary>
    public class Localisation
    {
        /// <summary>
        /// Maps a language code to a table of string key to text. Each LoadLanguage call replaces
        /// the whole inner table for its code.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> languageStrings = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Maps a language code to the display name read from the header of the same file.
        /// </summary>
        private static Dictionary<string, string> languageNames = new Dictionary<string, string>();

        /// <summary>
        /// Not checked against the loaded languages, so the default "en" resolves only if a file
        /// with that code was loaded.
        /// </summary>
        public static string ActiveLangauge { get; private set; } = "en";
        /// <summary>
        /// Raised with the new code, but only when SetActiveLanguage actually changes the value.
        /// </summary>
        public static event Action< string > OnActiveLanguageChanged;

        public static string GetLanguageString( string stringKey )
        {
            return GetLanguageString( stringKey, ActiveLangauge );
        }

        /// <summary>
        /// Unlike GetLanguageString, this does not catch an unknown code: the dictionary indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public static string GetLanguageName( string languageCode )
        {
            return languageNames[ languageCode ];
        }

        /// <summary>
        /// The code is accepted even if it was never loaded. Later lookups with it then log an
        /// error and return the marker.
        /// </summary>
        public static void SetActiveLanguage( string languageCode )
        {
            if ( ActiveLangauge != languageCode )
            {
                ActiveLangauge = languageCode;
                OnActiveLanguageChanged?.Invoke( languageCode );
            }
        }

        /// <summary>
        /// Null arguments throw. A missing language or key logs an error and returns the marker
        /// string, so UI shows the marker rather than failing.
        /// </summary>
        public static string GetLanguageString( string stringKey, string languageCode )
        {
            if ( languageCode == null )
            {
                throw new ArgumentNullException( $"{nameof( languageCode )} is null!" );
            }

            if ( stringKey == null )
            {
                throw new ArgumentNullException( $"{nameof( stringKey )} is null!" );
            }

            if ( !languageStrings.ContainsKey( languageCode ) )
            {
                Debug.LogError( $"Language \"{languageCode}\" has not been loaded!" );
                return "==LOCALISATION_ERROR==";
            }

            if ( !languageStrings[ languageCode ].ContainsKey( stringKey ) )
            {
                Debug.LogError( $"Language string key \"{stringKey}\" doesn't exist in this language! (Language Code: \"{languageCode}\")" );
                return "==LOCALISATION_ERROR==";
            }

            return languageStrings[ languageCode ][ stringKey ];
        }

        /// <summary>
        /// Builds the union of keys over all languages, with duplicates collapsed by the HashSet.
        /// The order of the returned array is not defined.
        /// </summary>
        public static string[] GetAllStringKeys()
        {
            HashSet<string> allStrings = new HashSet<string>();
            foreach ( KeyValuePair<string, Dictionary<string, string>> languageStringPair in languageStrings )
            {
                foreach ( KeyValuePair<string, string> languageString in languageStringPair.Value )
                {
                    if ( !allStrings.Contains( languageString.Key ) )
                    {
                        allStrings.Add( languageString.Key );
                    }
                }
            }
            return allStrings.ToArray();
        }

        /// <summary>
        /// Gives the same set as the keys of languageStrings, since dictionary keys are already
        /// unique.
        /// </summary>
        public static string[] GetAllLanguageCodes()
        {
            HashSet<string> allCodes = new HashSet<string>();
            foreach ( KeyValuePair<string, Dictionary<string, string>> languageStringPair in languageStrings )
            {
                if ( !allCodes.Contains( languageStringPair.Key ) )
                {
                    allCodes.Add( languageStringPair.Key );
                }
            }
            return allCodes.ToArray();
        }

        /// <summary>
        /// Display names are de-duplicated, so two codes with the same name give one entry. The
        /// array therefore need not line up with GetAllLanguageCodes.
        /// </summary>
        public static string[] GetAllLanguageNames()
        {
            HashSet<string> allNames = new HashSet<string>();
            foreach ( KeyValuePair<string, string> languageNamePair in languageNames)
            {
                if ( !allNames.Contains( languageNamePair.Value ) )
                {
                    allNames.Add( languageNamePair.Value );
                }
            }
            return allNames.ToArray();
        }


        /// <summary>
        /// Parses text of the form "code" : "name" , "key" : "value" , ... in which every pair, the
        /// header included, must be followed by a comma; whitespace between tokens is ignored.
        /// Example: "en" : "English" , "hi" : "Hello" , stores the name English and en[hi] = Hello.
        /// A missing separator, an unterminated quote or a header with no pair after it throws.
        /// </summary>
        public static void LoadLanguage( string langaugeFileContents )
        {
            string dataString = langaugeFileContents;

            string languageCode     = string.Empty;
            string languageName     = string.Empty;
            string stringKey        = string.Empty;
            string stringValue      = string.Empty;

            ExtractQuotedString( ref dataString, ref languageCode );
            ExtractSeperator( ':', ref dataString ); // Assert ':'
            ExtractQuotedString( ref dataString, ref languageName );
            ExtractSeperator( ',', ref dataString ); // Assume ','

            // The new table is registered before any pair is parsed. An exception mid-file
            // therefore leaves this code with only the pairs read so far, and its previous table
            // is already gone.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            if ( !languageStrings.ContainsKey( languageCode ) )
            {
                languageStrings.Add( languageCode, dictionary );
            }
            else
            {
                languageStrings[ languageCode ] = dictionary;
            }
            if ( !languageNames.ContainsKey( languageCode ) )
            {
                languageNames.Add( languageCode, languageName );
            }
            else
            {
                languageNames[ languageCode ] = languageName;
            }

            // Each pass consumes a key, ':', a value and ','. The loop ends only when that comma
            // leaves nothing behind, so the last pair needs a trailing comma. A key repeated in
            // one file makes Dictionary.Add throw.
            while ( true )
            {
                stringKey   = string.Empty;
                stringValue = string.Empty;
                ExtractQuotedString( ref dataString, ref stringKey );
                ExtractSeperator( ':', ref dataString ); // Assert ':'
                ExtractQuotedString( ref dataString, ref stringValue );
                dictionary.Add( stringKey, stringValue );
                ExtractSeperator( ',', ref dataString ); // Assume ','

                if ( dataString.Length <= 0 )
                {
                    break;
                }
            }

        }

        private static void ExtractSeperator( char separator, ref string dataString )
        {
            string ignore = string.Empty;
            ExtractSeperator( separator, ref dataString, ref ignore );
        }

        /// <summary>
        /// Trims, requires the next character to be the separator, removes it and trims again, so
        /// dataString always starts at the next token. It throws on end of string or on any other
        /// character. Example: '  : "x"' becomes '"x"'.
        /// </summary>
        private static void ExtractSeperator( char separator, ref string dataString, ref string extractedString )
        {
            dataString = dataString.Trim();
            if ( dataString.Length < 1 )
            {
                throw new Exception( $"Expected ' {separator} ', but got end of string" );
            }
            char c = dataString[ 0 ];
            if ( c != separator )
            {
                throw new Exception( $"Expected ' {separator} ', but got ' {c} '" );
            }
            dataString = dataString.Substring( 1, dataString.Length - 1 ).Trim();
        }

        /// <summary>
        /// Advances past one quoted string and discards its text.
        /// </summary>
        private static void ExtractQuotedString( ref string dataString )
        {
            string ignore = string.Empty;
            ExtractQuotedString( ref dataString, ref ignore );
        }

        /// <summary>
        /// Requires dataString, after trimming, to start with a quote. It returns the text up to
        /// the matching closing quote and leaves dataString trimmed after that quote.
        /// </summary>
        private static void ExtractQuotedString( ref string dataString, ref string extractedString )
        {
            if ( dataString == null )
            {
                throw new ArgumentNullException( "String is null!" );
            }

            dataString = dataString.Trim();
            if ( dataString.Length < 1 )
            {
                throw new Exception( "Expected ' \" ', but got end of string" );
            }
            if ( dataString[ 0 ] != '"' )
            {
                throw new Exception( $"Expected ' \" ', but got ' {dataString[ 0 ]} '" );
            }

            int start   = 1;
            int end     = 1;
            int search  = 1;
            // Searches for the closing quote, skipping any quote directly preceded by a backslash.
            // The backslash stays in the extracted text and is not unescaped. Example: for "a\"b"
            // the quote at index 3 follows a backslash, so the search goes on to index 5 and
            // extracts a\"b.
            while ( search < dataString.Length )
            {
                end = dataString.IndexOf( '"', search );
                if ( end == -1 )
                {
                    throw new Exception( "Expected ' \" ', but got end of string" );
                }
                if ( dataString[ end - 1 ] == '\\' )
                {
                    search = end + 1;
                    if ( search >= dataString.Length )
                    {
                        throw new Exception( "Expected ' \" ', but got end of string" );
                    }
                }
                else
                {
                    break;
                }
            }

            int length = end - start;
            extractedString = dataString.Substring( start, length );
            // Removes the opening quote, the content and the closing quote (length + 2
            // characters), then trims. Example: "ab" : "c", has length 2, so four characters go
            // and : "c", remains.
            dataString = dataString.Substring( length + 2, dataString.Length - ( length + 2 ) ).Trim();
        }

        
    }
}
