/*
 * Keeps one of several bloom components active by the bloom quality level. It sets that
 * component's intensity, threshold, starburst and glare values from curves over the screen's
 * vertical resolution. In play mode this runs at Awake and on every bloom-level or resolution
 * change, and the chosen level enables only its own component. Outside play mode it runs each
 * frame and on inspector edits, updating every entry without changing which are enabled.
 */
using UnityEngine;
using AmplifyBloom;
using Torvalia;

namespace Calnetra
{
    [ExecuteInEditMode]
	public class BloomQualitySwap : MonoBehaviour
	{
        /// <summary>
        /// Each entry pairs a bloom component with curves read at Screen.height; at 1080 lines,
        /// each curve is evaluated at x = 1080.
        /// </summary>
        [System.Serializable]
        private struct BloomSettings
        {
            [SerializeField]
            private AmplifyBloomEffect baseComponent;
            [SerializeField, Divider("Resolution Dependant Settings", "X Values are vertical resolution")]
            private AnimationCurve intensity;
            [SerializeField]
            private AnimationCurve threshold, lensStarburstIntensity, lensGlareIntensity, lensGlareStreakScale;
            public AmplifyBloomEffect BaseComponent => baseComponent;
            public AnimationCurve Intensity => intensity;
            public AnimationCurve Threshold => threshold;
            public AnimationCurve LensStarburstIntensity => lensStarburstIntensity;
            public AnimationCurve LensGlareIntensity => lensGlareIntensity;
            public AnimationCurve LensGlareStreakScale => lensGlareStreakScale;
        }


        [SerializeField]
        private BloomSettings[] bloomSettings;
        private void Awake()
        {
            GraphicsSettings.OnBloomChanged += BloomChanged;
            GraphicsSettings.OnResolutionChanged += ResolutionChanged;

            BloomChanged(GraphicsSettings.BloomLevel);
        }

        private void OnDestroy()
        {
            GraphicsSettings.OnBloomChanged -= BloomChanged;
            GraphicsSettings.OnResolutionChanged -= ResolutionChanged;
        }

        private void OnValidate()
        {
            BloomChanged(GraphicsSettings.BloomLevel);
        }

        /// <summary>
        /// The argument is ignored; the values are read from Screen.height.
        /// </summary>
        private void ResolutionChanged(Int2 resolution)
        {
            BloomChanged(GraphicsSettings.BloomLevel);
        }

        private void Update()
        {
            if (!Application.isPlaying)
            {
                BloomChanged(GraphicsSettings.BloomLevel);
            }
        }


        /// <summary>
        /// level indexes bloomSettings and must be below its length, or the lookup throws.
        /// </summary>
        private void BloomChanged(int level)
        {
            if (!Application.isPlaying)
            {
                for (int i = 0; i < bloomSettings.Length; i++)
                {
                    // Copying the struct still reaches the component, since it holds references to
                    // the component and curves.
                    var settings = bloomSettings[i];
                    settings.BaseComponent.OverallIntensity = settings.Intensity.Evaluate(Screen.height);
                    settings.BaseComponent.OverallThreshold = settings.Threshold.Evaluate(Screen.height);
                    settings.BaseComponent.LensStarburstStrength = settings.LensStarburstIntensity.Evaluate(Screen.height);
                    settings.BaseComponent.LensGlareInstance.Intensity = settings.LensGlareIntensity.Evaluate(Screen.height);
                    settings.BaseComponent.LensGlareInstance.OverallStreakScale = settings.LensGlareStreakScale.Evaluate(Screen.height);
                }

            }
            else
            {
                for (int i = 0; i < bloomSettings.Length; i++)
                {
                    // Only the component at level stays enabled.
                    bloomSettings[i].BaseComponent.enabled = i == level;
                }

                var settings = bloomSettings[level];
                settings.BaseComponent.OverallIntensity = settings.Intensity.Evaluate(Screen.height);
                settings.BaseComponent.OverallThreshold = settings.Threshold.Evaluate(Screen.height);
                settings.BaseComponent.LensStarburstStrength = settings.LensStarburstIntensity.Evaluate(Screen.height);
                settings.BaseComponent.LensGlareInstance.Intensity = settings.LensGlareIntensity.Evaluate(Screen.height);
                settings.BaseComponent.LensGlareInstance.OverallStreakScale = settings.LensGlareStreakScale.Evaluate(Screen.height);
            }
        }

    }

}
