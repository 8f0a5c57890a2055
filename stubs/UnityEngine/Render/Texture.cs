// Stand-in for Unity's textures: Texture, Texture2D (sizes, a pixel array per mip level, PNG encoding, the size read from PNG and JPEG headers) and their enums; nothing is uploaded or drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        YUY2 = 21, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ATC_RGB4 = 35,
        ATC_RGBA8 = 36, EAC_R = 41, EAC_R_SIGNED = 42, EAC_RG = 43, EAC_RG_SIGNED = 44, ETC2_RGB = 45, ETC2_RGBA1 = 46,
        ETC2_RGBA8 = 47, ASTC_RGB_4x4 = 48, ASTC_RGB_5x5 = 49, ASTC_RGB_6x6 = 50, ASTC_RGB_8x8 = 51, ASTC_RGB_10x10 = 52,
        ASTC_RGB_12x12 = 53, ASTC_RGBA_4x4 = 54, ASTC_RGBA_5x5 = 55, ASTC_RGBA_6x6 = 56, ASTC_RGBA_8x8 = 57,
        ASTC_RGBA_10x10 = 58, ASTC_RGBA_12x12 = 59,
    }

    public class Texture : Object
    {
        static int lastNativeId;
        readonly int nativeId = System.Threading.Interlocked.Increment(ref lastNativeId);

        internal int texWidth, texHeight;

        public int width { get { return texWidth; } }
        public int height { get { return texHeight; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        // The id of the texture on the graphics side; here a number of its own per texture.
        public IntPtr GetNativeTexturePtr() { return new IntPtr(nativeId); }
        public int GetNativeTextureID() { return nativeId; }
    }

    public class Texture2D : Texture
    {
        Color[][] mips;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            Resize(width, height, format, mipChain);
        }

        void Resize(int w, int h, TextureFormat textureFormat, bool mipChain)
        {
            texWidth = w;
            texHeight = h;
            format = textureFormat;
            int levels = 1;
            while (mipChain && (Math.Max(w, h) >> levels) > 0) levels++;
            mips = new Color[levels][];
        }

        // A mip level's pixels, row by row from the bottom; made when first asked for.
        Color[] Level(int miplevel)
        {
            return mips[miplevel] ?? (mips[miplevel] = new Color[Math.Max(1, texWidth >> miplevel) * Math.Max(1, texHeight >> miplevel)]);
        }

        public Color[] GetPixels(int miplevel) { return (Color[])Level(miplevel).Clone(); }

        public void SetPixels(Color[] colors, int miplevel)
        {
            Color[] level = Level(miplevel);
            if (colors.Length != level.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available");
            Array.Copy(colors, level, level.Length);
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Copies a rectangle of the active render texture (the screen when none, which holds
        // nothing drawn) to the point (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            Color[] level = Level(0);
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int tx = destX + x, ty = destY + y;
                    if (tx < 0 || ty < 0 || tx >= texWidth || ty >= texHeight) continue;
                    level[ty * texWidth + tx] = from != null ? from.Pixel((int)source.x + x, (int)source.y + y) : new Color(0f, 0f, 0f, 1f);
                }
        }

        // Reads the image's size from its PNG or JPEG header; the pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            int w, h;
            bool png;
            if (!ImageHeader.TryReadSize(data, out w, out h, out png)) return false;
            Resize(w, h, png ? TextureFormat.RGBA32 : TextureFormat.RGB24, mips.Length > 1);
            return true;
        }

        // A PNG of the held pixels (8 bits a channel, RGB for formats without alpha, else RGBA).
        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24 && format != TextureFormat.RGB565 && format != TextureFormat.ETC_RGB4;
            int channels = alpha ? 4 : 3;
            Color[] pixels = Level(0);
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = texHeight - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < texWidth; x++)
                    {
                        Color c = pixels[y * texWidth + x];
                        z.WriteByte(ToByte(c.r));
                        z.WriteByte(ToByte(c.g));
                        z.WriteByte(ToByte(c.b));
                        if (alpha) z.WriteByte(ToByte(c.a));
                    }
                }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            ImageHeader.WriteInt(header, 0, texWidth);
            ImageHeader.WriteInt(header, 4, texHeight);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            ImageHeader.WriteChunk(png, "IHDR", header);
            ImageHeader.WriteChunk(png, "IDAT", raw.ToArray());
            ImageHeader.WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte ToByte(float v) { return (byte)Math.Round(Mathf.Clamp01(v) * 255f); }
    }

    public partial class WWW
    {
        // A new texture of the downloaded image's size on every call; 8x8 when the data is not an image.
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(8, 8);
                t.LoadImage(bytes);
                return t;
            }
        }
    }

    // PNG and JPEG headers: the size of an image, and the chunks of the PNGs written here.
    internal static class ImageHeader
    {
        public static bool TryReadSize(byte[] data, out int width, out int height, out bool png)
        {
            width = height = 0;
            png = data != null && data.Length >= 24 && data[0] == 137 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            if (png)
            {
                width = ReadInt(data, 16);
                height = ReadInt(data, 20);
                return true;
            }
            if (data == null || data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
            // JPEG: walk the segments to the first start-of-frame marker (C0-CF but C4, C8, CC).
            int i = 2;
            while (i + 9 < data.Length && data[i] == 0xFF)
            {
                int marker = data[i + 1];
                int length = (data[i + 2] << 8) | data[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = (data[i + 5] << 8) | data[i + 6];
                    width = (data[i + 7] << 8) | data[i + 8];
                    return true;
                }
                i += 2 + length;
            }
            return false;
        }

        static int ReadInt(byte[] data, int at)
        {
            return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
        }

        public static void WriteInt(byte[] data, int at, int value)
        {
            data[at] = (byte)(value >> 24);
            data[at + 1] = (byte)(value >> 16);
            data[at + 2] = (byte)(value >> 8);
            data[at + 3] = (byte)value;
        }

        public static void WriteChunk(Stream to, string type, byte[] body)
        {
            byte[] chunk = new byte[body.Length + 12];
            WriteInt(chunk, 0, body.Length);
            for (int i = 0; i < 4; i++) chunk[4 + i] = (byte)type[i];
            Array.Copy(body, 0, chunk, 8, body.Length);
            WriteInt(chunk, chunk.Length - 4, (int)Crc32(chunk, 4, body.Length + 4));
            to.Write(chunk, 0, chunk.Length);
        }

        static uint Crc32(byte[] data, int start, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
