/*
 * Loads textures and asset-bundle textures over WWW from a hidden MonoBehaviour. The static entry
 * points queue requests under a lock on actions, and Update on the next frame drains the queue,
 * starting one coroutine per request. Each coroutine calls its completion delegate with the
 * result, or with nulls on failure. A request with a null name is a plain texture load; any other
 * is a bundle asset load.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

namespace Evrerel
{
    public class TextureLoader : MonoBehaviour
    {
        private static TextureLoader instance;

        public delegate void CompleteDelegate(Texture2D texture);
        public delegate void CompleteBundleDelegate(Texture2D texture, AssetBundle bundle);
        struct PathObject
        {
            public PathObject(string path, CompleteDelegate complete)
            {
                this.path = path;
                this.complete = complete;
                this.name = null;
                this.completeBundle = null;
            }

            public PathObject(string path, string name, CompleteBundleDelegate complete)
            {
                this.path = path;
                this.complete = null;
                this.completeBundle = complete;
                this.name = name;
            }

            public string path;
            public string name;
            public CompleteDelegate complete;
            public CompleteBundleDelegate completeBundle;
        };
        /// <summary>
        /// Shared by callers and Update and always used under a lock on itself; it is created
        /// together with the instance.
        /// </summary>
        static Queue<PathObject> actions;

        /// <summary>
        /// Must run before Add, since actions is null until the first call here.
        /// </summary>
        private static void Instantiate()
        {
            if (null == instance)
            {
                if (null == instance)
                {
                    GameObject go = new GameObject("[TextureLoader]");
                    // Keeps the object out of the hierarchy and the inspector and makes it
                    // non-editable.
                    go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;
                    instance = go.AddComponent<TextureLoader>();
                    actions = new Queue<PathObject>();
                }
            }
        }

        public static void LoadTexture(string path, CompleteDelegate complete)
        {
            // Utils.IsFileExists returns a nullable: only a definite false ends the request, and
            // null lets it proceed.
            bool? exist = Utils.IsFileExists(path, () => { complete(null); });
            if (exist != null && !exist.Value)
                return;

            Instantiate();
            path = Utils.AddAssetBundlePrefix(path);
            Add(path, complete);
        }

        /// <summary>
        /// No existence check and no prefix are applied; the path goes to WWW as given.
        /// </summary>
        public static void LoadTextureDirect(string path, CompleteDelegate complete)
        {
            Instantiate();         
            Add(path, complete);
        }

        public static void LoadTextureFromBundle(string path, string name, CompleteBundleDelegate complete)
        {
            bool? exist = Utils.IsFileExists(path, () => { complete(null, null); });
            if (exist != null && !exist.Value)
                return;

            Instantiate();
            path = Utils.AddAssetBundlePrefix(path);
            Add(path, name, complete);
        }

        static void Add(string path, CompleteDelegate complete)
        {
            lock (actions)
            {
                actions.Enqueue(new PathObject(path, complete));
            }
        }

        static void Add(string path, string name, CompleteBundleDelegate complete)
        {
            lock (actions)
            {
                actions.Enqueue(new PathObject(path, name, complete));
            }
        }

        IEnumerator Load(string path, CompleteDelegate complete)
        {            
            var www = new WWW(path);         
            yield return www;
            // complete runs exactly once per request, with the texture or with null on error.
            if (www.error == null)
            {            
                complete(www.texture);
            }
            else
            {
                complete(null);
            }
        }

		IEnumerator LoadFromBundle(string path, string name, CompleteBundleDelegate complete)
        {
            var www = new WWW(path);
            yield return www;
            if (www.error == null) {

                AssetBundle bundle = www.assetBundle;
                // A download that yields no bundle reports null for both values.
                if (bundle == null) {                    
                    complete(null, null);
                    yield break;
                }
                
                AssetBundleRequest request = bundle.LoadAssetAsync(name); 
                yield return request; 
				// An asset that is not a Texture2D gives a null texture, but the bundle is still
				// handed to the caller and is not unloaded here.
				complete(request.asset as Texture2D, bundle); 
            } else {
                complete(null, null);
            }
        }

        void Update()
        {
            // Before the first request there is no queue to drain.
            if (actions == null) 
                return;
            
            lock (actions)
            {
                foreach (var pair in actions)
                {
                    if (pair.name == null)
                    {
                        StartCoroutine(Load(pair.path, pair.complete));
                    }
                    else
                    {
                        StartCoroutine(LoadFromBundle(pair.path, pair.name, pair.completeBundle));
                    }
                }
                // Starting and clearing under one lock means a request added from another thread
                // is either started now or kept for the next frame.
                actions.Clear();
            }
        }
    }
}
