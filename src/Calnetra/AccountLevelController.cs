using System;

namespace Calnetra
{
	/// <summary>
	/// Account levels come from the account's total score: level n (0 to 9) is reached at
	/// 25,000 x (n + 1)(n + 2) / 2 points, so each level asks 25,000 more than the one before.
	/// CurrentLevel counts the levels reached.
	/// </summary>
	public static class AccountLevelController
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
	}
}
