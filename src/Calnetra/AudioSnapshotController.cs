/*
 * Picks which AudioMixer snapshot is heard from pause, game state, a camera focus amount and time
 * played, and blends between snapshots. Pause and game-state events start a coroutine that
 * crossfades from lastSnapshot to the new target along a curve. Update steps through the early,
 * mid, late and near-death snapshots during unpaused in-game play. Both paths share lastSnapshot,
 * which always holds the most recent target and is where every blend starts.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;

namespace Calnetra
{

    public class AudioSnapshotController : MonoBehaviour
    {
        [System.Serializable]
        private struct AudioMixerState
        {
            [SerializeField]
            private GameManager.GameState gameState;
            [SerializeField]
            private AudioMixerSnapshot snapshot;
            public GameManager.GameState GameState
            {
                get
                {
                    return gameState;
                }
            }
            public AudioMixerSnapshot Snapshot
            {
                get
                {
                    return snapshot;
                }
            }
        }

        [SerializeField]
        private List<AudioMixerState> mixerStates;

        private void Awake()
        {
            // Seeded before any blend so the first crossfade starts from the snapshot that fits
            // the current situation.
            lastSnapshot = GetCurrentSnapshot();
            // The volume settings go to the same mixer as every snapshot blend.
            AudioSettings.ApplyTo(pauseMixerState.audioMixer);
            GameManager_OnGameStateChanged(GameManager.CurrentGameState);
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
            if (GameManager.Paused)
            {
                StartCoroutine(CustomLowPassTransition(lastSnapshot, pauseMixerState));
            }
            else
            {
                // If no entry matches the current state, nothing starts here and in-game audio is
                // left to Update.
                GameManager_OnGameStateChanged(GameManager.CurrentGameState);
            }
        }

        private void Start()
        {
            GameManager_OnGameStateChanged(GameManager.CurrentGameState);
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState obj)
        {
            // The pause snapshot must stay while paused; unpausing re-runs this handler.
            if (GameManager.Paused)
            {
                return;
            }
            // The argument is unused. Only the first entry matching GameManager.CurrentGameState
            // blends, and with no match the mixer is left as it is.
            for (int i = 0; i < mixerStates.Count; i++)
            {
                if (mixerStates[i].GameState != GameManager.CurrentGameState)
                {
                    continue;
                }
                StartCoroutine(CustomLowPassTransition(lastSnapshot, mixerStates[i].Snapshot));
                break;
            }
        }

        private AudioMixerSnapshot GetCurrentSnapshot()
        {
            if (GameManager.Paused)
            {
                return pauseMixerState;
            }
            // Order is priority: pause, then near-death focus, then a per-state entry, then the
            // timer. With the defaults, a GameTimer of 120 passes 90 but not 180, giving the
            // mid-game snapshot.
            if (CameraController.FocusAmount > 0f && !GameManager.Paused)
            {
                return nearDeathSnapshot;
            }
            for (int i = 0; i < mixerStates.Count; i++)
            {
                if (mixerStates[i].GameState != GameManager.CurrentGameState)
                {
                    continue;
                }
                return mixerStates[i].Snapshot;
            }
            if (GameManager.GameTimer > lateGameStartTime)
            {
                return lateGameSnapshot;
            }
            if (GameManager.GameTimer > midGameStartTime)
            {
                return midGameSnapshot;
            }
            return earlyGameSnapshot;
        }

        [SerializeField]
        private AudioMixerSnapshot pauseMixerState;

        [SerializeField]
        private AudioMixerSnapshot earlyGameSnapshot;
        [SerializeField]
        private AudioMixerSnapshot midGameSnapshot;
        [SerializeField]
        private AudioMixerSnapshot lateGameSnapshot;

        [SerializeField]
        private AudioMixerSnapshot nearDeathSnapshot;

        [SerializeField]
        private float gameLengthStateTransitionTime = 2f;
        [SerializeField]
        private float midGameStartTime = 90f;
        [SerializeField]
        private float lateGameStartTime = 180f;

        [SerializeField]
        private AnimationCurve customLowPassTransition;

        /// <summary>
        /// Crossfades over as many unscaled seconds as the curve's keys span, so its pace does not
        /// depend on Time.timeScale. The curve value weights first, and one minus it weights
        /// second. With keys at 0 and 0.5, the blend lasts 0.5 s and at 0.25 s reads the curve at
        /// 0.25. The curve needs at least one key; with one key the span is zero and second applies
        /// at once.
        /// </summary>
        IEnumerator CustomLowPassTransition(AudioMixerSnapshot first, AudioMixerSnapshot second)
        {
            AudioMixerSnapshot[] snapshots = new AudioMixerSnapshot[] { first, second };
            Keyframe[] keyframes = customLowPassTransition.keys;
            float firstPoint = keyframes[0].time;
            float lastPoint = keyframes[keyframes.Length - 1].time;
            float transitionTime = Mathf.Abs(lastPoint - firstPoint);
            float time = 0f;
            // Set first so a transition started meanwhile already treats the target as current.
            lastSnapshot = second; 
            while (time < transitionTime)
            {
                time += Time.unscaledDeltaTime;
                float lerpValue = customLowPassTransition.Evaluate(Mathf.Lerp(firstPoint, lastPoint, time / transitionTime));
                float[] weights = new float[] { lerpValue, 1f- lerpValue };
                pauseMixerState.audioMixer.TransitionToSnapshots(snapshots, weights, 0);
                yield return new WaitForEndOfFrame();
            }

            // Snaps to second exactly, whatever weight the curve ends on.
            second.TransitionTo(0f);
        }

        private AudioMixerSnapshot lastSnapshot;

        /// <summary>
        /// Near-death fades in over 0.15 s. Late or mid fades in over gameLengthStateTransitionTime
        /// only when coming from the stage just before it; otherwise, as after near-death ends, it
        /// switches at once. Example: with lastSnapshot early and GameTimer passing 90, mid fades
        /// in over 2 s.
        /// </summary>
        private void Update()
        {
            if (GameManager.CurrentGameState != GameManager.GameState.Ingame || GameManager.Paused)
            {
                return;
            }

            if (CameraController.FocusAmount > 0f && !GameManager.Paused)
            {
                if (lastSnapshot != nearDeathSnapshot)
                {
                    (lastSnapshot = nearDeathSnapshot).TransitionTo(0.15f);
                }
            }
            else if (GameManager.GameTimer > lateGameStartTime)
            {
                if (lastSnapshot == midGameSnapshot)
                {
                    (lastSnapshot = lateGameSnapshot).TransitionTo(gameLengthStateTransitionTime);
                }
                else if (lastSnapshot != lateGameSnapshot)
                {
                    (lastSnapshot = lateGameSnapshot).TransitionTo(0);
                }
            }
            else if (GameManager.GameTimer > midGameStartTime)
            {
                if (lastSnapshot == earlyGameSnapshot)
                {
                    (lastSnapshot = midGameSnapshot).TransitionTo(gameLengthStateTransitionTime);
                }
                else if (lastSnapshot != midGameSnapshot)
                {
                    (lastSnapshot = midGameSnapshot).TransitionTo(0);
                }
            }
            else
            {
                (lastSnapshot = earlyGameSnapshot).TransitionTo(0);
            }
        }
    }
}
