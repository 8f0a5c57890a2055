/*
 * Forwards every loader operation to a Java plugin object through Unity's AndroidJavaObject calls,
 * naming each Java method by string. The constructor first creates a GameObject that carries a
 * TextureManagerDispatcher and keeps it across scene loads, then gets the plugin from its static
 * instance method. Callback registration gives the plugin only that object's name and a method
 * name, and the names QLoader passes must match methods on the dispatcher.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Evrerel.Android
{
	public class QLoaderImpl:IQLoaderImpl
	{
        public GameObject go;
        private AndroidJavaObject ETCTexturePlugin;
		private string gameObjectName = "QLoaderGameObject";

        public QLoaderImpl(){
            // go has no initializer, so it is null here on every construction, and each
            // QLoaderImpl creates its own dispatcher object.
            if(go==null)
            {
                go = new GameObject();
                go.name = gameObjectName;
                go.AddComponent<TextureManagerDispatcher>();
                GameObject.DontDestroyOnLoad(go);
            }
			// The class handle is disposed at the end of the block; only the object returned by
			// instance is kept.
			using(var pluginClass = new AndroidJavaClass("com.vitotechnology.solarwalk.TextureLoaderPlugin")){
                ETCTexturePlugin = pluginClass.CallStatic<AndroidJavaObject>("instance");
            }

        }

        public bool FileExists (string textureName)
        {
            return ETCTexturePlugin.Call<bool>("FileExists",textureName);
        }

        public bool LoadTextureData (TextureLoadItem item)
        {
            return ETCTexturePlugin.Call<bool>("LoadTextureData", item.filePath, item.desiredSize, false);
        }

        public bool LoadTextureDataSynch (TextureLoadItem item, out int width, out int height, out int format)
        {            
            // These zeros are what the caller receives when the plugin reports failure.
            width = 0;   
            height = 0;
            format = 0;       
            bool result =  ETCTexturePlugin.Call<bool>("LoadTextureData", item.filePath,item.desiredSize,true);
            if(result){
                width = ETCTexturePlugin.Call<int>("GetPictureSize",true);
                // Only one size is read and it is used for both sides, so a reported 1024 gives a
                // 1024 by 1024 texture.
                height = width;
                format = ETCTexturePlugin.Call<int>("GetFormat",true);
            }
            return result;
        }
		
        public bool LoadTexture (UnityEngine.Texture2D texture, bool mipmap, bool sync)
        {
			
            // The plugin receives the native id of a texture Unity has already created, not the
            // texture object.
            return ETCTexturePlugin.Call<bool>("LoadTexture",texture.GetNativeTextureID(), mipmap, sync);
        }

        public bool FreeTexture (int textureID)
        {  
            return ETCTexturePlugin.Call<bool>("Free", textureID);
        }

        public bool Reset ()
        {
            return ETCTexturePlugin.Call<bool>("Reset");
        }

        public void RegisterOnDataLoadedCallback (System.Runtime.InteropServices.GCHandle handle, string functionName)
        {
            // The handle is not passed on; the plugin gets the dispatcher object's name instead.
            ETCTexturePlugin.Call("SetDataLoadedCallback",gameObjectName,functionName);
        }

        public void RegisterOnTextureLoadedCallback (System.Runtime.InteropServices.GCHandle handle,string delegateFunction)
        {   
            ETCTexturePlugin.Call("SetTextureLoadedCallback", gameObjectName,delegateFunction);
        }
    }
}
