/*
 * Adds convenience overloads to LodResourceLoader. The WithParams methods leave name and LOD null
 * and pass only a source type and a params object. The makePersistent overloads all route through
 * LoadAndMakePersistent. When persistence is requested, it swaps the caller's callback for a
 * wrapper that registers the loaded resource with LodResourceCache as persistent and then calls
 * the original callback.
 */
using System;
using UnityEngine;

namespace Evrerel
{
	public static class LodResourceLoaderExtensions
	{
		#region Enqueue with optionals
		public static LodResourceLoadWork<LodResource<Mesh>> EnqueueLoadMeshAsyncWithParams(this LodResourceLoader loader, ResourceSourceType? sourceType, LodMeshLoadParams otherParams, Action<LodResource<Mesh>> callback)
		{
			// Name and LOD are passed as null, so the request is described only by sourceType and
			// otherParams.
			return loader.EnqueueLoadMeshAsync(null, null, callback, sourceType, otherParams);
		}
		
		public static LodResourceLoadWork<LodResource<Texture>> EnqueueLoadTextureAsyncWithParams(this LodResourceLoader loader, ResourceSourceType? sourceType, LodTextureLoadParams otherParams, Action<LodResource<Texture>> callback)
		{
			return loader.EnqueueLoadTextureAsync(null, null, callback, sourceType, otherParams);
		}

		public static LodResourceLoadWork<LodMeshAndMaterial> EnqueueLoadMeshAndMaterialAsyncWithParams(this LodResourceLoader loader, string shaderName,
			ResourceSourceType? sourceType, LodMeshLoadParams otherMeshParams, LodMaterialLoadParams otherMaterialParams,
			Action<LodMeshAndMaterial> callback)
		{
			// The single sourceType fills both source-type arguments, so the mesh and the material
			// come from the same kind of source.
			return loader.EnqueueLoadMeshAndMaterialAsync(shaderName, null, null, null, callback,
				sourceType, sourceType,
				otherMeshParams, otherMaterialParams);
		}
		#endregion
		
		#region Make Persistent

		/// <summary>
		/// loadFunction receives the callback to hand to the loader and returns the work it
		/// started. With makePersistent false, the caller's callback is passed through unchanged,
		/// even when it is null. With makePersistent true, the wrapper pins the resource first and
		/// calls the caller's callback only if it is non-null.
		/// </summary>
		private static LodResourceLoadWork<LodResource<T>> LoadAndMakePersistent<T>(Func<Action<LodResource<T>>, LodResourceLoadWork<LodResource<T>>> loadFunction, Action<LodResource<T>> callback, bool makePersistent) where T : class
		{
			var work = loadFunction(makePersistent ? (resource =>
			{
				LodResourceCache.AddPersistentResource(resource);
				if (callback != null)
					callback(resource);
			}) : callback);

			// A load that finishes synchronously does not call back, so it is pinned here.
			if (makePersistent && work.IsCompleted)
				LodResourceCache.AddPersistentResource(work.LoadedResource);

			return work;
		}

		/// <summary>
		/// Each overload below captures its arguments in a lambda that forwards the callback c
		/// chosen by LoadAndMakePersistent to the matching loader method. Apart from the
		/// persistence wrapping, the arguments pass through as given, including a null lod.
		/// </summary>
		public static LodResourceLoadWork<LodResource<Mesh>> LoadMeshAsync(this LodResourceLoader loader, string name, int? lod,
			Action<LodResource<Mesh>> callback,
			ResourceSourceType? sourceType, LodMeshLoadParams otherParams,
			bool makePersistent)
		{
			return LoadAndMakePersistent<Mesh>(c => loader.LoadMeshAsync(name, lod, c, sourceType, otherParams),
				callback, makePersistent);
		}

		public static LodResourceLoadWork<LodResource<Texture>> LoadTextureAsync(this LodResourceLoader loader, string name, int? lod,
			Action<LodResource<Texture>> callback,
			ResourceSourceType? sourceType, LodTextureLoadParams otherParams,
			bool makePersistent)
		{
			return LoadAndMakePersistent<Texture>(c => loader.LoadTextureAsync(name, lod, c, sourceType, otherParams),
				callback, makePersistent);
		}

