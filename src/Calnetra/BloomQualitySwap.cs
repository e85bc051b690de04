using UnityEngine;
using AmplifyBloom;
using Torvalia;

namespace Calnetra
{
    [ExecuteInEditMode]
	public class BloomQualitySwap : MonoBehaviour
	{
        [System.Serializable]
        private struct BloomSettings
        {
            [SerializeField]
            private AmplifyBloomEffect baseComponent;
            /// <summary>
            /// The curves are sampled with the screen height in pixels as the X value.
            /// </summary>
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

            // OnResolutionChanged also routes through BloomChanged, so the curves are re-sampled
            // at the new height.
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


        private void BloomChanged(int level)
        {
            // In edit mode every tier is updated and none are enabled or disabled, so all the
            // components can be previewed and tuned.
            if (!Application.isPlaying)
            {
                for (int i = 0; i < bloomSettings.Length; i++)
                {
                    var c = bloomSettings[i];
                    c.BaseComponent.OverallIntensity = c.Intensity.Evaluate(Screen.height);
                    c.BaseComponent.OverallThreshold = c.Threshold.Evaluate(Screen.height);
                    c.BaseComponent.LensStarburstStrength = c.LensStarburstIntensity.Evaluate(Screen.height);
                    c.BaseComponent.LensGlareInstance.Intensity = c.LensGlareIntensity.Evaluate(Screen.height);
                    c.BaseComponent.LensGlareInstance.OverallStreakScale = c.LensGlareStreakScale.Evaluate(Screen.height);
                }

            }
            else
            {
                for (int i = 0; i < bloomSettings.Length; i++)
                {
                    // At runtime the bloom level is used directly as an index. Only that component
                    // stays enabled, and a level outside the array throws.
                    bloomSettings[i].BaseComponent.enabled = i == level;
                }

                var a = bloomSettings[level];
                a.BaseComponent.OverallIntensity = a.Intensity.Evaluate(Screen.height);
                a.BaseComponent.OverallThreshold = a.Threshold.Evaluate(Screen.height);
                a.BaseComponent.LensStarburstStrength = a.LensStarburstIntensity.Evaluate(Screen.height);
                a.BaseComponent.LensGlareInstance.Intensity = a.LensGlareIntensity.Evaluate(Screen.height);
                a.BaseComponent.LensGlareInstance.OverallStreakScale = a.LensGlareStreakScale.Evaluate(Screen.height);
            }
        }

    }

}
