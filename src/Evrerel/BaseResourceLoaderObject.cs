/*
 * A MonoBehaviour base that decides when a level of detail must be loaded, while derived classes
 * do the actual loading. LoadResources asks NeededLOD for the wanted level (0 when no callback is
 * set) and calls LoadTargetLOD only when that level differs from targetLOD. When isAutoLoad is
 * set, Update runs this check every frame. UnloadResources resets the target, so the next check
 * loads again.
 */
using System;
using UnityEngine;

namespace Evrerel {
	public class BaseResourceLoaderObject: MonoBehaviour {
		public bool isAutoLoad;
		/// <summary>
		/// -1 is the unloaded state: after UnloadResources, any needed level other than -1 counts
		/// as a change and triggers a load.
		/// </summary>
		protected int targetLOD = -1; //for unload
		
		public Action<int> LoadingComplete;
		
		public Func<int> NeededLOD;
		
		[SerializeField]
		private bool _cacheZeroLodIsEnabled;
		
		public bool IsLoading { get; protected set; }
		
		protected void Start () {
			IsLoading = false; 
		}
		
		protected void Update() {
			if(isAutoLoad == true) {
				LoadResources();
			}
		}
		
		public void LoadResources() {
			var neededLod = 0;
			if(NeededLOD != null) {
				neededLod = NeededLOD();
			}
			
			if(neededLod != targetLOD) {
				IsLoading = true;
				targetLOD = neededLod;	
				LoadTargetLOD();
			}
		}
		
		/// <summary>
		/// Null when there is no NeededLOD callback, so derived classes can tell "no LOD requested"
		/// apart from level 0.
		/// </summary>
		protected int? Lod {
			get {
				if(NeededLOD == null) {
					return null;
				}
				
				return targetLOD;	
			}
		}
		
		protected virtual void LoadTargetLOD() {
		}
		
		public virtual void UnloadResources() {
			targetLOD = -1;
		}

		public virtual bool IsReady {
			get {
				return true;
			}
		}
		
		public bool CacheZeroLodIsEnabled {
			get {
				return _cacheZeroLodIsEnabled;
			}
			
			// Turning the cache off clears it at once; turning it on only sets the flag.
			set {
				_cacheZeroLodIsEnabled = value;
				if(!_cacheZeroLodIsEnabled)	{
					ClearLodCache();
				}
			}
		}
		
		protected virtual void ClearLodCache() {
		}
	}
}
