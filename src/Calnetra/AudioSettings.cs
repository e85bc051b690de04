using UnityEngine;
using UnityEngine.Audio;

namespace Calnetra
{
	/// <summary>
	/// The four channel volumes, 0 to 1. Like the control settings they are cached statically,
	/// written through to SyncedPlayerPrefs and loaded before the first scene; each is applied, in
	/// decibels, to the mixer parameter exposed under its key.
	/// </summary>
	public static class AudioSettings
	{
		private const string masterVolumeKey = "MasterVolume";
		private const string musicVolumeKey = "MusicVolume";
		private const string effectsVolumeKey = "EffectsVolume";
		private const string interfaceVolumeKey = "InterfaceVolume";

		static float masterVolume = 1f;
		static float musicVolume = 1f;
		static float effectsVolume = 1f;
		static float interfaceVolume = 1f;

		static AudioMixer mixer;

		public static float GetMasterVolume() { return masterVolume; }
		public static float GetMusicVolume() { return musicVolume; }
		public static float GetEffectsVolume() { return effectsVolume; }
		public static float GetInterfaceVolume() { return interfaceVolume; }

		public static void SetMasterVolume(float value) { masterVolume = Store(masterVolumeKey, value); }
		public static void SetMusicVolume(float value) { musicVolume = Store(musicVolumeKey, value); }
		public static void SetEffectsVolume(float value) { effectsVolume = Store(effectsVolumeKey, value); }
		public static void SetInterfaceVolume(float value) { interfaceVolume = Store(interfaceVolumeKey, value); }

		/// <summary>
		/// -80 dB, the mixer's floor, is silence; full volume is 0 dB.
		/// </summary>
		public static float ToDecibels(float volume)
		{
			return volume > 0.0001f ? 20f * (float)System.Math.Log10(volume) : -80f;
		}

		/// <summary>
		/// The mixer the volumes go to; every volume is applied to it at once.
		/// </summary>
		public static void ApplyTo(AudioMixer target)
		{
			mixer = target;
			SetMasterVolume(masterVolume);
			SetMusicVolume(musicVolume);
			SetEffectsVolume(effectsVolume);
			SetInterfaceVolume(interfaceVolume);
		}

		static float Store(string key, float value)
		{
			value = Mathf.Clamp01(value);
			SyncedPlayerPrefs.SetFloat(key, value);
			if (mixer != null)
				mixer.SetFloat(key, ToDecibels(value));
			return value;
		}

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		static void Initialise()
		{
			SetMasterVolume(SyncedPlayerPrefs.GetFloat(masterVolumeKey, 1f));
			SetMusicVolume(SyncedPlayerPrefs.GetFloat(musicVolumeKey, 1f));
			SetEffectsVolume(SyncedPlayerPrefs.GetFloat(effectsVolumeKey, 1f));
			SetInterfaceVolume(SyncedPlayerPrefs.GetFloat(interfaceVolumeKey, 1f));
		}
	}
}
