/*
 * Holds an asset with its name and optional LOD. Disposing, explicitly or through the finalizer,
 * clears the asset reference only once, and derived classes can extend Dispose(bool).
 */
using System;
using UnityEngine;

namespace Evrerel {
	public abstract class LodResource<T>: IDisposable where T: class  {
		public T Asset { get; private set; }
		
		public string Name { get; private set; }
		
		public int? Lod { get; private set; }

		private bool isDisposed = false;

		public LodResource (T asset, string name, int? lod) {
			Asset = asset;
			Name = name;
			Lod = lod;
		}

		~LodResource() {
			Dispose(false);
		}
		
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			if(isDisposed == true) {
				return;
			}

			Asset = default(T);

			isDisposed = true;
		}
	}
}
