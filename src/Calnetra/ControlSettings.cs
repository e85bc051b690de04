/*
 * Holds the mouse, keyboard and controller sensitivities in static fields, and each setter writes
 * its change through SyncedPlayerPrefs under a fixed key. Before the first scene loads, Initialise
 * reads each saved value, falling back to the same defaults as the fields. It assigns each value
 * through its setter, which writes it back as well.
 */
using UnityEngine;

namespace Calnetra
{
	public static class ControlSettings
	{
		private const string mouseSensitivityKey = "MouseSensitivity";
		private const string keyboardSensitivityKey = "KeyboardSensitivity";
		private const string controllerSensitivityKey = "ControllerSensitivity";

		static float mouseSensitivity = 0.15f;
		static float keyboardSensitivity = 20f;
		static float controllerSensitivity = 20f;

		public static float MouseSensitivity
		{
			get { return mouseSensitivity; }
			set
			{
				mouseSensitivity = value;
				SyncedPlayerPrefs.SetFloat(mouseSensitivityKey, mouseSensitivity);
			}
		}

		public static float KeyboardSensitivity
		{
			get { return keyboardSensitivity; }
			set
			{
				keyboardSensitivity = value;
				SyncedPlayerPrefs.SetFloat(keyboardSensitivityKey, keyboardSensitivity);
			}
		}

		public static float ControllerSensitivity
		{
			get { return controllerSensitivity; }
			set
			{
				controllerSensitivity = value;
				SyncedPlayerPrefs.SetFloat(controllerSensitivityKey, controllerSensitivity);
			}
		}

		/// <summary>
		/// Runs automatically once before any scene loads, so code that reads these properties
		/// later sees the stored values rather than the field defaults.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		static void Initialise()
		{
			MouseSensitivity = SyncedPlayerPrefs.GetFloat(mouseSensitivityKey, 0.15f);
			KeyboardSensitivity = SyncedPlayerPrefs.GetFloat(keyboardSensitivityKey, 20f);
			ControllerSensitivity = SyncedPlayerPrefs.GetFloat(controllerSensitivityKey, 20f);
		}
	}
}
