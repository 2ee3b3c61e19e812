// Stand-in for the Unity engine: textures that keep their pixels and encode them as PNG.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5 }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Texture2D : Object
    {
        Color[] pixels;

        /// <summary>
        /// Unlike Unity, which uses them for the pixel layout and mipmap levels, this stub ignores
        /// format and mipChain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; }

        public int height { get; }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(colors, row * blockWidth, pixels, (y + row) * width + x, blockWidth);
        }

        /// <summary>
        /// Apply is empty here because pixels stay in the array, while Unity uploads the changed
        /// pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// RGBA, 8 bits a channel, rows from the top (texture row 0 is the bottom).
        /// </summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int row = height - 1; row >= 0; row--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[row * width + x];
                    foreach (float v in new[] { c.r, c.g, c.b, c.a })
                        raw.WriteByte((byte)Math.Round(Math.Clamp(v, 0, 1) * 255));
                }
            }
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(width).CopyTo(header, 0);
            BigEndian(height).CopyTo(header, 4);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] BigEndian(int value)
        {
            return BitConverter.GetBytes(value).Reverse().ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] typeAndData = type.Select(ch => (byte)ch).Concat(data).ToArray();
            png.Write(BigEndian(data.Length));
            png.Write(typeAndData);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typeAndData)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian((int)~crc));
        }
    }
}
