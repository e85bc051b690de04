/*
 * Plays two intro credit sequences in turn and then hands control to the main menu. Update counts
 * frames, starts the first animation on the fourth frame, lets any key skip the current stage, and
 * finishes when the second animator reaches its end state. Finishing disables the component and
 * requests the MainMenu state; a PreCredits to MainMenu change made elsewhere also finishes it.
 */
using UnityEngine;

namespace Calnetra
{
    public class IntroCreditsController : MonoBehaviour
    {
        enum State
        {
            Pelleria,
            Otherworld,
            Completed
        }

        [SerializeField]
        private Animator pelleriaAnimator;

        [SerializeField]
        private Animator otherWorldAnimator;

        /// <summary>
        /// Starts at Pelleria, the enum's default value; PelleriaEnded moves it to Otherworld and
        /// OtherWorldEnded to Completed.
        /// </summary>
        private State state;
        private int frame;

        private void Start()
        {
            frame = 0;

            GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;
        }

        private void OnDestroy()
        {
            GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState oldState)
        {
            if (GameManager.CurrentGameState == GameManager.GameState.MainMenu &&
                oldState == GameManager.GameState.PreCredits)
            {
                OtherWorldEnded();
            }
        }

        void EndPelleria()
        {
            pelleriaAnimator.SetTrigger("PelleriaEnd");
            PelleriaEnded();
        }

        void EndOtherWorld()
        {
            otherWorldAnimator.SetTrigger("OtherWorldEnd");
            OtherWorldEnded();
        }

        /// <summary>
        /// Public, so it can be called from outside as well as by the skip in EndPelleria; it only
        /// advances the state and sets no trigger.
        /// </summary>
        public void PelleriaEnded()
        {
            state = State.Otherworld;
        }

        private void OtherWorldEnded()
        {
            state = State.Completed;
            // Disabling stops Update, so the skip and end-state checks cannot finish the sequence
            // a second time.
            enabled = false;

            GameManager.Instance.ChangeState(GameManager.GameState.MainMenu);
        }

        void Update()
        {
            if (frame == 3)
            {
                pelleriaAnimator.SetTrigger("PelleriaStart");
            }

            // Input is ignored until after the frame that fires the start trigger. The end-state
            // check runs only on frames without a skip key press.
            if (frame > 3)
            {
                if (state != State.Completed && Input.anyKeyDown)
                {
                    if (state == State.Pelleria)
                    {
                        EndPelleria();
                    }
                    else if (state == State.Otherworld)
                    {
                        EndOtherWorld();
                    }
                }
                else if (otherWorldAnimator.GetCurrentAnimatorStateInfo(0).IsName("OtherWorld Next"))
                {
                    OtherWorldEnded();
                }
            }

            frame++;
        }
    }
}
