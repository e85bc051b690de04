/*
 * Each LateUpdate this controller estimates how soon a falling ball or a descending brick group
 * will reach the height y = -3.285. When that time falls under a threshold, it slows
 * Time.timeScale and zooms the child cameras toward the threatening point. When there is no such
 * threat, it eases time, position and field of view back to normal. The camera also drifts toward
 * a scaled average of the ball positions to give a parallax effect. The focus point and amount are
 * static, so every instance shares them and the last write in a frame wins. stateTimer counts real
 * time since the focus last ended and drives the return curve.
 */
using UnityEngine;

namespace Calnetra
{
    public class CameraController : MonoBehaviour
    {
        /// <summary>
        /// Lets other code read how strongly the camera is currently focused, from 0 (none) upward
        /// on the slow-motion scale.
        /// </summary>
        public static float FocusAmount { get { return focusAmount; } }
        /// <summary>
        /// This is the time scale that the slow motion is computed from and returns to, so changing
        /// it shifts both.
        /// </summary>
        public static float BaseTimeScale { get; set; } = 1f;

        [SerializeField]
        private AnimationCurve returnToNormalCurve;
        [SerializeField]
        private AnimationCurve slowMotionAmount;
        [SerializeField]
        private AnimationCurve focusPositionAmount;
        [SerializeField]
        private AnimationCurve focusFOVAmount;
        [SerializeField]
        private AudioSource timeSlowAudio;

        public float parallaxScale = 0.1f;
        public float parallaxSmoothTime = 0.1f;

        [SerializeField]
        private float regularFieldOfView = 34f;
        [SerializeField]
        private float zoomedFieldOfView = 12f;

        [SerializeField]
        private float timeToDeathSlowThreshold = 0.1f;

        private static Vector3 focusPosition;

        private static float focusAmount;
        private float[] fieldOfViewVelocity;

        private Vector3 cameraVelocity = Vector3.zero;
        private Vector3 parallaxVelocity = Vector3.zero;
        private Vector3 parallaxPosition = Vector3.zero;
        private float stateTimer;

        private Camera[] childCameras;

        /// <summary>
        /// Writes the shared static focus that LateUpdate reads to move the camera and to set the
        /// field of view.
        /// </summary>
        private static void SetCameraFocus(Vector3 position, float amount)
        {
            focusPosition = position;
            focusAmount = amount;
        }

        private void Awake()
        {
            parallaxPosition = transform.localPosition;

            GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState obj)
        {
            // The timer resets only when the event argument is Ingame and the new current state is
            // EndGame or MainMenu, so the return-to-normal curve starts again from its beginning.
            if (obj == GameManager.GameState.Ingame)
            {
                if (GameManager.CurrentGameState == GameManager.GameState.EndGame ||
                GameManager.CurrentGameState == GameManager.GameState.MainMenu)
                {
                    stateTimer = 0;
                }
            }
        }

        private void ControlEndEffect()
        {
            if (GameManager.Paused)
            {
                return;
            }

            Vector3 lowestPoint = Vector3.zero;
            // Starts at the value a safe ball gets, so a threat sooner than that becomes the
            // candidate, also a brick group when there are no balls.
            float lowestHeightOffset = 1000f;

            if (GameManager.CurrentGameState == GameManager.GameState.Ingame)
            {
                foreach (Ball ball in Ball.allBalls)
                {
                    Vector3 ballPos = ball.transform.position - Vector3.up * 0.075f;
                    // This is the time until the ball reaches y = -3.285 at its current downward
                    // speed. For example, a ball at y = -2.5 falling at 10 units per second gives
                    // 0.0785.
                    float heightOffset = (ballPos + (Vector3.up * 3.285f)).y / -ball.Velocity.y;
                    bool standsOnPaddle = false;
                    // A cast along the velocity that hits a Paddle counts the ball as safe,
                    // because it will be met before it falls.
                    Collider2D hit = Physics2D.CircleCast(ball.transform.position, 0.075f, ball.Velocity).collider;
                    if (hit != null && hit.GetComponent<Paddle>() != null)
                    {
                        standsOnPaddle = true;
                    }

                    if (ball.Velocity.y >= 0f || standsOnPaddle)
                    {
                        heightOffset = 1000f;
                    }

                    // Uses <= so that the smallest ball value wins among balls, and a safe ball
                    // cannot mask a falling one.
                    if (heightOffset <= lowestHeightOffset)
                    {
                        lowestHeightOffset = heightOffset;
                        lowestPoint = ballPos;
                    }
                }
            }

            for (int i = 0; i < GameManager.BrickGroups.Count; i++)
            {
                BrickGroup brickGroup = GameManager.BrickGroups[i];
                Vector3 groupLowestPoint = brickGroup.CalculateLowestCurrentPoint();
                // A brick group's time uses the global descend speed instead of a velocity of its
                // own.
                float heightOffset = (groupLowestPoint + (Vector3.up * 3.285f)).y / GameManager.CurrentBrickDescendSpeed;
                // The 0.001 margin means a brick group must be sooner by more than that to replace
                // the current pick, so ties keep the earlier candidate.
                if (heightOffset < lowestHeightOffset - 0.001f)
                {
                    lowestHeightOffset = heightOffset;
                    lowestPoint = groupLowestPoint;
                }
            }

            // Values of zero or below are excluded, so a point already under y = -3.285 triggers
            // no slow motion.
            if (lowestHeightOffset < timeToDeathSlowThreshold && lowestHeightOffset > 0f)
            {
                // For example, with a threshold of 0.1 and a time of 0.025, the normalised value
                // is 0.75, and it grows as the danger gets closer.
                float normalisedTime = 1 - (lowestHeightOffset / timeToDeathSlowThreshold);
                float newTimeScale = BaseTimeScale * slowMotionAmount.Evaluate(normalisedTime);

                // The fixed step is scaled with the time scale, so the number of physics steps per
                // real second stays the same and slowed physics stays smooth.
                Time.fixedDeltaTime = 0.008f * newTimeScale;
                Time.timeScale = newTimeScale;

                SetCameraFocus(lowestPoint, normalisedTime);

                if (!timeSlowAudio.isPlaying)
                {
                    timeSlowAudio.Play();
                }
            }
            else
            {
                timeSlowAudio.Stop();
                SetCameraFocus(Vector3.zero, 0f);

                // The curve is read at the real time since the focus ended. One minus its value is
                // the fraction of the remaining gap to BaseTimeScale that is closed this frame.
                float lTime = 1 - returnToNormalCurve.Evaluate(stateTimer);
                Time.timeScale = Mathf.Lerp(Time.timeScale, BaseTimeScale, lTime);
                Time.fixedDeltaTime = Mathf.Lerp(Time.fixedDeltaTime, 0.008f, lTime);
            }
        }

