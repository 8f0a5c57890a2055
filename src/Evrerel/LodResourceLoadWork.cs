/*
 * Handle for one asynchronous load. Through the explicitly implemented internal interface, the
 * loader stores the result, registers cancelable sub-loads and marks completion. Callers read
 * LoadedResource and IsCompleted, or call Cancel, which passes the cancellation on to the
 * registered dependencies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel
{
	public class LodResourceLoadWork<T> : ICancelable, LodResourceLoader.ILoadWorkInternal where T:class
	{
		public LodResourceLoadWork(){}

		private List<ICancelable> _cancelables;

        void LodResourceLoader.ILoadWorkInternal.SetLoadedResource(object lodResource)
        {
            // The cast leaves LoadedResource null if the object is not a T.
            LoadedResource = lodResource as T;
        }

        void LodResourceLoader.ILoadWorkInternal.MarkCompleted()
		{
			IsCompleted = true;
			// Dependencies are dropped on completion, so a later Cancel only sets IsCanceled.
			_cancelables = null;
		}

		void LodResourceLoader.ILoadWorkInternal.AddDependency(ICancelable cancelable)
		{
            if (_cancelables == null) { _cancelables = new List<ICancelable>(); }

			_cancelables.Add(cancelable);
		}

        public T LoadedResource { get; private set; }

        public bool IsCompleted {get; private set; }

        public bool IsCanceled {
			get;
			private set;
		}

        public void Cancel()
        {
            // Repeated calls do nothing after the first.
            if (IsCanceled) { return; }

            IsCanceled = true;

            if (_cancelables != null)
            {
                foreach (var cancelable in _cancelables)
                {
                    cancelable.Cancel();
                }
                _cancelables = null;
            }
        }
	}
}
