// Stand-in for UnityEngine's rendering: cameras, textures, materials, renderers, Graphics, GUI
// and Screen keep the values set on them and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		public RenderTexture targetTexture { get; set; }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
		/// <summary>
		/// SetPixel and Apply do nothing in this stub, unlike Unity, where they set and upload
		/// pixels.
		/// </summary>
		public void SetPixel(int x, int y, Color color) { }
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}
		public void Release() { }
	}

	public static class Graphics
	{
		/// <summary>The last texture copied to the screen (null destination); not in real Unity's API.</summary>
		public static Texture LastBlitToScreen { get; private set; }
		/// <summary>
		/// A blit into a render texture copies nothing here, unlike Unity; only blits to the screen
		/// are recorded.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
			if (dest == null)
				LastBlitToScreen = source;
		}
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public void SetFloat(string name, float value) => floats[name] = value;
		public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
	}

	public sealed partial class MaterialPropertyBlock
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public void SetFloat(string name, float value) => floats[name] = value;
		public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
		internal void CopyTo(MaterialPropertyBlock other)
		{
			other.floats.Clear();
			foreach (var pair in floats)
				other.floats[pair.Key] = pair.Value;
			CopyColorsTo(other);
		}
	}

	public partial class Renderer : Component
	{
		readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
		public void GetPropertyBlock(MaterialPropertyBlock properties) => block.CopyTo(properties);
		public void SetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyTo(block);
	}

	public static partial class Screen
	{
		/// <summary>
		/// Settable here; Unity's are read-only and report the window.
		/// </summary>
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
	}

	public static class GUI
	{
		public static Color color { get; set; } = new Color(1, 1, 1, 1);
		public static void DrawTexture(Rect position, Texture image) { }
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Serialization
{
	[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : System.Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}
