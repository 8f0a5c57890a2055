// Stand-in for Unity's asset bundles: a bundle file is a zip of assets in the formats of Assets/Resources (see Render/RenderAssets.cs), loaded by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        readonly string folder = Path.Combine(Path.GetTempPath(), "stub-bundles", Guid.NewGuid().ToString("N"));

        // Null when the data is not a bundle (not a zip), as Unity gives null for data it cannot read.
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                AssetBundle bundle = new AssetBundle();
                using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (entry.FullName.EndsWith("/", StringComparison.Ordinal)) continue;
                        MemoryStream data = new MemoryStream();
                        using (Stream s = entry.Open()) s.CopyTo(data);
                        bundle.entries[entry.FullName] = data.ToArray();
                    }
                return bundle;
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        // An asset is named by its path in the bundle, with or without extension, or by its file name without extension.
        string Find(string assetName)
        {
            foreach (string path in entries.Keys)
                if (string.Equals(path, assetName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.ChangeExtension(path, null), assetName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(path), assetName, StringComparison.OrdinalIgnoreCase))
                    return path;
            return null;
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset(name, typeof(Object));
        }

        public Object LoadAsset(string name, Type type)
        {
            string path = Find(name);
            if (path == null) return null;
            Object asset;
            if (!loaded.TryGetValue(path, out asset) || !asset)
            {
                string file = Path.Combine(folder, path);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, entries[path]);
                loaded[path] = asset = RenderAssets.LoadFile(file, type);
            }
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        // The load happens at once; the request is already done.
        public AssetBundleRequest LoadAssetAsync(string name)
        {
            return LoadAssetAsync(name, typeof(Object));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            request.loaded = LoadAsset(name, type);
            request.Complete();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object asset in loaded.Values)
                    if (asset) DestroyImmediate(asset);
            loaded.Clear();
            entries.Clear();
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset { get { return loaded; } }
    }

    public partial class WWW
    {
        AssetBundle bundle;

        // The downloaded bundle, read once.
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && isDone && error == null) bundle = AssetBundle.LoadFromMemory(bytes);
                return bundle;
            }
        }
    }
}
