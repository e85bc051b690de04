namespace Calnetra
{
	using UnityEngine;

	/// <summary>
	/// Progressively shake the screen then smoothly recover to normal.
	/// </summary>
	public class ScreenShake : MonoBehaviour
	{
		/// <summary>
		/// Offset scale per axis, multiplied by the squared shake level, so half shake gives a
		/// quarter of this.
		/// </summary>
		[SerializeField]
		private Vector3 maxTranslationAmount = Vector3.one;

		[SerializeField]
		[Range(0, 360)]
		private float maxRotationAngle = 20;

		/// <summary>
		/// Seconds to recover from full shake; a level of 0.5 with a value of 1 settles in half a
		/// second.
		/// </summary>
		[SerializeField]
		[Range(0.001f, 10)]
		private float maxShakeRecoveryTime = 1;

		[SerializeField]
		[Range(0, 1)]
		private float maxBallHitWallShake = 1;

		[Space(10)]
		[SerializeField]
		[Range(0, 1)]
		private float ballHitWallShake = 0;

		[SerializeField]
		[Range(0, 1)]
		private float maxBallHitBrickShake = 1;

		[Space(10)]
		[SerializeField]
		[Range(0, 1)]
		private float ballHitBrickShake = 0;

		[SerializeField]
		[Range(0, 1)]
		private float maxBallDestroysBrickShake = 1;

		[Space(10)]
		[SerializeField]
		[Range(0, 1)]
		private float ballDestroysBrickShake = 0;

		[SerializeField]
		[Range(0, 1)]
		private float maxExplosionShake = 1;

		[Space(10)]
		[SerializeField]
		[Range(0, 1)]
		private float explosionShake = 0;

		[SerializeField]
		[Range(0, 1)]
		private float maxBallHitPaddleShake = 1;

		[Space(10)]
		[SerializeField]
		[Range(0, 1)]
		private float ballHitPaddleShake = 0;

		[SerializeField]
		[Range(0, 1)]
		private float maxNewBallShake = 1;

		[Space(10)]
		[SerializeField]
		[Range(0, 1)]
		private float newBallShake = 0;

		[SerializeField]
		[Range(0, 1)]
		private float maxBallLostShake = 1;

		[Space(10)]
		[SerializeField]
		[Range(0, 1)]
		private float ballLostShake = 0;

		[SerializeField]
		[Range(0, 1)]
		private float maxDeathShake = 1;

		[Space(10)]
		[SerializeField]
		[Range(0, 1)]
		private float deathShake = 0;

		/// <summary>
		/// Shared by every shake source, so hits of different kinds stack into one level kept
		/// between 0 and 1.
		/// </summary>
		private static float shakeLevel;

		/// <summary>
		/// Set each frame in Update; the static shake methods need an active instance to have run
		/// Update at least once.
		/// </summary>
		private static ScreenShake instance;

		/// <summary>
		/// Each pair of fields works as an amount to add plus a ceiling that this kind of hit
		/// cannot push the shared level above.
		/// </summary>
		public static void BallHitWallShake()
		{
			AddShake(instance.ballHitWallShake, instance.maxBallHitWallShake);
		}

		public static void BallHitBrickShake()
		{
			AddShake(instance.ballHitBrickShake, instance.maxBallHitBrickShake);
		}

		public static void BallDestroysBrickShake()
		{
			AddShake(instance.ballDestroysBrickShake, instance.maxBallDestroysBrickShake);
		}

		public static void ExplosionShake()
		{
			AddShake(instance.explosionShake, instance.maxExplosionShake);
		}

		public static void BallHitPaddleShake()
		{
			AddShake(instance.ballHitPaddleShake, instance.maxBallHitPaddleShake);
		}

		public static void NewBallShake()
		{
			AddShake(instance.newBallShake, instance.maxNewBallShake);
		}

		public static void BallLostShake()
		{
			AddShake(instance.ballLostShake, instance.maxBallLostShake);
		}

		public static void DeathShake()
		{
			AddShake(instance.deathShake, instance.maxDeathShake);
		}

		/// <summary>
		/// Prioritises the recovery over adding motion.
		/// Caps the resulting shake level at the given maximum.
		/// </summary>
		private static void AddShake(float shakeToAdd, float maxShakeLevelFromThisAdd)
		{
			//use the max possible allowable shake to scale this one down if needed
			var maxPossibleShakeToAdd = Mathf.Max(0, maxShakeLevelFromThisAdd - shakeLevel);

			//clamp the shake amount to its max possible value
			shakeToAdd = Mathf.Min(maxPossibleShakeToAdd, shakeToAdd);

			//add the shake
			shakeLevel += shakeToAdd;
		}

		// Update is called once per frame
		private void Update()
		{
			// Like singleton
			instance = this;

			// while game is not paused
			if (!GameManager.Paused)
			{
				//decrease the shake over time
				shakeLevel -= Time.deltaTime / maxShakeRecoveryTime;
				// The clamp keeps the level from going negative after recovery and from passing 1
				// when several ceilings are near 1.
				shakeLevel = Mathf.Clamp(shakeLevel, 0, 1);

				//translate
				transform.localPosition = Vector3.Scale(Random.onUnitSphere, maxTranslationAmount) * Mathf.Pow(shakeLevel, 2f) * GraphicsSettings.ScreenShake;

				//rotate
				transform.localRotation = Quaternion.AngleAxis(Random.value * maxRotationAngle * Mathf.Pow(shakeLevel, 2f) * GraphicsSettings.ScreenShake, Random.onUnitSphere);
			}
		}
	}
}
