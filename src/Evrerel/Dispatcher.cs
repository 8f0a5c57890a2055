/*
 * Hands work from any thread to the Unity main thread: Add enqueues actions under a lock, and
 * Update, running on a hidden persistent GameObject, drains the queue each frame. The queue is
 * copied and cleared under the lock and then run outside it, so an action that calls Add does not
 * deadlock, and its new item runs on the next frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Evrerel
{
	public class Dispatcher : MonoBehaviour
	{
		
		private static Dispatcher instance;
		
		private static Queue<Action> actions = new Queue<Action>();
		
		void Update()
		{
			if (actions == null) return;
			
			Action[] actionsToExecute = null;
			
			lock (actions)
			{
				if (actions.Count > 0)
				{
					actionsToExecute = actions.ToArray();
					actions.Clear();
				}
			}
			
			if (actionsToExecute != null) {
				foreach (Action action in actionsToExecute)
				{
					action();
				}
			}
		}
		
		/// <summary>
		/// Must be called on the main thread; queued actions run once it has been.
		/// </summary>
		public static void EnsureDispatcher()
		{
			//MonoBehaviour lives only in the main thread
			
			if (null == instance)
			{
				GameObject gameObject = new GameObject("[Dispatcher]");
				DontDestroyOnLoad(gameObject);
				gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;
				
				instance = gameObject.AddComponent<Dispatcher>();
			}
		}
		
		public static void Add(Action action)
		{
			lock (actions)
			{
				actions.Enqueue(action);
			}
		}
		
		/// <summary>
		/// The coroutine starts through instance only when the action runs, so EnsureDispatcher
		/// must have been called by then.
		/// </summary>
		public static void Add(IEnumerator routine)
		{
			lock (actions)
			{
				actions.Enqueue(
					() => {
						instance.StartCoroutine(routine);
					}
				);
			}
		}

	}
}
