using UnityEngine;

namespace Torvalia
{
	/// <summary>
	/// Renders its camera into a texture of a custom resolution, and makes the final stage that
	/// copies that texture to the screen; both are removed again when this is disabled.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class CustomRenderResolution : MonoBehaviour
	{
		[SerializeField]
		private int width = 640;
		[SerializeField]
		private int height = 360;

		private RenderTexture renderTexture;
		private CustomRenderResolutionFinalStage finalStage;

		private void OnEnable()
		{
			renderTexture = new RenderTexture(width, height, 24);
			GetComponent<Camera>().targetTexture = renderTexture;

			finalStage = gameObject.AddComponent<CustomRenderResolutionFinalStage>();
			finalStage.creator = this;
			finalStage.customTexture = renderTexture;
		}

		private void OnDisable()
		{
			GetComponent<Camera>().targetTexture = null;
			Destroy(finalStage);
			renderTexture.Release();
			renderTexture = null;
		}
	}
}
