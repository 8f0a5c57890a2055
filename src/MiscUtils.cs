/*
 * Small rendering helpers built on Unity's immediate-mode GL API and its Mesh class. A camera
 * component sets the GL viewport before each render. MVP builds a model-view-projection matrix
 * with a Direct3D clip-space correction. The DrawQuad overloads emit one textured quad with one or
 * two texture-coordinate sets, and the mesh builders return four-vertex quads in the z = 0.1
 * plane.
 */
using System;
public class CameraViewPortFix : UnityEngine.MonoBehaviour
{
    public UnityEngine.Rect rect;

    /// <summary>
    /// Unity calls OnPreRender only on scripts attached to a camera, just before that camera
    /// renders.
    /// </summary>
    void OnPreRender()
    {
        UnityEngine.GL.Viewport(rect);
    }
}
public static class GLExt
{
    public static UnityEngine.Matrix4x4 MVP(UnityEngine.Camera cam, UnityEngine.Transform tr)
    {
        // A substring test on the device description decides this, so any other graphics API takes
        // the unflipped path.
        bool d3d = UnityEngine.SystemInfo.graphicsDeviceVersion.IndexOf("Direct3D") > -1;
        // The object's local-to-world matrix, so the returned product maps object-space points to
        // clip space.
        var objectToWorld = tr.localToWorldMatrix;
        var cameraMatrix = cam.worldToCameraMatrix;
        // Matrix4x4 is a struct, so the edits below change only this copy and not the camera.
        var projectionMatrix = cam.projectionMatrix;

        // flipping y axis for d3d
        if (d3d)
        {
            // Negating row 1 flips clip-space y. Row 2 becomes half of itself plus half of row 3,
            // so z' = 0.5z + 0.5w maps depth from [-w, w] to [0, w]: z = -w gives 0 and z = w
            // gives w.
            for (int i = 0; i < 4; ++i) projectionMatrix[1, i] = -projectionMatrix[1, i];
            for (int i = 0; i < 4; ++i) projectionMatrix[2, i] = projectionMatrix[2, i] * 0.5f + projectionMatrix[3, i] * 0.5f;
        }

        // The rightmost matrix applies first: object to world, then world to camera, then
        // projection.
        return projectionMatrix * cameraMatrix * objectToWorld;
    }

    public static void DrawQuad(UnityEngine.Rect srcRect, UnityEngine.Rect dstRect)
    {
        // GL uses the texture coordinate that is current at each Vertex3 call, so every TexCoord2
        // must come before its vertex. Corners go (xMin,yMax), (xMax,yMax), (xMax,yMin),
        // (xMin,yMin), each sampling the same corner of srcRect.
        UnityEngine.GL.Begin(UnityEngine.GL.QUADS);

        UnityEngine.GL.TexCoord2(srcRect.xMin, srcRect.yMax);
        UnityEngine.GL.Vertex3(dstRect.xMin, dstRect.yMax, 0.1f);
        UnityEngine.GL.TexCoord2(srcRect.xMax, srcRect.yMax);
        UnityEngine.GL.Vertex3(dstRect.xMax, dstRect.yMax, 0.1f);
        UnityEngine.GL.TexCoord2(srcRect.xMax, srcRect.yMin);
        UnityEngine.GL.Vertex3(dstRect.xMax, dstRect.yMin, 0.1f);
        UnityEngine.GL.TexCoord2(srcRect.xMin, srcRect.yMin);
        UnityEngine.GL.Vertex3(dstRect.xMin, dstRect.yMin, 0.1f);

        UnityEngine.GL.End();
    }

    public static void DrawQuad(UnityEngine.Rect srcRect1, UnityEngine.Rect srcRect2, UnityEngine.Rect dstRect)
    {
        // Same corner order as the single-source overload; at each corner unit 0 samples srcRect1
        // and unit 1 samples srcRect2.
        UnityEngine.GL.Begin(UnityEngine.GL.QUADS);

        UnityEngine.GL.MultiTexCoord2(0, srcRect1.xMin, srcRect1.yMax);
        UnityEngine.GL.MultiTexCoord2(1, srcRect2.xMin, srcRect2.yMax);
        UnityEngine.GL.Vertex3(dstRect.xMin, dstRect.yMax, 0.1f);
        UnityEngine.GL.MultiTexCoord2(0, srcRect1.xMax, srcRect1.yMax);
        UnityEngine.GL.MultiTexCoord2(1, srcRect2.xMax, srcRect2.yMax);
        UnityEngine.GL.Vertex3(dstRect.xMax, dstRect.yMax, 0.1f);
        UnityEngine.GL.MultiTexCoord2(0, srcRect1.xMax, srcRect1.yMin);
        UnityEngine.GL.MultiTexCoord2(1, srcRect2.xMax, srcRect2.yMin);
        UnityEngine.GL.Vertex3(dstRect.xMax, dstRect.yMin, 0.1f);
        UnityEngine.GL.MultiTexCoord2(0, srcRect1.xMin, srcRect1.yMin);
        UnityEngine.GL.MultiTexCoord2(1, srcRect2.xMin, srcRect2.yMin);
        UnityEngine.GL.Vertex3(dstRect.xMin, dstRect.yMin, 0.1f);

        UnityEngine.GL.End();
    }

