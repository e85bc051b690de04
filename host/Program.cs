// The host: starts the game on the stand-in engine, reads typed input a line at a time from
// standard input, and prints what changed on screen. It does only the engine's part.
using System;
using System.IO;

namespace Host
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string data = args.Length >= 2 && args[0] == "--data" ? args[1] : Path.Combine(Directory.GetCurrentDirectory(), "data");
			var session = new Session(data, Console.Out);
			session.Start();
			string line;
			while ((line = Console.ReadLine()) != null)
				session.Run(line);
			session.Quit();
		}
	}
}
