/*
 * Keeps a reference count per object in a dictionary. IncrementRefCount adds an object or raises
 * its count, and DecrementRefCount lowers the count and drops the entry when it reaches zero, so
 * only objects with a positive count stay stored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel
{
    public class RefCounting<TObject> where TObject : class
    {
        public RefCounting()
        {
        }

        public int IncrementRefCount(TObject obj)
        {
            if (obj == null)
            {
                return int.MinValue;
            }

            ObjRefCount<TObject> objRefCount;
            // For an object not yet tracked, TryGetValue leaves the default struct, with a null
            // Obj and a RefCount of 0, so the first increment returns 1.
            _objToObjRefCount.TryGetValue(obj, out objRefCount);

            if (objRefCount.Obj == null)
            {
                objRefCount.Obj = obj;
            }

            objRefCount.RefCount++;
            // ObjRefCount is a struct, so the changed copy must be written back or the new count
            // is lost.
            _objToObjRefCount[obj] = objRefCount;
            return objRefCount.RefCount;
        }

        public int DecrementRefCount(TObject obj)
        {
            if (obj == null)
            {
                return int.MinValue;
            }

            ObjRefCount<TObject> objRefCount;

            if (!_objToObjRefCount.TryGetValue(obj, out objRefCount))
            {
                // An untracked object counts as already at zero: nothing changes and 0 is
                // returned.
                Debug.LogError("RefCounting.DecrementRefCount: ref count is already 0 for " + obj);
                return 0;
            }

            objRefCount.RefCount--;

            // Stored counts are at least 1, so after the decrement the count is 0, which removes
            // the entry, or still positive, which writes it back.
            if (objRefCount.RefCount == 0)
            {
                _objToObjRefCount.Remove(obj);
            }
            else if (objRefCount.RefCount > 0)
            {
                _objToObjRefCount[obj] = objRefCount;
            }

            return objRefCount.RefCount;
        }

        private readonly Dictionary<TObject, ObjRefCount<TObject>> _objToObjRefCount = new Dictionary<TObject, ObjRefCount<TObject>>();

        private struct ObjRefCount<TObject2>
        {
            public TObject2 Obj { get; set; }
            public int RefCount { get; set; }
        };
    }
}
