// Stand-in for Unity's Graphics and GL: the drawing calls src makes, which draw nothing here (DrawTexture's calls are recorded).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        // Stand-in only: each DrawTexture call's screen rectangle and texture, oldest first, for the host to read.
        public static readonly List<KeyValuePair<Rect, Texture>> DrawnTextures = new List<KeyValuePair<Rect, Texture>>();

        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Material mat) { DrawnTextures.Add(new KeyValuePair<Rect, Texture>(screenRect, texture)); }
    }

    public static class GL
    {
        public const int QUADS = 7;

        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void TexCoord2(float x, float y) { }
        public static void MultiTexCoord2(int unit, float x, float y) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void Viewport(Rect pixelRect) { }
        public static void IssuePluginEvent(int eventID) { }
    }
}
