/*
 * Immutable pairing of a tracked statistic with an integer value, set at construction.
 */
namespace Calnetra
{
	public class StatUpdate
	{
		public StatUpdate(TrackedStat targetStatistic, int value)
		{
			TargetStatistic = targetStatistic;
			Value = value;
		}

		public TrackedStat TargetStatistic { get; }
		
		public int Value { get; }
	}
}
