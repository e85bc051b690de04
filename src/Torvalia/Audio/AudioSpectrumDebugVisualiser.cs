/*
 * Draws an on-screen debug view of a spectrum listener with immediate-mode GUI. A 1x1 white
 * texture, tinted with GUI.color, is stretched into every shape. DrawDebugGUI draws the chosen
 * slice of bins as white bars rising from the bottom, then a green vertical line at the sample
 * point. It also draws a white horizontal line at the raw sample height and a cyan one at the
 * smoothed height. Afterwards it puts GUI.color back as it found it.
 */
using UnityEngine;

namespace Torvalia.Audio
{
    public static class AudioSpectrumDebugVisualiser
    {
        static AudioSpectrumDebugVisualiser()
        {
            emptyTexture = new Texture2D(1, 1);
            emptyTexture.SetPixel(0, 0, Color.white);
            emptyTexture.Apply();
        }

        public static void DrawDebugGUI(AudioSpectrumListener listener, Aurora.FloatRange sampleRange, float samplePoint, float valueMultiplier, float processedSample)
        {
            var initGUIColor = GUI.color;

            int sampleLength = (int) listener.SpectrumInfo.SampleCount;
            int maxIndex = sampleLength - 1;

            // The range holds fractions, which become bin indices: with 64 bins and range 0 to 1,
            // maxIndex is 63 and bins 0 to 62 are drawn, so the loop stops before maxDataIdx.
            int minDataIdx = Mathf.RoundToInt(sampleRange.Minimum * maxIndex);
            int maxDataIdx = Mathf.RoundToInt(sampleRange.Maximum * maxIndex);

            int indicesToDraw = maxDataIdx - minDataIdx;

            float fracPosition = 0;
            float barWidth = Screen.width / ((float) indicesToDraw);

            float xPosition = 0;
            float yPosition = 0;

            float barHeight = 0;
            float maxScreenHeight = Screen.height * valueMultiplier;

            GUI.color = Color.white;

            for (int i = minDataIdx; i < maxDataIdx; i++)
            {
                fracPosition = i / (float) maxIndex;
                xPosition = (i - minDataIdx) * barWidth;
                yPosition = Screen.height;
                // Each bar starts at the bottom edge and has a negative height, so it extends
                // upward by sample times screen height times valueMultiplier.
                barHeight = listener.Sample(fracPosition) * -maxScreenHeight;
                GUI.DrawTexture(new Rect(xPosition, yPosition, barWidth, barHeight), emptyTexture);
            }

            GUI.color = Color.green;
            // Places the sample point inside the visible slice: with range 0.2 to 0.6 and point
            // 0.4, the line lands halfway across the screen.
            xPosition =
                (samplePoint - sampleRange.Minimum) /
                (sampleRange.Maximum - sampleRange.Minimum) *
                Screen.width;
            yPosition = 0;
            barHeight = Screen.height;


            GUI.DrawTexture(new Rect(xPosition, yPosition, barWidth, barHeight), emptyTexture);


            xPosition = 0;
            yPosition = Screen.height - listener.Sample(samplePoint) * valueMultiplier * Screen.height;
            // The horizontal lines take the bar width as their thickness, which is why barHeight
            // is set before barWidth is overwritten with the screen width.
            barHeight = barWidth;
            barWidth = Screen.width;
            GUI.DrawTexture(new Rect(xPosition, yPosition, barWidth, barHeight), emptyTexture);
            
            GUI.color = Color.cyan;
            yPosition = Screen.height - processedSample * valueMultiplier * Screen.height;
            GUI.DrawTexture(new Rect(xPosition, yPosition, barWidth, barHeight), emptyTexture);

            GUI.color = initGUIColor;
        }

        private static Texture2D emptyTexture;
    }
}
