/*
 * Loads assets from Resources, either synchronously or in a coroutine. It asks refCounting for a
 * cached object first and goes to Resources only when that returns null. Each successful load
 * raises the count for the name. Unload lowers it and releases the asset only at zero, so every
 * Load needs one matching Unload.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evrerel
{
	// обертка над методами загрузки и выгрузки ресурсов из папки Resources в юнити с подсчетом ссылок.
	public static class UnityResourcesLoader
	{
		private static IdentifiedRefCounting<string, Object> refCounting = new IdentifiedRefCounting<string, Object>();

		public static Object Load(string name)
		{
		    Object unityObject = refCounting.GetCachedObj(name);
		    if (unityObject == null)
		    {
		        unityObject = Resources.Load(name);
		    }
		    // A failed load is logged and returned as null without changing any count.
		    if (unityObject != null)
		    {
		        refCounting.IncrementRefCount(name, unityObject);
		    }
		    else
		    {
		        Debug.LogError("UnityResourcesLoader.Load: Unity resource is not loaded for " + name);
		    }

		    return unityObject;
		}

        public static void LoadAsync(string name, Action<Object> complete)
        {
			// The coroutine is handed to Dispatcher; complete receives null when loading fails.
			Dispatcher.Add(LoadCoroutine(name, complete));
        }

		private static IEnumerator LoadCoroutine(string name, Action<Object> complete)
		{
		    Object unityObject = refCounting.GetCachedObj(name);
			if (unityObject == null) {
				ResourceRequest request = Resources.LoadAsync(name);
				yield return request;
				unityObject = request.asset;
			}
			if (unityObject != null) {
                refCounting.IncrementRefCount(name, unityObject);
			} else {
				Debug.LogError("UnityResourcesLoader.LoadCoroutine: Unity resource is not loaded for " + name);
			}

            if (complete != null) {
                complete(unityObject);
            }
		}

        public static void Unload(Object unityObject)
        {
            int refCount = refCounting.DecrementRefCount(unityObject);
            if (refCount == 0)
            {
                // Resources.UnloadAsset only takes non-GameObject assets, so prefabs are left for
                // Unity to release.
                if (!(unityObject is GameObject))
                {
                    Resources.UnloadAsset(unityObject);
                }
            }
        }
	}
}
