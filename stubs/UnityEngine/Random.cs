// Stand-in for UnityEngine.Random: seeded xorshift128 pseudo-random generator.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;
        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            uint s = (uint)seed;
            s0 = s; s1 = s1Next(s0); s2 = s1Next(s1); s3 = s1Next(s2);
            if ((s0 | s1 | s2 | s3) == 0) s3 = 1;
        }
        static uint s1Next(uint v) => 1812433253u * v + 1u;

        /// <summary>
        /// Set-only in this stub, so code that reads Random.seed does not compile, whereas Unity's
        /// obsolete seed property could also be read.
        /// </summary>
        public static int seed { set => InitState(value); }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        public static float value => (Next() & 0x7FFFFF) / 8388607f;

        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            long span = (long)max - min;
            if (span > 0) return (int)(min + (long)(Next() % (ulong)span));
            return (int)(min - (long)(Next() % (ulong)(-span)));
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), t = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(t), r * Mathf.Sin(t), z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
        public static Vector2 insideUnitCircle
        {
            get { float t = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(t), r * Mathf.Sin(t)); }
        }
        public static Quaternion rotation => Quaternion.Normalize(new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)));
        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hMin, float hMax, float sMin, float sMax, float vMin, float vMax, float aMin = 1f, float aMax = 1f)
        {
            Color c = Color.HSVToRGB(Range(hMin, hMax), Range(sMin, sMax), Range(vMin, vMax), true);
            c.a = Range(aMin, aMax);
            return c;
        }
    }
}
