// Stand-in for UnityEngine's Random: only the members called here (src, host, example, tests).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static global::System.Random rng = new global::System.Random();

        public static void InitState(int seed) => rng = new global::System.Random(seed);

        // Inclusive of both 0 and 1, as Unity's is.
        public static float value => (float)(rng.Next(0, 0x1000001) / (double)0x1000000);

        // Inclusive of both ends.
        public static float Range(float minInclusive, float maxInclusive) =>
            (float)(minInclusive + ((double)maxInclusive - minInclusive) * value);

        // Max is exclusive; equal bounds give min, and reversed bounds give a value in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)rng.NextInt64(minInclusive, maxExclusive);
            if (minInclusive == maxExclusive) return minInclusive;
            return (int)(maxExclusive + 1 + rng.NextInt64(0, (long)minInclusive - maxExclusive));
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = rng.NextDouble() * 2.0 - 1.0;
                double phi = rng.NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)), (float)z);
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double r = Math.Sqrt(rng.NextDouble());
                double theta = rng.NextDouble() * 2.0 * Math.PI;
                return new Vector2((float)(r * Math.Cos(theta)), (float)(r * Math.Sin(theta)));
            }
        }

        // Uniformly distributed over all rotations (Shoemake's method).
        public static Quaternion rotationUniform
        {
            get
            {
                double u1 = rng.NextDouble(), u2 = rng.NextDouble() * 2.0 * Math.PI, u3 = rng.NextDouble() * 2.0 * Math.PI;
                double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)),
                    (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }
}
