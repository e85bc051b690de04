using UnityEngine;

namespace Torvalia
{
    // Provides final pass rendering.
    // This component should not be manually managed, but instead exclusively made and destroyed as needed by an owning CustomRenderResolution component.

    [ExecuteInEditMode]
    [AddComponentMenu("")]
    public class CustomRenderResolutionFinalStage : MonoBehaviour
    {
        [HideInInspector]
        public RenderTexture customTexture;

        /// <summary>
        /// Set by the owning component; Start removes this one if it is still null.
        /// </summary>
        [HideInInspector]
        public CustomRenderResolution creator;



        void Start()
        {
            // Confirm that this component is managed by an owning CustomRenderResolution component, and has not been separately added to a camera.

            if (creator == null)
            {
                Debug.LogError("CustomRenderResolutionFinalStage component must not be created on its own. Use CustomRenderResolution instead.");

                // Destroy is deferred and only valid in play mode, so edit mode needs
                // DestroyImmediate.
                if(Application.isPlaying)
                {
                    Destroy(this);
                }
                else
                {
                    DestroyImmediate(this);
                }
            }
        }


        // Performs final blit from a custom render texture to the display.
        void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            // src and dst go unused; the image comes from customTexture, and a null Blit target
            // writes to the screen. Nothing is drawn outside play mode.
            if(Application.isPlaying)
            {
                // Output the custom render texture to destination (backbuffer in play mode).
                Graphics.Blit(customTexture, null);
            }
        }
    }
}
