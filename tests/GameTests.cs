using Calnetra;
using Xunit;

namespace Tests
{
	public class GameTests
	{
		[Fact]
		public void IntroIsSkippedToTheMainMenuAndStartLeadsToPregame()
		{
			var run = Run.Game();
			GameManager.Instance.ChangeState(GameManager.GameState.PreCredits);
			run.Type("wait 0.1");
			string screen = run.Type("wait 0.1", "press A_1", "wait 0.1", "press A_1", "wait 0.1");
			Assert.Contains("state: MainMenu", screen);
			Assert.Contains("state: Pregame", run.Type("click Start"));
		}
	}
}
