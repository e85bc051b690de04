/*
 * Shows a random line from a list on a text label, changes it on each entry into Ingame, and
 * switches to pause text when the game pauses. Optionally the first few times the component awakes
 * it shows a fixed default text instead. Those appearances are counted in PlayerPrefs under an ID
 * kept for each component.
 */
using UnityEngine;
using TMPro;

namespace Calnetra
{
    public class RandomPlayText : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text = null;
        [SerializeField] private string[] textOptions = null;

        [SerializeField] private bool displayDefaultText = false;

        [SerializeField] private string defaultText = null;

        [SerializeField] private string pauseText = null;

        [SerializeField, HideInInspector]
        private string trackingID = null;

        bool lockedDefaultAppearance = false;

        [SerializeField]
        private int defaultTextAppearences = 1;

        void Reset()
        {
            ValidateTrackingID();
        }

        void ValidateTrackingID()
        {
            // The ID is made once, on Reset, and saved with the component (hidden in the
            // Inspector), so its PlayerPrefs count stays with this instance.
            if (trackingID == null || trackingID == string.Empty)
            {
                // Two random ints in 8-digit hex give a 16-digit suffix.
                trackingID = "RandomText:" + UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString("X8") + UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString("X8");
            }
        }


        void Awake()
        {
            GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;
            GameManager.OnPauseChanged += GameManager_OnPauseChanged;

            // The stored count is the number of default appearances so far. With
            // defaultTextAppearences at 1, the first awake stores 1 and locks, and later awakes
            // read 2 and skip. The count rises only when the default is shown.
            int newValue = PlayerPrefs.GetInt(trackingID, 0) + 1;

            // Appears only when displayDefaultText is set.
            if (displayDefaultText && newValue <= defaultTextAppearences)
            {
                PlayerPrefs.SetInt(trackingID, newValue);
                // The lock lasts for this component's lifetime, so every NextText call shows the
                // default text.
                lockedDefaultAppearance = true;
            }

            NextText();
        }

        void OnDestroy()
        {
            GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
            GameManager.OnPauseChanged -= GameManager_OnPauseChanged;
        }

        private void GameManager_OnPauseChanged()
        {
            // Unpausing does not restore the previous text; a new line comes on the next entry
            // into Ingame.
            if (GameManager.Paused)
            {
                text.text = pauseText;
            }
        }

        void NextText()
        {
            if (lockedDefaultAppearance)
            {
                text.text = defaultText;
            }
            else
            {
                text.text = textOptions[UnityEngine.Random.Range(0, textOptions.Length)];
            }
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState oldGameState)
        {
            // A new line is picked only on entering Ingame from EndGame, Ingame or Pregame.
            if (oldGameState == GameManager.GameState.EndGame || oldGameState == GameManager.GameState.Ingame || oldGameState == GameManager.GameState.Pregame)
            {
                if (GameManager.CurrentGameState == GameManager.GameState.Ingame)
                {
                    NextText();
                }
            }
        }
    }
}
