/*
 * Drives the running game's console window through Run, whose Type takes scripted key presses,
 * typed text and waits and returns the screen's text. The tests check that commands run, including
 * the safety-level command, and that the window predicts, completes with Tab, recalls history with
 * the arrow keys, clears, and mirrors Unity's log. The last test checks CommandInput's word
 * completion on its own, with no window.
 */
using System.Linq;
using Aurora.ConsoleSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class ConsoleTests
	{
		[Fact]
		public void ConsoleWindowRunsTypedCommands()
		{
			var run = Run.Game();
			// BackQuote opens the console, and the short wait lets the command's output reach the
			// screen.
			string screen = run.Type("press BackQuote", "type Aurora.ConsoleSystem.Console.GetCommandHelp Aurora.ConsoleSystem.Console.Alias", "press Return", "wait 0.1");
			Assert.Contains("Full Identifier: Aurora.ConsoleSystem.Console.Alias", screen);

			// Level 0 lets the TotalSteps query run; its reply shows a number after the coloured
			// name.
			screen = run.Type("type Aurora.ConsoleSystem.Console.CommandSafetyLevel 0", "press Return", "type Aurora.TimeSystem.Time.TotalSteps", "press Return", "wait 0.1");
			Assert.Matches(@"TotalSteps</color>\s+\d+", screen);

			Assert.Contains("does not match any known commands", run.Type("type No.Such.Command", "press Return", "wait 0.1"));
			// A level above the highest is raised only to the highest.
			run.Type("type Aurora.ConsoleSystem.Console.CommandSafetyLevel 9", "press Return");
			Assert.Equal(CommandSafetyLevel.PlayerExposed, Console.CommandSafetyLevel);
		}

		[Fact]
		public void ConsoleWindowPredictsCompletesRecallsAndClears()
		{
			var run = Run.Game();
			var input = GameObject.Find("Console").GetComponentInChildren<InputField>(true);
			// Prediction matches the partly typed last segment even though the namespace was left
			// out.
			Assert.Contains("[Prediction Text] GetCommandHelp", run.Type("press BackQuote", "type Console.GetCommandH"));
			run.Type("press Tab");
			Assert.Equal("Aurora.ConsoleSystem.Console.GetCommandHelp", input.text);
			// ClearConsole is completed with Tab and run, which leaves only its own echo in the
			// log.
			run.Type("press Return", "type ClearConsole", "press Tab", "press Return", "wait 0.1");
			Text[] log = GameObject.Find("Console Log").GetComponentsInChildren<Text>();
			Assert.Equal(new[] { "<color=cyan>Aurora.ConsoleSystem.Unity.ConsoleInterface.ClearConsole</color>" }, log.Select(t => t.text));

			// Two steps back from the newest entry reaches the GetCommandHelp line; one step
			// forward returns to ClearConsole.
			run.Type("press UpArrow", "press UpArrow");
			Assert.Equal("Aurora.ConsoleSystem.Console.GetCommandHelp", input.text);
			run.Type("press DownArrow");
			Assert.Equal("Aurora.ConsoleSystem.Unity.ConsoleInterface.ClearConsole", input.text);
		}

		[Fact]
		public void UnityLogIsMirroredIntoTheConsole()
		{
			var run = new Run();
			run.Type("press BackQuote");
			// FirstLineOnly keeps each mirrored entry to its first line.
			Console.DebugInfoLevel = DebugInfoLevel.FirstLineOnly;
			UnityEngine.Debug.LogWarning("mirrored warning");
			Assert.Contains("<color=orange>mirrored warning", run.Type("wait 0.05"));
			// Every tag in a logged line is shown as text, also those past the line's first length.
			UnityEngine.Debug.LogWarning("a<b>c<i>d");
			Assert.Contains("<color=orange>a<<b></b>b>c<<b></b>i>d</color>", run.Type("wait 0.05"));
		}

		[Fact]
		public void CompletingAnOvertypedWordKeepsTheRestOfTheLine()
		{
			var input = new CommandInput();
			input.Text = "Console.PrintWarnin";
			// The text is set twice, so that the prediction context is built for the first word
			// before it is over-typed.
			input.Text = "Console.PrintWarnin x";
			// The first word over-typed with one of the same length.
			input.Text = "Console.GetCommandH x";
			Assert.Equal("Console.GetCommandH x", input.Text);
			input.CaretIndex = 5;
			input.SelectedContext.SelectionIndex = 1;
			// Choosing entry 1 of the context with the caret in the first word replaces only that
			// word and keeps " x".
			Assert.Equal("Aurora.ConsoleSystem.Console.GetCommandHelp x", input.Text);
		}
	}
}
