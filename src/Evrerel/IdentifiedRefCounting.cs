/*
 * Tracks shared objects by id with a reference count. IncrementRefCount stores the object on the
 * first reference and raises the count. DecrementRefCount, by id or by object through the reverse
 * map, lowers the count and removes both map entries at zero. default(Tid) is rejected everywhere,
 * returning null or int.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

using MiniJSON;

namespace Evrerel {
	public class IdentifiedRefCounting<Tid, TObject> where TObject : class {
		readonly Dictionary<Tid, ObjRefCount<TObject>> idToObjRefCount = new Dictionary<Tid, ObjRefCount<TObject>>();
		readonly Dictionary<TObject, Tid> objToTid = new Dictionary<TObject, Tid>();

		public IdentifiedRefCounting() {}

		public TObject GetCachedObj(Tid id) {
			if (EqualityComparer<Tid>.Default.Equals(id, default(Tid))) return null;
			ObjRefCount<TObject> objRefCount;
			this.idToObjRefCount.TryGetValue(id, out objRefCount);
			// A missing id leaves the struct at its default, so Obj is null and the call reports a
			// miss.
			return objRefCount.Obj;
		}

		public int IncrementRefCount(Tid id, TObject obj = null) {
			if (EqualityComparer<Tid>.Default.Equals(id, default(Tid))) return int.MinValue;
			ObjRefCount<TObject> objRefCount;
			this.idToObjRefCount.TryGetValue(id, out objRefCount);
			// An existing entry keeps its stored object and ignores any later obj. For example,
			// Increment(5, a) returns 1, Increment(5) returns 2, Decrement(a) returns 1, and
			// Decrement(5) returns 0 and removes the entry.
			if (objRefCount.Obj == null) {
				// if not cached in this.idToObjRefCount = first increment
				if (obj == null) {
					Debug.LogError("IdentifiedRefCounting.IncrementRefCount: null obj for the first ref increment: " + id);
					return 0;
				}
				objRefCount.Obj = obj;
				this.objToTid[obj] = id;
			}
			++objRefCount.RefCount;
			// The struct is a copy, so it must be written back or the new count is lost.
			this.idToObjRefCount[id] = objRefCount;
			return objRefCount.RefCount;
		}
		public int DecrementRefCount(TObject obj) {
			if (obj == null) { 
				return int.MinValue;
			}
			Tid id;
			// An unknown object leaves id at its default, so the id overload returns int.MinValue.
			this.objToTid.TryGetValue(obj, out id);
			return DecrementRefCount(id);
		}
		public int DecrementRefCount(Tid id) {
			if (EqualityComparer<Tid>.Default.Equals(id, default(Tid))) return int.MinValue;
			ObjRefCount<TObject> objRefCount;
			if (!this.idToObjRefCount.TryGetValue(id, out objRefCount)) {
				// note: should never come here in current implementation
				Debug.LogError("IdentifiedRefCounting.DecrementRefCount: ref count is already 0 for " + id);
				return 0;
			}
			--objRefCount.RefCount;
			if (objRefCount.RefCount == 0) {
				// last ref decrement
                this.idToObjRefCount.Remove(id);
				this.objToTid.Remove(objRefCount.Obj);
			}
			else if (objRefCount.RefCount > 0) { this.idToObjRefCount[id] = objRefCount; }
			return objRefCount.RefCount;
		}

		[StructLayout(LayoutKind.Sequential, Size = 1)]
		private struct ObjRefCount<TObject2> {
			public TObject2 Obj { get;set; }
			public int RefCount { get; set; }
		}
	}
}
