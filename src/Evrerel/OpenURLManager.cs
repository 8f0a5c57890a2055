using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Evrerel {
    public class OpenURLManager : MonoBehaviour {

		#region Static
		private static OpenURLManager instance;

        static void __RegisterOpenURLCallback(string gameObjectName, string methodName)
        {
            __CheckURL();
        }

        static void __CheckURL()
        {
#if UNITY_ANDROID && !UNITY_EDITOR
            try {
                using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                    using(AndroidJavaObject currentActivity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                    
                        using(AndroidJavaObject intent = currentActivity.Call<AndroidJavaObject>("getIntent")) {
                            string str = intent.Call<string>("getDataString");
                            if (!string.IsNullOrEmpty(str)) {
                                instance.lastURL = str;
                                instance.StartCoroutine(instance.CheckLastURLCoroutine());
                                intent.Call<AndroidJavaObject>("setData", null);
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Debug.Log("OpenURLScript.__CheckURL: " + e.Message);
            }
#endif
        }
        static bool __CanOpenURL(string scheme)
        {
            return true;
        }
        static bool __CanOpenSettings()
        {
            return false;
        }
        static void __OpenSettings()
        {
        }

		private OpenURLManager ()
		{
		}
        public static OpenURLManager Instance
        {
            get {
                if (null == instance) {
                    var go = new GameObject("[OpenURLManager]");
                    go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<OpenURLManager>();
                    __RegisterOpenURLCallback(instance.name, "OnOpenedByURL");
                }
                return instance;
            }
        }

		#endregion

        public bool CanOpenURL(string scheme)
        {
            return __CanOpenURL(scheme);
        }
        public bool CanOpenSettings() {
            return __CanOpenSettings();
        }
        public void OpenSettings() {
            __OpenSettings();
        }

        private string lastURL;
		
        public event Action<string> OpenedByURL;
			
        void Update() {
            CheckLastURL();
        }

        void OnOpenedByURL(string message) {
            Debug.Log("OnOpenedByURL: " + message);
            try {
                var dict = Json.Deserialize(message) as Dictionary<string, object>;
                if ( dict == null) {
                    return;
                }
                Debug.Log("OnOpenedByURL.dict: " + dict);
                var str = dict["url"] as string;
                if (str == null) {
                    return;
                }
                Debug.Log("OnOpenedByURL.url: " + str);
                this.lastURL = str;
                StartCoroutine(CheckLastURLCoroutine());
            } catch {
                Debug.LogError("OnOpenedByURL.Can't parse url");
            }
        }

        void CheckLastURL () {
            if (!string.IsNullOrEmpty(lastURL)) {
                Debug.Log("CheckLastURL: " + lastURL);
                if (OpenedByURL != null) {
                    Debug.Log("CheckLastURL.sended: " + lastURL);
                    OpenedByURL(lastURL);
                    lastURL = null;
                }
            }
        }
		IEnumerator CheckLastURLCoroutine() {
			CheckLastURL ();
			yield return null;
		}

		void OnApplicationPause(bool pause) {
			if (!pause)
				__CheckURL ();
		}
    }
}
