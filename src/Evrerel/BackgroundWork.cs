/*
 * Runs queued actions on one thread-pool worker at a time, using two queues that swap roles: new
 * work is added to the preparing queue while the worker drains the processing queue. EnqueueWork
 * is the only place where the swap happens and a worker starts. When a worker finishes, it posts
 * EnqueueWork(null) through Dispatcher so the next batch starts from the main thread. Canceled
 * works stay in the queue and are skipped when dequeued.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Evrerel {
	public class BackgroundWork : ICancelable
	{
		public Action Action { get; private set; }
		public bool IsCanceled { get; private set; }

		public BackgroundWork(Action action)
		{
			Action = action;
		}

		public void Cancel()
		{
			IsCanceled = true;
		}
	}
	
	public class BackgroundWorkQueue
	{
		private static BackgroundWorkQueue mainQueue = new BackgroundWorkQueue ();
		public static BackgroundWorkQueue MainQueue
		{
			get { return mainQueue; }
		}


		private Queue<BackgroundWork> _works1 = new Queue<BackgroundWork>();
		private Queue<BackgroundWork> _works2 = new Queue<BackgroundWork>();
		private Queue<BackgroundWork> _preparingWorks;
		private Queue<BackgroundWork> _processingWorks;
	
		private volatile bool _threadIsActive = false;
		private volatile bool _works1Processing = false;
		
		private volatile bool _clearProcessingWorks = false;
	
		public BackgroundWorkQueue()
		{
			SetQueueRoles();
		}
		
		public BackgroundWork EnqueueWork(Action action)
		{
			BackgroundWork bwork = null;
			if (action != null)
			{
				bwork = new BackgroundWork(action);
				_preparingWorks.Enqueue(bwork);
			}

			// Roles swap only when no worker runs and its queue is empty, so a queue is never
			// replaced mid-drain; e.g. processing works2 is empty and works1 holds 3 items, so
			// after the flip works1 is processed and new items go to works2.
			if (!_threadIsActive)
			{
				if (_processingWorks.Count == 0)
				{
					_works1Processing = !_works1Processing;
					SetQueueRoles();
				}

				if (_processingWorks.Count > 0)
				{
					_threadIsActive = true;
					_clearProcessingWorks = false;
					ThreadPool.QueueUserWorkItem(ThreadCallback);
				}
			}
			return bwork;
		}
		
		public void Clear()
		{
			_preparingWorks.Clear();
			// The preparing queue can be emptied at once, but the processing queue belongs to the
			// worker, so it is only flagged here and cleared after the worker's current action.
			_clearProcessingWorks = true;
		}
	
	
		public bool IsProcessing()
		{
			return _threadIsActive || _preparingWorks.Count > 0;
		}
	
		private void ThreadCallback(object obj)
		{
			while (_processingWorks.Count > 0)
			{
				BackgroundWork work = _processingWorks.Dequeue();
				if (work.IsCanceled) continue;
				
				try
				{
					work.Action();
				}
				catch (Exception ex)
				{
					// A failing action is logged and the loop goes on, so one exception does not
					// end the batch.
					Debug.LogError("BackgroundWorkQueue: Exception in work: " + ex.Message + " IN " + ex.StackTrace);
				}

				if (_clearProcessingWorks)
				{
					_processingWorks.Clear();
				}
			}
			_threadIsActive = false;


			// This runs only if a Dispatcher exists; it restarts the cycle so work enqueued during
			// this batch gets picked up.
			Dispatcher.Add(()=>{EnqueueWork(null);});
		}
	
		private void SetQueueRoles()
		{
			if (_works1Processing)
			{
				_processingWorks = _works1;
				_preparingWorks = _works2;
			}
			else
			{
				_processingWorks = _works2;
				_preparingWorks = _works1;
			}
		}
	}
}
