/*
 * Forwards a string to Unity's Debug.Log.
 */
using UnityEngine;

namespace Evrerel {
	public sealed class NativeLog  {

        public static void Log(string str)
        {
            Debug.Log(str);
        }

	}
}
