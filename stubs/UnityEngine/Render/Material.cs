// Stand-in for Unity's Material and Shader: a material holds its shader, keywords and named property values; a shader knows its name and the properties its ShaderLab source declares.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        HashSet<string> keywords = new HashSet<string>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        // A property of the shader, or one this material holds a value for (its shader may be unknown here).
        public bool HasProperty(string propertyName)
        {
            return values.ContainsKey(propertyName) || (shader != null && shader.properties.Contains(propertyName));
        }

        public void SetColor(string propertyName, Color value) { values[propertyName] = value; }
        public Color GetColor(string propertyName) { return Get(propertyName, new Color(0f, 0f, 0f, 0f)); }
        public void SetFloat(string propertyName, float value) { values[propertyName] = value; }
        public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
        public void SetVector(string propertyName, Vector4 value) { values[propertyName] = value; }
        public void SetTexture(string propertyName, Texture value) { values[propertyName] = value; }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
        public void SetTextureOffset(string propertyName, Vector2 value) { values[propertyName + "_ST.offset"] = value; }
        public void SetTextureScale(string propertyName, Vector2 value) { values[propertyName + "_ST.scale"] = value; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }

        T Get<T>(string propertyName, T fallback)
        {
            object value;
            return values.TryGetValue(propertyName, out value) && value is T ? (T)value : fallback;
        }

        internal override Object CloneObject()
        {
            Material copy = (Material)base.CloneObject();
            copy.values = new Dictionary<string, object>(values);
            copy.keywords = new HashSet<string>(keywords);
            return copy;
        }
    }

    public sealed class Shader : Object
    {
        static Dictionary<string, Shader> shaders;
        internal readonly List<string> properties = new List<string>();

        // A shader by its ShaderLab name, from the engine's built-in ones that src names and the .shader files under Assets; null when none has that name.
        public static Shader Find(string name)
        {
            lock (typeof(Shader))
            {
                if (shaders == null)
                {
                    shaders = new Dictionary<string, Shader>();
                    shaders["Sprites/Default"] = new Shader { name = "Sprites/Default", properties = { "_MainTex", "_Color" } };
                    if (Directory.Exists(Application.dataPath))
                        foreach (string file in Directory.GetFiles(Application.dataPath, "*.shader", SearchOption.AllDirectories))
                        {
                            Shader s = Parse(File.ReadAllText(file));
                            if (s != null) shaders[s.name] = s;
                        }
                }
                Shader found;
                return shaders.TryGetValue(name, out found) ? found : null;
            }
        }

        // Reads the name and the Properties block's names from ShaderLab source: Shader "Name" { Properties { _Color ("Tint", Color) = (1,1,1,1) ... } ... }.
        internal static Shader Parse(string source)
        {
            Match title = Regex.Match(source, "Shader\\s+\"([^\"]+)\"");
            if (!title.Success) return null;
            Shader shader = new Shader { name = title.Groups[1].Value };
            Match block = Regex.Match(source, "Properties\\s*\\{((?:[^{}]|\\{[^{}]*\\})*)\\}");
            if (block.Success)
                foreach (Match p in Regex.Matches(block.Groups[1].Value, "(?m)^\\s*(?:\\[[^\\]]*\\]\\s*)*(\\w+)\\s*\\("))
                    shader.properties.Add(p.Groups[1].Value);
            return shader;
        }
    }
}
