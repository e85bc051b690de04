/*
 * Drives the end-of-game score bar: it listens for game state changes, and during PostGame it
 * advances a timer up to drainPeriod, firing a Tick every time the timer crosses a multiple of
 * tickDelay. Each Tick turns the elapsed fraction into a bar progress relative to the stored high
 * score, pushes it to both animators, and updates the score text. The EndGame state resets the
 * timer, so every PostGame phase runs the drain from zero again.
 */
namespace Calnetra
{
    using UnityEngine;
    using TMPro;

    public class ScoreDrainAnimate: MonoBehaviour
    {
        [SerializeField]
        private Animator scorebar;

        [SerializeField]
        private Animator mainAnimator;

        [SerializeField]
        private TextMeshProUGUI scoreText;

        private float timer = 0;
        [SerializeField]
        private float tickDelay = 0.2f;
        [SerializeField]
        private float drainPeriod = 2;

        private void Awake()
        {
            GameManager.OnGameStateChanged+=GameManager_OnGameStateChanged;
            // The handler runs once right away because the event only reports later changes, so
            // the current state must be applied by hand.
            GameManager_OnGameStateChanged(GameManager.CurrentGameState);
            
        }

        private void OnDestroy() {
            GameManager.OnGameStateChanged-=GameManager_OnGameStateChanged;
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState obj)
        {
            // The GameState parameter is only written once the scorebar Animator is initialized;
            // before that the write is skipped.
            if (scorebar.isInitialized)
            {
                scorebar.SetInteger("GameState",(int)GameManager.CurrentGameState);
            }

            if (GameManager.CurrentGameState == GameManager.GameState.EndGame)
            {
                // Resetting on EndGame lets the next PostGame phase start at zero, which triggers
                // the initial tick in Update.
                timer = 0;
            }
        }

        private void Update()
        {
            if (GameManager.CurrentGameState != GameManager.GameState.PostGame) { return; }
            if (timer >= drainPeriod) { return; }

            // Initial Tick
            if (timer == 0)
            {
                Tick();
            }

            // The left side is evaluated with the old timer before the compound assignment
            // advances it. With tickDelay 0.2, a timer going from 0.15 to 0.25 gives 0 < 1, so a
            // tick fires.
            var tickOccurred = (int)(timer / tickDelay) < (int)((timer += Time.deltaTime) / tickDelay);
            // Clamping makes the last tick see exactly drainPeriod, so drainPercentage reaches 1
            // and the final-tick branch in Tick runs.
            timer = Mathf.Clamp(timer, 0f, drainPeriod);

            if (tickOccurred)
            {
                Tick();
            }
        }

        private void Tick()
        {
            var drainPercentage = timer / drainPeriod;
            float targetProgress;
            // The remaining score is the current score scaled by (1 - drainPercentage). When it
            // equals the high score, the bar goes above 1 relative to the second high score. For
            // example, a remaining score of 500 against 400 gives 2 - 0.8 = 1.2.
            if (GameManager.CurrentScore * (1 - drainPercentage) == PlayFabStatManager.GetStatValue(TrackedStat.Highscore) && GameManager.CurrentScore > 0)
            {
                targetProgress = 2-PlayFabStatManager.GetStatValue(TrackedStat.SecondHighScore) / (GameManager.CurrentScore * (1 - drainPercentage));
            }
            else
            {
                // No record yet (0) counts as 1, so a first game with no points drains to 0.
                targetProgress = (GameManager.CurrentScore * (1 - drainPercentage)) / Mathf.Max(1, PlayFabStatManager.GetStatValue(TrackedStat.Highscore));
            }

            // The Animator expects progress scaled by 1000, so 0.5 becomes 500.
            scorebar.SetFloat("Progress",targetProgress*1000);
            scorebar.SetTrigger("scoreDecrease");
            mainAnimator.SetTrigger("ScoreGained");
            mainAnimator.SetBool("ScoreDrained", timer >= drainPeriod);
            
            if (timer >= drainPeriod)
            {
                // final tick set progress to zero.
                scorebar.SetFloat("Progress",0);
            }

            // "N0" formats with group separators and no decimals. A score of 1000 at
            // drainPercentage 0.4 shows 400.
            scoreText.text = Mathf.RoundToInt((GameManager.CurrentScore * drainPercentage)).ToString("N0");
        }
    }
}
