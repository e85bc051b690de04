/*
 * When the game enters PostGame, creates one icon for each completed challenge of each configured
 * challenge manager, cloning that manager's template under its parent. Any other game state change
 * destroys all spawned icons. The icons list is the only record of what was spawned, and
 * RemoveIcons relies on it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Calnetra.GameManager;

namespace Calnetra
{
    public class ChallengeCompletionIconController : MonoBehaviour 
    {
        [SerializeField]
        private References[] references;

        private List<GameObject> icons = new List<GameObject>();

        private void Awake()
        {
            OnGameStateChanged += GameManager_OnGameStateChanged;
        }

        private void OnDestroy()
        {
            OnGameStateChanged -= GameManager_OnGameStateChanged;
        }

        private void GameManager_OnGameStateChanged(GameState obj)
        {
            // Every state change event either spawns icons or removes them, depending on the state
            // current at that moment.
            if (CurrentGameState == GameState.PostGame)
            {
                SpawnIcons();
            }
            else
            {
                RemoveIcons();
            }
        }

        private void SpawnIcons()
        {
            for (int i = 0; i < references.Length; i++)
            {
                for (int j = 0; j < references[i].ChallengeManager.CompletedChallengeCount; j++)
                {
                    var newIcon = Instantiate(references[i].ChallengeIconTemplate);
                    // Passing false keeps the template's local position, rotation and scale
                    // relative to the new parent.
                    newIcon.transform.SetParent(references[i].ChallengeIconParent, false);
                    // The clone is activated explicitly, so it shows even when the template itself
                    // is inactive.
                    newIcon.SetActive(true);
                    icons.Add(newIcon);
                }
            }
        }

        private void RemoveIcons()
        {
            foreach (var icon in icons)
            {
                Destroy(icon);
            }

            // The list is cleared after the destroy calls so that the next spawn starts from
            // empty.
            icons.Clear();
        }

        /// <summary>
        /// One entry per challenge manager, pairing it with the template and parent used for its
        /// icons.
        /// </summary>
        [System.Serializable]
        private class References
        {
            [SerializeField]
            private GameObject challengeIconTemplate;

            [SerializeField]
            private Transform challengeIconParent;

            [SerializeField]
            private GameChallengeManager challengeManager;

            public GameObject ChallengeIconTemplate { get { return challengeIconTemplate; } }
            public Transform ChallengeIconParent { get { return challengeIconParent; } }
            public GameChallengeManager ChallengeManager { get { return challengeManager; } }
        }
    }
}
