// Stand-in for UnityEngine.Time: the clocks the driver advances each frame and fixed step.
namespace UnityEngine
{
	public static class Time
	{
		static float frameTime, frameDelta, fixedDelta = 0.02f;
		static bool inFixedStep;

		public static float timeScale { get; set; } = 1f;
		public static float time => inFixedStep ? fixedTime : frameTime;
		public static float deltaTime => inFixedStep ? fixedDelta : frameDelta;
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float fixedTime { get; private set; }
		public static float fixedDeltaTime { get => fixedDelta; set => fixedDelta = value; }
		public static int frameCount { get; private set; }

		internal static void BeginFrame(float unscaled)
		{
			frameCount++;
			unscaledDeltaTime = unscaled;
			unscaledTime += unscaled;
			frameDelta = unscaled * timeScale;
			frameTime += frameDelta;
		}
		internal static void BeginFixedStep()
		{
			fixedTime += fixedDelta;
			inFixedStep = true;
		}
		internal static void EndFixedStep() => inFixedStep = false;

		// A new scene keeps the clocks running, as Unity's do; the scale and step go back to their
		// defaults.
		internal static void Reset()
		{
			fixedDelta = 0.02f;
			timeScale = 1f;
			inFixedStep = false;
		}
	}
}
