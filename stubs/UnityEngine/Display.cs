// Stand-in for UnityEngine's display settings: the rest of Screen (fullScreen, the monitor's
// resolutions, SetResolution), Resolution, QualitySettings, Cursor, SystemInfo, and the camera,
// material and property-block members the game sets. They keep their values and draw nothing.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static partial class Screen
	{
		public static bool fullScreen { get; set; } = true;

		/// <summary>The monitor's modes.</summary>
		public static Resolution[] resolutions { get; } =
		{
			new Resolution { width = 800, height = 600 },
			new Resolution { width = 1024, height = 768 },
			new Resolution { width = 1280, height = 720 },
			new Resolution { width = 1600, height = 900 },
			new Resolution { width = 1920, height = 1080 },
		};

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
	}

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
	}

	public static class SystemInfo
	{
		/// <summary>A stable id for this machine: the SHA-1 of its name, in hex.</summary>
		public static string deviceUniqueIdentifier =>
			Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
	}

	public partial class Camera
	{
		public float fieldOfView { get; set; } = 60f;
	}

	public partial class Material
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material() { }

		/// <summary>A copy of another material's values.</summary>
		public Material(Material source)
		{
			name = source.name;
			foreach (var pair in source.floats)
				floats[pair.Key] = pair.Value;
			foreach (var pair in source.colors)
				colors[pair.Key] = pair.Value;
		}

		public void SetColor(string name, Color value) => colors[name] = value;
		public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
	}

	public sealed partial class MaterialPropertyBlock
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public void SetColor(string name, Color value) => colors[name] = value;

		/// <summary>For Rendering.cs's CopyTo: copies the colours too.</summary>
		internal void CopyColorsTo(MaterialPropertyBlock other)
		{
			other.colors.Clear();
			foreach (var pair in colors)
				other.colors[pair.Key] = pair.Value;
		}
	}
}
