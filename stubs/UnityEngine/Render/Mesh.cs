// Stand-in for Unity's Mesh: holds vertices, uvs, colours and triangles and computes its bounds; nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] meshVertices = new Vector3[0];
        Vector2[] meshUv = new Vector2[0];
        Vector2[] meshUv2 = new Vector2[0];
        Color[] meshColors = new Color[0];
        int[] meshTriangles = new int[0];

        // As in Unity, the arrays are copied in and out.
        public Vector3[] vertices { get { return Copy(meshVertices); } set { meshVertices = Copy(value); } }
        public Vector2[] uv { get { return Copy(meshUv); } set { meshUv = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(meshUv2); } set { meshUv2 = Copy(value); } }
        public Color[] colors { get { return Copy(meshColors); } set { meshColors = Copy(value); } }
        public int vertexCount { get { return meshVertices.Length; } }
        public Bounds bounds { get; set; }

        public int[] triangles
        {
            get { return Copy(meshTriangles); }
            set
            {
                // Out-of-range indices throw ArgumentException in this stub, whereas Unity logs an
                // error and leaves the mesh's triangles unchanged.
                foreach (int i in value)
                    if (i < 0 || i >= meshVertices.Length) throw new ArgumentException("Mesh.triangles: some indices reference out of bounds vertices.");
                meshTriangles = Copy(value);
            }
        }

        public void RecalculateBounds()
        {
            if (meshVertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(meshVertices[0], Vector3.zero);
            foreach (Vector3 v in meshVertices) b.Encapsulate(v);
            bounds = b;
        }

        static T[] Copy<T>(T[] items) { return items == null ? new T[0] : (T[])items.Clone(); }
    }
}
