/*
 * Runs the round flow of the game as one Unity component. A static state machine drives the menus,
 * pregame, play, end and post-game screens, and each frame Update reads input, advances timers and
 * moves or spawns bricks depending on the state. ChangeState is the single path that switches
 * state: it refuses repeat requests within one frame, rebuilds the board when Pregame is entered
 * from outside a round, starts and ends event recording, and notifies the menu animator and
 * listeners. All brick groups hang under one movement parent that descends over time, and new rows
 * are spawned above it with health taken from a curve and special bricks spread by height. Score,
 * pause and timers are static so other classes read them through static properties, while animator
 * and board work goes through the instance stored in Awake.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Numerics;

using UnityEngine;
using UnityEngine.Serialization;
using Vector3 = UnityEngine.Vector3;
using System.Linq;
using TMPro;
using Random = UnityEngine.Random;
using System.Security.Cryptography.X509Certificates;

namespace Calnetra
{
    /// <summary>
    /// Expects one instance in the scene. Awake stores it in the static instance, which AddPoints,
    /// AddMultBonusPoints, EndGame, Pause and UnPause use for the animator and for ChangeState.
    /// </summary>
    public class GameManager : MonoBehaviour
    {


        /// <summary>
        /// The numeric values are cast and sent to the menu animator's "GameState" integer, so
        /// changing a number changes what the animator receives.
        /// </summary>
        public enum GameState
        {
            PreCredits = 100,
            MainMenu = 0,
            Pregame = 1,
            Ingame = 2,
            EndGame = 10,
            PostGame = 3,

            // Submodes
            Settings = 5,
            Stats = 6,
            // Submodes of Stats
            FriendScoreboardDetail = 7,
            WorldRankingDetail = 8,
            AccountLevelDetail = 9,

            // No state: a sentinel for "none yet".
            Invalid = -1,
        }

        private const float pregameCountdownTime = 2f; //The game takes this long to start after the first press

        /// <summary>
        /// Zeroed by ResetGame, raised by AddPoints and AddMultBonusPoints, and read by EndGame
        /// when the averages are updated.
        /// </summary>
        private static int currentScore;

        /// <summary>
        /// Scaled play time of the round. It is zeroed only on the Pregame to Ingame change and
        /// advanced only while Ingame, so returning from a menu mid-round keeps it, and it ramps
        /// the brick descent speed.
        /// </summary>
        private static float gameTimer;
        /// <summary>
        /// Unscaled seconds since the last state change or pause toggle, so it keeps counting while
        /// timeScale is 0; the EndGame state waits on it for postGameDelay.
        /// </summary>
        private static float stateTimer;

        private static GameManager instance;
        private static bool paused;

        /// <summary>
        /// Static, so it starts at PreCredits when the domain loads; Awake pushes this value to the
        /// animator.
        /// </summary>
        private static GameState gameState = GameState.PreCredits;

        public static event Action OnPauseChanged;

        /// <summary>
        /// Listeners receive the state being left, not the new one, which they read from
        /// CurrentGameState.
        /// </summary>
        public static event Action<GameState> OnGameStateChanged;

        public static event Action OnGameReset;

        public static event Action<ScoreAddData> OnScoreAdded;

        /// <summary>
        /// SpawnBrickRow samples this curve at heights measured upward from the first row and
        /// multiplies each sample by 4, turning the per-quarter-unit value into health per unit.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("targetBrickHealthPerUnit")]
        [Tooltip("The target amount of total brick health per Unity unit. Higher values mean higher difficulty.")]
        private AnimationCurve targetBrickHealthPerQuarterUnit;

        [Header("External References"), Space(10)]
        [SerializeField]
        private GameObject paddlePrefab;
        [SerializeField]
        private Animator menuAnimator;
        [SerializeField]
        private Animator fastForwardAnimator;
        [SerializeField]
        private Transform brickSpawnHeightMarker;

        [SerializeField]
        private BrickGroupSpawnSettings brickGroupSpawnSettings;
        /// <summary>
        /// Rows are spawned from this copy, made with Instantiate in Awake and again in every
        /// ResetGame, so any state kept in it starts fresh each round.
        /// </summary>
        private BrickGroupSpawnSettings brickGroupSpawnSettingsInstance;

        [Header("Game Options"), Space(10)]
        [SerializeField]
        private float initialBrickDescendSpeed = 0.02f;
        /// <summary>
        /// Seconds of play over which the descent speed ramps from the initial to the maximum
        /// value; Mathf.Lerp clamps the ratio, so later play holds the maximum.
        /// </summary>
        [SerializeField]
        private float timeUntilMaxBrickDescendSpeed = 0.005f;
        [SerializeField]
        private float maximumBrickDescendSpeed = 0.95f;
        /// <summary>
        /// Seconds, on the unscaled stateTimer, spent in EndGame before PostGame is entered.
        /// </summary>
        [SerializeField]
        private float postGameDelay = 1f;

        /// <summary>
        /// Target average of multiball bricks per unit of spawned group height; its reciprocal is
        /// the height each multiball "costs" in SpawnBrickRow.
        /// </summary>
        [SerializeField]
        private float multiballBricksPerUnit = 0.5f;
        [SerializeField]
        private float explosiveBricksPerUnit = 1f;
        /// <summary>
        /// How far below the spawn marker the movement parent starts each round; the gap is filled
        /// with rows one frame at a time.
        /// </summary>
        [SerializeField, Range(0f, 6.25f)]
        private float startingBrickDistance = 3.25f;
        private float currentBrickDescendSpeed;
        /// <summary>
        /// Local height inside the movement parent where the next row's slot begins; it grows by
        /// each group's full height including spacing.
        /// </summary>
        private float nextBrickSpawnHeight;
        /// <summary>
        /// Special bricks placed this round; with totalBrickHeightValue they keep the rate near the
        /// per-unit targets.
        /// </summary>
        private int multiballBrickCount;
        private int explosiveBrickCount;
        /// <summary>
        /// Sum of physical heights of every group spawned this round, excluding spacing.
        /// </summary>
        private float totalBrickHeightValue;
        /// <summary>
        /// Target y of the movement parent, lowered at the descent speed. The parent never sits
        /// above it, but fast-forward can push the parent below it, after which the parent waits
        /// until this value catches up.
        /// </summary>
        private float currentBrickDescentValue;
        /// <summary>
        /// Health difference between what the last row was asked for and what it got, carried into
        /// the next row's build.
        /// </summary>
        private float healthOffset;

        [SerializeField, Tooltip("The speed increase that blocks will get when the thresholds are met.")]
        private float brickSpeedUpSpeedIncrease = 0.5f;
        [SerializeField, Range(-3.25f, 3.25f), Tooltip("If the lowest block is below this point, fast block movement is halted.")]
        private float brickSpeedUpBottomThreshold = 0.5f;
        [SerializeField, Range(-3.25f, 3.25f), Tooltip("If the lowest block is above this point, fast block movement is forced regardless of total health.")]
        private float brickSpeedUpTopThreshold = 2.75f;
        [SerializeField, Tooltip("Total brick health on the board must be lower than this amount, or speed up will halt.")]
        private float brickSpeedUpHealthThreshold = 15f;

        /// <summary>
        /// Set only by UpdateBrickMovement and forced false every frame outside Ingame; Update
        /// mirrors it to the fast-forward animator.
        /// </summary>
        private static bool isFastForwarding;

        /// <summary>
        /// Live groups in spawn order, so the last element is always the newest row, which
        /// CheckForBrickSpawn relies on. BrickGroups is a read-only view of this same list.
        /// </summary>
        private List<BrickGroup> brickGroupInstances = new List<BrickGroup>();

        /// <summary>
        /// Scaled seconds spent fast-forwarding; Update zeroes it on every frame outside a started
        /// round.
        /// </summary>
        public static float TotalFastFowardTimeThisRound { get; private set; }

        /// <summary>
        /// Created lazily by SpawnFirstBricks and destroyed by PhaseOutAllBricks at EndGame, so
        /// each new round creates a fresh one.
        /// </summary>
        private Transform brickMovementParent;

        /// <summary>
        /// True from entering Pregame until EndGame or MainMenu, including while a menu is open
        /// mid-round; ReturnToDefaultMenu uses it to resume the round, and ChangeState uses it to
        /// skip a rebuild.
        /// </summary>
        private bool inGame;
        /// <summary>
        /// True once Ingame has been reached this round; it chooses Ingame over Pregame when
        /// resuming.
        /// </summary>
        private bool gameStarted;
        /// <summary>
        /// Frame of the last state change or pause toggle. ChangeState refuses any second change on
        /// the same frame, so callers that must change state right after UnPause first set this to
        /// 0.
        /// </summary>
        private static int lastStateChangeFrame;
        /// <summary>
        /// Set when a pause is asked for while the camera is focused; Update honours it once focus
        /// reaches 0 and play is still Ingame, and EndGame clears it.
        /// </summary>
        private static bool pauseQueued;
        private static float timePointTimer;

        public static GameManager Instance => instance;
        public static bool IsFastForwarding => isFastForwarding;
        public static float StateTimer => stateTimer;
        public static float GameTimer => gameTimer;
        public static GameState CurrentGameState => gameState;
        public static int CurrentScore => currentScore;
        public static bool Paused => paused;

        /// <summary>
        /// Assigned once in Awake as a wrapper over brickGroupInstances, so it reflects later adds
        /// and removals without being reassigned.
        /// </summary>
        public static ReadOnlyCollection<BrickGroup> BrickGroups { get; private set; }

        public static float CurrentBrickDescendSpeed => instance.currentBrickDescendSpeed;

        /// <summary>
        /// Losing focus pauses only during Pregame or Ingame; Pause may queue the request instead
        /// if the camera is focused.
        /// </summary>
        private void OnApplicationFocus(bool focus)
        {
            if (!focus)
            {
                if (CurrentGameState == GameState.Ingame || CurrentGameState == GameState.Pregame)
                {
                    GameManager.Pause();
                }

            }
        }

        /// <summary>
        /// Adds a number of points to the total amount.
        /// </summary>
        public static void AddPoints(int pointsToAdd, bool silent = false, bool getsComboBonus = true)
        {
            // Zero points are dropped before any recording, stat update or event, so listeners
            // never see an empty gain.
            if (pointsToAdd == 0)
            {
                return;
            }

            EventRecorder.Instance.RecordScoreIncrease(pointsToAdd);

            currentScore += pointsToAdd;
            PlayFabStatManager.TrySetMaxStat(TrackedStat.Highscore, currentScore);

            // Start an animation with the brickscore element to alert the player of being given points.
            if (!silent)
            {
                instance.menuAnimator.SetTrigger("ScoreGained");
            }

            // The combo flag is passed through unchanged; the time points from Update pass false.
            OnScoreAdded?.Invoke(new ScoreAddData(pointsToAdd, silent, getsComboBonus));
        }

        /// <summary>
        /// Adds a number of points to the total amount from a multiplier bonus - this doesn't add to the multiplier.
        /// </summary>
        public static void AddMultBonusPoints(int pointsToAdd, bool silent)
        {
            if (pointsToAdd == 0)
            {
                return;
            }

            EventRecorder.Instance.RecordMultBonusScoreIncrease(pointsToAdd);

            currentScore += pointsToAdd;
            PlayFabStatManager.TrySetMaxStat(TrackedStat.Highscore, currentScore);

            // Start an animation with the brickscore element to alert the player of being given points.
            if (!silent)
            {
                instance.menuAnimator.SetTrigger("ScoreGained");
            }

            // Identical to AddPoints except for the recorder call and the combo flag, which is
            // always false here.
            OnScoreAdded?.Invoke(new ScoreAddData(pointsToAdd, silent, false));
        }

        /// <summary>
        /// Ends the current game - this method can be called externally as well.
        /// </summary>
        public static void EndGame()
        {
            // Only a round in play ends; later calls (a brick still below the line) change nothing.
            if (gameState != GameState.Ingame)
            {
                return;
            }

            // Called from Update when no balls remain and from outside; the Ingame guard above
            // makes it a no-op in any other state.
            ScreenShake.DeathShake();

            int oldAverage = PlayFabStatManager.GetStatValue(TrackedStat.AverageScore);
            int oldAverageGameCount = PlayFabStatManager.GetStatValue(TrackedStat.AverageScoreGameCount);

            // Uses the count before this game is added. Example: an average of 500 over 4 games
            // and a score of 1000 give (2000 + 1000) / 5 = 600; integer division truncates any
            // remainder.
            int newAverage = (oldAverage * oldAverageGameCount + currentScore) / (oldAverageGameCount + 1);

            // Record into the rolling scores, replacing the entry with the oldest timestamp.
            int oldestTimeStamp = int.MaxValue;
            int oldestSlot = 0;

            // Scans 20 slots for the smallest timestamp; on ties the lowest index wins because
            // only a strictly smaller value replaces it.
            for (int i=0; i<20; ++i)
            {
                int timeStamp = PlayFabStatManager.GetStatValue(TrackedStat.AverageScoreHistoricalTimeStamp + i);

                if (timeStamp < oldestTimeStamp)
                {
                    oldestTimeStamp = timeStamp;
                    oldestSlot = i;
                }
            }

            // Each rolling slot stores the score of this game.
            PlayFabStatManager.SetStat(TrackedStat.AverageScoreHistorical + oldestSlot, currentScore);
            // Unix seconds are cast to int to fit the stat value type.
            PlayFabStatManager.SetStat(TrackedStat.AverageScoreHistoricalTimeStamp + oldestSlot, (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds());

            // Also record to the total average score.
            if (PlayFabStatManager.GetStatValue(TrackedStat.AverageScoreGameCount) < 100)
            {
                // The count stops at 100, so once there each new game moves the average by 1/101
                // of its difference from the old value.
                PlayFabStatManager.IncrementStat(TrackedStat.AverageScoreGameCount, 1);
            }
            else
            {
                PlayFabStatManager.SetStat(TrackedStat.AverageScoreGameCount, 100);
            }

            PlayFabStatManager.SetStat(TrackedStat.AverageScore, newAverage);

            // Needs the instance; entering EndGame ends recording and phases out the bricks.
            instance.ChangeState(GameState.EndGame);
        }

        public void StartGame()
        {
            if (Paused)
            {
                // Unpausing first restores timeScale; it also stamps the frame, which the next
                // line clears.
                UnPause();
            }

            lastStateChangeFrame = 0; //Reset this on purpose - otherwise we can't start new games.

            // A round that already reached Ingame is resumed; otherwise the countdown state is
            // entered, which builds the board when not already in a round.
            if (gameStarted)
            {
                ChangeState(GameState.Ingame);
            }
            else
            {
                ChangeState(GameState.Pregame);
            }
        }

        public void OpenStats()
        {
            // Toggles: pressing while on Stats leaves it through ReturnToDefaultMenu.
            if (CurrentGameState == GameState.Stats)
            {
                ReturnToDefaultMenu();
            }
            else
            {
                ChangeState(GameState.Stats);
            }
        }

        public void OpenSettings()
        {
            if (CurrentGameState == GameState.Settings)
            {
                ReturnToDefaultMenu();
            }
            else
            {
                ChangeState(GameState.Settings);
            }
        }

        public void OpenRankDetail()
        {
            ChangeState(GameState.WorldRankingDetail);
        }

        public void OpenLevelDetail()
        {
            ChangeState(GameState.AccountLevelDetail);
        }

        /// <summary>
        /// Resets values and spawns the first brick group.
        /// This method shouldn't really be called publicly, it's used when preparing a new round.
        /// </summary>
        private void ResetGame()
        {
            // Listeners reset before the board is rebuilt, so anything they read from the old
            // round is still in place when they run.
            OnGameReset?.Invoke();

            // Clear score, etc
            healthOffset = 0f;
            // Clears old bricks and places the movement parent; rows themselves are spawned later
            // by CheckForBrickSpawn.
            SpawnFirstBricks();
            currentScore = 0;
            currentBrickDescendSpeed = initialBrickDescendSpeed;

            // The chained assignment zeroes the float height total and both int counters.
            totalBrickHeightValue = multiballBrickCount = explosiveBrickCount = 0;
            brickGroupSpawnSettingsInstance = Instantiate(brickGroupSpawnSettings);

            GameChallengeManager.NewChallenges();
            // Each reset spawns a new paddle at y = -3.
            Instantiate(paddlePrefab, new UnityEngine.Vector3(0, -3f, 0f), UnityEngine.Quaternion.identity);
        }

        public void ChangeState(GameState newGameState)
        {
            // Re-entering the current state is ignored, so its side effects never repeat.
            if (gameState == newGameState)
            {
                return;
            }

            // Only the first change in a frame is taken; later requests in the same frame are
            // dropped silently.
            if (lastStateChangeFrame == Time.frameCount)
            {
                return;
            }
            lastStateChangeFrame = Time.frameCount;

            GameState oldGameState = gameState;
            gameState = newGameState;
            stateTimer = 0f;

            // Only the start of play from the countdown resets the round clock.
            if (newGameState == GameState.Ingame && oldGameState == GameState.Pregame)
            {
                gameTimer = 0f;
            }

            // Leaving a round for the menu or a restart closes its recording; EndGame closes it
            // separately below.
            if (newGameState == GameState.MainMenu || newGameState == GameState.Pregame)
            {
                if (oldGameState == GameState.Ingame || oldGameState == GameState.Pregame)
                {
                    EventRecorder.Instance.EndGame();
                }
            }

            if (newGameState == GameState.MainMenu)
            {
                DestroyAllBricks();
            }

            // When inGame is already true, the round is only being resumed from a menu, so the
            // board is kept.
            if (newGameState == GameState.Pregame && !inGame)
            {
                ResetGame();
            }

            if (newGameState == GameState.Ingame && oldGameState == GameState.Pregame)
            {
                EventRecorder.Instance.StartNewGame();
            }

            // Any pause still waiting for the camera is dropped, so the end screen is never
            // covered by a late pause.
            if (newGameState == GameState.EndGame)
            {
                pauseQueued = false;

                // We use this to delay triggering the post game screen.
                EventRecorder.Instance.EndGame();
                // Destroys the movement parent, so the next Pregame rebuilds it through ResetGame.
                PhaseOutAllBricks();
            }

            // Entering Pregame marks the round as open; EndGame and MainMenu close it; Ingame
            // marks it as started.
            if (newGameState == GameState.Pregame)
            {
                inGame = true;
            }
            else if (newGameState == GameState.EndGame || newGameState == GameState.MainMenu)
            {
                gameStarted = false;
                inGame = false;
            }
            else if (newGameState == GameState.Ingame)
            {
                gameStarted = true;
            }

            menuAnimator.SetInteger("GameState", (int)newGameState);

            // Fires after all state and flags are updated, with the old state as argument.
            OnGameStateChanged?.Invoke(oldGameState);
        }

        public void QuitGame()
        {
            // Preferences are saved before the process ends.
            SyncedPlayerPrefs.Save();
            if (!Application.isEditor)
            {
                // The process is killed only outside the editor; in the editor only the save
                // happens.
                Process.GetCurrentProcess().Kill();
            }
        }

        public void ReturnToDefaultMenu()
        {
            // Detail screens step back to Stats; other screens resume the open round or go to the
            // main menu.
            if (CurrentGameState == GameState.FriendScoreboardDetail || CurrentGameState == GameState.AccountLevelDetail || CurrentGameState == GameState.WorldRankingDetail)
            {
                ChangeState(GameState.Stats);
            }
            else if (inGame)
            {
                if (gameStarted)
                {
                    ChangeState(GameState.Ingame);
                }
                else
                {
                    ChangeState(GameState.Pregame);
                }
            }
            else
            {
                ChangeState(GameState.MainMenu);
            }
        }

        private static void Pause()
        {
            // While the camera is focused, the pause is only queued and performed later by Update.
            if (CameraController.FocusAmount > 0f)
            {
                pauseQueued = true;
                return;
            }
         
            paused = true;
            // Scaled time stops, which freezes deltaTime-based work such as gameTimer, brick
            // descent and time points.
            Time.timeScale = 0f;
            stateTimer = 0f;

            // Stamping the frame makes ChangeState refuse any change later in this same frame.
            lastStateChangeFrame = Time.frameCount;

            instance.menuAnimator.SetBool("Pause", true);
            OnPauseChanged?.Invoke();
        }

        private static void UnPause()
        {
            // There is no check on the current flag, so calling it when not paused still resets
            // stateTimer and notifies listeners.
            paused = false;
            Time.timeScale = 1f;
            stateTimer = 0f;

            lastStateChangeFrame = Time.frameCount;

            instance.menuAnimator.SetBool("Pause", false);
            OnPauseChanged?.Invoke();
        }

        public void RestartGame()
        {
            UnPause();

            // If the state is already Pregame, ChangeState would return early, so the board is
            // rebuilt here and only the frame stamp is refreshed.
            if (gameState == GameState.Pregame)
            {
                // ResetGame alone also spawns a new paddle and new challenges, while the state
                // stays Pregame.
                ResetGame();
                lastStateChangeFrame = Time.frameCount;
            }
            else
            {
                gameStarted = false;
                // Entering Pregame ends the recording of the round that was in play, then rebuilds
                // the board with new challenges, as a start from the menu does.
                inGame = false;
                lastStateChangeFrame = 0;
                ChangeState(GameState.Pregame);
            }
        }

        public void ReturnToMainMenu()
        {
            UnPause();

            // UnPause stamped this frame, so the guard is cleared or the change would be refused.
            lastStateChangeFrame = 0;
            ChangeState(GameState.MainMenu);
        }

        private void Awake()
        {
            // The copy for the first round; ResetGame replaces it for each new round.
            brickGroupSpawnSettingsInstance = Instantiate(brickGroupSpawnSettings);

            instance = this;
            // Pushes the starting state, PreCredits, to the animator.
            menuAnimator.SetInteger("GameState", (int)CurrentGameState);

            BrickGroups = brickGroupInstances.AsReadOnly();
        }

        /// <summary>
        /// Spawns bricks before the game starts.
        /// </summary>
        private void SpawnFirstBricks()
        {
            // Destroy is deferred to the end of the frame, so old children may still exist while
            // new rows spawn.
            DestroyAllBricks();

            if (brickMovementParent == null)
            {
                // Created on first use and again after PhaseOutAllBricks destroyed it.
                brickMovementParent = new GameObject("Brick Movement Parent").transform;
            }

            brickMovementParent.transform.position = new Vector3(0f, brickSpawnHeightMarker.position.y, 0f);
            nextBrickSpawnHeight = 0f;

            // Example: with the marker at y = 5 and a distance of 3.25, the parent starts at 1.75.
            // Since nextBrickSpawnHeight is 0, CheckForBrickSpawn then adds one row per call until
            // parent y plus the stacked height reaches the marker.
            currentBrickDescentValue = brickSpawnHeightMarker.position.y - startingBrickDistance;
            brickMovementParent.transform.position = new Vector3(0f, currentBrickDescentValue, 0f);
        }

        /// <summary>
        /// Destroys all bricks gameobjects.
        /// </summary>
        public void DestroyAllBricks()
        {
            if (brickMovementParent != null)
            {
                // The groups stay in brickGroupInstances; once destroyed they compare equal to
                // null in Unity, and UpdateBrickMovement removes them.
                foreach (Transform child in brickMovementParent.transform)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        public void PhaseOutAllBricks()
        {
            if (brickMovementParent != null)
            {
                BrickGroup[] groups = brickMovementParent.GetComponentsInChildren<BrickGroup>();
                for (int i=0; i<groups.Length; ++i)
                {
                    // Each group gets PhaseOut before the parent that holds it is destroyed.
                    groups[i].PhaseOut();
                }

                Destroy(brickMovementParent.gameObject);
            }
        }

        public void KillAllBricks(bool visibleOnly = false)
        {
            // This expects brickMovementParent to exist. A brick with hits set to 1 is destroyed
            // by the single Damage call; with visibleOnly, bricks not yet below the spawn marker
            // are left alone.
            Brick[] bricks = brickMovementParent.GetComponentsInChildren<Brick>();

            foreach (Brick brick in bricks)
            {
                // Bricks whose lowest point is below the spawn marker count as visible.
                if (visibleOnly == false || brick.GetLowestPoint().y < brickSpawnHeightMarker.transform.position.y)
                {
                    brick.SetHitsToDestroy(1);
                    brick.Damage(null);
                }
            }
        }

        private void SetCursorState()
        {
            // The cursor is locked and hidden only during unpaused play; otherwise it is freed and
            // shown when Mouse.Active is true.
            if (gameState == GameState.Pregame || gameState == GameState.Ingame)
            {
                if (!Paused)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
                else
                {
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = Mouse.Active;
                }
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = Mouse.Active;
            }
        }

        private void OnApplicationQuit()
        {
            // The quit is cancelled and handed to QuitGame, so preferences are saved before the
            // process is killed.
            Application.CancelQuit();
            QuitGame();
        }

        private void Update()
        {
            SetCursorState();

            // Unscaled, so menu and pause timing keeps running while timeScale is 0.
            stateTimer += Time.unscaledDeltaTime;
            if (CurrentGameState == GameState.Ingame)
            {
                // Scaled time, so the round clock stops while paused.
                gameTimer += Time.deltaTime;
            }

            //Screw you guys I'm out of here
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                if (Input.GetKey(KeyCode.F4))
                {
                    QuitGame();
                }
            }

            // R restarts from play, countdown or post-game unless the name entry modal is open.
            if (CurrentGameState == GameState.Ingame || CurrentGameState == GameState.Pregame || CurrentGameState == GameState.PostGame)
            {
                // SECRET RESTART FUNCTIONALITY.
                if (Input.GetKeyDown(KeyCode.R) && NameEntryModal.Active ==  false)
                {
                    RestartGame();
                }
            }

            if (gameState == GameState.MainMenu)
            {
                // On the main menu, the back button quits the application.
                if (Input.GetButtonDown("Back_1"))
                {
                    QuitGame();
                }
            }
            else if (gameState == GameState.Pregame)
            {
                // Zeroed so time points start counting from the first Ingame frame.
                timePointTimer = 0f;

                // Check if the player presses the "main" button, e.g. the action key or left click on the mouse.
                if (Input.GetButtonDown("A_1") || Input.GetMouseButtonDown(0))
                {
                    // there was an issue where if you quicky start new round after losing to stop the game from pausing on game over, so
                    // you can see where you lost, it sets the game state to InGame straight after even though you're paused
                    if (!Paused)
                    {
                        ChangeState(GameState.Ingame);
                    }

                }

                // Runs even while paused in the countdown, so the starting gap above the parent
                // keeps filling with rows.
                CheckForBrickSpawn();

                if (!Paused)
                {
                    if (Input.GetButtonDown("Back_1") || Input.GetButtonDown("Start_1"))
                    {
                        Pause();
                    }
                }
                else if (Paused)
                {
                    if (Input.GetButtonDown("Back_1") || Input.GetButtonDown("Start_1"))
                    {
                        UnPause();
                    }
                }

            }
            else if (gameState == GameState.Ingame)
            {
                // With no balls left the round ends; later calls are ignored because EndGame
                // checks for Ingame.
                if (Ball.allBalls.Count <= 0)
                {
                    // set the game state to post game if you died
                    EndGame();
                }

                if (!Paused)
                {
                    // Descent and spawning stop while paused; spawning comes after movement so it
                    // sees the parent's new height.
                    UpdateBrickMovement();
                    CheckForBrickSpawn();

                    if (Input.GetButtonDown("Back_1") || Input.GetButtonDown("Start_1"))
                    {
                        Pause();
                    }
                }
                else if (Paused)
                {
                    if (Input.GetButtonDown("Back_1") || Input.GetButtonDown("Start_1"))
                    {
                        UnPause();
                    }
                }

                // Increment time points.
                timePointTimer += Time.deltaTime;
                // One silent point is given for each 0.1 s of scaled time, which is 10 points per
                // second. At most one point is given per frame, so a long frame keeps the
                // remainder in the timer. A round that ended above on this frame gets none, so the
                // score stays the one it recorded.
                if (timePointTimer > 0.1f && gameState == GameState.Ingame)
                {
                    // Subtracting rather than zeroing keeps the remainder, so the average stays at
                    // 10 points per second until frames run long.
                    timePointTimer -= 0.1f;
                    AddPoints(1, silent: true, getsComboBonus: false);
                }
            }
            else if (gameState == GameState.PostGame)
            {
                // Zeroed so time points start from 0 next round.
                timePointTimer = 0f;

                // Go back to the main menu. Refreshes the background near-instantly.
                if (Input.GetButtonDown("Back_1") || Input.GetButtonDown("Start_1"))
                {
                    ChangeState(GameState.MainMenu);
                }
            }
            else if (gameState == GameState.EndGame)
            {
                timePointTimer = 0f;

                // Compared on unscaled time, so a pause cannot stall it.
                if (stateTimer > postGameDelay)
                {
                    ChangeState(GameState.PostGame);
                }
            }

            if (gameState != GameState.Ingame)
            {
                // Ensures the fast-forward effect never shows outside play.
                isFastForwarding = false;
            }

            // Back or Start on any Stats or Settings screen steps back through
            // ReturnToDefaultMenu.
            if (CurrentGameState == GameState.Stats || CurrentGameState == GameState.Settings || CurrentGameState == GameState.FriendScoreboardDetail || CurrentGameState == GameState.AccountLevelDetail || CurrentGameState == GameState.WorldRankingDetail)
            {
                // Go back to the main menu.
                if (Input.GetButtonDown("Back_1") || Input.GetButtonDown("Start_1"))
                {
                    ReturnToDefaultMenu();
                }
            }

            // A queued pause is performed on the first frame the camera is unfocused, and only
            // while still Ingame.
            if (pauseQueued && CameraController.FocusAmount <= 0f && CurrentGameState == GameState.Ingame)
            {
                pauseQueued = false;
                Pause();
            }

            if (!inGame || !gameStarted)
            {
                TotalFastFowardTimeThisRound = 0f;
            }

            // Runs every frame, so the animator always follows the current flag.
            fastForwardAnimator.SetBool("Active", isFastForwarding);
        }

        /// <summary>
        /// Updates the move speed and position of the brick movement parent.
        /// </summary>
        private void UpdateBrickMovement()
        {
            // Example: initial 0.02, maximum 0.95, halfway through the ramp gives 0.02 + 0.5 ×
            // 0.93 = 0.485 units per second.
            float newSpeed = Mathf.Lerp(initialBrickDescendSpeed, maximumBrickDescendSpeed, GameTimer / timeUntilMaxBrickDescendSpeed);
            currentBrickDescendSpeed = Mathf.Min(maximumBrickDescendSpeed, newSpeed);

            // Drop the visuals of brick descent and the actual object.
            currentBrickDescentValue -= currentBrickDescendSpeed * Time.deltaTime;
            // Taking the minimum keeps any extra drop from fast-forward instead of pulling the
            // parent back up.
            brickMovementParent.transform.position = new Vector3(0, Mathf.Min(currentBrickDescentValue, brickMovementParent.transform.position.y), 0f);

            // In case we lose any bricks from physics or explosiones.
            for (int i = 0; i < brickGroupInstances.Count; i++)
            {
                // Groups with no health left are destroyed, and destroyed groups are removed;
                // RemoveAt(i--) keeps the loop on the element that shifted into slot i.
                if (brickGroupInstances[i] != null && brickGroupInstances[i].TotalBrickHealth == 0)
                {
                    Destroy(brickGroupInstances[i].gameObject);
                    brickGroupInstances.RemoveAt(i--);
                }
                else if (brickGroupInstances[i] == null)
                {
                    brickGroupInstances.RemoveAt(i--);
                }
            }

            // With no groups the value stays at positive infinity, which exceeds the top threshold
            // and turns on fast-forward.
            float lowestPoint = float.PositiveInfinity;
            for (int i=0; i < BrickGroups.Count; i++)
            {
                float groupLowestPoint = BrickGroups[i].CalculateLowestCurrentPoint().y;
                if (groupLowestPoint < lowestPoint)
                {
                    lowestPoint = groupLowestPoint;
                }
            }

            float totalHealth = 0f;

            // Count total health under spawn point.
            for (int i=0; i < BrickGroups.Count; i++)
            {
                // Bottom of the group including its bottom spacing, lowered by a further 3.25.
                float groupLowestPointUnchanged = BrickGroups[i].transform.position.y - (BrickGroups[i].PhysicalHeight * 0.5f + BrickGroups[i].BottomSpacing + 3.25f);
                // Share of the group's height below zero at that shifted bottom. Example: a height
                // of 2 with the shifted bottom at -1 gives 0.5, so half its health counts.
                float healthRatioUnder = Mathf.Clamp01(-groupLowestPointUnchanged / BrickGroups[i].PhysicalHeight);
                totalHealth += BrickGroups[i].TotalBrickHealth * healthRatioUnder;
            }

            // To encourage the player to hit blocks and progress the game, or to retain a decent speed after the player got Multiball.
            if ((lowestPoint > brickSpeedUpBottomThreshold && totalHealth < brickSpeedUpHealthThreshold) || lowestPoint > brickSpeedUpTopThreshold)
            {
                isFastForwarding = true;

                // 0 with the lowest brick at the spawn marker height, rising to 1 as it reaches
                // the bottom threshold.
                float animationProgress = Mathf.InverseLerp(brickSpawnHeightMarker.position.y, brickSpeedUpBottomThreshold, lowestPoint);
                fastForwardAnimator.SetFloat("Progress", animationProgress);

                // The extra drop applies on top of the normal descent, and the parent is never
                // raised above the descent value.
                brickMovementParent.transform.position = new Vector3(0f, Mathf.Min(brickMovementParent.transform.position.y - brickSpeedUpSpeedIncrease * Time.deltaTime, currentBrickDescentValue), 0f);

                TotalFastFowardTimeThisRound += Time.deltaTime;
            }
            else
            {
                isFastForwarding = false;
            }
        }

        private int GetTotalBrickCount()
        {
            int count = 0;
            // Sums BrickCount over every listed group.
            for (int i=0; i<brickGroupInstances.Count; ++i)
            {
                count += brickGroupInstances[i].BrickCount();
            }

            return count;
        }

        private void CheckForBrickSpawn()
        {
            // Parent y plus nextBrickSpawnHeight is the world height of the top of the stacked
            // rows; only one row is added per call.
            if (brickMovementParent.transform.position.y + nextBrickSpawnHeight < brickSpawnHeightMarker.position.y)
            {
                SpawnBrickRow();

                // Increment height counter
                BrickGroup lastGroup = brickGroupInstances[brickGroupInstances.Count - 1];
                // The last group is the one just added, and its full slot height, with both
                // spacings, raises the next spawn height.
                nextBrickSpawnHeight += lastGroup.PhysicalHeight + lastGroup.BottomSpacing + lastGroup.TopSpacing;
            }
        }

        /// <summary>
        /// Spawns and configures a new group of bricks, using <see cref="BrickGroupSpawnSettings.SpawnGroup"/>.
        /// </summary>
        private void SpawnBrickRow()
        {
            BrickGroup newBrickGroup = brickGroupSpawnSettingsInstance.SpawnGroup(nextBrickSpawnHeight);

            newBrickGroup.Initialise();
            newBrickGroup.transform.parent = brickMovementParent;
            // Centres the group in its slot: bottom spacing plus half its height above the slot
            // start.
            newBrickGroup.transform.localPosition = Vector3.up * (nextBrickSpawnHeight + newBrickGroup.BottomSpacing + newBrickGroup.PhysicalHeight / 2f);

            brickGroupInstances.Add(newBrickGroup);

            // Apply health from the animation curve by sampling calculated heights.
            float totalHeight = newBrickGroup.BottomSpacing + newBrickGroup.TopSpacing + newBrickGroup.PhysicalHeight;

            float averageHealth = 0f;
            for (int i=0; i<100; ++i)
            {
                // 100 samples, from the bottom of the slot (i = 0) to its top (i = 99), averaged
                // into health per unit.
                averageHealth += 4*targetBrickHealthPerQuarterUnit.Evaluate(nextBrickSpawnHeight + totalHeight * (i / 99f));
            }

            averageHealth /= 100f;
            // The carried health offset is spread over the slot height so it adds to the per-unit
            // value.
            newBrickGroup.Build((averageHealth + healthOffset / totalHeight));

            // Determine the "weight", this is used to acquire a certain average amount of multiballs and explosives.
            int brickCount = newBrickGroup.BrickCount();

            float weight = 0f;
            if (brickCount > 0)
            {
                // Spreads the group's height evenly over its bricks; a group with no bricks leaves
                // weight at 0, and the loop below does not run.
                weight = newBrickGroup.PhysicalHeight / brickCount;
            }

            float height = totalBrickHeightValue;
            for (int i=0; i<brickCount; ++i)
            {
                height += weight;

                float multiballRoll = Random.value;
                // Height surplus beyond what the placed multiballs cover. Example: at 0.5 per
                // unit, a height of 3 with none placed gives 0.5 × 3 × 0.5 = 0.75; after one is
                // placed the surplus is 1 and the chance 0.25.
                float multiballHeightSurplus = height - (1f/multiballBricksPerUnit) * multiballBrickCount;
                float multiballChance = multiballBricksPerUnit * multiballHeightSurplus * 0.5f;
                if (multiballRoll < multiballChance)
                {
                    ++multiballBrickCount;
                    newBrickGroup.ChangeBrickType(i, Brick.BrickType.MultiBall);
                }
                else
                {
                    // Explosive is rolled only for bricks that did not become multiball, using the
                    // same surplus rule.
                    float explosiveRoll = Random.value;
                    float explosiveHeightSurplus = height - (1f / explosiveBricksPerUnit) * explosiveBrickCount;
                    float explosiveChance = explosiveBricksPerUnit * explosiveHeightSurplus * 0.5f;
                    if (explosiveRoll < explosiveChance)
                    {
                        ++explosiveBrickCount;
                        newBrickGroup.ChangeBrickType(i, Brick.BrickType.Explosive);
                    }
                }
            }

            // Advanced after the loop, so the next group's heights continue from here.
            totalBrickHeightValue += newBrickGroup.PhysicalHeight;

            // Keep track of the floating point error that occurs due to estimation of average health.
            float targetHP = averageHealth * totalHeight + healthOffset;
            float actualHP = newBrickGroup.TotalBrickHealth;
            // Example: a target of 20 and an actual of 18 leave an offset of 2, which raises the
            // next row's target.
            healthOffset = targetHP - actualHP;
        }
    }
}
