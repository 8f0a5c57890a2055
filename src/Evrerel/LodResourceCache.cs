/*
 * Keeps loaded LOD resources in two static stores, both keyed by name, optional LOD and requested
 * type: a reference-counted store and a dictionary of persistent entries. Lookups check the
 * reference-counted store first and fall back to the persistent dictionary, so an entry in either
 * store counts as present. Reference counts change only through the increment and decrement
 * methods. Persistent entries are added, removed or disposed directly. All state is static and
 * shared by every caller.
 */
using System;
using System.Collections.Generic;

namespace Evrerel
{
    public static class LodResourceCache
    {
        /// <summary>
        /// Lookup key. As a struct with no Equals override, it compares field by field. So the same
        /// name and LOD under two different T are separate entries, and a null LOD is a different
        /// key from LOD 0.
        /// </summary>
        private struct CacheId
        {
            public string _name;
            public int? _lod;
            public Type _type;

            public CacheId(string name, int? lod, Type type)
            {
                _name = name;
                _lod = lod;
                _type = type;
            }

            public string Name
            {
                get { return _name; }
            }

            public int? Lod
            {
                get { return _lod; }
            }

            public Type Type
            {
                get { return _type; }
            }

            public override string ToString()
            {
                return string.Format("[CacheId: Name={0}, Lod={1}, Type={2}]", Name, Lod, Type);
            }
        }

        private static IdentifiedRefCounting<CacheId, object> _refCounting = new IdentifiedRefCounting<CacheId, object>();
        private static Dictionary<CacheId, object> _persistentResources = new Dictionary<CacheId, object>();

        public static bool HasResource<T>(string name, int? lod) where T : class
        {
            if (name == null) { return false; }

            var cacheId = new CacheId(name, lod, typeof(T));

            // A null from the reference-counted store counts as absent, so the persistent
            // dictionary is checked next.
            bool hasResource = _refCounting.GetCachedObj(cacheId) != null;

            if (!hasResource)
            {
                hasResource = _persistentResources.ContainsKey(cacheId);
            }

            return hasResource;
        }

        public static LodResource<T> GetResource<T>(string name, int? lod) where T : class
        {
            if (name == null) { return null; }

            var cacheId = new CacheId(name, lod, typeof(T));

            object obj = _refCounting.GetCachedObj(cacheId);
            if (obj == null)
            {
                _persistentResources.TryGetValue(cacheId, out obj);
            }

            // Returns null when neither store holds the key. The cast also gives null if the
            // stored object is not a LodResource<T>.
            return obj as LodResource<T>;
        }

        public static int IncrementRefCount<T>(LodResource<T> resource) where T : class
        {
            // int.MinValue is returned for a null resource.
            if (resource == null) { return int.MinValue; }

            // The key comes from the resource's own Name and Lod, so a later decrement by name and
            // LOD reaches the same entry.
            var cacheId = new CacheId(resource.Name, resource.Lod, typeof(T));
            return _refCounting.IncrementRefCount(cacheId, resource);
        }

        public static int DecrementRefCount<T>(LodResource<T> resource) where T : class
        {
            if (resource == null) { return int.MinValue; }
            return DecrementRefCount<T>(resource.Name, resource.Lod);
        }

        public static int DecrementRefCount<T>(string name, int? lod) where T : class
        {
            if (name == null) { return int.MinValue; }

            var cacheId = new CacheId(name, lod, typeof(T));
            return _refCounting.DecrementRefCount(cacheId);
        }

        public static bool AddPersistentResource<T>(LodResource<T> resource) where T : class
        {
            if (resource == null) { return false; }

            var cacheId = new CacheId(resource.Name, resource.Lod, typeof(T));
            // A duplicate key leaves the existing entry in place and returns false.
            if (_persistentResources.ContainsKey(cacheId)) { return false; }

            _persistentResources[cacheId] = resource;

            return true;
        }

        public static bool RemovePersistentResource<T>(LodResource<T> resource) where T : class
        {
            if (resource == null) { return false; }
            return RemovePersistentResource<T>(resource.Name, resource.Lod);
        }

        public static bool RemovePersistentResource<T>(string name, int? lod) where T : class
        {
            if (name == null) { return false; }

            var cacheId = new CacheId(name, lod, typeof(T));

            return _persistentResources.Remove(cacheId);
        }

        public static void RemoveAndDisposeUnusedPersistentResources()
        {
            // The values are copied before Clear, so the loop walks a snapshot. Every persistent
            // entry is removed and disposed, whatever its reference count.
            List<object> resources = new List<object>(_persistentResources.Values);
            _persistentResources.Clear();
            foreach (object obj in resources)
            {
                var res = obj as IDisposable;
                res.Dispose();
            }
        }
    }
}
