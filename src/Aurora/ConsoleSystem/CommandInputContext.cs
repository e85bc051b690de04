/*
 * Holds one stretch of console input, plus a ranked list of matching commands and a filtered list
 * of earlier submissions, both built once by the constructor from OriginalText. SelectionIndex
 * swaps CurrentText between them: positive values pick predictions, negative values pick history,
 * and 0 restores the typed text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace Aurora.ConsoleSystem
{
	public sealed class CommandInputContext : CommandInputContextBase
	{
		#region --Constructor--
		public CommandInputContext(string text, int startIndex) : base(text, startIndex)
		{
			OriginalText = text;
			// The setter runs RecalculateCurrentText before the read-only wrappers below exist;
			// that is harmless only because an index of 0 never touches either list.
			SelectionIndex = 0;
			// The wrappers are views over the private lists, so the Clear and Add calls in the
			// rebuild methods show through them.
			PredictedCommands = predictedCommands.AsReadOnly();
			FilteredHistoricCommands = filteredHistoricCommands.AsReadOnly();

			RebuildCollections();
			RecalculateCurrentText();
		}
		#endregion

		#region --Match Functions--
		/// <summary>
		/// Tried in order, and the index of the first one that succeeds goes into the priority, so
		/// earlier entries rank higher. Entries 0 and 2 test an abbreviation made of the first
		/// character plus every uppercase letter and digit after it; entries 1 and 3 test the whole
		/// identifier. All ignore case: "SetTimeScale" abbreviates to "STS", so "st" passes entry
		/// 0.
		/// </summary>
		private readonly static Func<string, string, bool>[] matchFunctions = new Func<string, string, bool>[]
		{
			(x, y) => { return (x[0] + Regex.Replace(x.Substring(1, x.Length - 1), "[^A-Z0-9]", string.Empty)).ToUpper().StartsWith(y.ToUpper()); },
			(x, y) => { return x.ToUpper().StartsWith(y.ToUpper()); },
			(x, y) => { return (x[0] + Regex.Replace(x.Substring(1, x.Length - 1), "[^A-Z0-9]", string.Empty)).ToUpper().Contains(y.ToUpper()); },
			(x, y) => { return x.ToUpper().Contains(y.ToUpper()); },
		};
		#endregion

		#region --CommandPriority--
		private class CommandPriority : IComparable<CommandPriority>
		{
			public CommandPriority(int priorityLevel, Command command)
			{
				this.Command = command;
				this.PriorityLevel = priorityLevel;
			}

			public int PriorityLevel { get; private set; }
			public Command Command { get; private set; }

			/// <summary>
			/// Lower PriorityLevel sorts first; ties compare identifiers pairwise from the last one
			/// backwards, and commands equal on every shared position compare as equal.
			/// </summary>
			int IComparable<CommandPriority>.CompareTo(CommandPriority other)
			{
				int result = this.PriorityLevel.CompareTo(other.PriorityLevel);
				if (result != 0)
					return result;
				for (int i = 1; i <= this.Command.Identifiers.Count && i <= other.Command.Identifiers.Count; i++)
				{
					result = this.Command.Identifiers[this.Command.Identifiers.Count - i].CompareTo(other.Command.Identifiers[other.Command.Identifiers.Count - i]);
					if (result != 0)
						return result;
				}
				return 0;
			}
		}
		#endregion

		#region --Private Fields--
		private int selectionIndex;

		private List<Command> predictedCommands = new List<Command>();
		private List<string> filteredHistoricCommands = new List<string>();
		#endregion

		#region --Private Methods--
		private void RebuildCollections()
		{
			RebuildPredictedCommands();
			RebuildFilteredHistoricCommands();
		}

		private void RebuildPredictedCommands()
		{
			predictedCommands.Clear();
			if (OriginalText.Length > 0)
			{
				string[] enteredIdentifiers = OriginalText.Split('.');
				for (int a = 0; a < enteredIdentifiers.Length; a++)
					enteredIdentifiers[a] = enteredIdentifiers[a].ToUpper();

				Dictionary<string, CommandPriority> matchedCommands = new Dictionary<string, CommandPriority>();
				foreach (Command command in Console.AllCommands)
				{
					if (command.SafetyLevel < Console.CommandSafetyLevel)
						continue;
					if (matchedCommands.ContainsKey(command.FullIdentifier))
						continue;
					if (command.Identifiers.Count < enteredIdentifiers.Length)
						continue;

					int commandMatchIndex = int.MaxValue;
					int commandMatches = 0;
					int commandMatchFunctionIndex = -1;

					// identifierIndex counts command identifiers from the end (1 is the last) and
					// commandIdentifierIndex counts the dot-separated entered parts the same way.
					// Trailing identifiers are skipped until the last part matches; after that
					// each earlier part must match the next earlier identifier, or the attempt is
					// reset.
					int identifierStartIndex = 1;
					for (int matchFunctionIndex = 0; matchFunctionIndex < matchFunctions.Length; matchFunctionIndex++)
					{
						int commandIdentifierIndex = 1;
						for (int identifierIndex = identifierStartIndex; identifierIndex <= command.Identifiers.Count; identifierIndex++)
						{
							if (commandIdentifierIndex > enteredIdentifiers.Length)
								break;

							// Fewer identifiers remain than parts still to match, so this attempt
							// cannot finish.
							if (enteredIdentifiers.Length > (command.Identifiers.Count + (commandIdentifierIndex - identifierIndex)))
							{
								commandMatchIndex = int.MaxValue;
								commandMatches = 0;
								commandMatchFunctionIndex = -1;
								break;
							}

							string identifierName = command.Identifiers[command.Identifiers.Count - identifierIndex];
							string enteredIdentifier = enteredIdentifiers[enteredIdentifiers.Length - commandIdentifierIndex];

							if (matchFunctions[matchFunctionIndex](identifierName, enteredIdentifier))
							{
								commandMatchIndex = Math.Min(commandMatchIndex, identifierIndex - 1);
								commandMatchFunctionIndex = matchFunctionIndex;
								commandMatches++;
								commandIdentifierIndex++;
							}
							else
							{
								if (commandMatchIndex != int.MaxValue)
								{
									commandMatchIndex = int.MaxValue;
									commandMatches = 0;
									commandMatchFunctionIndex = -1;
									break;
								}
							}
						}

						if (commandMatchFunctionIndex != -1)
							break;

						// A failed chain is retried with the same function, starting one
						// identifier further from the end, before the next looser function is
						// tried; the decrement cancels the loop's increment.
						if (identifierStartIndex < command.Identifiers.Count)
						{
							identifierStartIndex++;
							matchFunctionIndex--;
							continue;
						}
						else
							identifierStartIndex = 1;
					}

					if (commandMatchFunctionIndex == -1)
						continue;

					// Skipped trailing identifiers weigh most, then the match function, then the
					// match count. For example, "ti" against Time.SetScale fails function 0, then
					// matches "Time" with function 1 after skipping one identifier: (1 << 16) + (1
					// << 8) + 1 = 65793.
					int priorityLevel = (commandMatchIndex << 16) + (commandMatchFunctionIndex << 8) + commandMatches;
					matchedCommands.Add(command.FullIdentifier, new CommandPriority(priorityLevel, command));
				}

				List<CommandPriority> allCommandPriority = new List<CommandPriority>(matchedCommands.Values);
				allCommandPriority.Sort();

				foreach (CommandPriority matchedCommand in allCommandPriority)
				{
					predictedCommands.Add(matchedCommand.Command);
				}
			}
		}

		private void RebuildFilteredHistoricCommands()
		{
			filteredHistoricCommands.Clear();
			if (OriginalText.Length > 0)
			{
				foreach (string historicCommand in Console.SubmittedCommands)
				{
					// Case-insensitive substring match that keeps submission order; empty input
					// keeps every entry.
					if (historicCommand.ToUpper().Contains(OriginalText.ToUpper()))
						filteredHistoricCommands.Add(historicCommand);
				}
			}
			else
				filteredHistoricCommands.AddRange(Console.SubmittedCommands);
		}

		private void RecalculateCurrentText()
		{
			// Positive indexes are 1-based into PredictedCommands, negative ones count back from
			// the end of FilteredHistoricCommands. Out-of-range values are clamped through the
			// property, which re-enters this method; with no predictions a positive index falls to
			// 0 and the typed text returns.
			if (SelectionIndex > 0)
			{
				if (SelectionIndex > PredictedCommands.Count)
					SelectionIndex = PredictedCommands.Count;
				if (SelectionIndex > 0)
					CurrentText = PredictedCommands[SelectionIndex - 1].FullIdentifier;
			}

			if (SelectionIndex < 0)
			{
				if (-SelectionIndex > FilteredHistoricCommands.Count)
					SelectionIndex = -FilteredHistoricCommands.Count;
				if (SelectionIndex < 0)
					CurrentText = FilteredHistoricCommands[FilteredHistoricCommands.Count + SelectionIndex];
			}

			if (SelectionIndex == 0)
				CurrentText = OriginalText;
		}
		#endregion

		#region --Public Properties--
		public string OriginalText { get; private set; }

		internal ReadOnlyCollection<Command> PredictedCommands { get; private set; }
		internal ReadOnlyCollection<string> FilteredHistoricCommands { get; private set; }

		public int SelectionIndex
		{
			get { return selectionIndex; }
			set
			{
				selectionIndex = value;
				RecalculateCurrentText();
			}
		}
		#endregion
	}
}
