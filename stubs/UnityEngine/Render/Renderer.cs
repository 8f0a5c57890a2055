// Stand-in for Unity's Renderer, MeshRenderer and MeshFilter: the materials and mesh of an object, with Unity's instancing on first access of material and mesh; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        // The materials that are this renderer's own instances (from .material(s)), not shared
        // assets; a copy made by Instantiate shares them and makes its own on first access.
        [NonSerialized] HashSet<Material> owned = new HashSet<Material>();

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { Assign(new[] { value }, false); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { Assign(value, false); }
        }

        // The first material, copied for this renderer alone the first time it is asked for.
        public Material material
        {
            get { return shared.Length > 0 ? Own(0) : null; }
            set { Assign(new[] { value }, true); }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++) Own(i);
                return (Material[])shared.Clone();
            }
            set { Assign(value, true); }
        }

        void Assign(Material[] list, bool own)
        {
            shared = list == null ? new Material[0] : (Material[])list.Clone();
            owned.Clear();
            if (own) owned.UnionWith(shared);
        }

        Material Own(int index)
        {
            if (shared[index] != null && !owned.Contains(shared[index]))
            {
                shared[index] = new Material(shared[index]) { name = shared[index].name + " (Instance)" };
                owned.Add(shared[index]);
            }
            return shared[index];
        }

        // The world-space box around the mesh of this object's MeshFilter (a point at the object without one).
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                Matrix4x4 toWorld = transform.localToWorldMatrix;
                if (mesh == null) return new Bounds(toWorld.MultiplyPoint3x4(Vector3.zero), Vector3.zero);
                Bounds local = mesh.bounds;
                Bounds world = new Bounds(toWorld.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + new Vector3((i & 1) == 0 ? -local.extents.x : local.extents.x,
                        (i & 2) == 0 ? -local.extents.y : local.extents.y, (i & 4) == 0 ? -local.extents.z : local.extents.z);
                    world.Encapsulate(toWorld.MultiplyPoint3x4(corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        Mesh current;
        [NonSerialized] bool owned;

        public Mesh sharedMesh
        {
            get { return current; }
            set { current = value; owned = false; }
        }

        // This object's own mesh: a new one when none is set, a copy of a shared one the first time.
        public Mesh mesh
        {
            get
            {
                if (current == null) current = new Mesh();
                else if (!owned) current = new Mesh { name = current.name + " Instance", vertices = current.vertices, uv = current.uv, uv2 = current.uv2, colors = current.colors, triangles = current.triangles, bounds = current.bounds };
                owned = true;
                return current;
            }
            set { current = value; owned = true; }
        }
    }
}
