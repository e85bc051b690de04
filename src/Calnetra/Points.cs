/*
 * Drives a collectible points pickup that launches upward when spawned, turns to face its
 * movement, and awards points when it touches the paddle. A static list tracks every live pickup,
 * filled in Awake and emptied in OnDestroy. Touching a DeathWall sets a collectable pickup to
 * Falling, after which it is destroyed below y = -10; all pickups are also removed when the game
 * returns to Pregame. Attract lets other code pull a pickup toward a point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calnetra {
	public class Points : MonoBehaviour {
		public static List<Points> allPointsDrops = new List<Points>();
		
		public GameObject collectEffect;
		
		private Animator animator;
		private new Rigidbody2D rigidbody;
		[SerializeField] private new Collider2D collider;
		private State state;
		public int pointsGiven = 235;
        public float startForceMinimum = 0.5f;
        public float startForceMaximum = 1.5f;
		public enum State { Collectable, Collecting, Falling }

		public State CurrentState { get => state; set => state = value; }

        void Awake() {
			allPointsDrops.Add(this);
			rigidbody = GetComponent<Rigidbody2D>();
			animator = GetComponent<Animator>();
			Vector3 startForce;
			// Samples random directions until one lies within 20 degrees of straight up.
			for (startForce = Random.insideUnitCircle; Vector3.Angle(startForce, Vector3.up) > 20; startForce = Random.insideUnitCircle)
				;

			startForce = startForce.normalized * Random.Range(startForceMinimum, startForceMaximum);
			// Multiplying by mass makes the impulse give the same launch speed whatever the body's
			// mass.
			rigidbody.AddForce(startForce * rigidbody.mass, ForceMode2D.Impulse);
		}

        void Update() {
			// Turns the pickup so its up axis points along its velocity.
			transform.rotation = Quaternion.LookRotation(Vector3.forward, rigidbody.velocity);
			if (animator != null) {
				animator.SetFloat("Speed", rigidbody.velocity.magnitude);
			}
			if (CurrentState == State.Falling) {
				if (transform.position.y < -10) {
					Destroy(gameObject);
				}
			}

			if (GameManager.CurrentGameState == GameManager.GameState.Pregame) {
				Destroy(gameObject);
			}
		}
		void OnTriggerEnter2D(Collider2D collider) {
			DeathWall deathWall = collider.GetComponent<DeathWall>();
			if (deathWall != null) {
				// Only a collectable pickup starts falling; one already in another state keeps it.
				if (CurrentState == State.Collectable) {
					CurrentState = State.Falling;
				}
			}

			Paddle paddle = collider.GetComponent<Paddle>();
			// The paddle collects the pickup in any state, including Falling.
			if (paddle != null) {
				GameManager.AddPoints(pointsGiven, false, true);
				Destroy(gameObject);
				if (collectEffect != null) {
					// transform.position is still valid here because Destroy only takes effect at
					// the end of the frame.
					Instantiate(collectEffect, transform.position, Quaternion.identity);
				}
			}
		}

        public void Attract(Vector2 position, float attractForce)
        {
            // Switching to a trigger lets the pickup pass through solid colliders on its way to
            // the target.
            collider.isTrigger = true;
			Vector2 direction = position - rigidbody.position;
			// Velocity moves toward a speed of 50 in the target's direction, changing by at most
			// attractForce × deltaTime per call.
			rigidbody.velocity = Vector2.MoveTowards(rigidbody.velocity, direction.normalized*50, attractForce * Time.deltaTime);
		}

        void OnDestroy() {
			allPointsDrops.Remove(this);
		}
	}
}
