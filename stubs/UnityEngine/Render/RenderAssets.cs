// Stand-in part: reads the render and audio assets under Assets/Resources (and in asset bundles) for Resources.Load.
//   .png .jpg .jpeg  Texture2D; only the size is read from the header (missing art ships as a blank placeholder PNG)
//   .mat             Material, a JSON object: {"shader": "Unlit/Transparent", "colors": {"_Color": [r, g, b, a]},
//                    "floats": {"_Alpha": 1}, "textures": {"_MainTex": "Textures/Interface/name"}} (textures by resource path)
//   .shader          Shader, from ShaderLab source (its name and the names in its Properties block)
//   .ttf .otf        Font (dynamic: the file's contents are not read; text is measured with GUIStyle's plain metrics)
//   .wav .ogg        AudioClip, the length read from the header
//   .obj             Mesh, from Wavefront text: "v x y z" vertices and "f a b c ..." faces (1-based, split into triangle fans)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    internal static class RenderAssets
    {
#pragma warning disable CA2255 // registers the loaders when the engine assembly loads
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Register()
        {
            Resources.Loaders.Add(Load);
        }

        static Object Load(string path, string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png":
                case ".jpg":
                case ".jpeg":
                    Texture2D texture = new Texture2D(2, 2);
                    if (!texture.LoadImage(File.ReadAllBytes(file))) return null;
                    texture.name = name;
                    return texture;
                case ".mat":
                    return LoadMaterial(name, File.ReadAllText(file));
                case ".shader":
                    Shader parsed = Shader.Parse(File.ReadAllText(file));
                    return parsed == null ? null : Shader.Find(parsed.name) ?? parsed;
                case ".ttf":
                case ".otf":
                    return new Font { name = name, material = new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" } };
                case ".wav":
                case ".ogg":
                    return new AudioClip { name = name, length = AudioClip.ReadLength(File.ReadAllBytes(file)) };
                case ".obj":
                    return LoadMesh(name, File.ReadAllLines(file));
            }
            return null;
        }

        static Material LoadMaterial(string name, string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                JsonElement root = doc.RootElement, part;
                Material material = new Material(root.TryGetProperty("shader", out part) ? Shader.Find(part.GetString()) : null) { name = name };
                if (root.TryGetProperty("colors", out part))
                    foreach (JsonProperty p in part.EnumerateObject())
                    {
                        float[] c = new float[] { 1f, 1f, 1f, 1f };
                        int i = 0;
                        foreach (JsonElement v in p.Value.EnumerateArray()) c[i++] = v.GetSingle();
                        material.SetColor(p.Name, new Color(c[0], c[1], c[2], c[3]));
                    }
                if (root.TryGetProperty("floats", out part))
                    foreach (JsonProperty p in part.EnumerateObject()) material.SetFloat(p.Name, p.Value.GetSingle());
                if (root.TryGetProperty("textures", out part))
                    foreach (JsonProperty p in part.EnumerateObject()) material.SetTexture(p.Name, Resources.Load<Texture>(p.Value.GetString()));
                return material;
            }
        }

        static Mesh LoadMesh(string name, string[] lines)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            foreach (string line in lines)
            {
                string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length > 3 && p[0] == "v")
                    vertices.Add(new Vector3(float.Parse(p[1], CultureInfo.InvariantCulture), float.Parse(p[2], CultureInfo.InvariantCulture), float.Parse(p[3], CultureInfo.InvariantCulture)));
                else if (p.Length > 3 && p[0] == "f")
                    for (int i = 3; i < p.Length; i++)
                        foreach (string corner in new[] { p[1], p[i - 1], p[i] })
                            triangles.Add(int.Parse(corner.Split('/')[0], CultureInfo.InvariantCulture) - 1);
            }
            Mesh mesh = new Mesh { name = name, vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateBounds();
            return mesh;
        }

        // An asset file in any format that Resources reads (these above, then prefabs and text assets).
        internal static Object LoadFile(string file, Type type)
        {
            foreach (Func<string, string, Type, Object> loader in Resources.Loaders.ToArray())
            {
                Object asset = loader(null, file, type);
                if (asset != null) return asset;
            }
            return PrefabLoader.Load(file, new List<Object>());
        }
    }
}
