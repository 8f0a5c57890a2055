// Part of the engine stand-in: reads the Resources files that are prefabs, scriptable objects and text assets.
//
// A .txt or .bytes file is a TextAsset. A .json file is a prefab when its top object has the key
// "prefab", a ScriptableObject when it has the key "scriptableObject", else a TextAsset.
//
// Prefab: an object tree; every key is optional ("name" defaults to the file's name on the root).
//   {"prefab": {"name": "Button", "active": true, "layer": 5,
//               "position": [0, 0, 0], "rotation": [0, 0, 0], "scale": [1, 1, 1],   (local; rotation in Euler degrees)
//               "components": [{"type": "Evrerel.Interface.Button", "enabled": true,
//                               "fields": {"caption": {"ref": "Caption", "component": "Evrerel.Interface.SpriteText"},
//                                          "material": {"asset": "Materials/Button"},
//                                          "color": [1, 1, 1, 1], "size": {"x": 10, "y": 2}, "mode": "Dynamic"}}],
//               "children": [{"name": "Caption", "components": [{"type": "Evrerel.Interface.SpriteText"}]}]}}
// ScriptableObject: {"scriptableObject": {"type": "SpriteFontDefinition", "fields": {"fontSize": 24}}}
//
// Component types are full type names looked up in every loaded assembly (a name without namespace
// is tried in UnityEngine, then matched by simple name). Field values, set on fields of any access
// (or, failing that, on settable properties): numbers, strings, bools; enums by name ("A, B" for
// flags) or number; structs and classes as an array of constructor arguments ([x, y, z] for a
// Vector3, [r, g, b, a] for a Color, [x, y, width, height] for a Rect) or as an object of their
// fields/properties; arrays and lists as JSON arrays; null. A UnityEngine.Object field takes
// {"ref": "Child/Sub"} (path from the prefab's root, "" is the root itself), resolved as the field's
// type asks (the GameObject, its Transform, or its component of the field's type; "component"
// names another type), or {"asset": "resource/path"} loaded with Resources.Load.
// The prefab loads as a template outside the scene: no message runs on it until it is instantiated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    internal static class PrefabLoader
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static Object Load(string file, List<Object> cached)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext != ".json" && ext != ".txt" && ext != ".bytes") return null;
            byte[] data = File.ReadAllBytes(file);
            string name = Path.GetFileNameWithoutExtension(file);
            if (ext == ".json")
            {
                JsonDocument doc = null;
                try { doc = JsonDocument.Parse(data, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }); }
                catch (JsonException) { }
                JsonElement body;
                if (doc != null && doc.RootElement.ValueKind == JsonValueKind.Object)
                {
                    if (doc.RootElement.TryGetProperty("prefab", out body)) return LoadPrefab(body, name, cached);
                    if (doc.RootElement.TryGetProperty("scriptableObject", out body)) return LoadScriptableObject(body, name, cached);
                }
            }
            TextAsset text = new TextAsset(data);
            text.name = name;
            return text;
        }

        static Object LoadScriptableObject(JsonElement body, string name, List<Object> cached)
        {
            Type type = ResolveType(body.GetProperty("type").GetString());
            ScriptableObject asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = name;
            cached.Add(asset);
            JsonElement fields;
            if (body.TryGetProperty("fields", out fields)) SetFields(asset, fields, null);
            return asset;
        }

        static GameObject LoadPrefab(JsonElement body, string name, List<Object> cached)
        {
            List<KeyValuePair<Component, JsonElement>> pending = new List<KeyValuePair<Component, JsonElement>>();
            GameObject root = Build(body, name, pending);
            cached.Add(root);
            foreach (KeyValuePair<Component, JsonElement> p in pending) SetFields(p.Key, p.Value, root);
            return root;
        }

        static GameObject Build(JsonElement e, string defaultName, List<KeyValuePair<Component, JsonElement>> pending)
        {
            JsonElement v;
            GameObject go = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : defaultName, false);
            if (e.TryGetProperty("active", out v) && !v.GetBoolean()) go.SetActive(false);
            if (e.TryGetProperty("layer", out v)) go.layer = v.GetInt32();
            if (e.TryGetProperty("position", out v)) go.transform.localPosition = (Vector3)Convert(v, typeof(Vector3), null);
            if (e.TryGetProperty("rotation", out v)) go.transform.localRotation = Quaternion.Euler((Vector3)Convert(v, typeof(Vector3), null));
            if (e.TryGetProperty("scale", out v)) go.transform.localScale = (Vector3)Convert(v, typeof(Vector3), null);
            if (e.TryGetProperty("components", out v))
                foreach (JsonElement ce in v.EnumerateArray())
                {
                    string typeName = ce.GetProperty("type").GetString();
                    Type type = ResolveType(typeName);
                    if (type == null)
                    {
                        Debug.LogError("Prefab " + defaultName + ": unknown component type " + typeName);
                        continue;
                    }
                    Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                    JsonElement x;
                    if (ce.TryGetProperty("enabled", out x) && c is Behaviour) ((Behaviour)c).enabled = x.GetBoolean();
                    if (ce.TryGetProperty("fields", out x)) pending.Add(new KeyValuePair<Component, JsonElement>(c, x));
                }
            if (e.TryGetProperty("children", out v))
                foreach (JsonElement child in v.EnumerateArray())
                    Build(child, "GameObject", pending).transform.SetParent(go.transform, false);
            return go;
        }

        static Type ResolveType(string name)
        {
            Type found;
            lock (types)
                if (types.TryGetValue(name, out found)) return found;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in assemblies)
                if ((found = a.GetType(name) ?? a.GetType("UnityEngine." + name)) != null) break;
            if (found == null)
                foreach (Assembly a in assemblies)
                {
                    Type[] all;
                    try { all = a.GetTypes(); }
                    catch (ReflectionTypeLoadException ex) { all = ex.Types; }
                    foreach (Type t in all)
                        if (t != null && t.Name == name && (found == null || typeof(Object).IsAssignableFrom(t))) found = t;
                }
            lock (types)
                types[name] = found;
            return found;
        }

        static void SetFields(object target, JsonElement fields, GameObject root)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                bool set = false;
                for (Type t = target.GetType(); t != null && !set; t = t.BaseType)
                {
                    FieldInfo f = t.GetField(p.Name, flags);
                    if (f != null && !f.IsStatic)
                    {
                        f.SetValue(target, Convert(p.Value, f.FieldType, root));
                        set = true;
                    }
                    PropertyInfo pi = set ? null : t.GetProperty(p.Name, flags);
                    if (pi != null && pi.CanWrite)
                    {
                        pi.SetValue(target, Convert(p.Value, pi.PropertyType, root));
                        set = true;
                    }
                }
                if (!set) Debug.LogError("Prefab: " + target.GetType().Name + " has no field " + p.Name);
            }
        }

        static object Convert(JsonElement v, Type type, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type) || (type.IsInterface && v.ValueKind == JsonValueKind.Object && (v.TryGetProperty("ref", out _) || v.TryGetProperty("asset", out _))))
                return Reference(v, type, root);
            if (type.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
            if (type == typeof(string)) return v.GetString();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type == typeof(char)) return v.GetString()[0];
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(v.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element != null)
            {
                List<object> items = new List<object>();
                foreach (JsonElement item in v.EnumerateArray()) items.Add(Convert(item, element, root));
                IList list = type.IsArray ? (IList)Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                    if (type.IsArray) list[i] = items[i]; else list.Add(items[i]);
                return list;
            }
            if (v.ValueKind == JsonValueKind.Array)
            {
                int n = v.GetArrayLength();
                foreach (ConstructorInfo ctor in type.GetConstructors())
                {
                    ParameterInfo[] ps = ctor.GetParameters();
                    if (ps.Length != n || Array.Exists(ps, p => !p.ParameterType.IsPrimitive)) continue;
                    object[] args = new object[n];
                    for (int i = 0; i < n; i++) args[i] = Convert(v[i], ps[i].ParameterType, root);
                    return ctor.Invoke(args);
                }
                throw new FormatException("Prefab: no constructor of " + type.Name + " takes " + n + " numbers");
            }
            object value = type.IsValueType || type.GetConstructor(Type.EmptyTypes) == null ? RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type);
            SetFields(value, v, root);
            return value;
        }

        static object Reference(JsonElement v, Type type, GameObject root)
        {
            JsonElement x;
            if (v.TryGetProperty("asset", out x))
                return Resources.Load(x.GetString(), type.IsInterface ? typeof(Object) : type);
            Transform t = root == null ? null : root.transform.Find(v.GetProperty("ref").GetString());
            if (t == null) return null;
            if (v.TryGetProperty("component", out x)) return t.gameObject.GetComponent(ResolveType(x.GetString()));
            if (type == typeof(GameObject)) return t.gameObject;
            if (type == typeof(Object)) return t.gameObject;
            return t.gameObject.GetComponent(type);
        }
    }
}
