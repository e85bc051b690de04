// Stand-in for UnityEngine's Vector2/Vector3/Vector4: only the members called here (src, host, example, tests).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        // A vector whose squared length is below this counts as zero length.
        const float NegligibleLengthSquared = 1e-12f;

        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 up => new Vector2(0f, 1f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        // Zero when the vector is too short to have a direction.
        public Vector2 normalized => x * x + y * y < NegligibleLengthSquared ? zero : this / magnitude;

        // Unsigned degrees between the two directions; 0 when either has no length.
        public static float Angle(Vector2 from, Vector2 to)
        {
            float lengths = from.magnitude * to.magnitude;
            if (lengths <= 0f) return 0f;
            float cosine = Mathf.Clamp((from.x * to.x + from.y * to.y) / lengths, -1f, 1f);
            return (float)(Math.Acos(cosine) * (180.0 / Math.PI));
        }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        // Steps from current straight at target by maxDistanceDelta, landing on target when it is
        // that close; a negative step moves away.
        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
        {
            Vector2 way = target - current;
            float left = way.magnitude;
            if (left == 0f || left <= maxDistanceDelta) return target;
            return current + way * (maxDistanceDelta / left);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

        public bool Equals(Vector2 other) => x == other.x && y == other.y;
        public override bool Equals(object other) => other is Vector2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        // A vector whose squared length is below this counts as zero length; == takes two
        // vectors as the same when the squared length between them is below it.
        const float NegligibleLengthSquared = 1e-12f;

        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        // Zero when the vector is too short to have a direction.
        public Vector3 normalized => sqrMagnitude < NegligibleLengthSquared ? zero : this / magnitude;

        static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        // Unsigned degrees between the two directions; 0 when either has no length.
        public static float Angle(Vector3 from, Vector3 to)
        {
            float lengths = from.magnitude * to.magnitude;
            if (lengths <= 0f) return 0f;
            float cosine = Mathf.Clamp(Dot(from, to) / lengths, -1f, 1f);
            return (float)(Math.Acos(cosine) * (180.0 / Math.PI));
        }

        // The part of vector along onNormal; zero when onNormal has no length.
        public static Vector3 Project(Vector3 vector, Vector3 onNormal)
        {
            float normalLengthSquared = onNormal.sqrMagnitude;
            if (normalLengthSquared < NegligibleLengthSquared) return zero;
            return onNormal * (Dot(vector, onNormal) / normalLengthSquared);
        }

        // Mirrors inDirection off the plane whose normal is inNormal (a unit vector).
        public static Vector3 Reflect(Vector3 inDirection, Vector3 inNormal) =>
            inDirection - inNormal * (2f * Dot(inDirection, inNormal));

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        // Steps from current straight at target by maxDistanceDelta, landing on target when it is
        // that close; a negative step moves away.
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 way = target - current;
            float left = way.magnitude;
            if (left == 0f || left <= maxDistanceDelta) return target;
            return current + way * (maxDistanceDelta / left);
        }

        // Rotates current toward target by at most maxRadiansDelta and moves its length toward
        // target's by at most maxMagnitudeDelta.
        public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
        {
            // How far from 1 the cosine may be for two directions to count as parallel.
            const float ParallelSlack = 1e-6f;
            if (current.sqrMagnitude < NegligibleLengthSquared || target.sqrMagnitude < NegligibleLengthSquared)
                return MoveTowards(current, target, maxMagnitudeDelta);
            float lhsMag = current.magnitude, rhsMag = target.magnitude;
            Vector3 lhsNorm = current / lhsMag, rhsNorm = target / rhsMag;
            float dot = Dot(lhsNorm, rhsNorm);
            if (dot > 1f - ParallelSlack) return MoveTowards(current, target, maxMagnitudeDelta);
            Vector3 axis;
            float angle;
            if (dot < ParallelSlack - 1f)
            {
                // Opposite vectors: any axis perpendicular to current will do.
                axis = Math.Abs(lhsNorm.z) > 0.7071f
                    ? new Vector3(0f, -lhsNorm.z, lhsNorm.y).normalized
                    : new Vector3(-lhsNorm.y, lhsNorm.x, 0f).normalized;
                angle = Math.Min(maxRadiansDelta, (float)Math.PI);
            }
            else
            {
                axis = Cross(lhsNorm, rhsNorm).normalized;
                angle = Math.Min(maxRadiansDelta, (float)Math.Acos(dot));
            }
            float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
            Vector3 rotated = lhsNorm * cos + Cross(axis, lhsNorm) * sin + axis * (Dot(axis, lhsNorm) * (1f - cos));
            float delta = rhsMag - lhsMag;
            float newMag = delta > 0f ? lhsMag + Math.Min(delta, maxMagnitudeDelta) : lhsMag - Math.Min(-delta, maxMagnitudeDelta);
            return rotated * newMag;
        }

        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime) =>
            SmoothDamp(current, target, ref currentVelocity, smoothTime, Mathf.Infinity, Time.deltaTime);

        // A critically damped spring pulling current to target in about smoothTime, moved exactly
        // over deltaTime: with rate r = 2 / smoothTime, offset p and velocity v, after t the offset
        // is (p + (v + r p) t) e^(-rt) and the velocity (v - r (v + r p) t) e^(-rt). The offset is
        // first cut to maxSpeed * smoothTime; a spring that would swing past target stops on it.
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity,
            float smoothTime, float maxSpeed, float deltaTime)
        {
            float time = Math.Max(smoothTime, Mathf.ShortestSmoothTime);
            float rate = 2f / time;
            Vector3 offset = current - target;
            float reach = maxSpeed * time;
            if (offset.sqrMagnitude > reach * reach)
                offset = offset.normalized * reach;
            Vector3 pull = currentVelocity + offset * rate;
            float decay = (float)Math.Exp(-rate * deltaTime);
            Vector3 result = current - offset + (offset + pull * deltaTime) * decay;
            currentVelocity = (currentVelocity - pull * (rate * deltaTime)) * decay;
            if (Dot(result - target, current - target) < 0f)
            {
                currentVelocity = zero;
                return target;
            }
            return result;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        // Approximately equal: closer than the negligible length.
        public static bool operator ==(Vector3 lhs, Vector3 rhs) => (lhs - rhs).sqrMagnitude < NegligibleLengthSquared;

        public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);

        public bool Equals(Vector3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object other) => other is Vector3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    [Serializable]
    public struct Vector4
    {
    }
}
