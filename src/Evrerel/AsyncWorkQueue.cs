/*
 * Runs callback-style work items one at a time. Each action receives a done callback, and the next
 * item starts only after done is invoked and its dispatcher-scheduled step runs. Items canceled
 * before they are dequeued are skipped, and MainQueue is one shared instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


namespace Evrerel
{
	public class AsyncWork : ICancelable
	{
		public AsyncWork(Action<Action> action)
		{
			Action = action;
		}
		
		public Action<Action> Action
		{
			get;
			private set;
		}
		public bool IsCanceled
		{
			get;
			private set;
		}

		public void Cancel()
		{
			IsCanceled = true;
		}
	}

	public class AsyncWorkQueue
	{
		private Queue<AsyncWork> _works = new Queue<AsyncWork>();
		private bool _isProcessing = false;
		
		/// <summary>
		/// Changes on each pass of ProcessNextWork, and a done callback frees the queue only while
		/// the id it captured is still current. A second call of the same done is therefore
		/// ignored, because the first call's ProcessNextWork has already moved the id on. The id
		/// wraps to zero at one billion.
		/// </summary>
		private int _workId = 0;
		
		public AsyncWorkQueue()
		{
		}

		static AsyncWorkQueue mainQueue = new AsyncWorkQueue();
		public static AsyncWorkQueue MainQueue
		{
			get 
			{
				return mainQueue;
			}
		}

		public AsyncWork EnqueueWork(Action<Action> action)
		{
			AsyncWork asyncWork = null;
			if (action != null)
			{
				asyncWork = new AsyncWork(action);
				_works.Enqueue(asyncWork);
			}
			
			// Called even for a null action, in which case it only nudges the queue to resume.
			ProcessNextWork();

			return asyncWork;
		}

		public void Clear()
		{
			_works.Clear();
		}
		
		public bool IsProcessing()
		{
			return _isProcessing;
		}
		
		void ProcessNextWork()
		{
			if (_isProcessing)
			{
				return;
			}
			bool success = false;
			while (!success)
			{
				_workId = (_workId + 1) % 1000000000;
				AsyncWork asyncWork = null;
				while (asyncWork == null && _works.Count > 0)
				{
					asyncWork = _works.Dequeue();
					if (asyncWork.IsCanceled)
					{
						asyncWork = null;
					}
				}
				if (asyncWork == null)
				{
					success = true;
				}
				else
				{
					int localWorkId = _workId;
					// Set before the action runs, so work that the action enqueues waits for it;
					// an action that throws leaves the queue free to try the next item.
					_isProcessing = true;
					try
					{
						asyncWork.Action(()=>{
							Dispatcher.Add(()=>{
								if (localWorkId == _workId)
								{
									_isProcessing = false;
									ProcessNextWork();
								}
							});
						});
						success = true;
					}
					catch (Exception e)
					{
						_isProcessing = false;
						UnityEngine.Debug.Log("AsyncWorkQueue.ProcessNextWork: action crash: " + e.Message + "\n" + e.StackTrace);
					}
				}
			}
		}
	}
}
