/*
 * Gives each subclass T a single component. Instance creates a hidden GameObject carrying T on
 * first use and keeps it across scene loads. Awake registers whichever component woke last and
 * destroys the GameObject of an earlier one. OnDestroy clears both the reference and the flag, so
 * a later access creates a new instance.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	private static T instance;
	public static T Instance
	{
		get
		{
			if (instance == null && _instanceExist) 
                throw (new System.Exception ("Singleton<T>.Instance (" + typeof(T) + "): previous instance was already destoyed!"));
            
			if (instance == null)
			{
				instance = new GameObject(typeof(T).Name + " (singleton)").AddComponent<T>();
				if (instance == null) throw (new System.Exception("Singleton<T>.Instance: can't create singleton!"));
				instance.hideFlags = HideFlags.HideAndDontSave;
				DontDestroyOnLoad(instance.gameObject);
			}

			return instance;
		}
	}

	private static bool _instanceExist = false;
	public static bool InstanceExist
	{
		get { return _instanceExist; }
	}

	public virtual void OnDestroy()
	{
		instance = null;
		_instanceExist = false;
	}

	///<summary>Ensure that we will keep only one instance.</summary>
	protected void Awake () {
		if (instance != null)
		{
			DestroyImmediate(instance.gameObject);
		}

		var _this = this as T;
		// Fails when the component's type is not T, for example a subclass that passes another
		// type as T.
		if (_this == null) throw (new System.Exception ("Singleton<T>: wrong T!"));

        instance = _this;
		_instanceExist = true;
	}
}
