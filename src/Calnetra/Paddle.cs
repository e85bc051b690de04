/*
 * Drives the player's paddle. Each frame, in play or pregame, controller, keyboard, trigger or
 * mouse input moves a target x. That target is clamped to the level and shown by a separate marker
 * object, and ProcessMovement eases the paddle toward it under acceleration, deceleration and
 * speed limits. Physics steps pull nearby collectable drops in, ball triggers score and animate
 * hits, and SampleReflectionDirection turns a contact point into a bounce direction. Game state
 * and reset events destroy the paddle, and OnDestroy removes its event handlers and the marker
 * spawned in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calnetra
{
    public class Paddle : MonoBehaviour
    {
        /// <summary>
        /// Maps distance from the paddle centre to a bounce angle in degrees away from straight up;
        /// it is sampled from zero at the centre up to its last key's time at the edge.
        /// </summary>
        [SerializeField]
        private AnimationCurve paddleReflectionAngle = default;
        [SerializeField]
        private Collider2D paddleCollider = default;
        [SerializeField]
        private Transform ballSpawnLocation = default;
        [SerializeField]
        private GameObject ballPrefab = default;
        [SerializeField]
        private GameObject destructionPrefab = default;
        [SerializeField]
        private Animator animator = default;
        [SerializeField]
        private GameObject onHitSoundPrefab = default;
        [SerializeField]
        private GameObject paddlePositionArtPrefab = default;
        [SerializeField]
        private Transform vortexBaseLocation = default;
        [SerializeField]
        private Transform vortexMidLocation = default;
        [SerializeField]
        private Transform vortexPaddleBaseLocation = default;
        /// <summary>
        /// Half-width of the playfield: the target is clamped to plus or minus this value less half
        /// the paddle width, and a trigger press shifts the target by this full amount.
        /// </summary>
        [SerializeField]
        private float levelWidth = 5;
        /// <summary>
        /// Radius in world units within which a collectable drop is claimed; it is compared squared
        /// against the drop's offset.
        /// </summary>
        [SerializeField]
        private float dropAttractDistance = 1;
        [SerializeField]
        private float attractForce = 100;
        [SerializeField]
        private float maxMoveSpeed = 10;
        [SerializeField]
        private float acceleration = 100;
        [SerializeField]
        private float deceleration = 100;
        [SerializeField]
        private int pointsPerBallReflect = 111;
        /// <summary>
        /// Multiplies controller and keyboard axis input, together with the per-device
        /// sensitivities from the control settings, per real second.
        /// </summary>
        [SerializeField]
        private float nonMouseSensitivity = 10;
        [SerializeField]
        private float nonMouseSensitivityFast = 20;
        /// <summary>
        /// Lowest fraction of real time the paddle moves at under slow motion; ProcessMovement
        /// never steps by less than unscaled delta time times this.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float minimumSlowMotionSpeed = 0.05f;

        /// <summary>
        /// Drops this paddle has claimed and keeps pulling each physics step until they are
        /// destroyed.
        /// </summary>
        private List<Points> pointsToAttract = new List<Points>();

        /// <summary>
        /// Where input wants the paddle to be; only x is used, and the paddle's own position chases
        /// it.
        /// </summary>
        private Vector2 targetPosition = Vector3.zero;
        /// <summary>
        /// Velocity carried between frames; only x is used, and every update caps its magnitude at
        /// maxMoveSpeed.
        /// </summary>
        private Vector2 currentVelocity = Vector2.zero;
        private Vector3 virtualInputPosition = Vector3.zero;

        private GameObject paddlePositionArt;

        private int lastDashAxisState = 0;

        /// <summary>
        /// The horizontal offset from the paddle centre, divided by the collider's half-width,
        /// gives -1 at the left edge and 1 at the right. Its absolute value is scaled onto the
        /// curve's key range, and up is rotated by the curve's angle toward the side that was hit.
        /// With a half-width of 1, a hit 0.5 right of centre samples half the range; if that
        /// returns 30, the result is about (0.5, 0.87, 0). A dead-centre hit has sign 1 and tilts
        /// right by the curve's start value.
        /// </summary>
        public Vector3 SampleReflectionDirection(Vector3 position)
        {
            float offset = position.x - transform.position.x;

            float sampleTime = offset / paddleCollider.bounds.extents.x;

            float sampledReflection = paddleReflectionAngle.Evaluate(Mathf.Abs(sampleTime) * paddleReflectionAngle.keys[paddleReflectionAngle.keys.Length - 1].time);

            return Vector3.RotateTowards(Vector3.up, Vector3.right * Mathf.Sign(sampleTime), sampledReflection * Mathf.Deg2Rad, 0).normalized;
        }

        void Awake()
        {
            // The ball is parented to the paddle so it follows the paddle's movement while it
            // stays a child.
            GameObject ball = Instantiate(ballPrefab, ballSpawnLocation.position, ballSpawnLocation.rotation);
            ball.transform.parent = transform;

            // The marker is a separate root object, so the paddle's movement does not carry it and
            // OnDestroy must destroy it explicitly.
            paddlePositionArt = Instantiate(paddlePositionArtPrefab);

            // The vortex base moves under the marker with its local position zeroed, so it sits on
            // the target rather than on the paddle.
            vortexBaseLocation.transform.SetParent(paddlePositionArt.transform, true);
            vortexBaseLocation.transform.localPosition = Vector3.zero;

            GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;

            GraphicsSettings.OnResolutionChanged += GraphicsSettings_OnResolutionChanged;

            // Called once directly so the input position is set from the current resolution
            // without waiting for a change.
            GraphicsSettings_OnResolutionChanged(GraphicsSettings.Resolution);

            GameManager.OnGameReset += GameManager_OnGameReset;
        }

        private void GameManager_OnGameReset()
        {
            Destroy(gameObject);
        }

        private void GraphicsSettings_OnResolutionChanged(Torvalia.Int2 obj)
        {
            // Reads the static resolution rather than the argument and sets x to half its width.
            virtualInputPosition = new Vector3(GraphicsSettings.Resolution.x / 2, 0, 0);
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState oldGameState)
        {
            // Switches on the new state read from GameManager and ignores the old state passed in.
            // End of game destroys the paddle with the effect, returning to the menu destroys it
            // without, and other states leave it alone.
            switch(GameManager.CurrentGameState)
            {
                case GameManager.GameState.EndGame:
                    DestroyPaddle();
                    break;
                case GameManager.GameState.MainMenu:
                    Destroy(gameObject);
                    break;
            }
        }

        private void DestroyPaddle()
        {
            // Unity defers Destroy until after the current update, so the transform is still
            // readable when the effect is spawned at the paddle's position.
            if (gameObject != null)
            {
                Destroy(gameObject);

                if (destructionPrefab != null)
                {
                    Instantiate(destructionPrefab, transform.position, destructionPrefab.transform.rotation);
                }
            }
        }

        private void OnDestroy()
        {
            // The events are static, so without unsubscribing they would keep invoking handlers on
            // this destroyed paddle.
            GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
            GameManager.OnGameReset -= GameManager_OnGameReset;
            GraphicsSettings.OnResolutionChanged -= GraphicsSettings_OnResolutionChanged;

            Destroy(paddlePositionArt);
        }

        private void OnValidate()
        {
            // Keeps the motion limits from going negative when edited in the inspector; zero is
            // still accepted.
            maxMoveSpeed = Mathf.Max(maxMoveSpeed, 0);
            acceleration = Mathf.Max(acceleration, 0);
            deceleration = Mathf.Max(deceleration, 0);
        }

        private void FixedUpdate()
        {
            // A drop already claimed is skipped, and one that is not Collectable is ignored. A
            // drop within the radius is added and set to Collecting, so later scans by any paddle
            // pass over it. The squared comparison avoids a square root: with radius 1, a drop
            // offset by (0.6, 0.6) gives 0.72 and is claimed.
            for (int i = 0; i < Points.allPointsDrops.Count; i++)
            {
                Points point = Points.allPointsDrops[i];

                if (!pointsToAttract.Contains(point))
                {
                    if (point.CurrentState != Points.State.Collectable)
                        continue;

                    if ((point.transform.position - transform.position).sqrMagnitude < (dropAttractDistance * dropAttractDistance))
                    {
                        pointsToAttract.Add(point);
                        point.CurrentState = Points.State.Collecting;
                    }
                }
            }

            // Destroyed drops compare equal to null and are removed in place; the index only
            // advances past a kept entry, so no element is skipped after a removal.
            int pointIndex = 0;
            while(pointIndex < pointsToAttract.Count)
            {
                Points point = pointsToAttract[pointIndex];
                if (point != null)
                {
                    point.Attract(transform.position, attractForce);
                    pointIndex++;
                }
                else
                {
                    pointsToAttract.RemoveAt(pointIndex);
                }
            }
        }

        void OnTriggerEnter2D(Collider2D collider)
        {
            Ball ball = collider.GetComponent<Ball>();

            if (ball != null && ball.CanBeHit)
            {
                // Clearing the flag at once means a ball scores and plays the hit only once, until
                // its flag is set again.
                ball.CanBeHit = false;

                GameManager.AddPoints(pointsPerBallReflect, false, true);

                if (animator != null)
                {
                    animator.SetTrigger("Hit");
                }

                if (onHitSoundPrefab != null)
                {
                    Instantiate(onHitSoundPrefab, transform.position, Quaternion.identity);
                }
            }
        }

        void Update()
        {
            // Input is read only in play or pregame and while unpaused; otherwise the paddle,
            // marker and vortex stay where they are.
            if (GameManager.CurrentGameState == GameManager.GameState.Ingame
                || GameManager.CurrentGameState == GameManager.GameState.Pregame)
            {
                if (!GameManager.Paused)
                {
                    float controllerAxisX = Input.GetAxisRaw("XAxis_Controller");
                    float keyboardAxisX = Input.GetAxisRaw("XAxis_Keyboard");
                    float dashAxis = Input.GetAxisRaw("TriggersL_1") + Input.GetAxisRaw("TriggersR_1");

                    // Any controller, keyboard or trigger input takes over the frame, and the
                    // mouse is ignored until all of them read zero.
                    if (controllerAxisX != 0 || keyboardAxisX != 0 || dashAxis != 0)
                    {
                        // A trigger press jumps the target a full level width, and the clamp below
                        // stops it at the edge. With levelWidth 5 and a paddle 1 wide, a target at
                        // 1 jumps to 6 and is clamped to 4.5.
                        if (Input.GetButtonDown("TriggersR_1"))
                        {
                            targetPosition.x += levelWidth;
                        }

                        if (Input.GetButtonDown("TriggersL_1"))
                        {
                            targetPosition.x -= levelWidth;
                        }

                        // Stores the sign of the summed trigger axes; Mathf.Sign returns 1 for
                        // zero, so triggers that cancel out store 1.
                        lastDashAxisState = Mathf.RoundToInt(Mathf.Sign(dashAxis));

                        // Uses unscaled time, so slow motion does not slow how fast the target
                        // moves.
                        targetPosition.x += (controllerAxisX * ControlSettings.ControllerSensitivity + keyboardAxisX * ControlSettings.KeyboardSensitivity) * nonMouseSensitivity * Time.unscaledDeltaTime;
                    }
                    else
                    {
                        // The raw mouse delta, scaled by the settings sensitivity, is added
                        // straight to the target; vertical motion is ignored.
                        Vector3 mouseMovement = new Vector3(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"), 0) * ControlSettings.MouseSensitivity;

                        if (mouseMovement.x != 0)
                        {
                            targetPosition.x += mouseMovement.x;
                        }
                    }

                    // Keeps the whole collider inside the level: the centre may go no further than
                    // levelWidth minus half the paddle width on either side.
                    float paddleExtentX = paddleCollider.bounds.size.x * 0.5f;
                    float topBoundsX = levelWidth - paddleExtentX;

                    targetPosition.x = Mathf.Clamp(targetPosition.x, -topBoundsX, topBoundsX);

                    // The marker shows the clamped target at the paddle's height, before the
                    // paddle itself moves.
                    paddlePositionArt.transform.position = new Vector3(targetPosition.x, transform.position.y, 0);

                    ProcessMovement();

                    if (animator != null)
                    {
                        animator.SetBool("TimeSlow", CameraController.FocusAmount > 0);
                    }

                    vortexMidLocation.position = Vector3.Lerp(vortexPaddleBaseLocation.position, vortexBaseLocation.position, 0.5f);
                }
            }
        }

        /// <summary>
        /// Moves x one frame toward the target, accelerating toward it, decelerating when braking,
        /// and capping speed at maxMoveSpeed. Each segment advances by the mean of its start and
        /// end velocity times its duration, which matches a constant-acceleration ramp. Cases split
        /// on whether the paddle moves away from the target, would overshoot it, or can still stop
        /// in time. A step that would pass the target instead stops on it with zero velocity.
        /// </summary>
        private void ProcessMovement()
        {
            float x1 = targetPosition.x;
            float x0 = transform.position.x;

            float v0 = currentVelocity.x;
            // Positive when the paddle is right of the target, so moving toward the target means
            // velocity has the opposite sign.
            float distance = x0 - x1;

            float dt = Time.deltaTime;

            // With a time scale of 0.01 and a 0.02 s real frame, deltaTime is 0.0002 but the floor
            // is 0.02 × 0.05 = 0.001, so 0.001 is used.
            dt = Mathf.Max(Time.deltaTime, Time.unscaledDeltaTime * minimumSlowMotionSpeed);

            // Share of a rest-to-rest move spent accelerating, deceleration / (acceleration +
            // deceleration), because both ramps reach the same peak speed. With 100 and 100 it is
            // 0.5; with 300 and 100 it is 0.25.
            float accelerationPhase = 1f - acceleration / (acceleration + deceleration);
            float decelerationPhase = 1f - accelerationPhase;

            float accelerationTime = maxMoveSpeed / acceleration;
            float decelerationTime = maxMoveSpeed / deceleration;

            float totalTime = accelerationTime + decelerationTime;

            float totalDistance = totalTime * (maxMoveSpeed * 0.5f);

            float newPos = x0;

            // Moving away from the target. Mathf.Sign(0) is 1, so a resting paddle lands here only
            // when the target is to its left.
            if (Mathf.Sign(v0) == Mathf.Sign(distance) && x1 != x0)
            {
                // If the paddle cannot stop this frame it brakes for the whole step; otherwise it
                // stops partway and spends the rest accelerating back. For example, v0 = 2 with
                // deceleration 100 and dt 0.02 removes exactly 2, so the paddle stops after moving
                // 0.02 and has no time left.
                if(Mathf.Abs(v0) > deceleration * dt)
                {
                    float v1 = v0 + -Mathf.Sign(v0) * (deceleration * dt);
                    v1 = Mathf.Sign(v1) * Mathf.Min(Mathf.Abs(v1), maxMoveSpeed);
                    currentVelocity.x = v1;
                    transform.position = new Vector3(x0 + (v0 + v1) * 0.5f * dt, transform.position.y, transform.position.z);
                }
                else
                {
                    float decelerationStepTime = Mathf.Abs(v0 / deceleration);
                    float v1 = v0 + -Mathf.Sign(v0) * (deceleration * decelerationStepTime);
                    v1 = Mathf.Sign(v1) * Mathf.Min(Mathf.Abs(v1), maxMoveSpeed);
                    currentVelocity.x = v1;
                    transform.position = new Vector3(x0 + (v0 + v1) * 0.5f * decelerationStepTime, transform.position.y, transform.position.z);

                    v0 = v1;

                    dt -= decelerationStepTime;

                    v1 = v0 + Mathf.Sign(-distance) * dt * acceleration;

                    v1 = Mathf.Sign(v1) * Mathf.Min(Mathf.Abs(v1), maxMoveSpeed);
                    currentVelocity.x = v1;
                    newPos = transform.position.x + (v0 + v1) * 0.5f * dt;

                    // A change in the sign of the offset to the target means this step would pass
                    // it, so the paddle stops exactly on the target.
                    if (Mathf.Sign(newPos - x1) != Mathf.Sign(transform.position.x - x1))
                    {
                        newPos = x1;
                        transform.position = new Vector3(newPos, transform.position.y, transform.position.z);
                        currentVelocity.x = 0;
                    }
                    else
                    {
                        transform.position = new Vector3(newPos, transform.position.y, transform.position.z);
                    }
                }

            }
            else
            {
                // Moving toward the target, resting with the target to the right, or already on
                // it.
                float distanceToTarget = Mathf.Abs(distance);

                float stopTime = Mathf.Abs(v0) / deceleration;
                // Braking distance is v0² / (2 × deceleration). If it exceeds the gap, the paddle
                // can no longer stop in time and brakes, turning back if it comes to rest within
                // this frame.
                float stopDistance = Mathf.Abs(v0) * stopTime * 0.5f;

                if (stopDistance > Mathf.Abs(distance))
                {
                    float timeToStop = Mathf.Abs(v0) / deceleration;

                    if (timeToStop < dt)
                    {
                        currentVelocity.x = 0;
                        transform.position = new Vector3(x0 + v0 * 0.5f * timeToStop, transform.position.y, transform.position.z);
                        v0 = 0;

                        dt -= timeToStop;

                        // Having stopped beyond the target, the sign of the original distance now
                        // points back toward it.
                        float v1 = Mathf.Sign(distance) * dt * acceleration;
                        v1 = Mathf.Sign(v1) * Mathf.Min(Mathf.Abs(v1), maxMoveSpeed);
                        currentVelocity.x = v1;
                        newPos = transform.position.x + v1 * 0.5f * dt;

                        if (Mathf.Sign(newPos - x1) != Mathf.Sign(transform.position.x - x1))
                        {
                            newPos = x1;
                            currentVelocity.x = 0;
                        }

                        transform.position = new Vector3(newPos, transform.position.y, transform.position.z);
                    }
                    else
                    {
                        float v1 = v0 + Mathf.Sign(-v0) * (deceleration * dt);
                        v1 = Mathf.Sign(v1) * Mathf.Min(Mathf.Abs(v1), maxMoveSpeed);
                        currentVelocity.x = v1;
                        transform.position = new Vector3(x0 + (v0 + v1) * 0.5f * dt, transform.position.y, transform.position.z);
                    }
                }
                else
                {
                    // The paddle can still stop in time, so it follows an accelerate-then-brake
                    // plan from rest. x2 is that plan's virtual start, backed off by the distance
                    // needed to reach the current speed from rest, so the present state sits at
                    // time timeToReachVelocity on the plan.
                    float timeToReachVelocity = Mathf.Abs(v0 / acceleration);
                    float x2 = x0 - v0 * timeToReachVelocity * 0.5f;

                    // A rest-to-rest move of distance D takes T = sqrt(D / k), with k = a·d / (2(a
                    // + d)). With a = d = 100, k = 25, so a 1 unit move takes 0.2 s: 0.1 s
                    // accelerating to 10, then 0.1 s braking.
                    float fullAccelerationAndDeceleration = acceleration * deceleration / (2f * (acceleration + deceleration));

                    float fullAccelerationMinusFullVelocity = Mathf.Abs(x2 - x1);

                    // When the paddle rests exactly on the target, T is zero and both fractions
                    // are not numbers, so none of the three cases matches and the paddle stays
                    // put.
                    float totalTimeSpan = Mathf.Sqrt(Mathf.Abs(x2 - x1) / fullAccelerationAndDeceleration);
                    // Progress through the plan as fractions of T, at the start and at the end of
                    // this frame; a value past 1 means the move finishes within this frame.
                    float accelerationEndTime = timeToReachVelocity / totalTimeSpan;
                    float decelerationStartTime = (timeToReachVelocity + dt) / totalTimeSpan;

                    // The switch from accelerating to braking falls inside this frame: accelerate
                    // up to it, brake for the remainder, and land on the target if the plan ends
                    // this frame.
                    if (accelerationPhase > accelerationEndTime && accelerationPhase < decelerationStartTime)
                    {
                        float accelerationPhaseTimeElapsed = (accelerationPhase - accelerationEndTime) * totalTimeSpan;

                        float decelerationTimeElapsed = dt - accelerationPhaseTimeElapsed;

                        float v1 = v0 + Mathf.Sign(v0) * accelerationPhaseTimeElapsed * acceleration;
                        v1 = Mathf.Sign(v1) * Mathf.Min(Mathf.Abs(v1), maxMoveSpeed);
                        currentVelocity.x = v1;
                        transform.position = new Vector3(x0 + (v0 + v1) * 0.5f * accelerationPhaseTimeElapsed, transform.position.y, transform.position.z);
                        v0 = v1;

                        v1 = v0 + Mathf.Sign(-v0) * decelerationTimeElapsed * deceleration;
                        v1 = Mathf.Sign(v1) * Mathf.Min(Mathf.Abs(v1), maxMoveSpeed);
                        currentVelocity.x = v1;
                        float x = transform.position.x + (v0 + v1) * 0.5f * decelerationTimeElapsed;

                        if (decelerationStartTime > 1)
                        {
                            x = x1;
                            currentVelocity.x = 0;
                        }

                        transform.position = new Vector3(x, transform.position.y, transform.position.z);

                    }
                    else if (accelerationPhase <= accelerationEndTime)
                    {
                        // Already past the switch point: brake for the whole frame.
                        float v1 = v0 + Mathf.Sign(-v0) * dt * deceleration;
                        v1 = Mathf.Sign(v1) * Mathf.Min(Mathf.Abs(v1), maxMoveSpeed);
                        currentVelocity.x = v1;
                        float x = transform.position.x + (v0 + v1) * 0.5f * dt;

                        if (decelerationStartTime > 1)
                        {
                            x = x1;
                            currentVelocity.x = 0;
                        }

                        transform.position = new Vector3(x, transform.position.y, transform.position.z);
                    }
                    else if (accelerationPhase >= decelerationStartTime)
                    {
                        // The switch point is still ahead, so the paddle accelerates for the whole
                        // frame. Mathf.Sign(v0) gives 1 at rest, which is correct because a
                        // resting paddle reaches this case only with the target to its right.
                        float v1 = v0 + Mathf.Sign(v0) * (acceleration * dt);
                        v1 = Mathf.Sign(v1) * Mathf.Min(Mathf.Abs(v1), maxMoveSpeed);
                        currentVelocity.x = v1;
                        float x = transform.position.x + (v0 + v1) * 0.5f * dt;
                        transform.position = new Vector3(x, transform.position.y, transform.position.z);
                    }
                }
            }

           if (animator != null)
           {
               // Turn follows the target's side at the start of the step: 1 when it is right, -1
               // when it is left, and 0 when it is on it.
               if (x0 < x1)
               {
                   animator.SetInteger("Turn", 1);
               }
               else if (x0 > x1)
               {
                   animator.SetInteger("Turn", -1);
               }
               else
               {
                   animator.SetInteger("Turn", 0);
               }
           }
        }
    }
}
