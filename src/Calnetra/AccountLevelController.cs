using TMPro;
using UnityEngine;

namespace Calnetra
{
	/// <summary>
	/// Account levels come from the account's total score: level n (0 to 9) is reached at
	/// 25,000 x (n + 1)(n + 2) / 2 points, so each level asks 25,000 more than the one before.
	/// CurrentLevel counts the levels reached. Each instance shows the current level and the
	/// progress towards the next on its own animator and label.
	/// </summary>
	public class AccountLevelController : MonoBehaviour
	{
		public const int LevelCount = 10;

		public static int GetRequiredTotalScore(int level)
		{
			return 25000 * (level + 1) * (level + 2) / 2;
		}

		public static int CurrentLevel
		{
			get
			{
				int totalScore = PlayFabStatManager.GetStatValue(TrackedStat.TotalScore);
				int level = 0;
				while (level < LevelCount && totalScore >= GetRequiredTotalScore(level))
					level++;
				return level;
			}
		}

		/// <summary>
		/// Both targets are optional, and Update checks each one for null.
		/// </summary>
		[SerializeField]
		Animator targetAnimator = null;
		[SerializeField]
		TextMeshProUGUI levelText = null;

		void Update()
		{
			int level = CurrentLevel;
			// From the score that reached this level to the score that reaches the next; the last
			// level is always full.
			float floor = level == 0 ? 0 : GetRequiredTotalScore(level - 1);
			float progress = level == LevelCount ? 1 : (PlayFabStatManager.GetStatValue(TrackedStat.TotalScore) - floor) / (GetRequiredTotalScore(level) - floor);

			if (targetAnimator != null && targetAnimator.isActiveAndEnabled)
			{
				targetAnimator.SetInteger("Level", level);
				targetAnimator.SetFloat("Progress", progress);
			}

			if (levelText != null)
			{
				levelText.text = level == LevelCount ? string.Format("Account level {0}", level)
					: string.Format("Account level {0}, {1:0}% of the way to level {2}", level, progress * 100, level + 1);
			}
		}
	}
}
