/*
 * Stub implementation that reports every file as present and every call as successful. It fires
 * QLoader's static callbacks at once instead of from native code.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Evrerel.NullImpl
{
	public class QLoaderImpl:IQLoaderImpl
	{

        public QLoaderImpl(){

        }

        public bool FileExists (string textureName)
        {
            return true;
        }

        public bool LoadTextureData (TextureLoadItem item)
        {
            // The data callback runs inside this call, so QLoader finishes the texture step and
            // moves its queue on before LoadTextureData returns.
            QLoader.OnDataLoadedStatic(0,0,0);
            return true;
        }

        public bool LoadTextureDataSynch (TextureLoadItem item, out int width, out int height, out int format)
        {
            // Code 1 maps to Alpha8 in PluginFormatConverter.
            width = 1;
            height = 1;
            format = 1;
            return true;
        }

        public bool LoadTexture (UnityEngine.Texture2D texture, bool mipmap, bool sync)
        {
            // sync is passed through unchanged, so QLoader ignores synchronous completions here
            // too.
            QLoader.OnTextureLoadedStatic(sync);
            return true;
        }

        public bool FreeTexture (int textureID)
        {
            return true;
        }

        public bool Reset ()
        {
            return true;
        }

        public void RegisterOnDataLoadedCallback (GCHandle handle, string functionName)
        {
        }

        public void RegisterOnTextureLoadedCallback (GCHandle handle, string delegateFunction)
        {
        }
    }
}
