// Stand-in for Unity's RenderTexture: a size, a format and a pool of temporary textures; nothing draws into it but a camera's clear.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        Color[] pixels;

        public int depth { get; private set; }
        public RenderTextureFormat format { get; private set; }

        // The texture that drawing and ReadPixels use; null is the screen.
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            texWidth = width;
            texHeight = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }

        // A released texture of the same size and format is reused, as Unity's pool does.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            lock (pool)
            {
                RenderTexture found = pool.Find(t => t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
                if (found != null)
                {
                    pool.Remove(found);
                    return found;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            lock (pool)
                if (!pool.Contains(temp)) pool.Add(temp);
        }

        internal void Fill(Color color)
        {
            pixels = new Color[texWidth * texHeight];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
        }

        internal Color Pixel(int x, int y)
        {
            if (pixels == null || x < 0 || y < 0 || x >= texWidth || y >= texHeight) return new Color(0f, 0f, 0f, 0f);
            return pixels[y * texWidth + x];
        }
    }
}
