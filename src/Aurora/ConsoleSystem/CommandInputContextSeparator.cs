namespace Aurora.ConsoleSystem
{
	/// <summary>
	/// Holds one separator character of the input: '(', ')', ' ' or ';'.
	/// </summary>
	public sealed class CommandInputContextSeparator : CommandInputContextBase
	{
		#region --Constructor--
		public CommandInputContextSeparator(string text, int startIndex) : base(text, startIndex)
		{
		}
		#endregion
	}
}
