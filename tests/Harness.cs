// Shared test harness: the host's session on a fresh scene, its printed screen captured.
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public sealed class Run
	{
		public readonly Session Session;
		readonly StringWriter screen = new StringWriter();

		public Run()
		{
			// The game ends its own process on quit unless it runs in the editor.
			Application.isEditor = true;
			Engine.Reset();
			Session = new Session(Path.Combine(Path.GetTempPath(), "calnetra-tests"), screen);
			Session.Start();
		}

		/// <summary>A fresh game scene at the main menu. The game keeps static state between scenes,
		/// as it does in one run of the player, so a scene loaded after another starts from the
		/// menu the way the player returns to it.</summary>
		public static Run Game()
		{
			var run = new Run();
			if (Calnetra.GameManager.CurrentGameState != Calnetra.GameManager.GameState.PreCredits)
			{
				// The intro plays once, at the player's start; a later scene has seen it.
				UnityEngine.Object.FindObjectOfType<Calnetra.IntroCreditsController>().enabled = false;
				Calnetra.GameManager.Instance.ReturnToMainMenu();
			}
			// Any key skips each logo of the intro.
			for (int i = 0; i < 10 && Calnetra.GameManager.CurrentGameState == Calnetra.GameManager.GameState.PreCredits; i++)
				run.Type("press A_1", "wait 0.1");
			run.Type("wait 0.1");
			return run;
		}

		/// <summary>Runs typed lines and returns what the host printed for them.</summary>
		public string Type(params string[] lines)
		{
			screen.GetStringBuilder().Clear();
			foreach (string line in lines)
				Session.Run(line);
			return screen.ToString();
		}
	}
}
