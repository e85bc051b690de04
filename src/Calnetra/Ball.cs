/*
 * Moves a 2D ball at a speed it sets itself each physics step. The speed ramps from initialSpeed
 * to maximumSpeed with the time the ball has lived in game, plus a short boost after each paddle
 * hit. Bricks and walls are solid contacts that the ball handles with its own rays: it reflects
 * its velocity and pushes itself clear. Paddles are triggers whose sampled direction replaces the
 * velocity. The static allBalls list decides which ball is oldest and whether a death wall may
 * remove one, and spawns, hits and losses go to EventRecorder with the ball id in bits 16 to 27.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


namespace Calnetra
{
    public class Ball : MonoBehaviour
    {
        public float initialSpeed = 4f;
        public float maximumSpeed = 8;
        public float timeUntilMaxSpeed = 180;
        public float paddleBoostSpeed = 1f;
        public float paddleBoostDuration = 0.4f;

        public float bounceVerticalVelocityAdd = 0.1f;


        [SerializeField, Range(0, 89.99f), Tooltip("The angle between horizontal and ball movement direction needed before vertical movement bias cuts off")]
        private float bounceBiasAngleCutoff = 15f;

        public GameObject destructionEffectPrefab;
        public GameObject bounceEffectPrefab;
        public Animator ballAnimator;

        /// <summary>
        /// Set in Update from the ramp and boost; FixedUpdate and every hit use it to fix the
        /// speed.
        /// </summary>
        private float currentTravelSpeed;

        /// <summary>
        /// Cached in FixedUpdate before contacts, since the physics step alters rigidbody.velocity
        /// on impact; reflections start from this copy.
        /// </summary>
        private Vector3 velocity;

        private float currentPaddleBoost;


        public bool CanBeHit { get { return canBeHit; } set { canBeHit = false; } }

        public Vector3 Velocity { get { return rigidbody.velocity; } }

        private float aliveTime;

        private bool canBeHit = true;

        private Collider2D lastHitCollider;

        private Collider2D selfCollider;

        private Paddle lastPaddleHit;

        private Rigidbody2D rigidbody;

        public static List<Ball> allBalls = new List<Ball>();

        /// <summary>
        /// Reset on each paddle hit, so each counts hits since the paddle last returned the ball.
        /// </summary>
        private int consecutiveWallsTouched = 0, consecutiveBricksTouched = 0, consecutiveBricksDestroyed = 0;

        /// <summary>
        /// Only the low 12 bits reach events. Awake wraps the counter at 4096, so after ball 4095
        /// the next ball gets 0.
        /// </summary>
        private ushort ballID = firstFreeID++;
        private static ushort firstFreeID = 0;

        private void Awake()
        {

            if (layerMask == 0)
            {
                layerMask = LayerMask.GetMask("Bricks", "Default"); //Default contains walls
            }

            if (contactCache == null)
            {
                // Shared by all balls; each collision fills and reads it within one callback, and
                // GetContacts reports at most 40.
                contactCache = new ContactPoint2D[40];
            }
            if (firstFreeID == 4096) { firstFreeID = 0; }
            selfCollider = GetComponentInChildren<Collider2D>();
            rigidbody = GetComponent<Rigidbody2D>();
            // The ball stays out of the simulation until FixedUpdate sees the in-game state.
            rigidbody.isKinematic = true;
            rigidbody.simulated = false;
            allBalls.Add(this);
            aliveTime = 0;
            GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;
            GameManager.OnGameReset += GameManager_OnGameReset;
            SetAnimatorState();

            // Spawn events carry no count in the low 16 bits. Example: id 5 gives 5 << 16 =
            // 327680.
            EventRecorder.Instance.RecordEvent(RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Spawned, Time.time, (ballID & 0xFFF) << 16);
        }

        private void GameManager_OnGameReset()
        {
            Destroy(gameObject);
        }

        private void SetAnimatorState()
        {
            ballAnimator.SetInteger("GameState", (int)GameManager.CurrentGameState);
        }

        private void GameManager_OnGameStateChanged(GameManager.GameState oldGameState)
        {
            SetAnimatorState();

            if (GameManager.CurrentGameState == GameManager.GameState.EndGame)
            {
                if (gameObject != null)
                {
                    Destroy(gameObject);
                }
            }
        }

        private void OnDestroy()
        {
            GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
            GameManager.OnGameReset -= GameManager_OnGameReset;
            // Removing the ball keeps the Oldest check and the death-wall count to live balls.
            allBalls.Remove(this);
        }

        private void Update()
        {
            if (GameManager.CurrentGameState == GameManager.GameState.Ingame && !GameManager.Paused)
            {
                aliveTime += Time.deltaTime;
            }

            if (allBalls.Count <= 1)
            {
                ballAnimator.SetBool("Oldest", false);
            }
            else
            {
                // A ball is oldest unless another has strictly more alive time, so balls with
                // equal time are all oldest; a lone ball is never flagged.
                bool oldest = true;
                for (int i = 0; i < allBalls.Count; i++)
                {
                    if (allBalls[i] == this)
                    {
                        continue;
                    }
                    if (allBalls[i].aliveTime > aliveTime)
                    {
                        oldest = false;
                        break;
                    }
                }
                ballAnimator.SetBool("Oldest", oldest);
            }

            // Mathf.Lerp clamps the fraction, so the ramp holds at maximumSpeed after
            // timeUntilMaxSpeed, and the clamp keeps the boost from passing it. With the defaults,
            // 90 s gives 6, and a fresh boost of 1 makes 7.
            currentTravelSpeed = Mathf.Clamp(Mathf.Lerp(initialSpeed, maximumSpeed, aliveTime / timeUntilMaxSpeed) + currentPaddleBoost, initialSpeed, maximumSpeed);
            // The boost falls linearly to zero over paddleBoostDuration: with 0.4 s it drops 2.5
            // per second.
            currentPaddleBoost = Mathf.Max(currentPaddleBoost - Time.deltaTime * (1 / paddleBoostDuration), 0);
        }

        private void FixedUpdate()
        {
            if (GameManager.CurrentGameState == GameManager.GameState.Ingame)
            {
                transform.parent = null;
                rigidbody.isKinematic = false;
                rigidbody.simulated = true;
                // A resting ball has no direction to rescale below. This impulse sets it moving
                // straight up at currentTravelSpeed, since impulse divided by mass is the speed.
                if (rigidbody.velocity.magnitude < 0.01f)
                {
                    rigidbody.AddForce(Vector3.up* currentTravelSpeed* rigidbody.mass, ForceMode2D.Impulse);
                }
            }

            if (GameManager.CurrentGameState == GameManager.GameState.EndGame || GameManager.CurrentGameState == GameManager.GameState.MainMenu)
            {
                Destroy(gameObject);
            }

            // Rescaling every step keeps the speed at currentTravelSpeed whatever the physics did
            // to it.
            rigidbody.velocity = rigidbody.velocity.normalized* currentTravelSpeed;
            velocity = rigidbody.velocity;

            // Allows one reflection per physics step; the first reflecting contact clears it.
            reflectOnThisFrame = true;

            // Turns the ball to face its motion: moving right, (1, 0) is 90° from up, and the sign
            // makes it -90°.
            rigidbody.MoveRotation(Vector2.Angle(rigidbody.velocity, Vector2.up) * -Mathf.Sign(rigidbody.velocity.x));

            if (lastPaddleHit != null && Vector3.Distance(lastPaddleHit.transform.position, transform.position) > 1.5f)
            {
                canBeHit = true;
            }

            // Subtracting 0.075, the radius used in position correction, tests the ball's lowest
            // point.
            if ((transform.position - Vector3.up * 0.075f).y < -3.285f)
            {
                DestroyBall();
            }
        }

        private void OnCollisionStay2D(Collision2D collision)
        {
            // A continuing contact with a different collider, such as sliding from one brick into
            // its neighbour, is handled as a new hit.
            if (lastHitCollider != collision.collider)
            {
                OnCollisionEnter2D(collision);
            }
        }

        private static ContactPoint2D[] contactCache;

        private void OnCollisionEnter2D(Collision2D collision)
        {
            canBeHit = true;
            // Only the first contact is used; the loop just checks that one exists.
            int contactCount = collision.GetContacts(contactCache);
            bool contactFound = false;
            ContactPoint2D contact = new ContactPoint2D();
            for (int i = 0; i < contactCount; i++)
            {
                contactFound = true;
                contact = contactCache[i];
                break;
            }
            if (!contactFound)
            {
                Debug.LogError("No contact found!");
                return;
            }

            if (reflectOnThisFrame)
            {
                lastHitCollider = collision.collider;
                //---------------------------------------REFLECTING VELOCITY---------------------------------------//
                //CHECK CONTACT POINTS IN LITTLE PLUS SHAPE TO FIND THE REAL IMPACT POINT. THIS IS TO FIX THE SCENARIO WHERE THE BALL FLIES RIGHT INTO THE CORNER BETWEEN TWO BRICKS. IMPACT
                //POINT WOULD BE IN THE MIDDLE, REFLECTION IN Y-DIRECTION AND THE BALL WOULD GET STUCK.

                Vector2 dir = velocity.normalized;
                // Steps back along travel, then probes against the contact normal for the hit
                // collider's actual surface.
                Vector2 pos = contact.point - dir * 0.03f;
                Vector2 norm = -contact.normal.normalized;
                // Near a corner the probe can pass beside the collider and find some other surface
                // further on, or none; then the contact point stands for the surface.
                RaycastHit2D surface = Physics2D.Raycast(pos, norm);
                pos = (surface.collider == collision.collider ? surface.point : contact.point) - dir * 0.01f;
                RaycastHit2D[] contactPoints = new RaycastHit2D[3];
                contactPoints[0] = Physics2D.Raycast(pos, dir, 0.03f, layerMask);
                // The second ray starts 0.002 to the left of travel, and the third, after -0.004,
                // starts 0.002 to the right; all three only see the masked brick and default
                // layers.
                pos += (Vector2)(Quaternion.Euler(0, 0, 90) * dir).normalized * 0.002f;
                contactPoints[1] = Physics2D.Raycast(pos, dir, 0.03f, layerMask);
                pos += (Vector2)(Quaternion.Euler(0, 0, 90) * dir).normalized * -0.004f;
                contactPoints[2] = Physics2D.Raycast(pos, dir, 0.03f, layerMask);

                float minAngle = float.MaxValue;
                RaycastHit2D newContact = new RaycastHit2D();
                for (int i = 0; i < contactPoints.Length; i++)
                {
                    if (contactPoints[i].collider == null)
                    {
                        continue;
                    }
                    // The ray whose normal is closest in angle to the contact normal wins; rays
                    // that hit nothing are skipped.
                    float ang = Vector2.Angle(contactPoints[i].normal, contact.normal);
                    if (ang < minAngle)
                    {
                        minAngle = ang;
                        newContact = contactPoints[i];
                    }
                }

                if (newContact.collider != null)
                {
                    //normal velocity
                    velocity = Vector3.Reflect(velocity, newContact.normal).normalized * currentTravelSpeed;
                }
                else
                {
                    // With no ray hit, the pre-collision velocity is restored unchanged.
                    // reflectOnThisFrame stays set, and no effects or events follow.
                    rigidbody.velocity = velocity;
                    return;
                }

                //---------------------------------------POSITION CORRECTION---------------------------------------//
                Vector2 collisionPoint = newContact.point;
                Vector2 collisionNormal = newContact.normal;

                // Moves the ball along the surface normal until its centre is 0.075 from the
                // surface. Example: a projected distance of 0.05 gives 0.05 - 0.075 = -0.025 along
                // the vector toward the surface, pushing the ball 0.025 away.
                Vector2 collisionVec = collisionPoint - rigidbody.position;
                Vector2 projected = Vector3.Project(collisionVec, collisionNormal);

                Vector2 projectExtendedToBallCollider = projected.normalized * 0.075f;
                Vector2 boostOfThePosition = projected - projectExtendedToBallCollider;

                rigidbody.position += boostOfThePosition;
                // Later contacts in this physics step only restore the velocity, so two colliders
                // touched together reflect once.
                reflectOnThisFrame = false;

                //---------------------------------------BALL VELOCITY CORRECTION---------------------------------------//
                rigidbody.velocity = velocity;

                if (ballAnimator != null)
                {
                    ballAnimator.SetTrigger("Hit");
                }

                // Adds a vertical push to near-horizontal bounces. At the 15° default, tan is
                // about 0.268, so a velocity of (6, 1) has ratio 0.167 and becomes (6, 1.1). The
                // 0.00001 floor avoids dividing by zero, and a zero vy pushes up since
                // Mathf.Sign(0) is 1. The next FixedUpdate rescale removes the small speed gain.
                if (Mathf.Abs(rigidbody.velocity.y) / Mathf.Max(Mathf.Abs(rigidbody.velocity.x), 0.00001f) < Mathf.Tan(Mathf.Deg2Rad * bounceBiasAngleCutoff))
                {
                    Vector2 verticalBias = Vector2.up * Mathf.Sign(rigidbody.velocity.y) * bounceVerticalVelocityAdd;
                    rigidbody.velocity += verticalBias;
                }

                if (bounceEffectPrefab != null)
                {
                    Instantiate(bounceEffectPrefab, contact.point, Quaternion.LookRotation(Vector3.forward, rigidbody.velocity.normalized));
                }

                var brick = collision.collider.GetComponent<Brick>();
                if (brick)
                {
                    ScreenShake.BallHitBrickShake();
                    // A true result is handled as the brick being destroyed; that event is
                    // recorded before the impact event of the same hit.
                    if (brick.Damage(null))
                    {
                        ScreenShake.BallDestroysBrickShake();
                        consecutiveBricksDestroyed++;
                        RecordedEvent.EventFlags flags = RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Destroyed;
                        if (brick.CurrentBrickType == Brick.BrickType.Explosive)
                        {
                            flags |= RecordedEvent.EventFlags.Explosive;
                            ScreenShake.ExplosionShake();
                        }
                        else if (brick.CurrentBrickType == Brick.BrickType.MultiBall)
                        {
                            ScreenShake.NewBallShake();
                            flags |= RecordedEvent.EventFlags.MultiBall;
                        }


                        // The low 16 bits carry the count: ball 5 destroying its third brick since
                        // the paddle gives 327683.
                        EventRecorder.Instance.RecordEvent(flags, Time.time, (ushort)consecutiveBricksDestroyed | ((ballID & 0xFFF) << 16));
                    }


                    consecutiveBricksTouched++;
                    EventRecorder.Instance.RecordEvent(RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Impacted, Time.time, (ushort)consecutiveBricksTouched | ((ballID & 0xFFF) << 16));
                }

                var wall = collision.collider.GetComponent<Wall>();
                if (wall)
                {

                    ScreenShake.BallHitWallShake();
                    consecutiveWallsTouched++;
                    EventRecorder.Instance.RecordEvent(RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Wall | RecordedEvent.EventFlags.Impacted, Time.time, (ushort)consecutiveWallsTouched | ((ballID & 0xFFF) << 16));
                }

            }
            else
            {
                rigidbody.velocity = velocity;
            }
        }

        private void OnTriggerStay2D(Collider2D collider)
        {
            // Re-runs the paddle handling for each step of an overlap while canBeHit holds, so an
            // overlap that began while it was false is handled once it reopens.
            if (canBeHit)
            {
                OnTriggerEnter2D(collider);
            }
        }

        private int layerMask;
        private bool reflectOnThisFrame = true;
        private bool lost;

        private void OnTriggerEnter2D(Collider2D collider)
        {
            var deathWall = collider.GetComponent<DeathWall>();
            // A death wall removes a ball only while another remains; the last ball is left to the
            // height check in FixedUpdate.
            if (deathWall && allBalls.Count > 1)
            {
                DestroyBall();
            }

            if (!canBeHit) { return; }
            var paddle = collider.GetComponent<Paddle>();
            if (paddle == null)
            {
                return;
            }
            lastPaddleHit = paddle;
            ScreenShake.BallHitPaddleShake();

            consecutiveBricksDestroyed = 0;
            consecutiveBricksTouched = 0;
            consecutiveWallsTouched = 0;

            // The paddle picks the new direction from the ball's position. The current speed is
            // kept, and the boost is added by the next Update.
            Vector2 dir = paddle.SampleReflectionDirection(rigidbody.position).normalized * currentTravelSpeed;

            rigidbody.velocity = dir;
            currentPaddleBoost = paddleBoostSpeed;
            if (ballAnimator != null)
            {
                ballAnimator.SetTrigger("Hit");
            }
            if (bounceEffectPrefab != null)
            {
                Instantiate(bounceEffectPrefab, transform.position, Quaternion.LookRotation(Vector3.forward, dir));
            }
            EventRecorder.Instance.RecordEvent(RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Paddle | RecordedEvent.EventFlags.Impacted, Time.time, (ballID & 0xFFF) << 16);


        }



        private void DestroyBall()
        {
            // The Destroy below waits for the end of the frame; a later physics step of the same
            // frame must not lose the ball again.
            if (lost) return;
            lost = true;

            ScreenShake.BallLostShake();
            EventRecorder.Instance.RecordEvent(RecordedEvent.EventFlags.Ball | RecordedEvent.EventFlags.Destroyed, Time.time, (ballID & 0xFFF) << 16);

            if (destructionEffectPrefab != null)
            {
                Instantiate(destructionEffectPrefab, transform.position, destructionEffectPrefab.transform.rotation);
            }
            Destroy(gameObject);
        }
    }

}
