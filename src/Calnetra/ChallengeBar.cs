/*
 * Drives the challenge bar's Animator and texts from outside calls and from game state changes.
 * SetDescription only queues text: the main description switches to it only while animator layer 4
 * is in its ChallengeTextIdle state, whereas the alternate text always shows the queued value.
 * SetProgress fires an increase or decrease trigger by comparing against the last value it was
 * given. On MainMenu, EndGame or Pregame the bar fires Failed and resets progress to zero.
 */
using Calnetra;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using static Calnetra.GameManager;

using TMPro;

namespace Calnetra
{
    public class ChallengeBar : MonoBehaviour 
    {
        [SerializeField]
        private Animator animator;

        [SerializeField]
        private TextMeshProUGUI description;

        [SerializeField]
        private TextMeshProUGUI altDescription;

        [SerializeField]
        private TextMeshProUGUI scoreText;

        private string currentDescription;
        private string incomingDescription;

        private float currentProgress;

        public void SetDescription(string description)
        {
            incomingDescription = description;
        }

        public void SetReward(int reward)
        {
            // Places the reward number on a new line below its label.
            scoreText.text = "REWARD:" + System.Environment.NewLine + reward.ToString();
        }

        public void SetProgress(float progress)
        {
            // Animator parameters are written only while the animator is active and enabled.
            // currentProgress is still updated, so the next call compares against the latest
            // value.
            if (animator != null && animator.gameObject.activeInHierarchy && animator.isActiveAndEnabled)
            {
                // An equal value fires neither trigger and only sets the Progress float.
                if (currentProgress < progress)
                {
                    animator.SetTrigger("scoreIncrease");
                }
                else if(currentProgress > progress)
                {
                    animator.SetTrigger("scoreDecrease");
                }

                animator.SetFloat("Progress", progress);
            }

            currentProgress = progress;
        }

        private void Update()
        {
            if(animator.GetCurrentAnimatorStateInfo(4).IsName("ChallengeTextIdle"))
            {
                currentDescription = incomingDescription;
            }

            altDescription.text = incomingDescription;
            description.text = currentDescription;

            if(animator != null)
            {
                animator.SetBool("Paused", Paused);
            }
        }

        private void Awake()
        {
            OnGameStateChanged += GameManager_OnGameStateChanged;
        }

        private void OnDestroy()
        {
            OnGameStateChanged -= GameManager_OnGameStateChanged;
        }

        private void OnEnable()
        {
            SetAnimatorState();
        }

        private void SetAnimatorState()
        {
            if (animator.isInitialized)
            {
                // The animator's integer parameter mirrors the enum's numeric value. It is written
                // only after the animator is initialised, and it is set again on enable and on
                // every state change.
                animator.SetInteger("GameState", (int)CurrentGameState);
            }
        }

        private void GameManager_OnGameStateChanged(GameState oldGameState)
        {
            SetAnimatorState();

            if(CurrentGameState == GameState.MainMenu ||
                CurrentGameState == GameState.EndGame ||
                CurrentGameState == GameState.Pregame)
            {
                if(animator.isInitialized)
                {
                    animator.SetTrigger("Failed");
                }

                SetProgress(0f);
            }
        }
    }
}
