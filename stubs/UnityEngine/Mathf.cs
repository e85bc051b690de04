// Stand-in for UnityEngine's Mathf: only the members called here (src, host, example, tests).
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);
        public static readonly float Epsilon = float.Epsilon;

        public static float Abs(float f) => Math.Abs(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Acos(float f) => (float)Math.Acos(f);

        // Unity returns 1 for zero.
        public static float Sign(float f) => f >= 0f ? 1f : -1f;

        // Math.Round rounds halves to even, as Unity's RoundToInt does.
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);

        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        public static int Max(params int[] values)
        {
            if (values.Length == 0) return 0;
            int m = values[0];
            for (int i = 1; i < values.Length; i++)
                if (values[i] > m) m = values[i];
            return m;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }

        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float InverseLerp(float a, float b, float value) =>
            a != b ? Clamp01((value - a) / (b - a)) : 0f;

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta) return target;
            return current + Sign(target - current) * maxDelta;
        }

        // Below this a smoothing time is taken as this: the spring then settles within a frame.
        internal const float ShortestSmoothTime = 1e-5f;

        // The critically damped spring of Vector3.SmoothDamp, on one number.
        public static float SmoothDamp(float current, float target, ref float currentVelocity,
            float smoothTime, float maxSpeed, float deltaTime)
        {
            // Unity's SmoothDamp floors the smoothing time at 0.0001 instead.
            float time = Math.Max(smoothTime, ShortestSmoothTime);
            float rate = 2f / time;
            float reach = maxSpeed * time;
            float offset = Clamp(current - target, -reach, reach);
            float pull = currentVelocity + offset * rate;
            // Unity approximates this exponential with a cubic polynomial, so results here can
            // differ slightly from Unity's.
            float decay = (float)Math.Exp(-rate * deltaTime);
            float result = current - offset + (offset + pull * deltaTime) * decay;
            currentVelocity = (currentVelocity - pull * (rate * deltaTime)) * decay;
            if ((result - target) * (current - target) < 0f)
            {
                currentVelocity = 0f;
                return target;
            }
            return result;
        }
    }
}
