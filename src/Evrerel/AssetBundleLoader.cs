/*
 * Loads named assets out of asset bundles asynchronously and shares each loaded bundle and asset
 * through reference counts. Requests are keyed by bundle path plus asset name. The first request
 * for a key starts loading the bundle, later requests for the same key only queue their callbacks,
 * and all queued callbacks are served together once the asset arrives or fails. Each served
 * callback adds one reference, and UnloadAsset releases one, unloading the owning bundle when an
 * asset's count reaches zero. Bundle loading repeats this pattern one level down, keyed by path.
 */
using System.Collections;
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;


namespace Evrerel
{
	public static class AssetBundleLoader
	{
		/// <summary>
		/// Holds the callbacks waiting on each key. A key is present only while a load for it is
		/// outstanding, so HasCompletions doubles as an in-flight check.
		/// </summary>
		private class CompletionMap
		{
			private Dictionary<string, List<Action<UnityEngine.Object>>> pathToCompletionList = new Dictionary<string, List<Action<UnityEngine.Object>>> ();

			public bool HasCompletions(string path)
			{
				if (path == null)
				{
					return false;
				}
				List<Action<UnityEngine.Object>> completionList = null;
				pathToCompletionList.TryGetValue (path, out completionList);

				return completionList != null;
			}

			public void AddCompletion(string path, Action<UnityEngine.Object> completion)
			{
				if (path == null || completion == null)
				{
					return;
				}
				List<Action<UnityEngine.Object>> completionList = null;
				pathToCompletionList.TryGetValue (path, out completionList);
				if (completionList == null)
				{
					completionList = new List<Action<UnityEngine.Object>> ();
					pathToCompletionList[path] = completionList;
				}
				completionList.Add (completion);
			}

			public ICollection<Action<UnityEngine.Object>> GetAndClearCompletions(string path)
			{
				if (path == null)
				{
					return null;
				}
				List<Action<UnityEngine.Object>> completionList = null;
				pathToCompletionList.TryGetValue (path, out completionList);

				if (completionList == null)
				{
					return null;
				}

				// Removing the key means a request arriving after this point finds no pending
				// entry, so it starts its own cache lookup or load.
				pathToCompletionList.Remove (path);
				return completionList;
			}
		}

		static IdentifiedRefCounting<string, UnityEngine.Object> _assetRefCounting = new IdentifiedRefCounting<string, UnityEngine.Object>();
		static AssetBundleLoader.CompletionMap _completionMap = new AssetBundleLoader.CompletionMap ();

		/// <summary>
		/// Remembers which bundle each asset came from, so UnloadAsset can release that bundle.
		/// </summary>
		static Dictionary<UnityEngine.Object, AssetBundle> _assetToBundle = new Dictionary<UnityEngine.Object, AssetBundle> ();

		public static void LoadAsset<T>(string path, string name, Action<T> complete) where T:UnityEngine.Object
		{
			string assetId = CombineAssetId (path, name);

			// Checked before the new callback is added, so only the first request for a key starts
			// the bundle load and later requests wait on it.
			bool hasCompletions = _completionMap.HasCompletions (assetId);
			_completionMap.AddCompletion (assetId, (assetArg) => {
				if (complete != null)
				{
					// A throwing callback is logged rather than propagated, so the remaining
					// callbacks in CallCompletions still run.
					try {
						complete(assetArg as T);
					}
					catch (Exception e) {
						AssetBundleLoader.LogError("AssetBundleLoader.LoadAssetCoroutine: " + path + " Exception: " + e.Message + "\nStackTrace: " + e.StackTrace);
					}
				}
			});

			T asset = _assetRefCounting.GetCachedObj (assetId) as T;
			if (asset != null)
			{
				// A cache hit still goes through CallCompletions, so it gains a reference just
				// like a fresh load.
				Dispatcher.Add(delegate () {
					CallCompletions(assetId, asset, null);
				});
				return;
			}

			if (!hasCompletions)
			{
				BundleLoader.LoadBundle (path, (bundle) => {
					if (bundle == null)
					{
						Dispatcher.Add(delegate() {
							CallCompletions(assetId, null, null);
						});
						return;
					}

					Dispatcher.Add(AssetBundleLoader.LoadAssetCoroutine<T>(bundle, name, (assetArg)=> {
						if (assetArg == null)
						{
							// When the asset is missing, the bundle reference its load acquired is
							// given back, and the callbacks then receive null.
							BundleLoader.UnloadBundle(bundle);
						}
						CallCompletions(assetId, assetArg, bundle);
					}));
				});
			}
		}

		public static void UnloadAsset<T>(T asset) where T:UnityEngine.Object
		{
			if (asset == null)
			{
				return;
			}

			int newRefCount = _assetRefCounting.DecrementRefCount (asset);
			if (newRefCount == 0)
			{
				BundleLoader.UnloadBundle (_assetToBundle[asset]);
				_assetToBundle.Remove (asset);
			}
		}

        /// <summary>
        /// Runs each waiting callback once, and every callback handed a non-null asset adds one
        /// reference. So three callers queued on one load need three UnloadAsset calls before the
        /// bundle is released.
        /// </summary>
        static void CallCompletions(string assetId, UnityEngine.Object asset, AssetBundle bundle)
		{
			ICollection<Action<UnityEngine.Object>> completions;
			completions = _completionMap.GetAndClearCompletions (assetId);
			if (completions == null)
			{
				return;
			}
			foreach (var completion in completions)
			{
				if (asset != null)
				{
					_assetRefCounting.IncrementRefCount(assetId, asset);
					if (bundle != null)
					{
						_assetToBundle[asset] = bundle;
					}
				}
				completion(asset);
			}
		}