		/// <summary>
		/// Identifies the material by shader name. The overload below passes an existing Material
		/// instance instead.
		/// </summary>
		public static LodResourceLoadWork<LodResource<Material>> LoadMaterialAsync(this LodResourceLoader loader, string shaderName, string name, int? lod,
			Action<LodResource<Material>> callback,
			ResourceSourceType? sourceType, LodMaterialLoadParams otherParams,
			bool makePersistent)
		{
			return LoadAndMakePersistent<Material>(c => loader.LoadMaterialAsync(shaderName, name, lod, c, sourceType, otherParams),
				callback, makePersistent);
		}

		/// <summary>
		/// Same forwarding as the shaderName overload, with materialToFill given to the loader in
		/// its place.
		/// </summary>
		public static LodResourceLoadWork<LodResource<Material>> LoadMaterialAsync(this LodResourceLoader loader, Material materialToFill, string name, int? lod,
			Action<LodResource<Material>> callback,
			ResourceSourceType? sourceType, LodMaterialLoadParams otherParams,
			bool makePersistent)
		{
			return LoadAndMakePersistent<Material>(c => loader.LoadMaterialAsync(materialToFill, name, lod, c, sourceType, otherParams),
				callback, makePersistent);
		}

		public static LodResourceLoadWork<LodResource<GameObject>> LoadGameObjectAsync(this LodResourceLoader loader, string name, int? lod,
			Action<LodResource<GameObject>> callback,
			ResourceSourceType? sourceType, LodGameObjectLoadParams otherParams,
			bool makePersistent)
		{
			return LoadAndMakePersistent<GameObject>(c => loader.LoadGameObjectAsync(name, lod, c, sourceType, otherParams),
				callback, makePersistent);
		}

		/// <summary>
		/// The Enqueue variants wrap the loader's Enqueue methods in the same way. As with the Load
		/// variants, a work that reports IsCompleted on return is pinned directly by
		/// LoadAndMakePersistent.
		/// </summary>
		public static LodResourceLoadWork<LodResource<Mesh>> EnqueueLoadMeshAsync(this LodResourceLoader loader, string name, int? lod,
			Action<LodResource<Mesh>> callback,
			ResourceSourceType? sourceType, LodMeshLoadParams otherParams,
			bool makePersistent)
		{
			return LoadAndMakePersistent<Mesh>(c => loader.EnqueueLoadMeshAsync(name, lod, c, sourceType, otherParams),
				callback, makePersistent);
		}

		public static LodResourceLoadWork<LodResource<Texture>> EnqueueLoadTextureAsync(this LodResourceLoader loader, string name, int? lod,
			Action<LodResource<Texture>> callback,
			ResourceSourceType? sourceType, LodTextureLoadParams otherParams,
			bool makePersistent)
		{
			return LoadAndMakePersistent<Texture>(c => loader.EnqueueLoadTextureAsync(name, lod, c, sourceType, otherParams),
				callback, makePersistent);
		}

		public static LodResourceLoadWork<LodResource<Material>> EnqueueLoadMaterialAsync(this LodResourceLoader loader, string shaderName, string name, int? lod,
			Action<LodResource<Material>> callback,
			ResourceSourceType? sourceType, LodMaterialLoadParams otherParams,
			bool makePersistent)
		{
			return LoadAndMakePersistent<Material>(c => loader.EnqueueLoadMaterialAsync(shaderName, name, lod, c, sourceType, otherParams),
				callback, makePersistent);
		}

		public static LodResourceLoadWork<LodResource<Material>> EnqueueLoadMaterialAsync(this LodResourceLoader loader, Material materialToFill, string name, int? lod,
			Action<LodResource<Material>> callback,
			ResourceSourceType? sourceType, LodMaterialLoadParams otherParams,
			bool makePersistent)
		{
			return LoadAndMakePersistent<Material>(c => loader.EnqueueLoadMaterialAsync(materialToFill, name, lod, c, sourceType, otherParams),
				callback, makePersistent);
		}

		public static LodResourceLoadWork<LodResource<GameObject>> EnqueueLoadGameObjectAsync(this LodResourceLoader loader, string name, int? lod,
			Action<LodResource<GameObject>> callback,
			ResourceSourceType? sourceType, LodGameObjectLoadParams otherParams,
			bool makePersistent)
		{
			return LoadAndMakePersistent<GameObject>(c => loader.EnqueueLoadGameObjectAsync(name, lod, c, sourceType, otherParams),
				callback, makePersistent);
		}
		#endregion
	}
}
