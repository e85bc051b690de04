using System.Linq;
using Aurora.ConsoleSystem;
using Xunit;

namespace Tests
{
	public class ConsoleTests
	{
		[Fact]
		public void ConsoleWindowRunsTypedCommands()
		{
			var run = Run.Game();
			string screen = run.Type("press BackQuote", "type Aurora.ConsoleSystem.Console.GetCommandHelp Aurora.ConsoleSystem.Console.Alias", "press Return", "wait 0.1");
			Assert.Contains("Full Identifier: Aurora.ConsoleSystem.Console.Alias", screen);

			screen = run.Type("type Aurora.ConsoleSystem.Console.CommandSafetyLevel 0", "press Return", "type Aurora.TimeSystem.Time.TotalSteps", "press Return", "wait 0.1");
			Assert.Matches(@"TotalSteps</color>\s+\d+", screen);

			Assert.Contains("does not match any known commands", run.Type("type No.Such.Command", "press Return", "wait 0.1"));
			Console.CommandSafetyLevel = CommandSafetyLevel.PlayerExposed;
		}

		[Fact]
		public void SafetyLevelCanBeLoweredAndRaised()
		{
			Console.CommandSafetyLevel = CommandSafetyLevel.Unsafe;
			Assert.Equal(CommandSafetyLevel.Unsafe, Console.CommandSafetyLevel);
			Console.CommandSafetyLevel = (CommandSafetyLevel)9;
			Assert.Equal(CommandSafetyLevel.PlayerExposed, Console.CommandSafetyLevel);
		}

		[Fact]
		public void UnityLogIsMirroredIntoTheConsole()
		{
			var run = new Run();
			run.Type("press BackQuote");
			Console.DebugInfoLevel = DebugInfoLevel.FirstLineOnly;
			UnityEngine.Debug.LogWarning("mirrored warning");
			Assert.Contains("<color=orange>mirrored warning", run.Type("wait 0.05"));
		}
	}
}
