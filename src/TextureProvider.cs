/*
 * Lazily creates a hidden singleton component and builds mipmapped textures from separate
 * Resources images. GetMipMapedTexture loads prefix0, prefix1 and so on until a load fails, then
 * uses the last image as mip level 0 and each earlier image as the next smaller level.
 */
using System.Collections.Generic;

using UnityEngine;

public class TextureProvider : MonoBehaviour
{
    Texture2D dashTexture;

    private static TextureProvider instance;
    public static TextureProvider Instance()
    {
        if (null == instance)
        {
            GameObject o = new GameObject("[Dispatcher]");
            o.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;
            instance = o.AddComponent(typeof(TextureProvider)) as TextureProvider;
        }
        return instance;
    }

    public Texture2D getDashTexture()
    {
        if (null == dashTexture)
        {
            // Built on the first request and cached afterwards.
            dashTexture = GetMipMapedTexture("Textures/Dash/dash_");
        }
        return dashTexture;
    }

    public Texture2D GetMipMapedTexture(string pathPrefix)
    {
        int mipCount = 0;
        List<Texture2D> parts = new List<Texture2D>();
        Texture2D loaded;

        while ((loaded = Resources.Load(pathPrefix + mipCount) as Texture2D) != null)
        {
            parts.Add(loaded);
            ++mipCount;
        }
            
        
        // The base size comes from the last image, so the images must run smallest first with
        // sizes that fit the mip chain. If nothing loads, parts is empty and this indexing throws.
        Texture2D texture = new Texture2D(parts[parts.Count - 1].width, parts[parts.Count - 1].height, TextureFormat.RGBA32, true);
        for (int i = 0; i != mipCount; i++)
        {
            Color[] temp = parts[parts.Count - i - 1].GetPixels(0);

            texture.SetPixels(temp, i);
        }
        texture.filterMode = FilterMode.Trilinear;
        // Passing false keeps the hand-set mip levels rather than regenerating them, and leaves
        // the texture readable.
        texture.Apply(false, false);

        foreach (var part in parts)
            Resources.UnloadAsset(part);
        
        return texture;
    }
}
