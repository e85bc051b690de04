/*
 * Drives an Animator for a score progress bar. It passes on the game state and pause flag, fires a
 * trigger for non-silent score gains, and feeds a progress value measured against the high score
 * captured when play starts.
 */
using UnityEngine;

namespace Calnetra
{
    public class ScoreBar : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared by every bar and refreshed on each entry into Ingame.
        /// </summary>
        static int highscoreAtStart = 100000;

        [SerializeField]
        private Animator animator = null;

        MaterialPropertyBlock propBlock;

        void Awake()
        {
            propBlock = new MaterialPropertyBlock();
            GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;
            GameManager.OnScoreAdded += GameManager_OnScoreAdded;
        }

        private void GameManager_OnScoreAdded(ScoreAddData obj)
        {
            if (!obj.Silent&& animator.isInitialized)
            {
                animator.SetTrigger("scoreIncrease");
            }
        }

        void OnDestroy()
        {
            GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
            GameManager.OnScoreAdded -= GameManager_OnScoreAdded;
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState oldGameState)
        {
            SetAnimatorState();

            if (GameManager.CurrentGameState == GameManager.GameState.Ingame)
            {
                // The 100000 floor keeps a low high score from filling the bar after only a few
                // points.
                highscoreAtStart = Mathf.Max(100000, PlayFabStatManager.GetStatValue(TrackedStat.Highscore));
            }
        }

        void OnEnable()
        {
            SetAnimatorState();
        }

        void SetAnimatorState()
        {
            if(animator.isInitialized)
            {
                animator.SetInteger("GameState", (int)GameManager.CurrentGameState);
            }
        }

        void Update()
        {
            float fillAmount = 0;

            if (GameManager.CurrentScore > highscoreAtStart)
            {
                // Past the target the fill keeps rising toward 2 without reaching it. E.g. a
                // target of 100000 and a score of 200000 give 1.5, and a score of 50000 gives 0.5.
                fillAmount = 2 - highscoreAtStart / (float)GameManager.CurrentScore;
            }
            else
            {
                fillAmount = GameManager.CurrentScore / (float)highscoreAtStart;
            }

            if (animator != null)
            {
                // Scaled by 1000, so the parameter runs from 0 toward 2000.
                animator.SetFloat("Progress", (fillAmount * 1000));
            }

            if (animator != null)
            {
                animator.SetBool("Paused", GameManager.Paused);
            }
        }
    }
}