        private void LateUpdate()
        {
            ControlEndEffect();

            // The timer is held at zero while in game and focused, so it only counts time after
            // the focus ends.
            if (GameManager.CurrentGameState == GameManager.GameState.Ingame && focusAmount > 0f)
            {
                stateTimer = 0f;
            }

            stateTimer += Time.unscaledDeltaTime;

            float zPosition = transform.localPosition.z;

            Vector3 positionActual = Vector3.zero;

            // With no balls, the parallax target stays at the origin on x and y.
            if (Ball.allBalls.Count > 0)
            {
                for (int i = 0; i < Ball.allBalls.Count; i++)
                {
                    positionActual += Ball.allBalls[i].transform.position;
                }

                positionActual /= Ball.allBalls.Count;
                positionActual *= parallaxScale;
            }

            positionActual.z = zPosition;
            parallaxPosition = Vector3.SmoothDamp(parallaxPosition,
                    positionActual, ref parallaxVelocity, parallaxSmoothTime);

            focusPosition.z = zPosition;

            // Cameras are found once and cached. fieldOfViewVelocity is sized to match, because
            // each camera's smoothing velocity sits at the same index.
            if (childCameras == null)
            {
                childCameras = GetComponentsInChildren<Camera>(true);
                fieldOfViewVelocity = new float[childCameras.Length];
            }

            if (GameManager.CurrentGameState == GameManager.GameState.Ingame)
            {
                if (focusAmount > 0f)
                {
                    transform.localPosition = Vector3.Lerp(parallaxPosition, focusPosition, focusPositionAmount.Evaluate(focusAmount));
                    foreach (Camera c in childCameras)
                    {
                        c.fieldOfView = Mathf.Lerp(regularFieldOfView, zoomedFieldOfView, focusFOVAmount.Evaluate(focusAmount));
                    }

                    // The smoothing velocities are cleared, so that when the focus ends the return
                    // starts from rest rather than from a stale speed.
                    System.Array.Clear(fieldOfViewVelocity, 0, fieldOfViewVelocity.Length);
                    cameraVelocity = Vector3.zero;
                    return;
                }
                else
                {
                    transform.localPosition = Vector3.SmoothDamp(transform.localPosition,
                        parallaxPosition, ref cameraVelocity,
                        returnToNormalCurve.Evaluate(stateTimer), Mathf.Infinity, Time.unscaledDeltaTime);

                    foreach (Camera c in childCameras)
                    {
                        c.fieldOfView = Mathf.SmoothDamp(c.fieldOfView,
                            regularFieldOfView,
                            ref fieldOfViewVelocity[System.Array.IndexOf(childCameras, c)],
                            returnToNormalCurve.Evaluate(stateTimer), Mathf.Infinity, Time.unscaledDeltaTime);
                    }
                }
            }
            else
            {
                transform.localPosition = Vector3.SmoothDamp(transform.localPosition,
                    parallaxPosition, ref cameraVelocity,
                    returnToNormalCurve.Evaluate(stateTimer), Mathf.Infinity, Time.unscaledDeltaTime);

                foreach (Camera c in childCameras)
                {
                    c.fieldOfView = Mathf.SmoothDamp(c.fieldOfView,
                        regularFieldOfView,
                        ref fieldOfViewVelocity[System.Array.IndexOf(childCameras, c)],
                        returnToNormalCurve.Evaluate(stateTimer), Mathf.Infinity, Time.unscaledDeltaTime);
                }
            }
        }
    }
}
