using System;
using Steamworks;
using UnityEngine;

/// <summary>
/// Starts Steam and keeps it running. It is made on first use and kept across scenes; it runs
/// Steam's callbacks every frame, tries again once a second while Steam is not running, and shuts
/// Steam down when the application quits.
/// </summary>
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
	private static SteamManager instance;
	private static Action onInitialised;

	private bool initialized;
	private float nextAttemptTime;

	private static SteamManager Instance
	{
		get
		{
			if (instance == null)
				instance = new GameObject(nameof(SteamManager)).AddComponent<SteamManager>();
			return instance;
		}
	}

	public static bool Initialized => Instance.initialized;

	/// <summary>
	/// Raised once, when Steam has started.
	/// </summary>
	public static event Action OnInitialised
	{
		add { Instance.GetHashCode(); onInitialised += value; }
		remove { onInitialised -= value; }
	}

	private void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
		TryInitialise();
	}

	private void TryInitialise()
	{
		nextAttemptTime = Time.unscaledTime + 1f;
		initialized = SteamAPI.Init();
		if (initialized)
			onInitialised?.Invoke();
	}

	private void Update()
	{
		if (initialized)
			SteamAPI.RunCallbacks();
		else if (Time.unscaledTime >= nextAttemptTime)
			TryInitialise();
	}

	private void OnApplicationQuit()
	{
		if (initialized)
			SteamAPI.Shutdown();
		initialized = false;
	}
}
