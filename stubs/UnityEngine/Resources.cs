// Stand-in for UnityEngine.Resources and TextAsset: text assets from the Resources folder that
// ships beside the game (src/Resources, copied next to the program).
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public static class Resources
	{
		static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T[] LoadAll<T>(string path) where T : Object
		{
			string folder = Path.Combine(Root, path);
			if (typeof(T) != typeof(TextAsset) || !Directory.Exists(folder))
				return new T[0];
			return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => (T)(Object)new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
		}
	}
}
