// Stand-in for UnityEngine.AnimationCurve and Keyframe: Hermite-interpolated float curve (clamped ends).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public class AnimationCurve
    {
        readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set { m_Keys.Clear(); if (value != null) m_Keys.AddRange(value); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); }
        }
        public int length => m_Keys.Count;
        public Keyframe this[int i] => m_Keys[i];

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < m_Keys.Count; i++) if (m_Keys[i].time == key.time) return -1;
            int idx = m_Keys.FindIndex(k => k.time > key.time);
            if (idx < 0) idx = m_Keys.Count;
            m_Keys.Insert(idx, key);
            return idx;
        }
        /// <summary>
        /// Unity keeps the old key's time when another key already sits at key.time, but this stub
        /// removes the key first, so that case gives -1 and the key is lost.
        /// </summary>
        public int MoveKey(int index, Keyframe key) { m_Keys.RemoveAt(index); return AddKey(key); }
        public void RemoveKey(int index) { m_Keys.RemoveAt(index); }

        /// <summary>
        /// Values outside the key range always clamp to the end keys here, while Unity can loop or
        /// ping-pong through its preWrapMode and postWrapMode.
        /// </summary>
        public float Evaluate(float t)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1 || t <= m_Keys[0].time) return m_Keys[0].value;
            if (t >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 1;
            while (m_Keys[i].time < t) i++;
            Keyframe a = m_Keys[i - 1], b = m_Keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }

        public static AnimationCurve Constant(float t0, float t1, float v) => new AnimationCurve(new Keyframe(t0, v), new Keyframe(t1, v));
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            if (t0 == t1) return new AnimationCurve(new Keyframe(t0, v0));
            float tan = (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0, 0f, tan), new Keyframe(t1, v1, tan, 0f));
        }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1)
            => t0 == t1 ? new AnimationCurve(new Keyframe(t0, v0)) : new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
    }
}
