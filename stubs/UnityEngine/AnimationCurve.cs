// Stand-in for UnityEngine's AnimationCurve/Keyframe: only the members called here (src, host, example, tests).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] sortedKeys = new Keyframe[0];

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        // Returns a copy, as Unity does; setting sorts the keys by time.
        public Keyframe[] keys
        {
            get => (Keyframe[])sortedKeys.Clone();
            set
            {
                var sorted = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
                sortedKeys = sorted;
            }
        }

        public int length => sortedKeys.Length;

        // Inserts in time order; returns -1 when a key already sits at that time.
        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < sortedKeys.Length && sortedKeys[index].time < key.time) index++;
            if (index < sortedKeys.Length && sortedKeys[index].time == key.time) return -1;
            var newKeys = new Keyframe[sortedKeys.Length + 1];
            Array.Copy(sortedKeys, 0, newKeys, 0, index);
            newKeys[index] = key;
            Array.Copy(sortedKeys, index, newKeys, index + 1, sortedKeys.Length - index);
            sortedKeys = newKeys;
            return index;
        }

        // Cubic Hermite between the surrounding keys, clamped to the first/last key's value
        // outside the key range; an infinite tangent makes the segment stepped.
        public float Evaluate(float time)
        {
            int n = sortedKeys.Length;
            if (n == 0) return 0f;
            if (time <= sortedKeys[0].time) return sortedKeys[0].value;
            if (time >= sortedKeys[n - 1].time) return sortedKeys[n - 1].value;
            int i = 1;
            while (sortedKeys[i].time < time) i++;
            Keyframe k0 = sortedKeys[i - 1], k1 = sortedKeys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0
                + (t3 - t2) * m1 + (-2f * t3 + 3f * t2) * k1.value;
        }
    }
}
