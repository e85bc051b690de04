using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Calnetra
{
	/// <summary>
	/// Syncs player prefs to local files. Useful for games that speedrun and can't save their PlayerPrefs because force close.
	/// Let it persist so settings work better. 
	/// </summary>
	public static class SyncedPlayerPrefs
	{
		private const string fileName = "settings";

		private const string fileExtention = ".sav";

		/// <summary>
		/// Stored in the persistent data folder, which the application may write on every platform.
		/// </summary>
		private static readonly string fileDirectory = Application.persistentDataPath + "/" + fileName;

		private static readonly string filePath = fileDirectory + "/" + fileName + fileExtention;

		/// <summary>
		/// The file mirror of the preferences; when it holds a key, reads return its value over
		/// PlayerPrefs.
		/// </summary>
		private static Dictionary<string, string> settingsDictionary;

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void Initialise()
		{
			// Loads the file before any scene reads settings, and writes it again on quit.
			ValidateSettingsRead();
			Aurora.Unity.UnityEvents.On_ApplicationQuit += UnityEvents_On_ApplicationQuit;
		}

		private static void UnityEvents_On_ApplicationQuit()
		{
			WriteToFile();
		}

		private static void ValidateSettingsRead()
		{
			if (settingsDictionary == null)
			{
				settingsDictionary = new Dictionary<string, string>();
				ReadFromFile();
			}
		}

		/// <summary>
		/// Save to player prefs and write to the settings file.
		/// </summary>
		public static void Save()
		{
			PlayerPrefs.Save();

			WriteToFile();
		}

		private static void WriteToFile()
		{
			Directory.CreateDirectory(fileDirectory);
			// Rewrites the whole file as length-prefixed key and value strings, in dictionary
			// order.
			using (var writer = new BinaryWriter(File.Create(filePath)))
			{
				foreach (var kvp in settingsDictionary)
				{
					writer.Write(kvp.Key);
					writer.Write(kvp.Value);
				}
			}
		}

		private static void ReadFromFile()
		{
			settingsDictionary.Clear();

			if (!File.Exists(filePath))
				return;

			try
			{
				// Reads pairs until the end of the stream; a truncated file or a duplicate key
				// throws and is logged, keeping the pairs read before it.
				using (var reader = new BinaryReader(File.Open(filePath, FileMode.Open)))
				{
					while (reader.BaseStream.Position < reader.BaseStream.Length)
					{
						var key = reader.ReadString();
						var value = reader.ReadString();

						settingsDictionary.Add(key, value);
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Read of settings failed!");
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Sets an integer in <see cref="PlayerPrefs"/>.
		/// </summary>
		public static void SetInt(string key, int value)
		{
			ValidateSettingsRead();

			PlayerPrefs.SetInt(key, value);
			AddValueToDictionary(key, value);
		}

		/// <summary>
		/// Gets an integer from <see cref="PlayerPrefs"/>.
		/// </summary>
		public static int GetInt(string key, int defaultValue = 0)
		{
			ValidateSettingsRead();

			var playerPref = PlayerPrefs.GetInt(key, defaultValue: defaultValue);
			// The dictionary value wins when the key exists; a stored value that is not an integer
			// throws.
			return int.Parse(ReadValueFromDictionary(key, playerPref.ToString()));
		}

		/// <summary>
		/// Sets a float in <see cref="PlayerPrefs"/>.
		/// </summary>
		public static void SetFloat(string key, float value)
		{
			ValidateSettingsRead();

			PlayerPrefs.SetFloat(key, value);
			AddValueToDictionary(key, value);
		}

		/// <summary>
		/// Gets a float from <see cref="PlayerPrefs"/>.
		/// </summary>
		public static float GetFloat(string key, float defaultValue = 0)
		{
			ValidateSettingsRead();

			var playerPref = PlayerPrefs.GetFloat(key, defaultValue: defaultValue);
			// Floats go through text using the current culture for both writing and parsing.
			return float.Parse(ReadValueFromDictionary(key, playerPref.ToString()));
		}

		/// <summary>
		/// Sets a string in <see cref="PlayerPrefs"/>.
		/// </summary>
		public static void SetString(string key, string value)
		{
			ValidateSettingsRead();

			PlayerPrefs.SetString(key, value);
			AddValueToDictionary(key, value);
		}

		/// <summary>
		/// Gets a string from <see cref="PlayerPrefs"/>.
		/// </summary>
		public static string GetString(string key, string defaultValue = null)
		{
			ValidateSettingsRead();

			var playerPref = PlayerPrefs.GetString(key, defaultValue: defaultValue);
			return ReadValueFromDictionary(key, playerPref);
		}

		/// <summary>
		/// Values are stored as their ToString text.
		/// </summary>
		private static void AddValueToDictionary(string key, object value)
		{
			if (!settingsDictionary.ContainsKey(key))
			{
				settingsDictionary.Add(key, value.ToString());
			}
			else
			{
				settingsDictionary[key] = value.ToString();
			}
		}

		private static string ReadValueFromDictionary(string key, string defaultValue = null)
		{
			if (!settingsDictionary.ContainsKey(key))
				return defaultValue;

			return settingsDictionary[key];
		}
	}
}
