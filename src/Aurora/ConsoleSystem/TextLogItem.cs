/*
 * Immutable record of one console log line: its text and the type that picks its colour.
 */
namespace Aurora.ConsoleSystem
{
	public sealed class TextLogItem
	{
		#region --Constructor--
		public TextLogItem(string text, TextLogItemType type)
		{
			Text = text;
			Type = type;
		}
		#endregion

		#region --Public Properties--
		public string Text { get; private set; }
		public TextLogItemType Type { get; private set; }
		#endregion
	}
}
