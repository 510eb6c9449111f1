// Stand-in for UnityEngine.Gradient, GradientColorKey, GradientAlphaKey: linear colour/alpha gradient.
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        GradientColorKey[] m_Color = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_Alpha = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_Color.Clone(); set => m_Color = Sorted(value); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_Alpha.Clone(); set => m_Alpha = Sorted(value); }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        static GradientColorKey[] Sorted(GradientColorKey[] k) { k = (GradientColorKey[])(k ?? new GradientColorKey[0]).Clone(); System.Array.Sort(k, (a, b) => a.time.CompareTo(b.time)); return k; }
        static GradientAlphaKey[] Sorted(GradientAlphaKey[] k) { k = (GradientAlphaKey[])(k ?? new GradientAlphaKey[0]).Clone(); System.Array.Sort(k, (a, b) => a.time.CompareTo(b.time)); return k; }

        /// <summary>
        /// Colours and alphas are always blended linearly between neighbouring keys here, because
        /// this stub has no mode setting, unlike Unity, whose Fixed mode steps from key to key.
        /// </summary>
        public Color Evaluate(float t)
        {
            Color c = Color.white;
            int n = m_Color.Length;
            if (n > 0)
            {
                if (t <= m_Color[0].time) c = m_Color[0].color;
                else if (t >= m_Color[n - 1].time) c = m_Color[n - 1].color;
                else for (int i = 1; i < n; i++)
                        if (t <= m_Color[i].time) { var a = m_Color[i - 1]; var b = m_Color[i]; c = Color.Lerp(a.color, b.color, (t - a.time) / (b.time - a.time)); break; }
            }
            float al = 1f;
            n = m_Alpha.Length;
            if (n > 0)
            {
                if (t <= m_Alpha[0].time) al = m_Alpha[0].alpha;
                else if (t >= m_Alpha[n - 1].time) al = m_Alpha[n - 1].alpha;
                else for (int i = 1; i < n; i++)
                        if (t <= m_Alpha[i].time) { var a = m_Alpha[i - 1]; var b = m_Alpha[i]; al = Mathf.Lerp(a.alpha, b.alpha, (t - a.time) / (b.time - a.time)); break; }
            }
            c.a = al;
            return c;
        }
    }
}
