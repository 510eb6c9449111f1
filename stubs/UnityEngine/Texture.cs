// Stand-in for Unity textures (Texture, Texture2D, RenderTexture, Cubemap, MovieTexture, Sprite): sizes and pixels in memory, PNG/JPEG headers read, PNG written.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public FilterMode filterMode = FilterMode.Bilinear;
        public int anisoLevel = 1;
        public float mipMapBias;
        public Vector2 texelSize { get { return new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f); } }
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;
        byte[] m_Encoded;
        TextureFormat m_Format;
        bool m_Mip;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            name = "";
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height); m_Format = format; m_Mip = mipmap;
            m_Pixels = new Color[m_Width * m_Height];
            Color blank = new Color(0.8039f, 0.8039f, 0.8039f, 0.8039f);
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = blank;
        }

        public override int width { get { return m_Width; } set { throw new Exception("Texture2D.width is read-only"); } }
        public override int height { get { return m_Height; } set { throw new Exception("Texture2D.height is read-only"); } }
        public TextureFormat format { get { return m_Format; } }
        public int mipmapCount { get { return m_Mip ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) : 1; } }
        public bool isReadable { get { return true; } }

        static Texture2D s_White, s_Black;
        public static Texture2D whiteTexture { get { return s_White ?? (s_White = Filled(Color.white, "UnityWhite")); } }
        public static Texture2D blackTexture { get { return s_Black ?? (s_Black = Filled(Color.black, "UnityBlack")); } }
        static Texture2D Filled(Color c, string n) { Texture2D t = new Texture2D(4, 4); for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c; t.name = n; return t; }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp) { x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1); }
            else { x = ((x % m_Width) + m_Width) % m_Width; y = ((y % m_Height) + m_Height) % m_Height; }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y) { return m_Pixels.Length == 0 ? Color.clear : m_Pixels[Index(x, y)]; }
        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Pixels.Length == 0) return Color.clear;
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx), b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color; m_Encoded = null;
        }
        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
        /// <summary>
        /// The mip level is ignored, here and in the other miplevel overloads: level 0 pixels come
        /// back for any level, where Unity reads the requested level.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
            m_Encoded = null;
        }
        public Color32[] GetPixels32() { Color32[] r = new Color32[m_Pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i]; return r; }
        public Color32[] GetPixels32(int miplevel) { return GetPixels32(); }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++) m_Pixels[i] = colors[i]; m_Encoded = null; }
        public void SetPixels32(Color32[] colors, int miplevel) { SetPixels32(colors); }

        /// <summary>
        /// Empty: pixel writes are seen at once by GetPixel and the encoders, where Unity needs
        /// Apply to upload them to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        /// <summary>
        /// Only the format tag changes; the pixels stay as they are, highQuality is ignored and no
        /// data is compressed.
        /// </summary>
        public void Compress(bool highQuality) { m_Format = m_Format == TextureFormat.RGB24 ? TextureFormat.DXT1 : TextureFormat.DXT5; }

        public bool Resize(int width, int height)
        {
            // After Resize Unity leaves the contents undefined, but here every pixel becomes the
            // default Color, with all components zero.
            m_Width = width; m_Height = height; m_Pixels = new Color[width * height]; m_Encoded = null; return true;
        }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { m_Format = format; m_Mip = hasMipMap; return Resize(width, height); }

        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        /// <summary>
        /// Empty: nothing is read from the active render target, so the pixels stay as they were.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        // Reads the real size from the PNG IHDR or JPEG SOF header and keeps the bytes.
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int w, h;
            if (!ImageSize(data, out w, out h))
            {
                // Unity shows a failed image as the 8x8 red "?" texture.
                Resize(8, 8); for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Color.red; return false;
            }
            Resize(w, h);
            // Unlike Unity, the image is not decoded: every pixel reads as white, and only the
            // encoders see the kept bytes, until a pixel write or Resize clears them.
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Color.white;
            m_Encoded = (byte[])data.Clone();
            m_Format = IsPng(data) ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            return true;
        }
        /// <summary>
        /// Only checks for null; unlike Unity, the bytes are not copied into the pixels.
        /// </summary>
        public bool LoadRawTextureData(byte[] data) { return data != null; }

        static bool IsPng(byte[] d) { return d != null && d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G'; }
        static bool IsJpeg(byte[] d) { return d != null && d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8; }

        internal static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (IsPng(d)) { w = BE32(d, 16); h = BE32(d, 20); return w > 0 && h > 0; }
            if (IsJpeg(d))
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte m = d[i + 1];
                    if (m == 0xFF) { i++; continue; }
                    if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
        static int BE32(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }

        public byte[] EncodeToPNG() { return m_Encoded != null && IsPng(m_Encoded) ? (byte[])m_Encoded.Clone() : Png.Encode(m_Width, m_Height, m_Pixels); }
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        /// <summary>
        /// Quality is ignored and no JPEG is made: loaded bytes come back as they are (a PNG stays
        /// PNG), otherwise a PNG encoding is returned.
        /// </summary>
        public byte[] EncodeToJPG(int quality) { return m_Encoded != null ? (byte[])m_Encoded.Clone() : Png.Encode(m_Width, m_Height, m_Pixels); }
        internal byte[] EncodedBytes { get { return m_Encoded; } }
    }

    static class Png
    {
        static uint[] s_Crc;
        static uint Crc(byte[] b, int off, int len)
        {
            if (s_Crc == null)
            {
                s_Crc = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; s_Crc[n] = c; }
            }
            uint r = 0xFFFFFFFFu;
            for (int i = off; i < off + len; i++) r = s_Crc[(r ^ b[i]) & 0xFF] ^ (r >> 8);
            return r ^ 0xFFFFFFFFu;
        }
        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] buf = new byte[data.Length + 4];
            for (int i = 0; i < 4; i++) buf[i] = (byte)type[i];
            Array.Copy(data, 0, buf, 4, data.Length);
            WriteBE(s, (uint)data.Length); s.Write(buf, 0, buf.Length); WriteBE(s, Crc(buf, 0, buf.Length));
        }
        static void WriteBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

        // RGBA8 PNG, rows flipped (Unity's pixel rows run bottom-up).
        public static byte[] Encode(int w, int h, Color[] px)
        {
            MemoryStream raw = new MemoryStream();
            using (System.IO.Compression.ZLibStream z = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Fastest, true))
                for (int y = h - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < w; x++) { Color32 c = px[y * w + x]; z.WriteByte(c.r); z.WriteByte(c.g); z.WriteByte(c.b); z.WriteByte(c.a); }
                }
            MemoryStream o = new MemoryStream();
            o.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            MemoryStream ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)w); WriteBE(ihdr, (uint)h); ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(o, "IHDR", ihdr.ToArray()); Chunk(o, "IDAT", raw.ToArray()); Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public RenderTextureFormat format;
        public bool useMipMap, autoGenerateMips = true;
        public int antiAliasing = 1;
        static RenderTexture s_Active;
        public static RenderTexture active { get { return s_Active; } set { s_Active = value; } }
        bool m_Created;
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; this.depth = depth; this.format = format; name = ""; }
        /// <summary>
        /// Nothing is allocated; Create only sets the flag that IsCreated reports.
        /// </summary>
        public bool Create() { m_Created = true; return true; }
        public bool IsCreated() { return m_Created; }
        public void Release() { m_Created = false; }
        public void DiscardContents() { }
        /// <summary>
        /// Each call gives a new texture with no pooling, and ReleaseTemporary does nothing, where
        /// Unity reuses released temporaries.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

    public sealed class Cubemap : Texture
    {
        /// <summary>
        /// Format and mipmap are ignored; only the size is kept.
        /// </summary>
        public Cubemap(int width, TextureFormat format, bool mipmap) { m_Width = m_Height = width; name = ""; }
        public void Apply() { }
    }

    // Nothing is decoded: the movie "plays" for its duration (unknown length: plays until stopped).
    public sealed class MovieTexture : Texture
    {
        float m_Start = -1f, m_PausedAt = -1f;
        public string url;
        public bool loop;
        public float duration = -1f;
        public AudioClip audioClip;
        public MovieTexture() { name = ""; m_Width = 1280; m_Height = 720; }
        /// <summary>
        /// Always true, since nothing is loaded or decoded.
        /// </summary>
        public bool isReadyToPlay { get { return true; } }
        public bool isPlaying { get { return m_Start >= 0f && m_PausedAt < 0f && (loop || duration < 0f || Time.time - m_Start < duration); } }
        public void Play() { if (m_PausedAt >= 0f) { m_Start += Time.time - m_PausedAt; m_PausedAt = -1f; } else if (m_Start < 0f) m_Start = Time.time; }
        public void Pause() { if (isPlaying) m_PausedAt = Time.time; }
        public void Stop() { m_Start = -1f; m_PausedAt = -1f; }
        public override string ToString() { return "MovieTexture(" + (url ?? name) + ")"; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public Bounds bounds { get { return new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            Sprite s = new Sprite();
            s.texture = texture; s.rect = rect; s.pixelsPerUnit = pixelsPerUnit; s.border = border;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.name = texture.name;
            return s;
        }
    }
}
