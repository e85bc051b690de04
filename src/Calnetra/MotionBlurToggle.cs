/*
 * Keeps the post-processing profile's motion blur in step with a global setting: Awake subscribes
 * to the change event and applies the current value at once, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

namespace Calnetra
{
    public class MotionBlurToggle : MonoBehaviour
    {
        [SerializeField]
        private PostProcessingBehaviour postProcess;

        void Awake()
        {
            GraphicsSettings.OnMotionBlurChanged += GraphicsSettings_OnMotionBlurChanged;
            GraphicsSettings_OnMotionBlurChanged(GraphicsSettings.MotionBlur);
        }

        void OnDestroy()
        {
            GraphicsSettings.OnMotionBlurChanged -= GraphicsSettings_OnMotionBlurChanged;
        }

        private void GraphicsSettings_OnMotionBlurChanged(bool enabled)
        {
            // Edits a copy, not the assigned profile asset, so the asset stays untouched; each
            // change copies whatever profile is assigned at that moment.
            var instance = Instantiate(postProcess.profile);
            instance.motionBlur.enabled = enabled;
            postProcess.profile = instance;
            
        }
    }
}
