/*
 * Caches textures by path and size on top of one QLoader. GetTexture returns a cached texture at
 * once, or stores the callback and requests the load once per item. OnTextureLoaded, passed to
 * QLoader as the handler, delivers the texture to all stored callbacks. Caching is handled
 * separately: callers enter textures with AddRef, and RemoveRef frees a texture when its count
 * falls to zero. countRef guards loadedTextures, and a lock on loadingTextures guards the pending
 * set.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading;

namespace Evrerel
{
	public class TextureManager 
	{
		/// <summary>
		/// Holds items whose load was requested but not yet delivered; the set also serves as the
		/// lock object.
		/// </summary>
		public HashSet<TextureLoadItem> loadingTextures;
		public class TextureWithInfo
		{
			public Texture t;	
			public int links;		
			
			public TextureWithInfo() 
			{      			           
			}
			
			public void AddRef()
			{
				links++;
			}
			

			public void RemoveRef()
			{
				links--;
			}

			public void SetTexture(Texture texture)
			{
				t = texture;
			}
		}
		
		public Dictionary<TextureLoadItem, TextureWithInfo> loadedTextures;	
	    /// <summary>
	    /// Entries are set to null after delivery rather than removed, and GetTexture treats null
	    /// as having no callbacks.
	    /// </summary>
	    private Dictionary<TextureLoadItem, System.Action<Texture>> textureCallbacks;	

        /// <summary>
        /// Guards loadedTextures in GetTexture, AddRef and RemoveRef.
        /// </summary>
        private readonly Mutex countRef = new Mutex();	
		private QLoader _loader;
		
		private static TextureManager _instance = null;
		
		private TextureManager()
		{
			_loader = new QLoader();
		    loadingTextures = new HashSet<TextureLoadItem>();
			loadedTextures = new Dictionary<TextureLoadItem, TextureWithInfo>();
		    textureCallbacks = new Dictionary<TextureLoadItem, System.Action<Texture>>();
		}

		/// <summary>
		/// A texture arriving for an item that is no longer in loadingTextures, or that no callback
		/// takes, is freed straight away rather than cached.
		/// </summary>
		public void OnTextureLoaded(TextureLoadItem item, Texture2D t)
		{

			lock (loadingTextures) 
			{
                if (loadingTextures.Contains(item))
                {
                    loadingTextures.Remove(item);
                    System.Action<Texture> callback;
                    // The callbacks run while the lock on loadingTextures is held.
                    if (textureCallbacks.TryGetValue(item, out callback) && callback != null)
                    {
                        callback(t);
                        textureCallbacks[item] = null;
                    }
                    else
                    {
                        FreeTextureMemory(t);
                    }
                }
                else
                {
                    FreeTextureMemory(t);
                }
			}
		}

        public void GetTexture(string name, int desiredSize, System.Action<Texture> callback)
        {
			TextureLoadItem item = new TextureLoadItem(name, desiredSize);

            countRef.WaitOne();

            // On a cache hit the callback runs synchronously, while the mutex is held and before
            // GetTexture returns.
            if (loadedTextures.ContainsKey(item) && loadedTextures[item].t != null)
            {
                if (callback != null)
                {
                    callback(loadedTextures[item].t);
                }

                countRef.ReleaseMutex();
                return;
            }

            countRef.ReleaseMutex();


			if (callback != null) 
			{
                // Callbacks for one item combine into a single delegate, so two GetTexture calls
                // for ("a", 512) made before the load finishes both receive the texture from one
                // load, in call order.
                if (!textureCallbacks.ContainsKey(item) || textureCallbacks[item] == null)
                {
                    textureCallbacks[item] = callback.Invoke;
                }
                else 
                {
                    textureCallbacks[item] += callback;
				}
            }

            lock (loadingTextures)
            {
				// Only the first request for an item calls Load; later ones only add their
				// callbacks above.
				if (!loadingTextures.Contains(item))
                {
					loadingTextures.Add(item);
                    _loader.Load(item,OnTextureLoaded);
                }
            }
        }
		public Texture GetTextureSimple (string name, int desiredSize)
		{
			TextureLoadItem item =  new TextureLoadItem(name,desiredSize);
			if(loadedTextures.ContainsKey(item))
			{
				return loadedTextures[item].t;
			}else{
				return null;
			}

		}
        public Texture LoadTextureSynch(string name, int desiredSize, bool mipmap)
        {
            TextureLoadItem item = new TextureLoadItem(name, desiredSize);
            return _loader.LoadTextureSynch(item, mipmap);
        }

        public Texture LoadTextureSynch(string name)
        {
            TextureLoadItem item = new TextureLoadItem(name);
            return _loader.LoadTextureSynch(item, false);
        }

        /// <summary>
        /// The first AddRef stores tex; later calls keep the stored texture and only log a
        /// mismatch. Two AddRef calls followed by two RemoveRef calls take links through 1, 2, 1,
        /// 0, and the last call frees the texture.
        /// </summary>
        public void AddRef(string name, int desiredSize, Texture tex)
        {
            countRef.WaitOne();

            TextureLoadItem item = new TextureLoadItem(name, desiredSize);
            if (!loadedTextures.ContainsKey(item))
            {
                loadedTextures[item] = new TextureWithInfo();
                loadedTextures[item].t = tex;
            }
            else
            {
                if(loadedTextures[item].t == null)
                {
                    Debug.Log("WTF???? NULL " + name + " " + desiredSize + " ");
                }

                if(loadedTextures[item].t != tex)
                    Debug.Log("WTF???? " + name + " " + desiredSize + " already present and not equal");
            }
			loadedTextures[item].AddRef();

            countRef.ReleaseMutex();
        }

        public void RemoveRef(string name, int desiredSize)
        {
            countRef.WaitOne();

            TextureLoadItem item = new TextureLoadItem(name, desiredSize);
            // RemoveRef for an item not in the cache does nothing.
            if (loadedTextures.ContainsKey(item))
            {
                var value = loadedTextures[item];
                value.RemoveRef();
                if (value.links <= 0)
                {
                    Texture t = value.t;
                    loadedTextures.Remove(item);
                    FreeTextureMemory(t);
                }else
                {
					loadedTextures[item] = value;
				}
			}  
			

			countRef.ReleaseMutex(); 
        }

        public void FreeTextureMemory(Texture tex)
        {
            if (tex != null)
            {
                // The native pointer is narrowed to int for QLoader, which frees it in the plugin
                // only off Android; the Unity object is destroyed in every case.
                int textureID = (int)tex.GetNativeTexturePtr();
                _loader.FreeTextureMemory(textureID);
                GameObject.DestroyImmediate(tex);                   
            }
        }

        public bool FileExists(string str)
        {
            return _loader.FileExists(str);
        }

        /// <summary>
        /// Created on first access without locking; construction also builds the QLoader and,
        /// through it, the plugin implementation.
        /// </summary>
        public static TextureManager Instance
		{
			get
			{
				if (_instance == null)
					_instance = new TextureManager();

				return _instance;
			}
		}
	}
}