    public static void DrawQuad(UnityEngine.Rect dstRect)
    {
        // Same as the two-rect overload with a source rect of (0, 0, 1, 1), so it samples the
        // whole texture.
        UnityEngine.GL.Begin(UnityEngine.GL.QUADS);

        UnityEngine.GL.TexCoord2(0.0f, 1.0f);
        UnityEngine.GL.Vertex3(dstRect.xMin, dstRect.yMax, 0.1f);
        UnityEngine.GL.TexCoord2(1.0f, 1.0f);
        UnityEngine.GL.Vertex3(dstRect.xMax, dstRect.yMax, 0.1f);
        UnityEngine.GL.TexCoord2(1.0f, 0.0f);
        UnityEngine.GL.Vertex3(dstRect.xMax, dstRect.yMin, 0.1f);
        UnityEngine.GL.TexCoord2(0.0f, 0.0f);
        UnityEngine.GL.Vertex3(dstRect.xMin, dstRect.yMin, 0.1f);

        UnityEngine.GL.End();
    }

    public static UnityEngine.Mesh CreateQuadMesh(UnityEngine.Rect dstRect)
    {
        var quadMesh = new UnityEngine.Mesh();
        quadMesh.vertices = new UnityEngine.Vector3[4] {
            new UnityEngine.Vector3(dstRect.xMin, dstRect.yMin, 0.1f),
            new UnityEngine.Vector3(dstRect.xMin, dstRect.yMax, 0.1f),
            new UnityEngine.Vector3(dstRect.xMax, dstRect.yMin, 0.1f),
            new UnityEngine.Vector3(dstRect.xMax, dstRect.yMax, 0.1f) };
        // The two triangles share the edge between vertices 1 and 2. The vertices are (xMin,yMin),
        // (xMin,yMax), (xMax,yMin), (xMax,yMax), and each uv gives its vertex the matching corner
        // of the unit square.
        quadMesh.triangles = new int[6] { 0, 1, 2, 2, 1, 3 };
        quadMesh.uv = new UnityEngine.Vector2[4] {
            new UnityEngine.Vector2(0.0f, 0.0f),
            new UnityEngine.Vector2(0.0f, 1.0f),
            new UnityEngine.Vector2(1.0f, 0.0f),
            new UnityEngine.Vector2(1.0f, 1.0f) };


        return quadMesh;
    }

    /// <summary>
    /// Same layout as CreateQuadMesh(new Rect(0, 0, 1, 1)).
    /// </summary>
    public static UnityEngine.Mesh CreateIdentityQuadMesh()
    {
        var quadMesh = new UnityEngine.Mesh();
        quadMesh.vertices = new UnityEngine.Vector3[4] {
            new UnityEngine.Vector3(0.0f, 0.0f, 0.1f),
            new UnityEngine.Vector3(0.0f, 1.0f, 0.1f),
            new UnityEngine.Vector3(1.0f, 0.0f, 0.1f),
            new UnityEngine.Vector3(1.0f, 1.0f, 0.1f) };
        quadMesh.triangles = new int[6] { 0, 1, 2, 2, 1, 3 };
        quadMesh.uv = new UnityEngine.Vector2[4] {
            new UnityEngine.Vector2(0.0f, 0.0f),
            new UnityEngine.Vector2(0.0f, 1.0f),
            new UnityEngine.Vector2(1.0f, 0.0f),
            new UnityEngine.Vector2(1.0f, 1.0f) };


        return quadMesh;
    }

    public static void RoundToInt(this ref UnityEngine.Rect rect)
    {
        // Mathf.RoundToInt rounds halves to the even integer, so 2.5 gives 2 and 3.5 gives 4.
        rect.x = UnityEngine.Mathf.RoundToInt(rect.x);
        rect.y = UnityEngine.Mathf.RoundToInt(rect.y);
        rect.width = UnityEngine.Mathf.RoundToInt(rect.width);
        rect.height = UnityEngine.Mathf.RoundToInt(rect.height);
    }
}
