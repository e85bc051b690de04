// Shared test harness: the host's session on a fresh scene, its printed screen captured.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public sealed class Run
	{
		public readonly Session Session;
		/// <summary>A data folder of this test run's own, so every run starts as a first start.</summary>
		public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "calnetra-tests-" + Guid.NewGuid());
		readonly StringWriter screen = new StringWriter();

		// Before any test loads anything: the game ends its own process on quit unless it runs in
		// the editor, and its data goes to this run's own folder.
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Setup()
		{
			Application.isEditor = true;
			Application.dataPath = DataFolder;
		}

		public Run()
		{
			// The same layouts and rolls at every run.
			UnityEngine.Random.InitState(7);
			Engine.Reset();
			ForgetUnloadedScene();
			Session = new Session(DataFolder, screen);
			Session.Start();
		}

		// The player loads its one scene once; a test loading it again first drops what the game's
		// statics still hold of the unloaded scene: handlers of destroyed objects, and the
		// challenge flags each manager registers once.
		static void ForgetUnloadedScene()
		{
			foreach (FieldInfo field in StaticEvents())
				if (field.GetValue(null) is Delegate handlers)
					field.SetValue(null, Delegate.Combine(handlers.GetInvocationList().Where(h => !(h.Target is UnityEngine.Object o) || o != null).ToArray()));
			((IDictionary)typeof(Calnetra.MacroChallengeManager).GetField("macroChallengeFlags", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		}

		/// <summary>The game's static events: every static delegate field of its classes.</summary>
		public static IEnumerable<FieldInfo> StaticEvents() =>
			typeof(Calnetra.GameManager).Assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
				.Where(field => !field.IsLiteral && !field.DeclaringType.ContainsGenericParameters && typeof(Delegate).IsAssignableFrom(field.FieldType));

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
			// Signed in, with the stats pulled, as the player is a moment after the start.
			for (int i = 0; i < 50 && !Calnetra.PlayFabManager.IsLoggedIn; i++)
				run.Type("wait 0.1");
			run.Type("wait 0.3");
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