		static IEnumerator LoadAssetCoroutine<T>(AssetBundle bundle, string name, Action<T> complete) where T:UnityEngine.Object
		{
			if (complete == null || bundle == null || name == null)
			{
				yield break;
			}
			AssetBundleRequest request = bundle.LoadAssetAsync(name);
			yield return request;
			T asset = request.asset as T;
			complete (asset);
		}

		static string CombineAssetId(string bundle, string asset)
		{
			// For example, path "ui/icons" and name "star" give the key "ui/icons:star".
			return string.Format ("{0}:{1}", bundle, asset);
		}

		/// <summary>
		/// When false, both log helpers append to unity_log.txt in the folder above
		/// Application.dataPath instead of writing to the Unity console.
		/// </summary>
		static bool unityLog = true;
		static void Log(string message)
		{
			if (unityLog) {
                UnityEngine.Debug.Log (message);
			} else {
				string logPath = Path.Combine(Path.Combine(Application.dataPath, ".."), "unity_log.txt");
				File.AppendAllText (logPath, message + "\n");
			}
		}

		static void LogError(string message)
		{
			if (unityLog) {
	            UnityEngine.Debug.LogError (message);
			} else {
				string logPath = Path.Combine(Path.Combine(Application.dataPath, ".."), "unity_log.txt");
				File.AppendAllText (logPath, message + "\n");
			}
		}
		
		static class BundleLoader
		{
			private class CompletionMap
			{
				private Dictionary<string, List<Action<AssetBundle>>> pathToCompletionList = new Dictionary<string, List<Action<AssetBundle>>> ();
				
				public bool HasCompletions(string path)
				{
					if (path == null)
					{
						return false;
					}

					List<Action<AssetBundle>> completionList = null;
					pathToCompletionList.TryGetValue (path, out completionList);

					return completionList != null;
				}
				
				public void AddCompletion(string path, Action<AssetBundle> completion)
				{
					if (path == null || completion == null)
					{
						return;
					}
					List<Action<AssetBundle>> completionList = null;
					pathToCompletionList.TryGetValue (path, out completionList);
					if (completionList == null)
					{
						completionList = new List<Action<AssetBundle>> ();
						pathToCompletionList[path] = completionList;
					}
					completionList.Add (completion);
				}
				
				public ICollection<Action<AssetBundle>> GetAndClearCompletions(string path)
				{
					if (path == null)
					{
						return null;
					}
					List<Action<AssetBundle>> completionList = null;
					pathToCompletionList.TryGetValue (path, out completionList);
					
					if (completionList == null)
					{
						return null;
					}
					
					pathToCompletionList.Remove (path);
					return completionList;
				}
			}

			/// <summary>
			/// Counts how many bundle callbacks were handed each bundle. The bundle and the objects
			/// loaded from it are unloaded only when this count returns to zero.
			/// </summary>
			static IdentifiedRefCounting<string, AssetBundle> _bundleRefCounting = new IdentifiedRefCounting<string, AssetBundle>();
			static AssetBundleLoader.BundleLoader.CompletionMap completionMap = new AssetBundleLoader.BundleLoader.CompletionMap ();
			
			public static void LoadBundle(string path, Action<AssetBundle> complete)
			{
				bool? fileExists = Utils.IsFileExists(path, ()=>complete(null));
				// Only a definite false stops here; a null or true result goes on to load.
				if (fileExists.HasValue && !fileExists.Value)
				{
					return;
				}

				// The prefixed path is the key used by the coroutine's completion map and cache,
				// and it is the address given to the download.
				path = Utils.AddAssetBundlePrefix(path);

				Dispatcher.Add (LoadBundleCoroutine (path, complete));
			}

			public static void UnloadBundle(AssetBundle bundle)
			{
				if (bundle == null)
				{
					return;
				}
				int newRefCount = _bundleRefCounting.DecrementRefCount (bundle);
				if (newRefCount == 0)
				{
					bundle.Unload (true);
				}
			}
			
			static IEnumerator LoadBundleCoroutine(string path, Action<AssetBundle> complete)
			{
				// As with assets, only a coroutine that finds no cached bundle and no pending
				// callbacks issues the download. Any other coroutine just queues its callback and
				// ends.
				bool hasCompletions = completionMap.HasCompletions (path);
				completionMap.AddCompletion (path, (bundleArg) => {
					if (complete != null)
					{
						complete(bundleArg);
					}
				});

				AssetBundle bundle = _bundleRefCounting.GetCachedObj(path);
				bool bundleLoadAttempt = false;
				if (bundle == null && !hasCompletions)
				{
					bundleLoadAttempt = true;
					WWW www = new WWW(path);
					yield return www;
					if (www.error == null)
					{
						bundle = www.assetBundle;
					}
					else
					{
						AssetBundleLoader.LogError("BundleLoader.LoadBundleCoroutine: " + path + " ERROR: " + www.error);
					}
					www.Dispose();
				}

				// A failed download still delivers null to every waiting callback, because
				// bundleLoadAttempt is true even when bundle is null.
				if (bundle != null || bundleLoadAttempt)
				{
					ICollection<Action<AssetBundle>> completions = completionMap.GetAndClearCompletions(path);
					foreach (var completion in completions)
					{
						if (bundle != null)
						{
							_bundleRefCounting.IncrementRefCount(path, bundle);
						}
						completion(bundle);
					}
				}
			}
		}
	}
}
