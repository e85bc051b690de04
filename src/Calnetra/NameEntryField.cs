/*
 * Binds a text field to the player's stored display name. It first shows the platform persona name
 * and replaces it whenever a stored name is downloaded. Once login has happened, it shows the
 * stored name and wires submit, so each submitted text is sent as the new display name.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using Steamworks;
using PlayFab.ClientModels;

namespace Calnetra
{
    public class NameEntryField : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField inputField;

        void Awake()
        {
            // Shows the platform persona name as a default until a stored display name arrives,
            // and gives it as the display name only while none is known.
            inputField.text = SteamFriends.GetPersonaName();
            if (string.IsNullOrEmpty(PlayFabManager.GetDisplayName()))
            {
                PlayFabManager.ChangeDisplayName(SteamFriends.GetPersonaName());
            }
            // This handler updates the field each time a name is downloaded, including after the
            // player has edited it.
            PlayFabManager.DisplayNameDownloaded += name => inputField.text = name;

            // Waits for login if needed; if already logged in, the handler runs immediately
            // instead.
            if (!PlayFabManager.IsLoggedIn)
            {
                PlayFabManager.OnLoggedIn += PlayFabManager_OnLoggedIn;
            }
            else
            {
                PlayFabManager_OnLoggedIn();
            }
        }

        private void PlayFabManager_OnLoggedIn()
        {
            string displayName = PlayFabManager.GetDisplayName();
            // Null or empty means no name is stored, so the persona name stays in the field.
            if (displayName != null && displayName != string.Empty)
            {
                inputField.text = PlayFabManager.GetDisplayName();              
            }

            // Submit is wired only here, so submissions are not sent before login.
            inputField.onSubmit.AddListener(OnNameSubmit);
        }

        private void OnNameSubmit(string newText)
        {
            PlayFabManager.ChangeDisplayName(newText);          
        }

        

    }

    
}
