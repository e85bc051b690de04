/*
 * Keeps the UI event system's selection in step with the game's state and pause status. A single
 * instance subscribes to GameManager's state and pause events in Awake and unsubscribes in
 * OnDestroy. A state change selects the first matching entry in defaults, pausing selects
 * onPausedSelect, and unpausing clears the selection. SetDefaultSelection reapplies this on demand
 * and needs an instance to have run Awake first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Calnetra
{
    public class DefaultSelectionController : MonoBehaviour
    {
        [System.Serializable]
        private class SelectionInfo
        {
            [SerializeField]
            private GameManager.GameState gameState;
            [SerializeField]
            private Selectable selection;

            public GameManager.GameState GameState { get { return gameState; } }
            public Selectable Selection { get { return selection; } }
        }

        private static DefaultSelectionController instance;

        [SerializeField]
        private Selectable onPausedSelect;
        [SerializeField]
        private List<SelectionInfo> defaults = new List<SelectionInfo>();


        /// <summary>
        /// While paused in Ingame or Pregame, this reapplies the pause selection; every other case,
        /// including being paused in another state, uses the per-state defaults.
        /// </summary>
        public static void SetDefaultSelection()
        {
            if (GameManager.Paused)
            {
                if (GameManager.CurrentGameState == GameManager.GameState.Ingame ||
                    GameManager.CurrentGameState == GameManager.GameState.Pregame)
                {
                    instance.GameManager_OnPauseChanged();
                    return;
                }
            }

            instance.SetSelection();
        }



        private void Awake()
        {
            // A duplicate removes only this component, not its GameObject, and skips event
            // registration.
            if (instance != null)
            {
                Destroy(this);
                return;
            }

            instance = this;

            GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;
            GameManager.OnPauseChanged += GameManager_OnPauseChanged;
        }

        /// <summary>
        /// Unsubscribes so the static events stop calling into a destroyed instance.
        /// </summary>
        private void OnDestroy()
        {
            GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
            GameManager.OnPauseChanged -= GameManager_OnPauseChanged;
        }

        private void GameManager_OnPauseChanged()
        {
            if (GameManager.Paused)
            {
                EventSystem.current.SetSelectedGameObject(onPausedSelect.gameObject);
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState oldState)
        {
            SetSelection();
        }   

        /// <summary>
        /// The first matching entry wins, and an entry with no Selectable clears the selection; if
        /// nothing matches, the current selection is left unchanged.
        /// </summary>
        private void SetSelection()
        {
            foreach (SelectionInfo selectionInfo in defaults)
            {
                if(selectionInfo.GameState == GameManager.CurrentGameState)
                {
                    EventSystem.current.SetSelectedGameObject(selectionInfo.Selection != null ? selectionInfo.Selection.gameObject : null);
                    return;
                }
            }
        }
    }
}
