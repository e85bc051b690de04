// Stand-in for UnityEngine.PlayerPrefs: kept in memory, written to a file in the data folder
// (Application.persistentDataPath) on Save and when the application quits, read back at load.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		internal static void Load()
		{
			values = File.Exists(FilePath)
				? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
				: new Dictionary<string, JsonElement>();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
		}

		static void Set<T>(string key, T value) => values[key] = JsonSerializer.SerializeToElement(value);
		static T Get<T>(string key, T defaultValue, JsonValueKind kind) =>
			values.TryGetValue(key, out JsonElement e) && e.ValueKind == kind ? e.Deserialize<T>() : defaultValue;

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, (double)value);
		public static void SetString(string key, string value) => Set(key, value);
		/// <summary>
		/// Ints and floats share the JSON number kind, so GetInt reads a whole-valued float and
		/// GetFloat reads an int; Unity gives the default when the stored type differs.
		/// </summary>
		public static int GetInt(string key, int defaultValue = 0) =>
			values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) =>
			values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue, JsonValueKind.String);
	}
}
