/*
 * Plays the pooled menu swap sound on every pause change and on selected game state changes.
 */
using UnityEngine;

namespace Calnetra
{
    public class MenuSoundController : MonoBehaviour
    {
        [SerializeField]
        private GameObject menuSwapSound;

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so a destroyed controller stops
            // receiving the static events.
            GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;
            GameManager.OnPauseChanged += GameManager_OnPauseChanged;
        }

        private void OnDestroy()
        {
            GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
            GameManager.OnPauseChanged -= GameManager_OnPauseChanged;
        }

        private void GameManager_OnPauseChanged()
        {
            MakeSound();
        }

        private void MakeSound()
        {
            Torvalia.ObjectPooler.Withdraw(menuSwapSound);
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState oldState)
        {
            GameManager.GameState newState = GameManager.CurrentGameState;

            // Sound plays when entering any state listed here, when returning to Ingame from Stats
            // or Settings, and when entering or leaving either detail view. Other changes, such as
            // Ingame to EndGame, are silent.
            if (newState == GameManager.GameState.MainMenu ||
                newState == GameManager.GameState.Stats ||
                newState == GameManager.GameState.Settings ||
                newState == GameManager.GameState.Pregame)
            {
                MakeSound();
            }
            else if (newState == GameManager.GameState.Ingame &&
                     (oldState == GameManager.GameState.Stats ||
                      oldState == GameManager.GameState.Settings))
            {
                MakeSound();
            }
            else if (newState == GameManager.GameState.AccountLevelDetail ||
                     newState == GameManager.GameState.WorldRankingDetail)
            {
                MakeSound();
            }
            else if (oldState == GameManager.GameState.AccountLevelDetail ||
                     oldState == GameManager.GameState.WorldRankingDetail)
            {
                MakeSound();
            }
        }
    }
}
