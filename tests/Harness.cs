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
			Engine.Reset();
			Session = new Session(Path.Combine(Path.GetTempPath(), "calnetra-tests"), screen);
			Session.Start();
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
