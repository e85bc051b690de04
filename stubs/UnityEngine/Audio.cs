// Stand-in for UnityEngine's AudioSource and AudioClip: clips hold their samples, a source keeps
// what is set on it and its play position (from the clock), and the spectrum is a real FFT of the
// clip's samples at that position. Nothing is heard.
using System;

namespace UnityEngine
{
	public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

	public class AudioClip : Object
	{
		float[] data = new float[0];
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length => samples / (float)frequency;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
		public bool SetData(float[] values, int offsetSamples)
		{
			Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels));
			return true;
		}
		internal float Sample(int index, int channel) => index >= 0 && index < samples ? data[index * channels + channel] : 0f;
	}

	public class AudioSource : Behaviour
	{
		float startTime;
		bool playing;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		/// <summary>
		/// Only stored in this stub: nothing starts playback when the source is enabled, whereas
		/// Unity then plays the clip.
		/// </summary>
		public bool playOnAwake { get; set; } = true;
		public float time => clip == null ? 0 : loop ? ((Time.time - startTime) * pitch) % clip.length : (Time.time - startTime) * pitch;
		public bool isPlaying => playing && clip != null && (loop || time < clip.length);

		public void Play()
		{
			playing = true;
			startTime = Time.time;
		}
		public void Stop() => playing = false;

		/// <summary>
		/// Analyses the clip's raw samples at the play position, times volume, with no pitch shift
		/// applied to the signal; Unity analyses the audio the source is actually playing.
		/// </summary>
		public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
		{
			int n = samples.Length * 2;
			if (n < 128 || n > 16384 || (n & (n - 1)) != 0)
				throw new ArgumentException("Length of samples must be a power of two between 64 and 8192.");
			var re = new double[n];
			var im = new double[n];
			int start = isPlaying ? (int)(time * clip.frequency) : int.MinValue / 2;
			for (int i = 0; i < n; i++)
				re[i] = (clip == null ? 0 : clip.Sample(start + i, channel) * volume) * Window(window, i, n);
			Fft(re, im);
			for (int k = 0; k < samples.Length; k++)
				samples[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) * 2 / n);
		}

		static double Window(FFTWindow w, int i, int n)
		{
			double x = 2 * Math.PI * i / (n - 1);
			switch (w)
			{
				case FFTWindow.Triangle: return 1 - Math.Abs((i - (n - 1) / 2.0) / ((n - 1) / 2.0));
				case FFTWindow.Hamming: return 0.54 - 0.46 * Math.Cos(x);
				case FFTWindow.Hanning: return 0.5 - 0.5 * Math.Cos(x);
				case FFTWindow.Blackman: return 0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x);
				case FFTWindow.BlackmanHarris: return 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
				default: return 1;
			}
		}

		// In-place radix-2 FFT.
		static void Fft(double[] re, double[] im)
		{
			int n = re.Length;
			for (int i = 1, j = 0; i < n; i++)
			{
				int bit = n >> 1;
				for (; (j & bit) != 0; bit >>= 1)
					j ^= bit;
				j ^= bit;
				if (i < j)
				{
					(re[i], re[j]) = (re[j], re[i]);
					(im[i], im[j]) = (im[j], im[i]);
				}
			}
			for (int len = 2; len <= n; len <<= 1)
			{
				double angle = -2 * Math.PI / len;
				for (int i = 0; i < n; i += len)
					for (int k = 0; k < len / 2; k++)
					{
						double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
						int a = i + k, b = a + len / 2;
						double tr = re[b] * wr - im[b] * wi, ti = re[b] * wi + im[b] * wr;
						re[b] = re[a] - tr; im[b] = im[a] - ti;
						re[a] += tr; im[a] += ti;
					}
			}
		}
	}
}
