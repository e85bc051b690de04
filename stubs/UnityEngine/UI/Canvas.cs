// Stand-in for UnityEngine's Canvas and CanvasRenderer and for UnityEngine.UI's GraphicRaycaster
// and IMaterialModifier: they keep what is set on them and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		[SerializeField] List<Material> materials = new List<Material>();

		public int materialCount
		{
			get => materials.Count;
			set
			{
				while (materials.Count < value)
					materials.Add(null);
				if (materials.Count > value)
					materials.RemoveRange(value, materials.Count - value);
			}
		}

		public Material GetMaterial() => materials.Count > 0 ? materials[0] : null;

		/// <summary>Sets the material in a slot; a slot past the end adds slots up to it.</summary>
		public void SetMaterial(Material material, int index)
		{
			if (index >= materialCount)
				materialCount = index + 1;
			materials[index] = material;
		}
	}
}

namespace UnityEngine.UI
{
	/// <summary>Lets a component change the material a Graphic renders with. Nothing draws here, so
	/// nothing calls it.</summary>
	public interface IMaterialModifier
	{
		Material GetModifiedMaterial(Material baseMaterial);
	}

	/// <summary>Marks a canvas whose Selectables EventSystem.RaycastAll can hit while it is enabled.</summary>
	public class GraphicRaycaster : MonoBehaviour
	{
	}
}
