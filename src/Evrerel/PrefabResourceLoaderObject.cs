/*
 * Loads a prefab for the current LOD and keeps one instance of it as a child, reset to the
 * parent's local origin. LoadTargetLOD cancels any pending work, then uses a cached prefab or
 * enqueues a load through the main loader. LoadCompletion replaces the old instance, raises
 * LoadingComplete and may cache the LOD 0 prefab. UnloadResources destroys the instance and sets
 * cancelLoading while a load is in flight, so that load's completion is ignored.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace Evrerel
{
	public sealed class PrefabResourceLoaderObject : BaseResourceLoaderObject
	{
		public ResourceSourceType sourceType;
		public string sourcePath;

		/// <summary>
		/// Only LOD 0 is ever stored here, and only when CacheZeroLodIsEnabled; ClearLodCache
		/// empties it.
		/// </summary>
		private readonly Dictionary<int, LodResource<GameObject>> _lodCache = new Dictionary<int, LodResource<GameObject>>();
		
		private LodResource<GameObject> lodObject;
		private bool cancelLoading = false;

		public GameObject lodGameObject;
		
		private ICancelable _loadWork;
		protected override void LoadTargetLOD()
		{
			if (_loadWork != null)
			{
				_loadWork.Cancel();
				_loadWork = null;
				// A cancel asked by UnloadResources was for that load only.
				cancelLoading = false;
			}
			
			var targetLOD = Lod;
			
			if (targetLOD != null && _lodCache.ContainsKey(targetLOD.Value))
			{
				// cached resource
				var res = _lodCache[targetLOD.Value];
				LoadCompletion(res);
			}
			else
			{
				var work = LodResourceLoader.MainLoader.EnqueueLoadGameObjectAsync(sourcePath, targetLOD, LoadCompletion, sourceType, null);
				// A synchronous completion is handled at once and not stored, so there is nothing
				// left to cancel later.
				if (work.IsCompleted)
					LoadCompletion(work.LoadedResource);
				else
					_loadWork = work;
			}
		}

		private void LoadCompletion(LodResource<GameObject> prefab)
		{
			// The implicit bool check on this fails once the component has been destroyed, so a
			// late callback does not instantiate onto a dead object.
			if (this && prefab != null && cancelLoading == false)
			{
				lodObject = prefab;

				if (lodGameObject != null)
				{
					Destroy(lodGameObject);
				}

				lodGameObject = Instantiate(lodObject.Asset);
				lodGameObject.transform.SetParent(transform);
				lodGameObject.transform.localPosition = Vector3.zero;
				lodGameObject.transform.localRotation = Quaternion.identity;
				lodGameObject.transform.localScale = Vector3.one;

				if (LoadingComplete != null)
				{
					LoadingComplete(targetLOD);
				}

				if (CacheZeroLodIsEnabled)
				{
					if (prefab.Lod == 0 && prefab.Lod != null)
					{
						_lodCache[0] = prefab;
					}
				}
			}
			else
			{
				targetLOD = -1;
			}

			// The flag is cleared after being honoured once, so only the completion that was in
			// flight is discarded.
			if (cancelLoading)
			{
				cancelLoading = false;
			}

			// Reset on every path, whether the prefab was applied or dropped.
			IsLoading = false;
		}

		public override void UnloadResources()
		{
			// While a load is in flight, its completion is dropped as well.
			if (IsLoading)
			{
				cancelLoading = true;
			}
			Destroy(lodGameObject);
		
			lodGameObject = null;
			lodObject = null;

			base.UnloadResources();
		}
		
		public override bool IsReady
		{
			// Ready only when both the prefab reference and its live instance are present;
			// UnloadResources clears both.
			get { return lodObject != null && lodGameObject != null; }
		}

		
		protected override void ClearLodCache()
		{
			base.ClearLodCache();
			
			_lodCache.Clear();
		}
	}

}
