// Stand-in for UnityEngine.Resources: loads <Assets>/Resources/<path>.* (formats in PrefabLoader.cs).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        // Loaders that other areas of the stand-in add for their own formats (e.g. .png as Texture2D):
        // (resource path, file, requested type) -> the asset, or null when the file is not theirs.
        internal static readonly List<Func<string, string, Type, Object>> Loaders = new List<Func<string, string, Type, Object>>();

        static readonly Dictionary<string, List<Object>> cache = new Dictionary<string, List<Object>>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        internal static Object Load(string path, Type systemTypeInstance)
        {
            foreach (string file in Candidates(path))
            {
                Object asset = LoadFile(path, file, systemTypeInstance);
                if (asset != null) return asset;
            }
            return null;
        }

        // The load happens at once; the request is already done, as when Unity's asset is read immediately.
        public static ResourceRequest LoadAsync(string path)
        {
            return LoadAsync(path, typeof(Object));
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            request.loaded = Load(path, type);
            request.Complete();
            return request;
        }

        /// <summary>
        /// Unity rejects GameObjects and components here with an error, because it unloads only
        /// individual assets. This stub accepts any object and only drops it from the path cache,
        /// so a later Load reads the file again.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (List<Object> assets in cache.Values) assets.RemoveAll(a => ReferenceEquals(a, assetToUnload));
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is released here, unlike Unity, which unloads assets that nothing
            // references. The operation is only marked complete.
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        internal static void ClearCache()
        {
            cache.Clear();
        }

        static IEnumerable<string> Candidates(string path)
        {
            string full = Path.Combine(Application.dataPath, "Resources", path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return new string[0];
            List<string> files = new List<string>();
            foreach (string file in Directory.GetFiles(dir))
                if (!file.EndsWith(".meta", StringComparison.Ordinal) && string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
                    files.Add(file);
            files.Sort(StringComparer.Ordinal);
            return files;
        }

        static Object LoadFile(string path, string file, Type type)
        {
            List<Object> assets;
            if (!cache.TryGetValue(file, out assets)) cache[file] = assets = new List<Object>();
            foreach (Object cached in assets)
                if (type.IsInstanceOfType(cached)) return cached;
            Object asset = null;
            foreach (Func<string, string, Type, Object> loader in Loaders.ToArray())
                if ((asset = loader(path, file, type)) != null) break;
            if (asset == null) asset = PrefabLoader.Load(file, assets);
            if (asset == null) return null;
            if (!assets.Contains(asset)) assets.Add(asset);
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }
}
