/*
 * Keeps the text shown for one stretch of console input and the index where it starts; only
 * subclasses can replace the text.
 */
namespace Aurora.ConsoleSystem
{
	public abstract class CommandInputContextBase
	{
		#region --Constructor--
		public CommandInputContextBase(string text, int startIndex)
		{
			CurrentText = text;
			StartIndex = startIndex;
		}
		#endregion

		#region --Public Properties--
		public string CurrentText { get; protected set; }
		public int StartIndex { get; private set; }
		#endregion
	}
}
