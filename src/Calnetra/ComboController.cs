/*
 * Turns score gains into a combo multiplier. GameManager score events fill an accumulator, and
 * each qualifying gain earns bonus points from the current multiplier. Update drains the
 * accumulator after a pause in gains. Once it reaches the requirement, Update holds it there as an
 * on-fire phase for onFireSafeDrainTime seconds, then resets it to zero. The accumulator also sets
 * the combo bar animator's Progress float: 0 to 1000 while building, and 2000 down to 1000 while
 * on fire. Game state changes update the animator and clear the combo outside play.
 */
using UnityEngine;

namespace Calnetra
{
	public class ComboController : MonoBehaviour
	{
		[SerializeField] private float onFireScoreRequirement = 0f;
		[SerializeField] private float standardMaxMultiplier = 0f;
		[SerializeField] private float onFireMultiplier = 0f;
		[SerializeField] private float scoreDrainRate = 0f;
		[SerializeField] private Animator comboBarAnimator = null;
		[SerializeField] private float onFireSafeDrainTime = 3f;
		[SerializeField] private float haltLossTime = 0.5f;

		/// <summary>
		/// Update clamps this to at most onFireScoreRequirement, and equality with it marks the
		/// on-fire phase.
		/// </summary>
		private float currentScoreAccumulation = 0f;
		/// <summary>
		/// Seconds spent on fire; while it is above zero, new gains do not add to the accumulator.
		/// </summary>
		private float onFireSafeTimer = 0f;
		private float lastScoreGainTime = 0f;

		void Awake()
		{
			GameManager.OnGameStateChanged += GameManager_OnGameStateChanged;
			GameManager.OnScoreAdded += GameManager_OnScoreAdded;
		}

		private void GameManager_OnScoreAdded(ScoreAddData scoreAddData)
		{
			if (!scoreAddData.GetsComboBonus)
				return;

			// The bonus is only the extra over the base score: at a 1.5x multiplier, a gain of 100
			// adds (int)(150 - 100) = 50. At a multiplier of 1 it adds 0. The multiplier is read
			// before this gain is accumulated.
			GameManager.AddMultBonusPoints((int)(scoreAddData.ScoreAdded * CalculateMultiplier() - scoreAddData.ScoreAdded), scoreAddData.Silent);

			if (onFireSafeTimer <= 0f)
				currentScoreAccumulation += scoreAddData.ScoreAdded;
			// Any qualifying gain, even while on fire, postpones draining by haltLossTime seconds.
			lastScoreGainTime = Time.time;
			if (!scoreAddData.Silent)
				comboBarAnimator.SetTrigger("scoreIncrease");
		}

		private void GameManager_OnGameStateChanged(GameManager.GameState obj)
		{
			SetAnimatorState();
			// The combo is cleared only in Invalid, EndGame and Pregame; every other state keeps
			// it.
			if (GameManager.CurrentGameState == GameManager.GameState.Invalid || GameManager.CurrentGameState == GameManager.GameState.EndGame || GameManager.CurrentGameState == GameManager.GameState.Pregame)
			{
				onFireSafeTimer = 0f;
				currentScoreAccumulation = 0f;
			}
		}

		void OnDestroy()
		{
			GameManager.OnGameStateChanged -= GameManager_OnGameStateChanged;
			GameManager.OnScoreAdded -= GameManager_OnScoreAdded;
		}

		void OnEnable()
		{
			SetAnimatorState();
		}

		private void SetAnimatorState()
		{
			if (comboBarAnimator.isInitialized)
				comboBarAnimator.SetInteger("GameState", (int)GameManager.CurrentGameState);
		}

		private float CalculateMultiplier()
		{
			if (currentScoreAccumulation < onFireScoreRequirement)
			{
				// Rises linearly from 1 at zero to standardMaxMultiplier at the requirement. For
				// example, requirement 1000, max 2 and accumulation 250 give 1 + 0.25 * 1 = 1.25.
				// At the requirement, the separate onFireMultiplier applies instead.
				return 1f + currentScoreAccumulation / onFireScoreRequirement * (standardMaxMultiplier - 1f);
			}
			return onFireMultiplier;
		}

		void Update()
		{
			// An overshoot snaps to exactly the requirement so the equality tests below detect the
			// on-fire phase, and the fire timer restarts.
			if (currentScoreAccumulation > onFireScoreRequirement)
			{
				currentScoreAccumulation = onFireScoreRequirement;
				onFireSafeTimer = 0f;
			}

			if (currentScoreAccumulation == onFireScoreRequirement)
			{
				onFireSafeTimer += Time.deltaTime;
				if (onFireSafeTimer > onFireSafeDrainTime)
				{
					onFireSafeTimer = 0f;
					currentScoreAccumulation = 0f;
				}
			}
			else if (currentScoreAccumulation < onFireScoreRequirement && lastScoreGainTime + haltLossTime < Time.time)
			{
				// Draining starts only after haltLossTime without gains, and the clamp keeps the
				// accumulator from going negative.
				currentScoreAccumulation -= scoreDrainRate * Time.deltaTime;
				currentScoreAccumulation = Mathf.Max(currentScoreAccumulation, 0f);
			}

			if (currentScoreAccumulation == onFireScoreRequirement)
			{
				float currentProgress = comboBarAnimator.GetFloat("Progress");
				// While on fire, the bar runs from 2000 down to 1000 as the timer nears
				// onFireSafeDrainTime; halfway through it reads 1500.
				float targetProgress = 1000f * (2f - onFireSafeTimer / onFireSafeDrainTime);
				if (currentProgress > targetProgress)
					comboBarAnimator.SetTrigger("scoreDecrease");
				else if (currentProgress < targetProgress)
					comboBarAnimator.SetTrigger("scoreIncrease");
				comboBarAnimator.SetFloat("Progress", targetProgress);
			}
			else
			{
				float currentProgress = comboBarAnimator.GetFloat("Progress");
				// While building, the bar is the fraction of the requirement on a 0 to 1000 scale;
				// 250 of 1000 gives 250.
				float targetProgress = 1000f * (currentScoreAccumulation / onFireScoreRequirement);
				if (currentProgress > targetProgress)
					comboBarAnimator.SetTrigger("scoreDecrease");
				else if (currentProgress < targetProgress)
					comboBarAnimator.SetTrigger("scoreIncrease");
				comboBarAnimator.SetFloat("Progress", targetProgress);
			}

			if (comboBarAnimator != null)
				comboBarAnimator.SetBool("Paused", GameManager.Paused);
		}
	}
}
