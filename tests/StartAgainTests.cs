using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
	/// <summary>Starts of the host as its own process on one data folder: what a start left there is
	/// what the next start finds.</summary>
	public class StartAgainTests : IDisposable
	{
		const string SkipIntro = "wait 0.2\npress A_1\nwait 0.2\npress A_1\nwait 0.5\n";
		readonly string data = Path.Combine(Path.GetTempPath(), "calnetra-start-" + Guid.NewGuid());

		/// <summary>Runs the host on the data folder with these lines as its input; returns what it
		/// printed, once the game has ended its own process.</summary>
		string Start(string input)
		{
			var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
			{
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
			};
			foreach (string argument in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--data", data })
				start.ArgumentList.Add(argument);
			using Process host = Process.Start(start);
			host.ErrorDataReceived += (sender, e) => { };
			host.BeginErrorReadLine();
			host.StandardInput.Write(input);
			host.StandardInput.Close();
			string screen = host.StandardOutput.ReadToEnd();
			Assert.True(host.WaitForExit(60000));
			return screen;
		}

		public void Dispose() => Directory.Delete(data, true);

		[Fact]
		public void QuittingFromTheMenuSavesTheSettings()
		{
			Start(SkipIntro + "type Ivo\npress Return\nclick Settings\nset Master Volume 0.5\npress Back_1\nwait 0.3\npress Back_1\nwait 0.3\n");
			Assert.Contains("[Master Volume] 0.50", Start(SkipIntro + "click Settings\n"));
		}

		[Fact]
		public void TheNextStartSignsInToTheSameAccount()
		{
			string round = Start(SkipIntro + "type Ivo\npress Return\nclick Start\npress A_1\nhold Mouse X 0.05\nwait 60\npress Start_1\nwait 0.3\nclick Quit\n");
			string score = Regex.Match(round, @"\[Final Score\] ([\d,]+)").Groups[1].Value;
			string stats = Start(SkipIntro + "wait 1\nclick Stats\nwait 1\n");
			Assert.Contains("[Stat Name] High Score\n[Stat Value] " + score + "\n", stats);
			Assert.Contains("[Self Name] Ivo\n[Self Score] " + score + "\n", stats);
			Assert.DoesNotContain("[Selected] Name Input", stats);
		}
	}
}
