/*
 * Runs asynchronous texture loads one at a time: Load queues an item with its handler, and only
 * the item in _currentLoadItem is being loaded by the platform implementation. Native code answers
 * through static entry points that route to the last constructed Instance. The data callback
 * creates a Texture2D of the reported size and format and asks the implementation to fill it. The
 * texture callback then calls the item's handler, drops the item and starts the next queued one.
 * LoadTextureSynch bypasses the queue, and TextureLoadItem is the key type, equal by path and
 * size.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;

namespace Evrerel
{
	public class QLoader
	{	
        #region QLoader static members
        /// <summary>
        /// Set by each constructor; the static callbacks use whichever instance was built last.
        /// </summary>
        public static QLoader Instance;
        private static GCHandle pinned;
        #endregion QLoader static members

        #region QLoader delegates
        public delegate void OnDataLoadedDelegate(int width, int height, int format);
		public delegate void OnTextureLoadedDelegate(TextureLoadItem item, Texture2D t);
        #endregion QLoader delegates

        #region QLoader static callbacks
        /// <summary>
        /// The attribute marks this static method as a target that native code may call back; it
        /// forwards to Instance.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnDataLoadedDelegate))]
		public static void OnDataLoadedStatic(int width, int height, int format)
		{
            Instance.OnDataLoadedPrivate(width, height, format);
		}

		public static void OnTextureLoadedStatic(bool sync) 
		{
            Instance.OnTextureLoadedPrivate(sync);
		}
		#endregion QLoader static callbacks
		
		#region QLoader callbacks
		public OnTextureLoadedDelegate OnTextureLoaded;

		private void OnTextureLoadedPrivate(bool sync) 
		{
            // LoadTextureSynch passes true and has already returned its texture to its caller, so
            // synchronous completions change no queue state.
            if (!sync)
            {
				// The handler runs before the item is removed, so a handler that calls Load for
				// the same item sees it as still pending. An item unloaded meanwhile has no handler.
				OnTextureLoadedDelegate handler;
				if (_requests.TryGetValue(_currentLoadItem, out handler))
				{
					handler(_currentLoadItem, _texture);
				}
                _queue.Remove(_currentLoadItem);
                _requests.Remove(_currentLoadItem);

                _currentLoadItem = null;

                // Each finished load starts the next one, which keeps exactly one load in flight
                // while items remain.
                if (_queue.Count > 0)
                {
                    StartLoadingFirstItem();
                }
            }
		}

		private void OnDataLoadedPrivate(int width, int height, int format)
		{
            if (_currentLoadItem == null)
            {
                Debug.Log("GREAT PROBLEM!!! How can it be?");
            }

			// An item unloaded while its data was being read no longer has a request, which sends
			// it to the reset branch.
			if ((_currentLoadItem != null) && _requests.ContainsKey(_currentLoadItem))
			{
                // Every asynchronously loaded texture gets mip maps and trilinear filtering,
                // whatever the item asks for.
                bool mipmap = true;
                _texture = new Texture2D (width, height, PluginFormatConverter.unityFormat(format), mipmap);
				_texture.filterMode = FilterMode.Trilinear;
		
				_impl.LoadTexture (_texture, mipmap, false);

                // On iPhone the completion step runs here, right after LoadTexture; on other
                // platforms it is left to the registered texture callback.
                if(UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                {
				    OnTextureLoadedPrivate(false);
                }
			}
			else
			{
				// No texture is made for this data, so no texture callback follows; the plugin is
				// reset and the queue is restarted here instead.
				_impl.Reset ();
                _currentLoadItem = null;

                if (_queue.Count > 0)
                {
                    StartLoadingFirstItem();
                }
			}
		}
		#endregion QLoader callbacks

		#region QLoader members

		private IQLoaderImpl _impl;

		/// <summary>
		/// Load, Unload and completion each add or remove an item in _requests and _queue together,
		/// so both hold the same items, with _queue keeping request order.
		/// </summary>
		private Dictionary<TextureLoadItem, OnTextureLoadedDelegate> _requests = new Dictionary<TextureLoadItem, OnTextureLoadedDelegate>();
        private List<TextureLoadItem> _queue = new List<TextureLoadItem>();
		/// <summary>
		/// Cleared after completion or reset; it may still name an item that was already unloaded.
		/// </summary>
		private TextureLoadItem _currentLoadItem = null;

		private Texture2D _texture = null;
		#endregion QLoader members

		#region QLoader
		public QLoader()
		{				
            // The Android implementation is used on every platform; only the callback names
            // registered below vary.
            _impl = new Android.QLoaderImpl();
			
			Instance = this;

            // The handle keeps this object for native callbacks (an object holding references
            // cannot be pinned). It is never freed, so this object is never collected.
            pinned = GCHandle.Alloc(this, GCHandleType.Normal); 
            // Registered names differ by platform: iPhone gets static method names, Android gets
            // the dispatcher's method names, and other platforms get a Class:Method string.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _impl.RegisterOnDataLoadedCallback(pinned, "OnDataLoadedStatic");
            }
            else if (Application.platform != RuntimePlatform.Android)
            {
                _impl.RegisterOnDataLoadedCallback(pinned, "Evrerel.QLoader:OnDataLoadedPrivate");
            }
            else
            {
                _impl.RegisterOnDataLoadedCallback (pinned, "ReadTextureDataCallback");
            }


            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                _impl.RegisterOnTextureLoadedCallback(pinned, "Evrerel.QLoader:OnTextureLoadedStatic");
            }
            else if (Application.platform != RuntimePlatform.Android)
            {
                _impl.RegisterOnTextureLoadedCallback(pinned, "Evrerel.QLoader:OnTextureLoadedPrivate");
            }
            else
            {
                _impl.RegisterOnTextureLoadedCallback(pinned, "LoadedTextureCallback");
            }
		}
        #endregion QLoader

		#region QLoader interface
		public bool Load(TextureLoadItem item, OnTextureLoadedDelegate handler)
		{	
			// A repeat request for an equal item keeps the first handler and returns true without
			// queueing again.
			if (_requests.ContainsKey (item)) 
			{
				return true;
			}
            _queue.Add (item);
			_requests.Add(item, handler);
            // Starts a load only when none is in flight (an unloaded item may still be), because a
            // load in flight will pick up the next item when it finishes.
            if (_currentLoadItem == null)
            {
                StartLoadingFirstItem();
            }

			return true;
		}

		/// <summary>
		/// Removing the current item does not cancel it. Its data callback will then see no request
		/// and reset, or its texture callback calls no handler.
		/// </summary>
		public void Unload(TextureLoadItem item)
		{
			_queue.Remove(item);
			_requests.Remove(item);
		}

		public bool FreeTextureMemory(int textureID)
		{

			// On Android the plugin's Free is not called, and true is returned.
			if (Application.platform != RuntimePlatform.Android) 
			{
				return _impl.FreeTexture(textureID);
			}		
			return true;
		}
        #endregion QLoader interface

        #region internal functions
        /// <summary>
        /// _queue must not be empty here; every caller checks Count first or has just added an
        /// item.
        /// </summary>
        private void StartLoadingFirstItem()
        {
            _currentLoadItem = _queue[0];            
            _impl.LoadTextureData(_currentLoadItem);
        }
        #endregion internal functions

        public bool FileExists (string str)
        {
            return _impl.FileExists(str);
        }

        /// <summary>
        /// The reported width, height and format size the texture. LoadTexture then runs with sync
        /// true, so the texture callback ignores it.
        /// </summary>
        public Texture LoadTextureSynch(TextureLoadItem item, bool mipmap)
        {
            int width;
            int height;
            int format;
            _impl.LoadTextureDataSynch(item, out width, out height, out format);
            Texture2D result = new Texture2D(width, height, PluginFormatConverter.unityFormat(format), mipmap);
            result.filterMode = FilterMode.Trilinear;
            result.GetNativeTexturePtr();
            _impl.LoadTexture(result, mipmap, true);
            return result;
        }
    }
	
    /// <summary>
    /// Equality uses filePath and desiredSize, so separately built items find the same dictionary
    /// and set entries; new TextureLoadItem(p) equals new TextureLoadItem(p, 4096).
    /// </summary>
    public class TextureLoadItem : System.IEquatable<TextureLoadItem>
    {
		public string filePath;
        public int desiredSize;

        private TextureLoadItem()
        {
			
        }

        public TextureLoadItem(string filePath)
        {
			this.filePath = filePath;
            this.desiredSize = 4096;            
        }

        public TextureLoadItem(string filePath, int desiredSize)
        {
			this.filePath = filePath;
			this.desiredSize = desiredSize;
        }

        public override bool Equals(object obj)
        {
            if (obj is TextureLoadItem)
                return Equals(obj as TextureLoadItem);

            return false;
        }

        /// <summary>
        /// With the default unchecked overflow this is 961 + 31 * pathHash + desiredSize; a path
        /// hash of 0 and a size of 4096 give 5057.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 1;
            int prime = 31;
            hash = prime * hash + this.filePath.GetHashCode();
            hash = prime * hash + this.desiredSize;
            return hash;
        }

        public bool Equals(TextureLoadItem other)
        {
            if (other == null)
                return false;

            if (object.ReferenceEquals(this, other)) {return true;}

            // A null filePath throws here and in GetHashCode.
            if(!filePath.Equals(other.filePath)) {return false;}
            if(desiredSize!= other.desiredSize) { return false; }
            return true;
        }

        public override string ToString()
        {
            return filePath + " " + desiredSize.ToString();
        }
    }    
}
