/*
 * Platform contract for native texture loading. It checks that a file exists and loads texture
 * data, either asynchronously or synchronously, in which case the size and format come back as out
 * values. It frees textures by id and resets. Completion reaches managed code through callbacks
 * registered with a pinned handle and a function name.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Evrerel
{
    /// <summary>
    /// Interface for the platform specific implementation
    /// </summary>
    interface IQLoaderImpl
    {
        bool FileExists(string str);
        bool LoadTextureData(TextureLoadItem item);
        bool LoadTextureDataSynch(TextureLoadItem item, out int width, out int height, out int format);
        bool LoadTexture(Texture2D texture, bool mipmap, bool sync);
        bool FreeTexture(int textureID);
        bool Reset();
        void RegisterOnDataLoadedCallback(GCHandle handle, string delegateFunction);
        void RegisterOnTextureLoadedCallback(GCHandle handle, string delegateFunction);
    }
}
