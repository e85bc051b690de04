namespace Host
{
	public static class StatsScene
	{
		public static void Build()
		{
		}
	}
}
