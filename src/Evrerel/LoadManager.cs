/*
 * Loads asset bundles asynchronously. LoadAsset checks the file, lazily creates a hidden host
 * object, adds the bundle prefix and queues the request under a lock. On each Update the host
 * starts one coroutine per queued request and empties the queue. Each coroutine downloads with WWW
 * and hands the bundle, or null on error, to the callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Evrerel
{
	public class LoadManager : MonoBehaviour
	{
		private static LoadManager instance;
		private static Queue<PathObject> actions;

		public delegate void CompleteDelegate(AssetBundle assetBundle);

		private static void Instantiate()
		{
			if (null == instance)
			{
				GameObject go = new GameObject("[LoadManager]");
				go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;
				instance = go.AddComponent<LoadManager>();
				actions = new Queue<PathObject>();
			}
		}

		public static void LoadAsset(string path, CompleteDelegate complete)
		{
			// The request is dropped here only when the check returns false; a null result still
			// goes on to be queued. The lambda given to the check passes null to complete.
			var exists = Utils.IsFileExists(path, () => { complete(null); });
			if (exists != null && !exists.Value) return;
			
			Instantiate();

			path = Utils.AddAssetBundlePrefix(path);

			Add(path, complete);
		}

		private static void Add(string path, CompleteDelegate complete)
		{
			lock (actions)
			{
				actions.Enqueue(new PathObject(path, complete));
			}
		}

		/// <summary>
		/// The WWW object is disposed only after the callback returns, so the bundle is read before
		/// disposal.
		/// </summary>
		private IEnumerator Load(string path, CompleteDelegate complete)
		{
			WWW	www = new WWW(path);

			yield return www;

			if (www.error == null)
			{
				AssetBundle bundle = www.assetBundle;
				complete(bundle);
			}
			else
			{
				complete(null);
			}
			www.Dispose();
		}

		private void Update()
		{
			// The queue stays null until the first LoadAsset call creates it, so Update does
			// nothing before then.
			if (actions == null) return;
			lock (actions)
			{
				foreach (PathObject action in actions)
				{
					StartCoroutine(Load(action.path, action.complete));
				}
				actions.Clear();
			}
		}

		private struct PathObject
		{
			public string path;
			public CompleteDelegate complete;

			public PathObject(string path, CompleteDelegate complete)
			{
				this.path = path;
				this.complete = complete;
			}
		}
	}
}
