// Stand-in for UnityEngine's attributes: they only mark code for the editor and the loader.
using System;

namespace UnityEngine
{
	public enum RuntimeInitializeLoadType { SubsystemRegistration = 4, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, BeforeSceneLoad = 1, AfterSceneLoad = 0 }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
		public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
		public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
		public RuntimeInitializeLoadType loadType { get; }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	public class PropertyAttribute : Attribute { }
	public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
	/// <summary>
	/// The bounds are discarded here, whereas Unity's RangeAttribute keeps them in its min and max
	/// fields.
	/// </summary>
	public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
	public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
	public sealed class ExecuteInEditMode : Attribute { }
	public sealed class DisallowMultipleComponent : Attribute { }
	public sealed class SelectionBaseAttribute : Attribute { }
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}

namespace UnityEngine
{
	public sealed class CreateAssetMenuAttribute : System.Attribute
	{
		public string menuName { get; set; }
		public string fileName { get; set; }
	}
	public sealed class SpaceAttribute : PropertyAttribute
	{
		public SpaceAttribute() { }
		public SpaceAttribute(float height) { }
	}
	public sealed class TextAreaAttribute : PropertyAttribute
	{
		public TextAreaAttribute() { }
		public TextAreaAttribute(int minLines, int maxLines) { }
	}

}

namespace UnityEngine.Assertions
{
	/// <summary>
	/// Empty here; Unity's Assert provides assertion methods such as IsTrue and AreEqual.
	/// </summary>
	public static class Assert { }
}

namespace UnityEngine
{
	public sealed class DelayedAttribute : PropertyAttribute { }
}
