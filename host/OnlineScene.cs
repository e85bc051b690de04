namespace Host
{
	public static class OnlineScene
	{
		public static void Build()
		{
		}
	}
}
