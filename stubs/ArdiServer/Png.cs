// Replacement for the ARDI server: tiny PNG writer for the computed textures (/tools/gradient, /tools/digitaltexture)
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ArdiServer
{
    public static class Png
    {
        public static int[] Hex(string s)
        {
            s = (s ?? "").TrimStart('#');
            if (s.Length != 6) return null;
            try { return new[] { Convert.ToInt32(s.Substring(0, 2), 16), Convert.ToInt32(s.Substring(2, 2), 16), Convert.ToInt32(s.Substring(4, 2), 16) }; }
            catch { return null; }
        }

        // RGB, 8 bit, no filter.
        public static byte[] Encode(int w, int h, Func<int, int, int[]> pixel)
        {
            byte[] raw = new byte[h * (w * 3 + 1)];
            for (int y = 0, o = 0; y < h; y++)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++) { int[] c = pixel(x, y); raw[o++] = (byte)c[0]; raw[o++] = (byte)c[1]; raw[o++] = (byte)c[2]; }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            Be(ihdr, 0, w); Be(ihdr, 4, h); ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Be(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            Be(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            byte[] c = new byte[4];
            Be(c, 0, (int)~crc);
            s.Write(c, 0, 4);
        }
    }
}
